/*
 * Computes Mars readiness percentages and threshold tiers, and holds the game's tunable rule
 * values. A MarsReadiness carries three category values: experience, expertise and preparation.
 * Each value is scored against the matching value in the rules target, which is read through
 * Data.instance.rules, so Data.instance and its rules must exist before any percentage is
 * requested. The shared threshold table in those rules is first reshaped to one entry per
 * EThreshold tier, then scanned from the highest tier down to find the tier a readiness reaches in
 * one category. Other threshold groups reuse that tier to pick their own entry, and Rules is
 * mostly serialized configuration with a few enum-keyed lookups that fall back to fixed defaults
 * when nothing matches.
 */
namespace Valrovel
{
    using Valrovel.Common;
    using Valrovel.Common.Utilities;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Serialization;

    public partial class Data
    {
        #region MarsReadiness

        public partial class MarsReadiness
        {
            /// <summary>
            /// Each category starts as its own new instance holding a single float. The same class
            /// also serves as the target in the rules, where these values act as the caps that
            /// every percentage is measured against.
            /// </summary>
            public Experience experience = new Experience();
            public Expertise expertise = new Expertise();
            public Preparation preparation = new Preparation();

            #region GetThreshold

            /// <summary>
            /// Combines the three raw values into one overall percentage. Each value is first
            /// capped at its own target, so a surplus in one category cannot make up for a
            /// shortfall in another. The capped sum is divided by the sum of the targets, clamped
            /// to 0..1 and scaled to 0..100. Example: targets 100, 50 and 50 with values 120, 25
            /// and 50 give (100 + 25 + 50) / 200 = 0.875, which is 87.5 before rounding.
            /// </summary>
            public static int GetPercentage(float experience, float expertise, float preparation)
            {
                // The target is read on every call, so edits to the rules target affect the next
                // result without any refresh.
                var marsReadinessTarget = Data.instance.rules.marsReadinessTarget;

                // Clamp01 also floors a negative capped total at 0. The upper cap is already
                // guaranteed by the per-category Min calls.
                var averagePercentage = Mathf.Clamp01((
                    Mathf.Min(experience, marsReadinessTarget.experience.value) +
                    Mathf.Min(expertise, marsReadinessTarget.expertise.value) +
                    Mathf.Min(preparation, marsReadinessTarget.preparation.value)) /
                    (marsReadinessTarget.experience.value +
                    marsReadinessTarget.expertise.value +
                    marsReadinessTarget.preparation.value)) * 100;

                // Ties such as 87.5 are rounded by whatever rule MathUtility.RoundToInt applies.
                return MathUtility.RoundToInt(averagePercentage);
            }

            #endregion GetThreshold

            /// <summary>
            /// Builds new category objects instead of sharing them, so changing a value on the copy
            /// leaves this readiness untouched. Only each category's value field is carried over.
            /// </summary>
            public MarsReadiness Copy()
            {
                return new MarsReadiness { experience = new Experience { value = this.experience.value }, expertise = new Expertise { value = this.expertise.value }, preparation = new Preparation { value = this.preparation.value } };
            }

            /// <summary>
            /// The shared table of readiness tiers kept in the rules. Each entry holds the minimum
            /// percentage per category needed to reach that entry's tier.
            /// </summary>
            [Serializable]
            public class MarsReadinessThresholds : ThresholdGroup<MarsReadinessThreshold>
            {
                #region Get

                /// <summary>
                /// Gets the Mars Readiness Threshold value from the Mars Readiness Enum Value. i.e. Experience/Expertise/Preparation
                /// </summary>
                public int GetCurrentThresholdValue<T>(MarsReadiness marsReadiness) where T : Catergory
                {
                    // The private overload reports the matched entry's required percentage through
                    // value, and the tier itself is discarded here. When no tier is reached, the
                    // result is 0.
                    GetCurrentThresholdType<T>(marsReadiness, out var value);
                    return value;
                }

                /// <summary>
                /// Gets the Mars Readiness Threshold type from the Mars Readiness Enum Value. i.e. Experience/Expertise/Preparation
                /// </summary>
                public Threshold.EThreshold GetCurrentThresholdType<T>(MarsReadiness marsReadiness) where T : Catergory
                {
                    // Runs the same search but discards the percentage. When nothing is reached,
                    // the answer is ThresholdA.
                    return GetCurrentThresholdType<T>(marsReadiness, out _);
                }

