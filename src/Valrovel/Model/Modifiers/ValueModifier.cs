/*
 * Represents one adjustment to a value, tagged with its source, its polarity and an optional
 * agency. Its integer effect is computed once in the constructor and stored in ModifiedValue. The
 * first constructor always adds a fixed amount, while the second can take a percentage of a base
 * value instead. GetValueAsString turns the modifier into signed display text.
 */
using Valrovel.Common.Utilities;
using UnityEngine;

namespace Valrovel.Model.Modifiers
{
    public class ValueModifier
    {
        /// <summary>
        /// Fixed-amount form: the modifier goes through MathUtility.RoundToInt into ModifiedValue,
        /// and a base value of 0 is passed only because Add ignores it.
        /// </summary>
        public ValueModifier(EModifierSource source, float modifer, string id = null, EPolarity polarity = EPolarity.Positive, Agency.Type otherAgency = Agency.Type.None)
        {
            Source = source;
            Calculation = EModifierCalc.Add;
            Modifier = modifer;
            Id = id;
            Polarity = polarity;
            OtherAgency = otherAgency;
            Calculate(Calculation, 0f, modifer);
        }

        /// <summary>
        /// The base value is used only for Percentage and is not stored, so ModifiedValue does not
        /// follow later changes to that base.
        /// </summary>
        public ValueModifier(EModifierSource source, EModifierCalc calc, float baseValue, float modifer, string id = null, EPolarity polarity = EPolarity.Positive, Agency.Type otherAgency = Agency.Type.None)
        {
            Source = source;
            Calculation = calc;
            Modifier = modifer;
            Id = id;
            Polarity = polarity;
            OtherAgency = otherAgency;
            Calculate(calc, baseValue, modifer);
        }

        public int ModifiedValue { get; private set; }
        public float Modifier { get; }
        public EModifierSource Source { get; }
        public string Id { get; }
        public EPolarity Polarity { get; }

        public Agency.Type OtherAgency { get; }

        public bool IsPositive { get => Polarity == EPolarity.Positive; }
        public bool IsNeutral { get => Polarity == EPolarity.Neutral; }
        public bool IsNegative { get => Polarity == EPolarity.Negative; }

        EModifierCalc Calculation { get; }

        /// <summary>
        /// For Add modifiers, or when getModifier is false, shows the stored ModifiedValue with its
        /// sign. Otherwise it shows Modifier as a percentage, so a Percentage modifier of 25 on
        /// base 200 prints 25% rather than 50. Mathf.Sign returns 1 for 0, so a zero value is
        /// signed as positive.
        /// </summary>
        public string GetValueAsString(bool getModifier, bool forcePercentage, bool invertPolarity)
        {
            if (Calculation == EModifierCalc.Add || !getModifier)
            {
                var polarity = Mathf.Sign(ModifiedValue);
                if (Source == EModifierSource.JointMission)
                {
                    // JointMission amounts go through Data.instance.FormatCost instead of plain
                    // number formatting, and forcePercentage has no effect on them.
                    var colonies = Data.instance.FormatCost(Mathf.Abs(ModifiedValue), false, true);
                    return MathUtility.GetSignString(polarity, invertPolarity) + " " + colonies;
                }
                return forcePercentage
                    ? $"{MathUtility.GetSignString(polarity, invertPolarity)} {Mathf.Abs(ModifiedValue):N0}%"
                    : $"{MathUtility.GetSignString(polarity, invertPolarity)} {Mathf.Abs(ModifiedValue):N0}";
            }
            else
            {
                var modifer = Modifier;
                // Uses the same scaling as Calculate, so a Modifier of 25 and one of 0.25 both
                // print as 25%.
                if (Mathf.Abs(modifer) > 1f)
                    modifer /= 100f;
                var polarity = Mathf.Sign(modifer);
                return $"{MathUtility.GetSignString(polarity, invertPolarity)} {Mathf.Abs(modifer):0%}";
            }
        }
        void Calculate(EModifierCalc calc, float baseValue, float modifier)
        {
            switch (calc)
            {
                case EModifierCalc.Add:
                    ModifiedValue = MathUtility.RoundToInt(modifier);
                    break;
                // A magnitude above 1 is read as a whole percent and divided by 100, and one at or
                // below 1 as a fraction: 25 or 0.25 on base 200 both give 50. A value of exactly 1
                // is taken as 100%.
                case EModifierCalc.Percentage:
                    if (Mathf.Abs(modifier) > 1f)
                        modifier /= 100f;
                    ModifiedValue = MathUtility.RoundToInt(baseValue * modifier);
                    break;
                default:
                    ModifiedValue = MathUtility.RoundToInt(modifier);
                    break;
            }
        }
    }
}
