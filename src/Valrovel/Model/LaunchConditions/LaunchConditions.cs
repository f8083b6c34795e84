/*
 * Rolls the launch conditions for one launch and grades them. The constructor draws an integer
 * roll from the launch rules' range and keeps that raw roll. It stores a Modifier that is
 * quartered when the roll is positive and scaled by the conditions modifier when it is negative.
 * Status grades the raw roll for the good grades and the unscaled Modifier for the bad ones.
 */
using Valrovel.View;
using static Valrovel.Data.Rules;
using UnityEngine;

namespace Valrovel.Model.LaunchConditions
{
    public class LaunchConditions
    {
        public enum State
        {
            Terrible = 0x1,
            Bad = 0x2,
            Average = 0x4,
            Good = 0x8,
            Excellent = 0x10,
        }

        /// <summary>
        /// Set at the end of the constructor to the conditionsModifier argument; Status divides by
        /// it to bring a scaled negative Modifier back toward the raw roll.
        /// </summary>
        private readonly float negativeConditionsModifier = 1f;
        private readonly int roll;
        private readonly int upperRange;
        private readonly int lowerRange;
        private readonly int positiveUpperMargin;
        private readonly int positiveLowerMargin;
        private readonly int negativeUpperMargin;
        private readonly int negativeLowerMargin;

        public State Status
        {
            get
            {
                // When the active client's agency has the AlwaysClearLaunches cheat, the grade is
                // always Average, whatever was rolled.
                if(Controller.Instance != null && Controller.Instance.activeClient != null &&
                    Controller.Instance.activeClient.agency.HasCheat(Simulation.Cheat.AlwaysClearLaunches))
                {
                    return State.Average;
                }
        
                // Positive grades are measured down from upperRange on the roll before it shrank.
                // With upperRange 100 and margins 10 and 30, Excellent needs 90 or more and Good
                // needs 70 or more.
                if (roll >= upperRange - positiveUpperMargin) return State.Excellent;
                if (roll >= upperRange - positiveLowerMargin) return State.Good;

                // The division undoes the scaling only up to rounding: a roll of -17 scaled by 0.5
                // is stored as -8 (Unity rounds -8.5 to even), so this compares -16. With
                // lowerRange 50 and margin 10, Terrible needs -40 or lower.
                if (Modifier / negativeConditionsModifier <= -lowerRange + negativeUpperMargin)
                {
                    return State.Terrible;
                }

                if (Modifier / negativeConditionsModifier <= -lowerRange + negativeLowerMargin)
                {
                    return State.Bad;
                }

                return State.Average;
            }
        }

        public int Modifier { get; private set; }

        public string ModifierPercentage => (Modifier >= 0 ? "+" : "-") + Mathf.Abs(Modifier);

        public LaunchConditions(Launch launchRules, float conditionsModifier = 1f)
        {
            upperRange = launchRules.launchConditionsModifierUpperRange;
            lowerRange = launchRules.launchConditionsModifierLowerRange;
            positiveUpperMargin = launchRules.launchConditionsPositiveUpperBand;
            positiveLowerMargin = launchRules.launchConditionsPositiveLowerBand;
            negativeUpperMargin = launchRules.launchConditionsNegativeUpperBand;
            negativeLowerMargin = launchRules.launchConditionsNegativeLowerBand;
            
            // Unity's integer Range excludes its maximum, so the + 1 makes upperRange itself a
            // possible roll; with lowerRange 50 and upperRange 100 the roll runs from -50 to 100.
            Modifier = UnityEngine.Random.Range(-lowerRange, upperRange + 1);
            roll = Modifier;

            if (Modifier > 0)
            {
                // Positive rolls shrink to a quarter, so 100 becomes 25 and 2 rounds to 0 (Unity
                // rounds .5 to even). Status grades the roll as it was.
                Modifier = Mathf.RoundToInt(Modifier / 4F);
            }

            // A quartered positive value is never negative, so only negative rolls reach this
            // scaling; a roll of 0 stays 0.
            if (Modifier < 0)
            {
                Modifier = Mathf.RoundToInt(Modifier * conditionsModifier);
            }

            negativeConditionsModifier = conditionsModifier;
        }
    }
}