                /// <summary>
                /// Reshapes items first so that index i holds tier i in enum order. It then walks
                /// from the last, highest tier down and returns the first tier whose requirement
                /// for category T is met, which is the highest tier reached. Example: experience
                /// requirements 0, 20, 40, 60, 80 and an experience score of 55 skip E (80) and D
                /// (60), then stop at C, returning ThresholdC with value 40.
                /// </summary>
                private Threshold.EThreshold GetCurrentThresholdType<T>(MarsReadiness marsReadiness, out int value) where T : Catergory
                {
                    // Only exact Experience, Expertise and Preparation types are tested. Any other
                    // Catergory subtype matches no branch and falls through to the ThresholdA
                    // result below.
                    var type = typeof(T);

                    // Runs on every query, so a table that was edited or loaded with missing,
                    // extra or misordered entries is reshaped before the scan. This also rewrites
                    // each entry's thresholdType by its position.
                    RefreshInternal();
                    for (int i = items.Count - 1; i >= 0; i--)
                    {
                        var thresholdData = items[i];

                        // The category percentage is recomputed for every entry checked, and each
                        // computation reads the rules target again.
                        if (type == typeof(Experience) && marsReadiness.experience.GetPercentage() >= thresholdData.experiencePercentage)
                        {
                            value = thresholdData.experiencePercentage;
                            return thresholdData.thresholdType;
                        }
                        else if (type == typeof(Expertise) && marsReadiness.expertise.GetPercentage() >= thresholdData.expertisePercentage)
                        {
                            value = thresholdData.expertisePercentage;
                            return thresholdData.thresholdType;
                        }
                        else if (type == typeof(Preparation) && marsReadiness.preparation.GetPercentage() >= thresholdData.preparationPercentage)
                        {
                            value = thresholdData.preparationPercentage;
                            return thresholdData.thresholdType;
                        }
                    }

                    // Reached when the score is below even the lowest entry's requirement, or when
                    // T is not one of the three categories.
                    value = 0;
                    return Threshold.EThreshold.ThresholdA;
                }

                #endregion Get
            }

            /// <summary>
            /// One tier's requirements, with one 0..100 value per category. These are compared with
            /// the category's rounded percentage, not with its raw value.
            /// </summary>
            [Serializable]
            public class MarsReadinessThreshold : Threshold
            {
                [Range(0, 100)]
                public int experiencePercentage;
                [Range(0, 100)]
                public int expertisePercentage;
                [Range(0, 100)]
                public int preparationPercentage;

                #region Get

                /// <summary>
                /// Gets the Mars Readiness Threshold value from the Mars Readiness Enum Value. i.e. Experience/Expertise/Preparation
                /// </summary>
                public int GetThreshold<T>() where T : Catergory
                {
                    // The check compares exact types, so a subclass of one of the three categories
                    // would not match and would get 0.
                    var type = typeof(T);

                    if (type == typeof(Experience))
                    {
                        return this.experiencePercentage;
                    }
                    else if (type == typeof(Expertise))
                    {
                        return this.expertisePercentage;
                    }
                    else if (type == typeof(Preparation))
                    {
                        return this.preparationPercentage;
                    }
                    else
                    {
                        // This is default for int, so any other category type gets 0.
                        return default;
                    }
                }

                #endregion Get
            }

            /// <summary>
            /// Scores experience alone against the experience value of the rules target.
            /// </summary>
            [Serializable]
            public class Experience : Catergory
            {
                #region Threshold

                /// <summary>
                /// Caps the value at the target, divides by the target, clamps to 0..1 and scales
                /// to a percentage. Example: a target of 50 and a value of 30 give 0.6, so 60; a
                /// value of 80 is capped to 50 and gives 100.
                /// </summary>
                public override int GetPercentage()
                {
                    var marsReadinessTarget = Data.instance.rules.marsReadinessTarget;
                    // Min caps the ratio at 1, so Clamp01 only matters for negative values, which
                    // become 0.
                    return MathUtility.RoundToInt(Mathf.Clamp01(Mathf.Min(this.value, marsReadinessTarget.experience.value) / marsReadinessTarget.experience.value) * 100);
                }

                /// <summary>
                /// Applies the same calculation to a raw float that is not held in a category
                /// object.
                /// </summary>
                public static int GetPercentage(float experience)
                {
                    var marsReadinessTarget = Data.instance.rules.marsReadinessTarget;
                    return MathUtility.RoundToInt(Mathf.Clamp01(Mathf.Min(experience, marsReadinessTarget.experience.value) / marsReadinessTarget.experience.value) * 100);
                }

                #endregion Threshold
            }

            /// <summary>
            /// Scores expertise against the expertise target in the same way as Experience.
            /// </summary>
            [Serializable]
            public class Expertise : Catergory
            {
                #region Threshold

                public override int GetPercentage()
                {
                    var marsReadinessTarget = Data.instance.rules.marsReadinessTarget;
                    return MathUtility.RoundToInt(Mathf.Clamp01(Mathf.Min(this.value, marsReadinessTarget.expertise.value) / marsReadinessTarget.expertise.value) * 100);
                }

