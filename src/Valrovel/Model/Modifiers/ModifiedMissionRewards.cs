/*
 * Holds the four base values of one mission's rewards or penalties (funds, science, support,
 * diplomacy), with a modifier list for each, and computes final values on each read. A final value
 * is the base plus its modifiers, then grown by BonusModifier as an extra fraction; support
 * modifiers from MilestoneBonus are added after that scaling. PreventReward zeroes a base, clears
 * its modifiers and blocks later AddModifier calls for that reward. SetBaseValue and
 * ModifyBaseValue can still change the base afterwards. UnifiedMissionRewards sums several of
 * these instances.
 */
using System;
using System.Collections.Generic;
using Valrovel.Common.Utilities;

namespace Valrovel.Model.Modifiers
{
    public class ModifiedMissionRewards
    {
        public ModifiedMissionRewards(Data.MissionTemplate.MissionReward baseRewards)
        {
            BaseFunds = baseRewards.funds;
            BaseScience = baseRewards.science;
            // The data's pr field feeds Support.
            BaseSupport = baseRewards.pr;
            BaseDiplomacy = baseRewards.diplomacy;
            ScienceTurns = baseRewards.scienceTurns;
            BonusModifier = 0;
        }

        /// <summary>
        /// ScienceTurns is get-only and not assigned here, so it stays 0. UnifiedMissionRewards
        /// multiplies science by turns, so an instance built from a penalty adds no science there.
        /// </summary>
        public ModifiedMissionRewards(Data.MissionTemplate.MissionPenalty basePenalties)
        {
            BaseFunds = basePenalties.funds;
            BaseScience = basePenalties.science;
            BaseSupport = basePenalties.pr;
            BaseDiplomacy = basePenalties.diplomacy;
            BonusModifier = 0;
        }

        public int BaseFunds { get; private set; }
        public int BaseScience { get; private set; }
        public int BaseSupport { get; private set; }
        public int BaseDiplomacy { get; private set; }
        public int ScienceTurns { get; }

        public List<ValueModifier> FundsModifiers { get; } = new List<ValueModifier>();
        public List<ValueModifier> ScienceModifiers { get; } = new List<ValueModifier>();
        public List<ValueModifier> SupportModifiers { get; } = new List<ValueModifier>();
        public List<ValueModifier> DiplomacyModifiers { get; } = new List<ValueModifier>();

        /// <summary>
        /// The fraction added on top of the modified value: 0 adds no bonus, 0.25 adds a quarter,
        /// and a negative value reduces the result.
        /// </summary>
        public float BonusModifier { get; set; }

        /// <summary>
        /// Example: BaseFunds 100, modifiers summing to 20 and BonusModifier 0.25 give 120 plus a
        /// bonus of 30, so 150. Science and Diplomacy follow the same steps.
        /// </summary>
        public int Funds
        {
            get
            {
                var baseFunds = BaseFunds + GetModifiersSum(FundsModifiers);
                var bonus = MathUtility.RoundToInt(baseFunds * BonusModifier);
                return baseFunds + bonus;
            }
        }

        public int Science
        {
            get
            {
                var baseSci = BaseScience + GetModifiersSum(ScienceModifiers);
                var bonus = MathUtility.RoundToInt(baseSci * BonusModifier);
                return baseSci + bonus;
            }
        }

        /// <summary>
        /// MilestoneBonus modifiers are left out of the scaled part and added unscaled at the end.
        /// Example: BaseSupport 10, an ordinary modifier of 4, a MilestoneBonus modifier of 5 and
        /// BonusModifier 0.5 give 14, a bonus of 7 and a fixed 5, for 26 in total.
        /// </summary>
        public int Support
        {
            get
            {
                var baseSup = BaseSupport + GetModifiersSum(SupportModifiers, EModifierSource.MilestoneBonus);
                var bonus = MathUtility.RoundToInt(baseSup * BonusModifier);
                var fixedBonus = GetModifiersSumInclude(SupportModifiers, EModifierSource.MilestoneBonus);

                return baseSup + bonus + fixedBonus;
            }
        }

        public int Diplomacy
        {
            get
            {
                var baseDip = BaseDiplomacy + GetModifiersSum(DiplomacyModifiers);
                var bonus = MathUtility.RoundToInt(baseDip * BonusModifier);
                return baseDip + bonus;
            }
        }

        /// <summary>
        /// Set only by PreventReward and never reset, so once set, that reward's modifier list
        /// stays empty for the rest of the object's life.
        /// </summary>
        private bool preventFunds;
        private bool preventScience;
        private bool preventSupport;
        private bool preventDiplomacy;

