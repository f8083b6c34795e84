/*
 * Defines the serialisable data for game events, diplomacy, agency AI behaviour and traits, and
 * base layouts. Events hold options whose effects carry integer arguments, and one of those
 * arguments can be scaled by the current era. Diplomacy keeps a points value clamped to the
 * boundaries in the rules of the static instance, and reads its status band from those same
 * boundaries. A base layout builds per-cell lookups of cells, buildings and blockers on its first
 * validity or free-land query, and needs Refresh after its lists change. Buildings store only a
 * blueprint id and look up the Blueprint object from the static instance on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Common.Utilities;
using Valrovel.Model.Modifiers;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;

namespace Valrovel {
    public partial class Data {
        public partial class Event {
            public enum Agency {
                None,
                USA,
                Russia,
                Europe,
                China,
                Brazil,
                Any,
                Player,
                AnyCPU
            }

            public enum Target {
                None,
                Target1,
                Target2
            }

            public enum Category {
                None
            }

            /// <summary>
            /// One selectable choice of an event. The effects list starts empty rather than null,
            /// and showEffectPopup defaults to true.
            /// </summary>
            [Serializable]
            public class Option {
                public string description;

                public List<Effect> effects = new List<Effect>();
                public string failurePromptTag;

                public string failureTag;
                public bool showEffectPopup = true;
                public string successPromptTag;

                public string successTag;

                /// <summary>
                /// Treats description as a localisation key and returns whatever the Localisation
                /// singleton resolves it to, not the raw field.
                /// </summary>
                public override string ToString() {
                    return $"{ScriptableObjectSingleton<Localisation>.instance.Localise(description)}";
                }
            }

            public partial class Condition {
                /// <summary>
                /// Members take implicit integer values from their position. Unity stores
                /// serialised enum fields by that integer, so inserting or reordering members here
                /// changes the meaning of stored data for every later member.
                /// </summary>
                public enum Type {
                    None,
                    ScoreRank_Is,
                    ScoreRank_Better,
                    ScoreRank_Worse,
                    CurrentEra_Is,
                    CurrentEra_After,
                    CurrentEra_Before,
                    Research_Active,
                    Research_Complete,
                    Research_Incomplete,
                    Milestone_Active,
                    Milestone_Complete,
                    Milestone_Incomplete,
                    Funds_Above,
                    Funds_Below,
                    FundsIncome_Above,
                    FundsIncome_Below,
                    Support_Above,
                    Support_Below,
                    ScienceIncome_Above,
                    ScienceIncome_Below,
                    Mission_MultiTurnMissionActive,
                    Legacy_RecentlyFailedLaunch,
                    DiplomaticRating_Is,
                    DiplomaticRating_Better,
                    DiplomaticRating_Worse,
                    Legacy_GovernmentStatus_Is,
                    Legacy_GovernmentStatus_Better,
                    Legacy_GovernmentStatus_Worse,
                    Turn_After,
                    Turn_Before,
                    Turn_Between,
                    TargetAgency_IsUSA,
                    TargetAgency_IsRussia,
                    TargetAgency_IsEurope,
                    TargetAgency_IsChina,
                    TargetAgency_IsJapan,
                    MemorySwitch_Global_IsOn,
                    MemorySwitch_Global_IsOff,
                    MemoryValue_Global_Equal,
                    MemoryValue_Global_Above,
                    MemoryValue_Global_Below,
                    MemorySwitch_Agency_IsOn,
                    MemorySwitch_Agency_IsOff,
                    MemoryValue_Agency_Equal,
                    MemoryValue_Agency_Above,
                    MemoryValue_Agency_Below,
                    Filter_Buildings_Owner,
                    Filter_Buildings_ID,
                    Filter_Buildings_Completed,
                    Filter_Buildings_Constructing,
                    Filter_Buildings_PickXRandom,
                    Filter_Crew_Owner,
                    Filter_Crew_StatRange,
                    Filter_Crew_Team,
                    Filter_Crew_State,
                    Filter_Crew_Employed,
                    Filter_Crew_EmploymentLength,
                    Filter_Crew_PostEmploymentLength,
                    Filter_Crew_PickXRandom,
                    Filter_Vehicles_Owner,
                    Legacy_Filter_Vehicles_State_Is,
                    Legacy_Filter_Vehicles_State_Isnt,
                    Filter_Vehicles_PickXRandom,
                    Filter_Buildings_Unlocked,
                    Filter_Vehicles_DesignAvailable,
                    Legacy_Filter_Mission_RequestMissionAvailable,
                    Filter_Mission_Owner,
                    Filter_Mission_Id,
                    Legacy_Filter_Mission_Scheduled,
                    Legacy_Filter_Mission_InProgress,
                    AI_Milestone_Incomplete,
                    AI_Milestone_Complete,
                    Filter_Mission_State,
                    Filter_Mission_RequestContext,
                    Request_Context_Success,
                    Filter_Mission_CompletedWithinXTurns,
                    Filter_Mission_LaunchResultState,
                    TargetAgency_TypeIs,
                    TargetAgency_TypeIsNot,
                    Filter_Mission_CompletedWithinRange,
                    Milestone_Rank,
                    TargetAgency_UnlockedRaceToMars,
                    Copy_MissionAstronautsToContext,
                    Filter_Mission_IsCrewed,
                    Filter_Mission_PickXRandom,
                    Filter_Mission_IsMilestone,
                    Filter_Crew_IsNotState,
                    Filter_Crew_Trait,
                    Copy_EventContextToContext,
                    Event_OccurredWithinRange,
                    Filter_Mission_IdIsNot,
                    TargetAgency_Building_NotCompleted,
                    DiplomaticStatus_Is,
                    DiplomaticStatus_IsNot,
                    Filter_ScienceIncomes_Owner,
                    Filter_ScienceIncomes_Context,
                    Filter_ScienceIncomes_TurnsRemainingGreaterThan,
                    Filter_ScienceIncomes_TurnsRemainingLessThan,
                    Filter_ScienceIncomes_ValueGreaterThan,
                    Filter_ScienceIncomes_ValueLessThan,
                    Filter_ScienceIncomes_PickXRandom,
                    Filter_Mission_HasFilteredScienceIncome,
                    Filter_Mission_StateOrState,
                    Filter_Mission_Payload_IsConstructing,
                    Filter_Mission_Payload_IsConstructed,
                    Filter_Mission_Payload_IsConstructingOrConstructed,
                    Filter_Mission_Vehicle_IsConstructing,
                    Filter_Mission_Vehicle_IsConstructed,
                    Filter_Mission_Vehicle_IsConstructingOrConstructed,
                    TargetAgency_HasOriginalName,
                    TargetAgency_HasOriginalFlag,
                    TargetAgency_HasCustomName,
                    TargetAgency_HasCustomFlag,
                    Turn_AfterFallOfSovietUnion,
                    Filter_Mission_IsNotMilestone,
                    Filter_Mission_MilestoneRank,
                    Copy_EventTargetAgency2
                }
            }

            /// <summary>
            /// A single outcome applied by an option. type selects the behaviour, intArguments and
            /// strArguments carry its parameters, and probability defaults to 1. target picks which
            /// of the two event targets the effect applies to.
            /// </summary>
            [Serializable]
            public class Effect {
                /// <summary>
                /// Positional like Condition.Type: Unity serialises the type field by this integer
                /// value, so adding members anywhere but the end shifts every stored effect after
                /// the insertion point.
                /// </summary>
                public enum Type {
                    None,
                    Add_Funds,
                    Add_Support,
                    Add_FundsIncome_ForXTurns,
                    Add_FundsIncome_UntilTurnX,
                    Add_ScienceIncome_ForXTurns,
                    Add_ScienceIncome_UntilTurnX,
                    CompleteResearch_Current,
                    CompleteResearch_ByID,
                    DiplomaticRating_Target_Set,
                    DiplomaticRating_Target_Improve,
                    DiplomaticRating_Target_Worsen,
                    DiplomaticRating_All_Set,
                    DiplomaticRating_All_Improve,
                    DiplomaticRating_All_Worsen,
                    Legacy_GovernmentStatus_Target_Set,
                    Legacy_GovernmentStatus_Target_Improve,
                    Legacy_GovernmentStatus_Target_Worsen,
                    Legacy_DiplomaticIntel_Research,
                    Legacy_DiplomaticIntel_Launch,
                    Legacy_Vehicle_OfferToBuy,
                    Legacy_Vehicle_Damage,
                    Filtered_Crew_Fire,
                    Filtered_Crew_ChangeStat,
                    Filtered_Crew_Hire,
                    CrewPool_AddXRandom,
                    CrewPool_RemoveXRandom,
                    CrewPool_LimitToRange,
                    Legacy_CrewPool_Unused1,
                    Legacy_ContractorPool_AddRandom,
                    Legacy_ContractorPool_RemoveRandom,
                    MemorySwitch_Global_SetOn,
                    MemorySwitch_Global_SetOff,
                    MemorySwitch_Global_Toggle,
                    MemorySwitch_Agency_SetOn,
                    MemorySwitch_Agency_SetOff,
                    MemorySwitch_Agency_Toggle,
                    MemoryValue_Global_Set,
                    MemoryValue_Global_Add,
                    MemoryValue_Agency_Set,
                    MemoryValue_Agency_Add,
                    Filtered_Buildings_AdvanceConstructionXTurns,
                    Filtered_Any_AddFundsPerMatch,
                    Filtered_Any_AddSupportPerMatch,
                    AI_TryCreateBuilding_LEGACY,
                    AI_TryBuildVehicle_LEGACY,
                    AI_RequestMission_TrySchedule_LEGACY,
                    AI_RequestMission_TryGenerate_LEGACY,
                    Add_Science,
                    Add_MarsExpertise,
                    Add_MarsExperience,
                    Filtered_Missions_AddVehicleReliabilityMutator,
                    Filtered_Missions_AddPayloadReliabilityMutator,
                    MemorySwitch_Global_SetOnRandom,
                    CrewPool_Regenerate,
                    Filtered_Mission_AddTurnsScienceIncome,
                    Filtered_Mission_AddValueScienceIncome,
                    MemorySwitch_Global_SetTemporary
                }

                public Type type;
                public float probability = 1f;
                public Target target = Target.Target1;
                public string summaryContext;
                /// <summary>
                /// Both argument arrays start empty rather than null, so an effect with no
                /// arguments returns 0 from GetIntArgument for every index.
                /// </summary>
                public int[] intArguments = { };
                public string[] strArguments = { };

                /// <summary>
                /// Index into intArguments of the one argument that is multiplied by the era
                /// scaler. The default of -1 never equals a valid index, so by default no argument
                /// is scaled.
                /// </summary>
                public int scaledIntArgument = -1;
                /// <summary>
                /// One multiplier per era, starting with index 0. An era index outside these five
                /// entries falls back to 1 in TryGetEraScaler, which leaves the argument unchanged.
                /// </summary>
                public float[] eraScaler = { 1f, 1f, 1f, 1f, 1f };
                public bool determinesSuccess;

                /// <summary>
                /// Reads the raw argument and scales it only when index equals scaledIntArgument.
                /// Example: intArguments {10, 3}, scaledIntArgument 0 and eraScaler[2] = 1.5 give
                /// 15 for (era 2, index 0) and 3 for (era 2, index 1). An out-of-range index gives
                /// 0, and scaling leaves 0 unchanged.
                /// </summary>
                public int GetIntArgument(int era, int index) {
                    var result = TryGetIntArgument(index);

                    if (scaledIntArgument == index) {
                        var scaler = TryGetEraScaler(era);
                        result = (result * scaler).RoundToInt();
                    }

                    return result;
                }

                /// <summary>
                /// Bounds-checked read: a negative index or one past the end returns 0 instead of
                /// throwing.
                /// </summary>
                private int TryGetIntArgument(int index) {
                    if (index >= 0 && index < intArguments.Length) {
                        return intArguments[index];
                    }

                    return 0;
                }

                /// <summary>
                /// Bounds-checked read of the era scaler, returning the neutral factor 1 for any
                /// era index the array doesn't cover.
                /// </summary>
                private float TryGetEraScaler(int index) {
                    if (index >= 0 && index < eraScaler.Length) {
                        return eraScaler[index];
                    }

                    return 1f;
                }

                public override string ToString() {
                    return $"{type}";
                }
            }
        }

        /// <summary>
        /// Relationship between two agencies, held as a single points value. The Status band is
        /// derived from that value and is not stored.
        /// </summary>
        [Serializable]
        public class Diplomacy {
            /// <summary>
            /// Ordered from worst to best. GetStatus casts a boundary position directly to this
            /// enum, so the order of these members must match the order of the rule boundaries.
            /// </summary>
            public enum Status {
                Antagonistic,
                Competing,
                Neutral,
                Friendly,
                Allied
            }

            public Agency agencyA;
            public Agency agencyB;

            /// <summary>
            /// The only serialised copy of the points. It is public, so assigning it directly skips
            /// the clamp that the statusPoints setter applies.
            /// </summary>
            [JsonProperty]
            public int _statusPoints;

            /// <summary>
            /// Reads the last entry of the rules' diplomacyBoundaries on every access, so it
            /// assumes the boundaries are in ascending order. A null or empty array yields 0.
            /// </summary>
            [JsonIgnore] public static int MaxPoints {
                get {
                    var boundaries = instance.rules.diplomacyBoundaries;
                    return boundaries == null || boundaries.Length == 0 ? 0 : boundaries[boundaries.Length - 1];
                }
            }

            /// <summary>
            /// First entry of the same boundaries array, so the lowest value. A null or empty array
            /// yields 0, which makes both limits 0.
            /// </summary>
            [JsonIgnore] public static int MinPoints {
                get {
                    var boundaries = instance.rules.diplomacyBoundaries;
                    return boundaries == null || boundaries.Length == 0 ? 0 : boundaries[0];
                }
            }

            [JsonIgnore]
            public int statusPoints {
                get => _statusPoints;
                // Clamps every assignment into [MinPoints, MaxPoints]. With boundaries {-100, -50,
                // -10, 10, 50, 100}, setting 130 stores 100. If the boundaries are empty, every
                // value is stored as 0.
                set => _statusPoints = Mathf.Clamp(value, MinPoints, MaxPoints);
            }

            [JsonIgnore]
            public Status status {
                get => GetStatus(_statusPoints);
            }

            /// <summary>
            /// Walks the boundaries from index 1 and returns the band of the first upper bound that
            /// points does not exceed. Example: boundaries {-100, -50, -10, 10, 50, 100} and points
            /// 0 fail at -50 and -10 but pass at 10 (i = 3), giving Status 2, Neutral. Points at or
            /// below -50, including anything under the minimum, give Antagonistic.
            /// </summary>
            public static Status GetStatus(int points) {
                for (var i = 1; i < instance.rules.diplomacyBoundaries.Length; i++) {
                    if (points <= instance.rules.diplomacyBoundaries[i]) {
                        return (Status)(i - 1);
                    }
                }

                // Reached when points exceed every boundary, or when the array has fewer than two
                // entries and the loop never runs.
                return Status.Allied;
            }

            public override string ToString() {
                return $"DIPLOMACY BETWEEN {agencyA} AND {agencyB} ({statusPoints})";
            }
        }

        /// <summary>
        /// Tuning values for an agency's AI and traits. Each multiplier defaults to 1, and each
        /// research chance defaults to 1.
        /// </summary>
        [Serializable]
        public class AgencyBehaviour {
            [Serializable]
            public struct AIMissionTrainingWeighting {
                public MissionTraining.EType type;
                public int weight;
            }

            [Serializable]
            public class AIPath {
                public string[] targets;
            }

            [Space] public float reliabilityMultiplier = 1f;
            public float buildCostMultiplier = 1f;
            public float buildTimeMultiplier = 1f;
            public float vehicleCapacityMultiplier = 1f;

            [Space] public float scienceRewardMultiplier = 1f;
            public float fundsRewardMultiplier = 1f;
            public float prRewardMultiplier = 1f;
            public float nextFundingTierRewardValue;

            [Space]
            public AIMissionTrainingWeighting[] missionTrainingWeightings;

            [Space] 
            public bool considerSuboptimalLaunch;
            public int minLaunchWindowRange;
            /// <summary>
            /// Data saved under the old name launchWindowRange still loads into this field.
            /// </summary>
            [FormerlySerializedAs("launchWindowRange")]
            public int maxLaunchWindowRange;

            /// <summary>
            /// The Range attribute only limits the inspector slider to 0–100. Values assigned from
            /// code or loaded from data are not clamped.
            /// </summary>
            [Space] 
            [Range(0, 100)]
            public int marsReadinessTargetPercentage;
            public int marsReadinessTargetFluctuation;

            [Space]
            public float missionResearchChance = 1f;

            public float buildingResearchChance = 1f;
            public float vehicleResearchChance = 1;

            [Space] public AIPath[] milestoneTargets;

            /// <summary>
            /// Keeps all field initialisers, so multipliers start at 1 and the arrays start as
            /// null.
            /// </summary>
            public AgencyBehaviour() {
            }

            /// <summary>
            /// Copies only the multipliers, nextFundingTierRewardValue, considerSuboptimalLaunch
            /// and maxLaunchWindowRange from the source. Every other field keeps its initialiser,
            /// for example minLaunchWindowRange stays 0 and milestoneTargets stays null.
            /// </summary>
            public AgencyBehaviour(AgencyBehaviour behaviour) {
                // Generic trait modifiers
                reliabilityMultiplier = behaviour.reliabilityMultiplier;
                buildCostMultiplier = behaviour.buildCostMultiplier;
                buildTimeMultiplier = behaviour.buildTimeMultiplier;
                vehicleCapacityMultiplier = behaviour.vehicleCapacityMultiplier;
                scienceRewardMultiplier = behaviour.scienceRewardMultiplier;
                fundsRewardMultiplier = behaviour.fundsRewardMultiplier;
                prRewardMultiplier = behaviour.prRewardMultiplier;
                nextFundingTierRewardValue = behaviour.nextFundingTierRewardValue;
                considerSuboptimalLaunch = behaviour.considerSuboptimalLaunch;
                maxLaunchWindowRange = behaviour.maxLaunchWindowRange;
            }
        }

        public class AIData {
            public string research;
            public List<List<string>> vehicleDesigns;
            public List<List<string>> buildings;
        }

        /// <summary>
        /// A trait definition identified by id. Equality and hashing use only id, so two traits
        /// with the same id but different values count as equal in sets and dictionaries.
        /// </summary>
        [Serializable]
        public struct AgencyTrait : IEquatable<AgencyTrait> {
            public enum EAgencyTrait {
                None,
                PublicSupportForMilestones,
                PublicSupportLostForFailedMissions,
                VehicleLaunchRating,
                VehicleBuildTime,
                VehicleBuildCost,
                PayloadReliability,
                AstronautHireAndUpkeepCost,
                RewardsForJointMissions,
                VehiclePartLevel,
                LaunchInvalidToSubOptimal,
                JointMissionSpawnRate,
                DiplomaticScienceBonus,
                MissionSlots,
                BuildingConstructionTime,
                BuildingConstructionCostAndUpkeep,
                BuildingResearchScience,
                BuildingResearchLabExpansions,
                BuildingScienceAdjacencyBonus,
                AstronautRecruitmentPool,
                MilestoneScienceBonus,
                LucrativeRewards,
                NoSupportPenaltyForFailedMissions,
                PayloadBuildTime,
                PayloadBuildCost,
                MoreContractors,
                MissionsResearchCosts,
                VehicleResearchCosts,
                BaseResearchCosts,
                StartingFunds,
                PositiveMissionEventChance,
                InnerPlanetScienceBonus,
                OuterPlanetScienceBonus,
                CrewedMissionScienceBonus,
                BuildingMoveCost,
                FailedLaunchScienceReward,
                RestartMissionTask,
                OnlyMilestoneFirstRankSupport,
                DiplomaticStartingValues
            }


            public string id;
            public EAgencyTrait trait;
            public float value;
            public bool isNegative;
            public bool isPercentageMultiplier;
            public int pointsCost;

            /// <summary>
            /// Looks the trait up by id in the static instance's agencyTraits. Because AgencyTrait
            /// is a struct, a miss returns default(AgencyTrait): id is null, trait is None and
            /// value is 0, not null.
            /// </summary>
            public static AgencyTrait Get(string id) {
                return instance.agencyTraits.FirstOrDefault(x => x.id == id);
            }

            /// <summary>
            /// Builds the title key by suffix, for example id "Engineers" gives "Engineers_Title".
            /// The static form lets callers get the key without holding a trait.
            /// </summary>
            public static string GetLocalisationTitleTag(string id) {
                return id + "_Title";
            }

            public EPolarity ModifierPolarity =>
                isNegative ? EPolarity.Negative : EPolarity.Positive;

            public string LocalisationTitleTag => GetLocalisationTitleTag(id);

            public string LocalisationDescriptionTag => id + "_Description";

            /// <summary>
            /// Key built from the enum member name, so trait MissionSlots gives
            /// "AgencyTrait_MissionSlots". Renaming an enum member changes this key.
            /// </summary>
            public string LocalisationEffectTag => $"AgencyTrait_{trait}";

            /// <summary>
            /// Signed display text. Percentage traits are multiplied by 100 first: 0.15 gives
            /// "+15", -2 without the percentage flag gives "-2", and 0 gives "0" with no sign.
            /// Mathf.RoundToInt rounds exact halves to the nearest even number.
            /// </summary>
            public string ValueLocalised {
                get {
                    var val = Mathf.RoundToInt(value * (isPercentageMultiplier ? 100 : 1));
                    return val > 0 ? "+" + val : "" + val;
                }
            }

            public override bool Equals(object obj) {
                return obj is AgencyTrait trait && Equals(trait);
            }

            /// <summary>
            /// Compares id only, which matches GetHashCode so that equal traits hash the same.
            /// </summary>
            public bool Equals(AgencyTrait other) {
                return other.id == id;
            }

            /// <summary>
            /// Hash derived solely from id, consistent with Equals. The constant part is the same
            /// for every trait.
            /// </summary>
            public override int GetHashCode() {
                unchecked {
                    return 17 * 23 +
                           id.GetHashCode();
                }
            }
        }

        /// <summary>
        /// Grid of cells with the buildings and blockers placed on it. The three public lists are
        /// the data, and the private dictionaries are per-cell indexes rebuilt from those lists.
        /// </summary>
        [Serializable]
        [JsonObject]
        public class BaseLayout {
            public List<Building> buildings = new List<Building>();
            public List<Blocker> blockers = new List<Blocker>();
            public List<BaseGridData> cells = new List<BaseGridData>();
            public Environment environment;
            /// <summary>
            /// The index dictionaries are private, so Newtonsoft's default opt-out rules do not
            /// serialise them. They are filled by Refresh, keyed by cell coordinate.
            /// </summary>
            private Dictionary<IntVector2, BaseGridData> cellLookup = new Dictionary<IntVector2, BaseGridData>();

            private Dictionary<IntVector2, Building> buildingLookup =
                new Dictionary<IntVector2, Building>();

            private Dictionary<IntVector2, Blocker> blockerLookup =
                new Dictionary<IntVector2, Blocker>();

            private HashSet<IntVector2> availableLand;
            /// <summary>
            /// Tracks whether Refresh has run yet. Once true, later list changes are not picked up
            /// automatically, and Refresh must be called explicitly.
            /// </summary>
            private bool isInitalised;

            /// <summary>
            /// A copy of the layout, useful for making previews without changing the original.
            /// </summary>
            public BaseLayout Copy(bool deepCopy = true) {
                // With deepCopy the cells, blockers and buildings are copied item by item, and
                // each building keeps its guid. Without it, only the lists are new and the items
                // are shared. environment is always shared. The copy starts uninitialised, so its
                // first query builds its own indexes.
                var copy = new BaseLayout {
                    environment = environment,
                    cells = new List<BaseGridData>(deepCopy ? cells.Select(x => x.Copy()) : cells),
                    blockers = new List<Blocker>(deepCopy ? blockers.Select(x => x.Copy()) : blockers),
                    buildings = new List<Building>(deepCopy ? buildings.Select(x => x.Copy()) : buildings)
                };

                return copy;
            }

            /// <summary>
            /// Needs to be called if any of the lists are modified (buildings, blockers, cells)
            /// </summary>
            public void Refresh() {
                // Clears first so that items removed from the lists don't linger in the indexes.
                cellLookup.Clear();
                buildingLookup.Clear();
                blockerLookup.Clear();

                // A duplicate coordinate in cells keeps the later entry.
                foreach (var base_grid_data in cells) {
                    cellLookup[base_grid_data.coordinates] = base_grid_data;
                }

                // Maps every cell a building covers at its current position and rotation. Where
                // buildings overlap, the later building in the list owns the cell.
                foreach (var building in buildings) {
                    foreach (var cell in building.Cells) {
                        buildingLookup[cell] = building;
                    }
                }

                // Inactive blockers are indexed too. Callers check isActive when they read the
                // blocker index.
                foreach (var blocker in blockers) {
                    foreach (var cell in blocker.Cells) {
                        blockerLookup[cell] = blocker;
                    }
                }
            }

            /// <summary>
            /// <para>Check if a new or existing building can be placed on this base at
            /// its current position and rotation</para>
            /// I.e. IsValidOrientation
            /// </summary>
            /// <returns>true if cells exist in the layout and they are unoccupied</returns>
            public bool IsBuildingValid(Building building, bool ignoreBlockerObjects = false,
                bool ignoreBuildingObjects = false) {
                // The first query builds the indexes once. After that, list edits need an explicit
                // Refresh.
                if (!isInitalised) {
                    isInitalised = true;
                    Refresh();
                }

                // Fails on the first covered cell that is outside the grid, holds a different
                // building, or holds an active blocker. Buildings are compared by reference, so a
                // building that is already placed does not block itself. A copy made with Copy is
                // a different object and would block. A building with no cells passes.
                foreach (var cell in building.Cells) {
                    // Layout doesn't have this cell
                    if (!cellLookup.ContainsKey(cell)) {
                        return false;
                    }

                    // Another building is placed in this cell
                    if (!ignoreBuildingObjects && buildingLookup.TryGetValue(cell, out var placedBuilding) &&
                        building != placedBuilding) {
                        return false;
                    }

                    // A blocker is placed in this cell
                    if (!ignoreBlockerObjects && blockerLookup.TryGetValue(cell, out var placedBlocker) &&
                        placedBlocker.isActive) {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Enumerates all cells that do not contain buildings or blockers
            /// </summary>
            public IEnumerable<IntVector2> GetAvailableLand() {
                // This is an iterator, so the lazy Refresh and the scan run when the result is
                // enumerated, not when the method is called. Cells come back in list order, and a
                // duplicate coordinate in cells is yielded twice.
                if (!isInitalised) {
                    isInitalised = true;
                    Refresh();
                }

                foreach (var base_grid_data in cells) {
                    var cell = base_grid_data.coordinates;

                    Building building = null;
                    Blocker blocker = null;

                    var building_empty = !buildingLookup.TryGetValue(cell, out building);
                    // A cell covered by an inactive blocker counts as free.
                    var blocker_active = blockerLookup.TryGetValue(cell, out blocker) && blocker.isActive;

                    // Has no building and no blocker
                    if (building_empty && !blocker_active) {
                        yield return cell;
                    }
                }
            }

            /// <summary>
            /// Only the public lists and environment are written, so a layout loaded with FromJson
            /// rebuilds its indexes on its first query.
            /// </summary>
            public string ToJson() => JSON.Serialize(this);

            public static BaseLayout FromJson(string json) => JSON.Deserialize<BaseLayout>(json);
        }

        /// <summary>
        /// An obstacle on the base grid. Its covered cells come from its shape at the stored
        /// position and rotation.
        /// </summary>
        [Serializable]
        public class Blocker : IBaseData {
            public enum ECostCategory {
                None,
                CategoryA,
                CategoryB,
                CategoryC,
                CategoryD,
                CategoryE,
                CategoryF,
                CategoryG,
                CategoryH,
                CategoryI,
                CategoryJ,
                CategoryK,
                CategoryL,
                CategoryM,
                CategoryN,
                CategoryO,
                CategoryP,
                CategoryQ,
                CategoryR,
                CategoryS,
                CategoryT,
                CategoryU,
                CategoryV,
                CategoryW,
                CategoryX,
                CategoryY,
                CategoryZ
            }

            public string blockerId;
            public IntVector2 position;
            public int rotation;

            public ECostCategory costCategory;
            public bool useCustomCost;
            /// <summary>
            /// customCost is only meant to apply when useCustomCost is set. The attribute only
            /// affects how it is edited in the inspector.
            /// </summary>
            [EnableIf(nameof(useCustomCost))]
            public int customCost;

            public Shape shape;

            // Usually used to deactivate blockers when they are replaced by a building or config state
            public bool isActive = true;

            /// <summary>
            /// Recomputed on every access from shape, position and rotation, so moving or rotating
            /// a blocker changes its cells immediately. The layout indexes still need a Refresh to
            /// catch up.
            /// </summary>
            [JsonIgnore]
            public IEnumerable<IntVector2> Cells => shape.CellsOriented(position, rotation);

            /// <summary>
            /// Copies every field, but the new blocker shares the same shape object as the source.
            /// </summary>
            public Blocker Copy() => new Blocker {
                blockerId = blockerId,
                position = position,
                rotation = rotation,
                isActive = isActive,
                costCategory = costCategory,
                useCustomCost = useCustomCost,
                customCost = customCost,
                shape = shape
            };
        }

        [Serializable]
        public class Environment : IBaseData {
            public string id;
            public Vector3 position;
            public Vector3 rotation;
        }

        /// <summary>
        /// One usable cell of the base grid. BaseLayout treats any coordinate missing from its
        /// cells as outside the layout.
        /// </summary>
        [Serializable]
        public class BaseGridData : IBaseData {
            public IntVector2 coordinates;
            public BaseGridData Copy() => new BaseGridData {
                coordinates = coordinates
            };
        }

        /// <summary>
        /// A placed building instance: a blueprint id plus position, rotation and construction
        /// progress. The cached Blueprint object is rebuilt on demand.
        /// </summary>
        [Serializable]
        public class Building : IBaseData {
            public class AdjacencyLink : IBaseData {
                public Building a;
                public Building b;
                public Blueprint.AdjacencyBonus bonus;

                public IntVector2 cellPosition;
            }

            [SerializeField] public string blueprintId;
            /// <summary>
            /// Every new Building gets a fresh guid in its constructor. Deserialisation and Copy
            /// then overwrite it with the stored value.
            /// </summary>
            [HideInInspector] public string guid;
            public IntVector2 position;
            public int rotation;
            public int age;
            public int buildTime;

            [JsonIgnore]
            private Blueprint blueprint;

            /// <summary>
            /// Thin wrapper over TryGetAdjacencyLink that returns only the bonus. On failure the
            /// bonus is null.
            /// </summary>
            public static bool TryGetAdjacencyBonus(Building a, Building b, out Blueprint.AdjacencyBonus adjacencyBonus, bool checkAdjacency = false) {
                if (TryGetAdjacencyLink(a, b, out var result, checkAdjacency)) {
                    adjacencyBonus = result.bonus;
                    return true;
                }

                adjacencyBonus = null;
                return false;
            }

            /// <summary>
            /// Looks for a blueprint adjacency bonus between a and b. a's blueprint bonuses are
            /// checked before b's, so argument order decides which bonus wins when both blueprints
            /// name each other. A new link is allocated even when the method returns false.
            /// </summary>
            public static bool TryGetAdjacencyLink(Building a, Building b, out AdjacencyLink adjacencyLink, bool checkAdjacency = false) {
                adjacencyLink = new AdjacencyLink();

                // Can't be identical, and must be adjacent
                if (a == b || checkAdjacency && !Adjacent(a, b)) {
                    return false;
                }

                adjacencyLink.a = a;
                adjacencyLink.b = b;
                
                for (var i = 0; i < a.Blueprint.adjacencyBonuses.Length; i++) {
                    var adjacency_bonus = a.Blueprint.adjacencyBonuses[i];

                    // Matches on blueprint id, so any two buildings of these blueprint types
                    // qualify, wherever they stand.
                    if (adjacency_bonus.buildingID == b.Blueprint.id) {
                        adjacencyLink.bonus = adjacency_bonus;
                        return true;
                    }
                }

                for (var i = 0; i < b.Blueprint.adjacencyBonuses.Length; i++) {
                    var adjacency_bonus = b.Blueprint.adjacencyBonuses[i];
                    if (adjacency_bonus.buildingID == a.Blueprint.id) {
                        adjacencyLink.bonus = adjacency_bonus;
                        return true;
                    }
                }

                return false;
            }


            /// <summary>
            /// True when the two buildings' oriented shapes overlap. A building never intersects
            /// itself.
            /// </summary>
            public static bool Intersects(Building a, Building b) {
                return a != b &&
                       Shape.Intersects(a.Blueprint.shape, a.position, a.rotation, b.Blueprint.shape, b.position,
                           b.rotation);
            }

            /// <summary>
            /// Tests a's footprint against b's adjacent shape, so the check is directional:
            /// Adjacent(a, b) can differ from Adjacent(b, a) when the blueprints' adjacent shapes
            /// differ.
            /// </summary>
            public static bool Adjacent(Building a, Building b) {
                return a != b && Shape.Intersects(a.Blueprint.shape, a.position, a.rotation, b.Blueprint.adjacent,
                    b.position, b.rotation);
            }

            public Building() {
                guid = Guid.NewGuid().ToString();
            }

            /// <summary>
            /// Keeps the same guid, so the copy and the source identify the same building. The
            /// blueprint cache is left empty and is resolved again from blueprintId on first
            /// access.
            /// </summary>
            public Building Copy() => new Building() {
                guid = guid,
                blueprintId = blueprintId,
                position = position,
                rotation = rotation,
                age = age,
                buildTime = buildTime
            };


            // Properties ================================================================ //

            public Blueprint Blueprint {
                // Looks the blueprint up by id in the static instance on first use, or when the
                // cached one has no shape. It returns null if no blueprint has this id.
                get {
                    // The blueprint field is not serialised so after deserialisation this will be null
                    if (blueprint == null || blueprint.shape == null) {
                        blueprint = instance.blueprints.FirstOrDefault(x => x.id == blueprintId);
                    }

                    return blueprint;
                }

                // Keeps blueprintId in step with the cached object. Assigning null clears both.
                set {
                    blueprint = value;
                    blueprintId = value != null ? value.id : null;
                }
            }


            [JsonIgnore]
            public bool IsComplete {
                // A buildTime of 0 means the building is complete as soon as it is created.
                get => age >= buildTime;
            }


            [JsonIgnore]
            public int ConstructionTimeRemaining {
                // Not clamped: age 7 with buildTime 5 gives -2, so callers treat values of 0 or
                // less as finished.
                get => buildTime - age;
            }


            [JsonIgnore]
            public IEnumerable<IntVector2> Cells {
                // Derived through the Blueprint property each time, so the cells follow the
                // current position and rotation.
                get => Blueprint.shape.CellsOriented(position, rotation);
            }


            [JsonIgnore]
            public IEnumerable<IntVector2> AdjacentCells {
                get => Blueprint.adjacent.CellsOriented(position, rotation);
            }


            [JsonIgnore]
            public IntVector2 Size {
                get => Blueprint.shape.SizeOriented(position, rotation);
            }


            [JsonIgnore]
            public IntVector2 Center {
                get => Cells.Average();
            }

            /// <summary>
            /// Falls back to the default object text when the Localisation singleton or the
            /// blueprint is unavailable. Otherwise it shows the localised "Name_" + blueprint id,
            /// plus position and rotation.
            /// </summary>
            public override string ToString() {
                return ScriptableObjectSingleton<Localisation>.instance != null && Blueprint != null
                    ? $"BUILDING {ScriptableObjectSingleton<Localisation>.instance.Localise("Name_" + Blueprint.id)} AT {position} (ROTATION {rotation})"
                    : base.ToString();
            }
        }

        public partial class Blueprint {
            /// <summary>
            /// Static definition shared by every building of this type. shape is the footprint, and
            /// adjacent is the area that Building.Adjacent tests other footprints against.
            /// </summary>
            public string id;
            public Shape shape;
            public Group category;

            public int buildCost;
            public int upkeepCost;
            public int buildTime;

            public int initialBuildLimit;
            public bool isCritical;

            public Effect effect;
            public Shape adjacent;

            /// <summary>
            /// Shows the localised "Name_" + id followed by the raw id in parentheses.
            /// </summary>
            public override string ToString() {
                return $"{ScriptableObjectSingleton<Localisation>.instance.Localise("Name_" + id)} ({id})";
            }
        }
    }
}