                /// <summary>
                /// Static form for a raw expertise value. Preparation has no such static form.
                /// </summary>
                public static int GetPercentage(float expertise)
                {
                    var marsReadinessTarget = Data.instance.rules.marsReadinessTarget;
                    return MathUtility.RoundToInt(Mathf.Clamp01(Mathf.Min(expertise, marsReadinessTarget.expertise.value) / marsReadinessTarget.expertise.value) * 100);
                }

                #endregion Threshold
            }

            /// <summary>
            /// Scores preparation against the preparation target. Only the instance form exists
            /// here.
            /// </summary>
            [Serializable]
            public class Preparation : Catergory
            {
                #region Threshold

                public override int GetPercentage()
                {
                    var marsReadinessTarget = Data.instance.rules.marsReadinessTarget;
                    return MathUtility.RoundToInt(Mathf.Clamp01(Mathf.Min(this.value, marsReadinessTarget.preparation.value) / marsReadinessTarget.preparation.value) * 100);
                }

                #endregion Threshold
            }

            /// <summary>
            /// Base of the three readiness categories: one float value, plus a percentage rule that
            /// each subtype supplies against its own target.
            /// </summary>
            public abstract class Catergory
            {
                public float value;

                #region Threshold

                public abstract int GetPercentage();

                /// <summary>
                /// Creates a new T that carries only value. T need not match this object's runtime
                /// type, so an Experience can be copied out as an Expertise holding the same
                /// number.
                /// </summary>
                public virtual T Copy<T>() where T : Catergory, new()
                {
                    var copy = new T { value = this.value };
                    return copy;
                }

                #endregion Threshold
            }
        }

        #endregion MarsReadiness

        #region Threshold Base

        /// <summary>
        /// A threshold group whose entry follows the tier a readiness reaches in category
        /// TCategory. The tier always comes from the shared Mars table in the rules, never from
        /// this group's own entries, so this group only supplies the data attached to each tier.
        /// </summary>
        public abstract class ThresholdGroup<TThreshold, TCategory> : ThresholdGroup<TThreshold>
            where TThreshold : Threshold, new()
            where TCategory : MarsReadiness.Catergory
        {
            #region Get

            public TThreshold GetCurrent(Agency agency)
            {
                // Uses the agency's marsReadinessCurrent, so agency itself must not be null.
                return GetCurrent(agency.marsReadinessCurrent);
            }

            public TThreshold GetCurrent(MarsReadiness marsReadiness)
            {
                // The shared table's search also reshapes that shared table before scanning it.
                var type = instance.rules.marsReadinessThresholds.GetCurrentThresholdType<TCategory>(marsReadiness);

                // If this group has no entry for the tier, GetItem falls back to this group's
                // first entry.
                return GetItem(type);
            }

            #endregion Get
        }

        /// <summary>
        /// Keeps a list of threshold entries of type T and a cached map from tier to entry.
        /// RefreshInternal reshapes the list so it holds exactly one entry per EThreshold value, in
        /// enum order.
        /// </summary>
        public abstract class ThresholdGroup<T> : ThresholdGroup
            where T : Threshold, new()
        {
            /// <summary>
            /// Serialized list that may arrive null, short, long or out of order. RefreshInternal
            /// corrects all of these cases.
            /// </summary>
            [JsonProperty]
            public List<T> items;

            /// <summary>
            /// An iterator over items, so callers can walk the entries but cannot get the list
            /// itself from it. It is lazy and does not refresh the list first.
            /// </summary>
            [JsonIgnore]
            public IEnumerable<T> Items
            {
                get
                {
                    foreach (T item in this.items)
                    {
                        yield return item;
                    }
                }
            }

            /// <summary>
            /// Built on the first GetItem call and reused after that. RefreshInternal does not
            /// rebuild it.
            /// </summary>
            private Dictionary<Threshold.EThreshold, T> itemLookup;

            /// <summary>
            /// Reshapes items to one entry per tier. Existing entries keep their current order and
            /// get thresholdType by position, missing tiers get a new T, and entries beyond the
            /// tier count are dropped. Example with five tiers: three stored entries become A, B
            /// and C, with new entries for D and E; seven stored entries keep the first five and
            /// lose the last two.
            /// </summary>
            protected override void RefreshInternal()
            {
                base.RefreshInternal();

                // Enum.GetValues returns the values sorted by value, so list positions line up
                // with ThresholdA through ThresholdE.
                var types = Enum.GetValues(typeof(Threshold.EThreshold)) as Threshold.EThreshold[];

                // A null list from serialization becomes an empty list, which the loop below then
                // pads to a full set.
                items = items ?? new List<T>();

                // The copy is needed because the loop refills the same list. Clearing and
                // refilling keeps the list object itself, so any holder of a reference to items
                // sees the reshaped contents.
                var itemsCopy = new List<T>(items);
                items.Clear();

                // The loop runs to the longer of the two counts, but only indices below the tier
                // count add anything.
                var max = Mathf.Max(itemsCopy.Count, types.Length);

                for (int i = 0; i < max; i++)
                {
                    if (i < itemsCopy.Count && i < types.Length)
                    {
                        var item = itemsCopy[i];
                        // Overwrites whatever tier type was stored, so position alone decides an
                        // entry's tier.
                        item.thresholdType = types[i];
                        items.Add(item);
                    }
                    else if (i < types.Length)
                    {
                        var item = new T();
                        item.thresholdType = types[i];
                        items.Add(item);
                    }
                }
            }

            /// <summary>
            /// Returns the entry for a tier through the cached map. It refreshes only when the list
            /// is null or empty, so a non-empty list is used as it stands.
            /// </summary>
            protected T GetItem(Threshold.EThreshold thresholdType)
            {
                if (items == null || items.Count == 0)
                {
                    RefreshInternal();
                }

                if (itemLookup == null)
                {
                    itemLookup = new Dictionary<Threshold.EThreshold, T>();
                    foreach (var thresholdData in items)
                    {
                        // Dictionary.Add throws if two entries share a thresholdType. A refreshed
                        // list cannot contain duplicates, because types are assigned one per
                        // position.
                        itemLookup.Add(thresholdData.thresholdType, thresholdData);
                    }
                }

                if (itemLookup.TryGetValue(thresholdType, out var data))
                {
                    return data;
                }

                // An unknown tier falls back to the first entry. The list cannot be empty here,
                // because an empty list was padded to a full set above.
                return items[0];
            }
        }

