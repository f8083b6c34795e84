/*
 * Tracks three readiness values, each a float base plus the integer sum of a list of ValueModifier
 * entries. The computed properties add the two together on every read, so nothing is cached.
 * AddModifier and SetBaseValue use EReward to pick the matching base and list. ModifyAllBaseValues
 * scales all three bases and leaves the modifier lists untouched.
 */
using System.Collections.Generic;
using Valrovel.Common.Utilities;

namespace Valrovel.Model.Modifiers
{
    public class ModifiedMarsReadiness
    {
        public ModifiedMarsReadiness(float baseExperience, float baseExpertise, float basePreparation)
        {
            BaseExperience = baseExperience;
            BaseExpertise = baseExpertise;
            BasePreparation = basePreparation;
        }

        public float BaseExperience { get; private set; }
        public float BaseExpertise { get; private set; }
        public float BasePreparation { get; private set; }

        public List<ValueModifier> ExperienceModifiers { get; } = new List<ValueModifier>();
        public List<ValueModifier> ExpertiseModifiers { get; } = new List<ValueModifier>();
        public List<ValueModifier> PreparationModifiers { get; } = new List<ValueModifier>();

        /// <summary>
        /// Example: BaseExperience 10 with modifiers whose ModifiedValue are 3 and -1 gives 12.
        /// </summary>
        public float Experience => BaseExperience + GetModifiersSum(ExperienceModifiers);
        public float Expertise => BaseExpertise + GetModifiersSum(ExpertiseModifiers);
        public float Preparation => BasePreparation + GetModifiersSum(PreparationModifiers);
        /// <summary>
        /// An EReward value outside the three cases is ignored, and an empty params array adds
        /// nothing.
        /// </summary>
        public void AddModifier(EReward reward, params ValueModifier[] modifiers)
        {
            switch (reward)
            {
                case EReward.Experience:
                        ExperienceModifiers.AddRange(modifiers);
                    break;
                case EReward.Expertise:
                        ExpertiseModifiers.AddRange(modifiers);
                    break;
                case EReward.Preparation:
                        PreparationModifiers.AddRange(modifiers);
                    break;
            }
        }
        /// <summary>
        /// With clearModifiers false, the existing modifiers stay and still add on top of the new
        /// base.
        /// </summary>
        public void SetBaseValue(EReward reward, float value, bool clearModifiers)
        {
            switch (reward)
            {
                case EReward.Experience:
                    BaseExperience = value;
                    if (clearModifiers)
                        ExperienceModifiers.Clear();
                    break;
                case EReward.Expertise:
                    BaseExpertise = value;
                    if (clearModifiers)
                        ExpertiseModifiers.Clear();
                    break;
                case EReward.Preparation:
                    BasePreparation = value;
                    if (clearModifiers)
                        PreparationModifiers.Clear();
                    break;
            }
        }
        /// <summary>
        /// Each base is multiplied, then rounded to a whole number through MathUtility.RoundToInt,
        /// so any fraction is lost. For example, 10 * 1.5 gives 15, and repeated calls compound the
        /// rounding.
        /// </summary>
        public void ModifyAllBaseValues(float modifier)
        {
            BaseExperience = MathUtility.RoundToInt((float)BaseExperience * modifier);
            BaseExpertise = MathUtility.RoundToInt((float)BaseExpertise * modifier);
            BasePreparation = MathUtility.RoundToInt((float)BasePreparation * modifier);
        }

        /// <summary>
        /// Sums ModifiedValue, which each ValueModifier has already rounded to an int, so the
        /// result is an int; an empty list gives 0.
        /// </summary>
        private int GetModifiersSum(IEnumerable<ValueModifier> modifiers)
        {
            var sum = 0;
            foreach (var mod in modifiers)
            {
                sum += mod.ModifiedValue;
            }
            return sum;
        }

        public enum EReward
        {
            Experience,
            Expertise,
            Preparation
        }
    }
}