        /// <summary>
        /// A call for a prevented reward returns without adding, so its modifiers are dropped, not
        /// kept for later.
        /// </summary>
        public void AddModifier(EReward reward, params ValueModifier[] modifiers)
        {
            switch (reward)
            {
                case EReward.Funds:
                    if (preventFunds) return;
                    FundsModifiers.AddRange(modifiers);
                    break;
                case EReward.Science:
                    if (preventScience) return;
                    ScienceModifiers.AddRange(modifiers);
                    break;
                case EReward.Support:
                    if (preventSupport) return;
                    SupportModifiers.AddRange(modifiers);
                    break;
                case EReward.Diplomacy:
                    if (preventDiplomacy) return;
                    DiplomacyModifiers.AddRange(modifiers);
                    break;
            }
        }

        /// <summary>
        /// The base is zeroed through ModifyBaseValue before the flag check, so a repeated call
        /// still zeroes a base that was set again after the first call; the flag check only skips
        /// clearing the modifiers again.
        /// </summary>
        public void PreventReward(EReward reward)
        {
            ModifyBaseValue(reward, 0);

            switch (reward)
            {
                case EReward.Funds:
                    if (preventFunds) return;
                    preventFunds = true;
                    FundsModifiers.Clear();
                    break;
                case EReward.Science:
                    if (preventScience) return;
                    preventScience = true;
                    ScienceModifiers.Clear();
                    break;
                case EReward.Support:
                    if (preventSupport) return;
                    preventSupport = true;
                    SupportModifiers.Clear();
                    break;
                case EReward.Diplomacy:
                    if (preventDiplomacy) return;
                    preventDiplomacy = true;
                    DiplomacyModifiers.Clear();
                    break;
            }
        }
        /// <summary>
        /// Multiplies one base by a factor and rounds it: BaseScience 30 with 0.5 gives 15. A
        /// factor of 0 zeroes the base, which PreventReward relies on.
        /// </summary>
        public void ModifyBaseValue(EReward reward, float modifier)
        {
            switch (reward)
            {
                case EReward.Funds:
                    BaseFunds = MathUtility.RoundToInt(BaseFunds * modifier);
                    break;
                case EReward.Science:
                    BaseScience = MathUtility.RoundToInt(BaseScience * modifier);
                    break;
                case EReward.Support:
                    BaseSupport = MathUtility.RoundToInt(BaseSupport * modifier);
                    break;
                case EReward.Diplomacy:
                    BaseDiplomacy = MathUtility.RoundToInt(BaseDiplomacy * modifier);
                    break;
            }
        }
        /// <summary>
        /// Scales all four bases by the same factor, rounding each one separately; the modifiers
        /// and BonusModifier are not touched.
        /// </summary>
        public void ModifyAllBaseValues(float modifier)
        {
            BaseFunds = MathUtility.RoundToInt((float)BaseFunds * modifier);
            BaseScience = MathUtility.RoundToInt((float)BaseScience * modifier);
            BaseSupport = MathUtility.RoundToInt((float)BaseSupport * modifier);
            BaseDiplomacy = MathUtility.RoundToInt((float)BaseDiplomacy * modifier);
        }
        /// <summary>
        /// PreventReward does not block this method, unlike AddModifier, so it can give a prevented
        /// reward a nonzero base again.
        /// </summary>
        public void SetBaseValue(EReward reward, int value)
        {
            switch (reward) 
            { 
                case EReward.Funds:
                    BaseFunds = value;
                    break;
                case EReward.Science:
                    BaseScience = value;
                    break;
                case EReward.Support:
                    BaseSupport = value;
                    break;
                case EReward.Diplomacy:
                    BaseDiplomacy = value;
                    break;
            }
        }

        /// <summary>
        /// Adds the ModifiedValue of each modifier whose Source is not in excludes. With no
        /// excludes passed, the array is empty and every modifier counts.
        /// </summary>
        static int GetModifiersSum(IEnumerable<ValueModifier> modifiers, params EModifierSource[] excludes)
        {
            var sum = 0;
            foreach (var mod in modifiers)
            {
                if (Array.IndexOf(excludes, mod.Source) < 0)
                {
                    sum += mod.ModifiedValue;
                }
            }
            return sum;
        }

        /// <summary>
        /// The mirror of GetModifiersSum: it counts only modifiers whose Source is in includes, so
        /// with none passed it returns 0.
        /// </summary>
        static int GetModifiersSumInclude(IEnumerable<ValueModifier> modifiers, params EModifierSource[] includes)
        {
            var sum = 0;
            foreach (var mod in modifiers)
            {
                if (Array.IndexOf(includes, mod.Source) >= 0)
                {
                    sum += mod.ModifiedValue;
                }
            }
            return sum;
        }

        public enum EReward
        {
            Funds,
            Science,
            Support,
            Diplomacy
        }
    }
}