        /// <summary>
        /// Non-generic base that lets callers trigger the reshaping on any group without knowing
        /// its entry type.
        /// </summary>
        public abstract class ThresholdGroup
        {
            #region Refresh

            /// <summary>
            /// Public entry point to the protected RefreshInternal. The group passed in must not be
            /// null.
            /// </summary>
            public static void Refresh(ThresholdGroup thresholdGroup)
            {
                thresholdGroup.RefreshInternal();
            }

            /// <summary>
            /// Does nothing here; ThresholdGroup&lt;T&gt; overrides it to reshape its list.
            /// </summary>
            protected virtual void RefreshInternal()
            {
            }

            #endregion Refresh
        }

        /// <summary>
        /// Base for a tier entry. Its thresholdType is reassigned by position whenever the owning
        /// group refreshes.
        /// </summary>
        public abstract class Threshold
        {
            public EThreshold thresholdType;

            /// <summary>
            /// The order matters in two places: refresh assigns tiers by list position in this
            /// order, and the Mars search treats later values as higher tiers. ThresholdA is the
            /// result when no tier is reached.
            /// </summary>
            public enum EThreshold
            {
                ThresholdA,
                ThresholdB,
                ThresholdC,
                ThresholdD,
                ThresholdE
            }
        }

        #endregion Threshold Base

        [Serializable]
        public partial class Rules
        {
            /// <summary>
            /// The overridden starting date for this set of Rules.
            /// I.E. Testing
            /// </summary>
            public Date startingDate;
            public Research research;
            public Building building;
            public Blocker blocker;
            public List<Rect> landPlots;
            public FuelCostMultipliers fuelCostMultipliers;

            [Header("Mission")]
            public MissionGameplayRules missionGameplayRules;
            public LaunchWindowDefault defaultLaunchWindow;
            public Launch launch;

            [Header("Vehicles")]
            [Tooltip("The research string to unlock external contractors")]
            public string contractorUnlockResearch;

            [Header("Mission Requests")]
            public int maxRequestMissionsPerPlanet;
            /// <summary>
            /// The popup takes its choices from GetBuildingIds below, which is named here by
            /// string.
            /// </summary>
            [Popup("GetBuildingIds", null, false)]
            public string jointMissionPromptUnlockBuildingId;
            public int jointMissionPromptTurnsBlocked;
            public RecruitGeneration astronautRecruitGeneration;

            [Header("Test Scenarios")]
            public Scenario[] scenarios;
            public AIDiplomaticFluctuation aiDiplomaticFluctuation;
            public DiplomaticEffects[] diplomaticEffects;
            public DiplomaticEffectLocaliation[] diplomacyEffectLocalisations;
            [Obsolete]
            public string[] marsRequiredResearch;
            [Range(0, 1f)]
            public float aiLaunchSuccessChanceIncrease;
            [Range(0, 1f)]
            public float aiMissionSuccessChanceIncrease;
            [Space]
            public int[] eraMaxMissionSlots;

