/*
 * Declares serializable configuration types and enums nested in Data: a mapping from an agency
 * type to its traits, a single limit for AI diplomatic fluctuation, and diplomatic effects whose
 * percentage is read back rounded to two decimals. It also declares a lookup from effect type to
 * localisation tag. The remaining enums name months, join-prompt failures, difficulties,
 * auto-resolve modes, launch advice, reliability bonuses, distances and planetary bodies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

#pragma warning disable IDE0019

namespace Valrovel
{
    // ReSharper disable once PartialTypeWithSinglePart
    public partial class Data
    {
        public partial class Rules
        {
            [Serializable]
            public class AgencyTraitsMapper
            {
                public Agency.Type agency;
                public List<AgencyTrait> traits;

                /// <summary>
                /// Returns only the agency enum name, so the mapper displays as its agency type.
                /// </summary>
                public override string ToString()
                {
                    return agency.ToString();
                }
            }

            [System.Serializable]
            public struct AIDiplomaticFluctuation
            {
                /// <summary>
                /// Integer limit on status point change; this struct only stores it.
                /// </summary>
                public int maxStatusPointChange;
            }

            public partial struct DiplomaticEffects
            {
                [Serializable]
                public struct AppliedEffect : IEquatable<AppliedEffect>
                {
                    [Tooltip("The effect that we want to be applied - IncreasedFundingRoadToMars is the only conditional effect")]
                    public EffectType effect;

                    /// <summary>
                    /// FormerlySerializedAs lets data saved under the name appliedPercentage load
                    /// into this backing field, and Range limits inspector edits to -1 to 1.
                    /// </summary>
                    [FormerlySerializedAs("appliedPercentage")]
                    [Tooltip("The percentage that will be applied. Effects will return a stacked value of this.")]
                    [Range(-1f, 1f)]
                    public float _appliedPercentage;
                    public float appliedPercentage
                    {
                        // Reads the stored fraction rounded to two decimals: 0.1234 becomes 12.34,
                        // rounds to 12, and returns 0.12. The setter stores the value unrounded.
                        get => Common.Utilities.MathUtility.RoundToInt(_appliedPercentage*100f)/100f;
                        set => _appliedPercentage = value;
                    }

                    /// <summary>
                    /// Equality and hashing use the raw backing field, not the rounded property, so
                    /// 0.121 and 0.124 both read as 0.12 yet compare unequal.
                    /// </summary>
                    public bool Equals(AppliedEffect other) =>
                        (effect, _appliedPercentage) == (other.effect, other._appliedPercentage);
                    public override int GetHashCode() => (effect, _appliedPercentage).GetHashCode();
                }

                /// <summary>
                /// Effect kinds used by AppliedEffect and as the lookup key in
                /// DiplomaticEffectLocaliation.
                /// </summary>
                public enum EffectType
                {
                    JointMissionBudget,
                    Research,
                    IncreasedFunding,
                    IncreasedFundingRoadToMars,
                }
            }

            [Serializable]
            public struct DiplomaticEffectLocaliation
            {
                [Tooltip("The effect type, used as a lookup key")]
                public DiplomaticEffects.EffectType effectType;

                [Tooltip("The localisation string to used for the effect")]
                public string localisationTag;
            }
        }

        public enum Month
        {
            January = 0,
            February = 1,
            March = 2,
            April = 3,
            May = 4,
            June = 5,
            July = 6,
            August = 7,
            September = 8,
            October = 9,
            November = 10,
            December = 11,
        }

        public enum EJointPromptFailureType
        {
            None,
            Locked,
            TurnTimer,
            NoValidMilestones
        }

        /// <summary>
        /// Unity serializes enum fields by their integer value, so inserting or reordering members
        /// changes what existing saved assets mean.
        /// </summary>
        public enum EDifficulty
        {
            VeryEasy,
            Easy,
            Normal,
            Hard,
            VeryHard,
        }

        public enum EAutoResolve
        {
            NoMissions,
            RequestMissions,
            AllMissions
        }

        public enum LaunchRecommendation
        {
            None,
            Invalid,
            SubOptimal,
            Optimal
        }

        public enum LaunchReliabilityBonus
        {
            None,
            Bonus_1,
            Bonus_2,
            Bonus_3,
            Bonus_4,
            Bonus_5,
            Penalty,
            Invalid,
        }

        public enum Distance
        {
            None,

            Orbit,
            Moon,
            InnerPlanets,
            OuterPlanets,
            SO,
            LEO,
            GTO,
            TLI,
            TMI,
            INT,
            Increase1,
        }

        public enum PlanetaryBody
        {
            None,

            Sun,
            Mercury,
            Venus,
            Earth,
            Moon,
            Mars,
            Phobos,
            Deimos,
            AsteroidBelt,
            Jupiter,
            Io,
            Europa,
            Ganymede,
            Callisto,
            Saturn,
            Mimas,
            Iapetus,
            Enceladus,
            Rhea,
            Tethys,
            Titan,
            Hyperion,
            Phoebe,
            Dione,
            Uranus,
            Ariel,
            Umbriel,
            Titania,
            Oberon,
            Neptune,
            Triton,
            Pluto,
            KuiperBelt,
        }
    }
}