            [Header("AI Difficulty")]
            public DifficultyInt aiVehicleReliablityModifier;
            public DifficultyInt aiPayloadReliabilityModifier;
            public DifficultyInt aiLaunchRangeModifier;
            public DifficultyInt aiFinalMarsMissionSuccessModifier;
            public DifficultyUint aiFundingTierDifferenceNegative;
            public DifficultyUint aiFundingTierDifferencePositive;
            public DifficultyUint aiEraDifferenceNegative;
            public DifficultyUint aiEraDifferencePositive;
            public DifficultyInt aiEra1MinLaunchRangeIncrease;
            public DifficultyInt aiPerEraMaxLaunchRangeDecrease;

            [Header("Mission Difficulty")]
            public DifficultyInt playerVehicleReliablityModifier;
            public DifficultyInt playerPayloadReliabilityModifier;
            public DifficultyInt playerLaunchRollBonus;

            public int fallOfSovietUnionTurn = 420;

            [Header("Agency")]
            public int maximumMissionSlots = 4;
            [Tooltip("The number of turns between funding reviews")]
            public int fundingReviewInterval = 12;

            [Header("Agency Traits")]
            public int maxAgencyTraitPoints = 5;
            public int maxAgencyTraitSlots = 5;
            /// <summary>
            /// The label attribute names GetAgencyTraitName below, which receives an element index.
            /// </summary>
            [Label("GetAgencyTraitName", LabelAttribute.EType.MemberIndex)]
            public List<AgencyTraitsMapper> defaultAgencyTraits = new List<AgencyTraitsMapper>();
            public LaunchWindowDefault[] primaryBodyLaunchWindows = new LaunchWindowDefault[0];

            [Header("Events")]
            [Range(0, 1f)]
            public float eventGenerationProbability = 0.25f;
            [Tooltip("The change in part reliability based on sophistication")]
            [Range(0, 20)]
            public int partSophisticationChange = 10;
            public int[] eraRequestLimit = new int[] { 0, 4, 6, 8 };
            [Range(0, 1f)]
            public float requestGenerationChance = 0.25f;
            [Tooltip("The min number of turns before a request mission expires")]
            public int requestMinExpiryTurns = 18;
            [Tooltip("The max number of turns before a request mission expires")]
            public int requestMaxExpiryTurns = 18;
            [Range(0, 1f)]
            public float jointMissionChance = 0.1f;
            [Range(0, 1f)]
            public float diplomacyOfficeIncrease = 0.05f;
            [Range(0, 1f)]
            public float vehicleUpgradeRewardChance = 0.5f;
            public int turnsUntilNextMissionRequestMin = 3;
            public int turnsUntilNextMissionRequestMax = 6;
            public float requestMissionRewardFluctuationMin = 1f;
            public float requestMissionRewardFluctuationMax = 1f;
            public float requestMissionRequirementsFluctuationMin = 1f;
            public float requestMissionRequirementsFluctuationMax = 1f;
            public RequestMissionTypeRules requestMissionTypeRules = new RequestMissionTypeRules();

            [Header("Crew")]
            public int startingAstronautRecruits = 3;
            public int astronautRecruitPoolLimit = 6;
            public int astronautRecruitTierIncrease = 2;
            [Tooltip("How long a standard crew member will spend recuperating after a mission")]
            public int crewRecuperationLength = 6;
            [Tooltip("How long a standard crew member will spend on the space station after a mission")]
            public int crewSpaceStationLength = 12;
            [Tooltip("How long a standard crew member will spend on Mars after a mission")]
            public int crewMarsStayLength = 1;
            [Tooltip("How long a standard crew member will spend returning from Mars")]
            public int crewMarsReturnLength = 9;

            [Header("Diplomacy")]
            public int[] diplomacyBoundaries = new int[] { -250, -200, -100, 100, 200, 250 };
            [Range(0, 1f)]
            public float diplomacyFundingFluctuation = 0.1f;

            /// <summary>
            /// These values are the 100% mark for each category, read through Data.instance.rules
            /// by every percentage calculation in MarsReadiness.
            /// </summary>
            [Header("Road To Mars")]
            public MarsReadiness marsReadinessTarget = new MarsReadiness();
            /// <summary>
            /// The shared tier table searched by GetCurrentThresholdType and consulted by every
            /// two-parameter ThresholdGroup.
            /// </summary>
            public MarsReadiness.MarsReadinessThresholds marsReadinessThresholds = new MarsReadiness.MarsReadinessThresholds();
            public int marsUnlockEra = 3;
            public int marsRequiredDiplomacyPoints = 250;
            [Range(0, 100)]
            public int marsMinRecommended = 60;
            [Range(0, 100)]
            public int marsLowThreshold = 60;
            [Range(0, 100)]
            public int marsAverageThreshold = 80;
            [Range(0, 100)]
            public int marsHighThreshold = 100;

            [Header("Mission Gameplay")]
            public List<MissionResource> unusedActionBonus = new List<MissionResource>();

            /// <summary>
            /// Marked for both Json.NET and Unity serialization. The Range attribute limits
            /// inspector edits to 0..1.
            /// </summary>
            [Header("Vehicle Fitting")]
            [JsonProperty]
            [SerializeField]
            [Range(0, 1f)]
            public float vehicleFittingTime = 0.5f;
            [JsonProperty]
            [SerializeField]
            [Range(0, 1f)]
            public float shuttleFittingTime = 0.5f;
            [JsonProperty]
            [SerializeField]
            [Range(0, 1f)]
            public float vehicleFittingCost = 0.1f;
            [JsonProperty]
            [SerializeField]
            [Range(0, 1f)]
            public float shuttleFittingCost = 0.5f;

            [Header("Milestones")]
            [Range(0, 1f)]
            public float milestoneFirstBonus = 0.2f;
            [Range(0, 1f)]
            public float milestoneSecondBonus = 0.1f;
            [Range(0, 1f)]
            public float milestoneThirdBonus = 0.05f;

            /// <summary>
            /// FormerlySerializedAs lets Unity load data stored under the name given in the
            /// attribute into aiScienceIncomeMultiplier.
            /// </summary>
            [Header("AI")]
            [FormerlySerializedAs("aiScienceImcomeMultiplier")]
            public float aiScienceIncomeMultiplier = 1f;
            public float aiFundsIncomeMultiplier = 1f;
            [Range(0, 1f)]
            public float aiLaunchSuccessChanceIncrement = 0.1f;
            [Range(0, 1f)]
            public float aiMissionSuccessChanceIncrement = 0.1f;
            [Range(0, 1f)]
            public float aiMissionSuccessBonusChance = 0.5f;
            [Range(0, 1f)]
            public float aiPayloadReliabiltyPhaseIncrement = 0.1f;
            [Space]
            public int aiMaxPlannedNonPriorityResearch = 1;
            public int aiMaxPlannedNonPriorityMilestoneMissions = 1;
            public int aiMaxPlannedNonPriorityRequestMissions = 1;
            public int aiMaxPlannedNonPriorityBuildings = 1;

            /// <summary>
            /// The multipliers default to 1 and the two roll bonuses to 0, values that leave a
            /// quantity unchanged when it is multiplied or added to.
            /// </summary>
            [Header("Resource Difficulty")]
            public DifficultyFloat playerFundingTierIncomeMultiplier = new DifficultyFloat(1f);
            public DifficultyFloat aiFundingTierIncomeMultiplier = new DifficultyFloat(1f);
            public DifficultyFloat playerResearchCostMultiplier = new DifficultyFloat(1f);
            public DifficultyFloat aiResearchCostMultiplier = new DifficultyFloat(1f);
            public DifficultyFloat playerMissionRewardMultiplier = new DifficultyFloat(1f);
            public DifficultyFloat aiMissionRewardMultiplier = new DifficultyFloat(1f);
            public DifficultyFloat playerMissionPenaltyMultiplier = new DifficultyFloat(1f);
            public DifficultyFloat aiMissionPenaltyMultiplier = new DifficultyFloat(1f);
            public DifficultyFloat playerTaskRequirementsMultiplier = new DifficultyFloat(1f);
            public DifficultyFloat playerFinalTurnRollBonus = new DifficultyFloat(0f);
            public DifficultyFloat playerPreviousErrorRollBonus = new DifficultyFloat(0f);

            [Header("Autoresolve")]
            [Tooltip("The change to payload reliability when autoresolving a challenging mission")]
            public float autoresolveChallengingModifier = -10f;
            public float autoresolvePerMissionIncrease = 10f;
            public int autoresolvePerMissionMax = 10;
            public float autoresolveNegativeLaunchModifier = -10f;
            public float autoresolvePositiveLaunchModifier = 10f;

            /// <summary>
            /// Called for the Label attribute with an element index. An index outside
            /// defaultAgencyTraits throws.
            /// </summary>
            private string GetAgencyTraitName(int index)
            {
                return this.defaultAgencyTraits[index].ToString();
            }

            /// <summary>
            /// Supplies the building id choices for the Popup attribute above.
            /// </summary>
            private IEnumerable<string> GetBuildingIds()
            {
                return DataUtility.GetBuildingIds();
            }

            /// <summary>
            /// Maps a fuel type to its configured multiplier. Any fuel value other than the four
            /// listed returns 0.
            /// </summary>
            public float FuelCostMultiplier(VehiclePart.Fuel fuel)
            {
                if (fuel == VehiclePart.Fuel.Solid)
                {
                    return this.fuelCostMultipliers.solid;
                }
                else if (fuel == VehiclePart.Fuel.Liquid)
                {
                    return this.fuelCostMultipliers.liquid;
                }
                else if (fuel == VehiclePart.Fuel.Hypergolic)
                {
                    return this.fuelCostMultipliers.hypergolic;
                }
                else if (fuel == VehiclePart.Fuel.Cryogenic)
                {
                    return this.fuelCostMultipliers.cryogenic;
                }
                else
                {
                    return 0;
                }
            }

            [Serializable]
            public class MissionGameplayRules
            {
                [MissionGameplay(null, false, "Events", 0)]
                [Range(0, 1f)]
                public float positiveEventOccurrence;

                [Range(0, 1f)]
                public float minMaxFailureThreshold = 0.5f;
                [Range(0, 1f)]
                public float maxFailureReward = 0.5f;
                [Range(0, 1f)]
                public float minFailureReward = 0.25f;
            }

            [Serializable]
            public class RequestMissionTypeRules
            {
                #region GetData

                /// <summary>
                /// Returns only the value; the overload below shows how a type with no rule is
                /// handled.
                /// </summary>
                public float GetValue(MissionTemplate.RequestMissionType.EType type, bool isPositive)
                {
                    return GetValue(type, isPositive, out _);
                }

                /// <summary>
                /// Uses the first rule whose type matches, so any duplicate entries after it are
                /// ignored. isPositive selects either the positive value and value type or the
                /// negative pair. With no matching rule, the value is 0 and the value type is
                /// Percentage.
                /// </summary>
                public float GetValue(MissionTemplate.RequestMissionType.EType type, bool isPositive, out MissionTemplate.RequestMissionType.EValueType valueType)
                {
                    var match = this.rules.FirstOrDefault(x => x.type == type);
                    if (match != null)
                    {
                        if (isPositive)
                        {
                            valueType = match.positiveValueType;
                            return match.positiveValue;
                        }
                        else
                        {
                            valueType = match.negativeValueType;
                            return match.negativeValue;
                        }
                    }
                    else
                    {
                        valueType = MissionTemplate.RequestMissionType.EValueType.Percentage;
                        return 0;
                    }
                }

                #endregion GetData

                [JsonProperty]
                [Label("GetName", LabelAttribute.EType.MemberObject)]
                public RuleMapping[] rules = new RuleMapping[] { };

                [Serializable]
                public class RuleMapping
                {
                    public MissionTemplate.RequestMissionType.EType type;
                    public MissionTemplate.RequestMissionType.EValueType positiveValueType;
                    public float positiveValue;
                    public MissionTemplate.RequestMissionType.EValueType negativeValueType;
                    public float negativeValue;
                }
            }

            [Serializable]
            public class LaunchWindowDefault
            {
                public PlanetaryBody body;
                public MissionTemplate.LaunchWindow window;
            }

            [Serializable]
            public class Launch
            {
                #region GetData

                /// <summary>
                /// Returns the configured bonus from the first mapping for bonusType. A null
                /// mapping array, no match, or the None and Invalid types all give 0; the last two
                /// give 0 even when a mapping exists for them.
                /// </summary>
                public int GetLaunchReliabilityBonus(LaunchReliabilityBonus bonusType)
                {
                    LaunchReliabilityBonusMapper match = null;

                    if (this.launchReliabilityMultipliers != null)
                    {
                        match = this.launchReliabilityMultipliers.FirstOrDefault(x => x.type == bonusType);
                    }

                    return match == null || bonusType == LaunchReliabilityBonus.None || bonusType == LaunchReliabilityBonus.Invalid ? 0 : match.value;
                }

                #endregion GetData

                [Header("Launch Conditions")]
                [Tooltip("This is the RANGE that may effect the launch conditions, applied as the positive side of the modifier range")]
                public int launchConditionsModifierUpperRange = 10;
                [Tooltip("This is the RANGE that may effect the launch conditions, applied as the negative side of the modifier range")]
                public int launchConditionsModifierLowerRange = 20;
                [Tooltip("The upper margin to define the Status of the launch conditions. i.e. Modifier >= upperRange - positiveUpperMargin = Excellent")]
                public int launchConditionsPositiveUpperBand = 0;
                [Tooltip("The lower margin to define the Status of the launch conditions. i.e. Modifier >= upperRange - positiveLowerMargin = Good")]
                public int launchConditionsPositiveLowerBand = 5;
                [Tooltip("The upper margin to define the Status of the launch conditions. i.e. Modifier <= -lowerRange + negativeUpperMargin = Terrible")]
                public int launchConditionsNegativeUpperBand = 5;
                [Tooltip("The lower margin to define the Status of the launch conditions. i.e. Modifier <= -lowerRange + negativeLowerMargin = Bad")]
                public int launchConditionsNegativeLowerBand = 15;

                [Space]
                [JsonProperty]
                public LaunchReliabilityBonusMapper[] launchReliabilityMultipliers;

                [Serializable]
                public class LaunchReliabilityBonusMapper
                {
                    public LaunchReliabilityBonus type;
                    public int value;
                }

                [Header("Scheduling")]
                [Range(0, 1f)]
                public float subOptimalReliabilityMultipier = 0.85f;
                [Range(0, 1f)]
                public float reschedulingCostPercentage = 0.05f;
            }

            [Serializable]
            [Obsolete]
            public class Flight
            {
                [Tooltip("The mission duration is split into durations of this length, at the beginning of which errors are generated and scheduled to occur inside")]
                public float errorPeriod = 5;
                [Tooltip("If an module error occurs, the probability that the error will be major")]
                [Range(0, 1)]
                public float errorMajorChance = 0.33f;

                public float fatigueAccrueRate = 0.125f;
                public float fatigueRecoverRate = 0.25f;
                public float courseCorrectAccuracyBoostMax = 0.25f;
                public float repairModuleDuration = 5;

                [Range(0, 100)]
                public int dockingTargetAccuracy = 90;
            }

            [Serializable]
            public class Research
            {
                [Tooltip("Percentage of research (rounded down) that needs to be completed to unlock the next era")]
                [Range(0f, 1f)]
                public float eraUnlockPercentage;
            }

            [Serializable]
            public class Building
            {
                public float rebuildCostMultiplier = 0.5f;
            }

            [Serializable]
            public class Blocker
            {
                [JsonProperty]
                [Label("GetCostMappingLabel", LabelAttribute.EType.MemberIndex)]
                public CostMapper[] costMappings = new CostMapper[] { };

                public int blockerFallbackCost = 1000;

                /// <summary>
                /// Used by the Label attribute on costMappings to name each element after its
                /// category.
                /// </summary>
                private string GetCostMappingLabel(int index)
                {
                    return this.costMappings[index].catergory.ToString();
                }

                /// <summary>
                /// Because CostMapper is a struct, FirstOrDefault returns a default value instead
                /// of null when nothing matches. The code therefore tests the found category
                /// against None. A match returns its cost, while a request for None falls to
                /// blockerFallbackCost. Whether a missing category also reaches the fallback
                /// depends on None being the enum's default value.
                /// </summary>
                public int GetCost(Data.Blocker.ECostCategory catergory)
                {
                    CostMapper match = this.costMappings.FirstOrDefault(x => x.catergory == catergory);
                    return match.catergory != Data.Blocker.ECostCategory.None ? match.cost : this.blockerFallbackCost;
                }

                [Serializable]
                public struct CostMapper
                {
                    public Data.Blocker.ECostCategory catergory;
                    public int cost;
                }
            }

            [Serializable]
            public class FuelCostMultipliers
            {
                public float solid;
                public float liquid;
                public float hypergolic;
                public float cryogenic;
            }

            /// <summary>
            /// The Range attributes keep minFluctuation at or below 1 and maxFluctuation at or
            /// above 1 in the inspector, so the span between them contains 1.
            /// </summary>
            [Serializable]
            public class RecruitGeneration
            {
                [Header("Generation")]
                [Range(0, 1f)]
                public float chancePerTurn;
                public int minAmount;
                public int maxAmount;

                [Header("Ages")]
                public int minAge = 20;
                public int maxAge = 35;
                public int minRetirementAge = 45;
                public int maxRetirementAge = 60;

                [Header("Salary")]
                public float baseSalary = 5;
                [Range(0, 1f)]
                public float minFluctuation = 0.8f;
                [Range(1, 2f)]
                public float maxFluctuation = 1.2f;
            }

            [Serializable]
            public partial struct DiplomaticEffects
            {
                [Tooltip("The diplomatic status, used as a lookup key")]
                public Diplomacy.Status diplomaticStatus;
                [Tooltip("The effects to be applied when this status is met - these effects will stack")]
                public AppliedEffect[] effects;

                /// <summary>
                /// Copies the struct and gives it its own effects array, so replacing entries in
                /// the copy's array does not touch this one. ToArray throws if effects is null.
                /// </summary>
                public DiplomaticEffects Copy()
                {
                    return new DiplomaticEffects { diplomaticStatus = this.diplomaticStatus, effects = this.effects.ToArray() };
                }
            }
        }
    }
}
