/*
 * Holds the static description of a mission and the per-offer state built from it, and adds
 * dependency and adjacency data to Blueprint. A MissionTemplate carries phases, payload and reward
 * settings and weighted variation groups; GenerateVariationData rolls one value per task into each
 * group, plus random reward and requirement fluctuations, into a VariationData. A
 * MissionTemplateInstance references a shared template, stores that VariationData and, through
 * SetVariationData, scales each phase reward by the rolled reward fluctuation. RequestMissionData
 * ties an instance to a request context and type. Default payload lookups go through
 * GetDefaultPayloadsIds, which switches to readiness thresholds only for the final Mars mission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Common.Utilities;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;

namespace Valrovel
{
    public partial class Data
    {
        public partial class Blueprint
        {
            /// <summary>
            /// None is the first member, so an unset Group field holds None.
            /// </summary>
            public enum Group
            {
                None,
                Mission,
                Research,
                Utility,
                PR,
                Engineering,
                Training,
            }

            public class AdjacencyBonus
            {
                public string        buildingID;
                public Data.Effect   effect;

                public override string ToString() { return $"{buildingID} {effect}"; }
            }

            /// <summary>
            /// These four collections start empty instead of null when a blueprint is constructed,
            /// so code building one can iterate them without null checks.
            /// </summary>
            public AdjacencyBonus[]                     adjacencyBonuses            = new AdjacencyBonus[0];
            public string[]                             dependencies                = new string[0];
            public HashSet<Agency.Type>                 agencyTypeDependencies      = new HashSet<Agency.Type>();
            public Dictionary<string, int>              limitDependencies           = new Dictionary<string, int>();
        }
        
        /// <summary>
        /// Identifies one request-mission offer by template instance, context and type. Two notions
        /// of sameness exist: Matches compares stable keys, while Equals compares the context and
        /// type objects themselves.
        /// </summary>
        public struct RequestMissionData : IEquatable<RequestMissionData>
        {
            public MissionTemplateInstance                  templateInstance;
            public MissionTemplate.RequestMissionContext    requestMissionContext;
            public MissionTemplate.RequestMissionType       requestMissionType;

            /// <summary>
            /// GetStatsId checks this before reading the context and type, but GetHashCode reads
            /// through all three without checking, so it needs this to hold.
            /// </summary>
            public bool  IsValid => (templateInstance != null && requestMissionType != null && requestMissionContext != null);

            /// <summary>
            /// Two null instances count as the same template; otherwise template ids must be equal.
            /// Contexts are matched by localisationReference and types by their EType, so
            /// separately loaded copies of the same context and type still match.
            /// </summary>
            public bool  Matches(RequestMissionData other)
            {
                if ((other.templateInstance == null && templateInstance == null) ||
                    (other.templateInstance != null && templateInstance != null && other.templateInstance.template.id == templateInstance.template.id))
                {
                    if (MissionTemplate.RequestMissionContext.Match(other.requestMissionContext, requestMissionContext))
                    {
                        return MissionTemplate.RequestMissionType.Match(other.requestMissionType, requestMissionType);
                    }
                }

                return false;
            }
            
            /// <summary>
            /// Anything that is not a RequestMissionData, including null, is never equal.
            /// </summary>
            public override bool Equals(object obj) { return obj is RequestMissionData && Equals((RequestMissionData)obj); }

            /// <summary>
            /// Templates are compared by id as in Matches, but context and type use ==, which
            /// compares references because neither class declares an == operator. A
            /// RequestMissionType made with Copy therefore makes two values unequal here while
            /// Matches still returns true.
            /// </summary>
            public bool Equals(RequestMissionData other)
            {
                if ((other.templateInstance == null && templateInstance == null) ||
                    (other.templateInstance != null && templateInstance != null && other.templateInstance.template.id == templateInstance.template.id))
                {
                    if (other.requestMissionType == requestMissionType &&
                        other.requestMissionContext == requestMissionContext)
                    {
                        return true;
                    }
                }
                
                return false;
            }

            public override int GetHashCode()
            {
                // Mixes the template id, the context's localisationReference and the type's EType.
                // Values equal under Equals share the same template id and the very same context
                // and type objects, so they always get the same hash.
                int hashCode = 17*23;
                
                hashCode = hashCode * 23 + templateInstance.template.id.GetHashCode();
                hashCode = hashCode * 23 + requestMissionContext.localisationReference.GetHashCode();
                hashCode = hashCode * 23 + requestMissionType.type.GetHashCode();
                
                return hashCode;
            }
        }
        
        /// <summary>
        /// One offered or running mission built on a shared template, which is referenced, not
        /// copied. Per-instance data such as the rolled variation, the scaled phase rewards and any
        /// joint partner live here.
        /// </summary>
        [Serializable]
        public class MissionTemplateInstance
        {
            /// <summary>
            /// Leaves template null; it must be assigned before SetVariationData, GetStatsId or
            /// isJointMission, which all read through it.
            /// </summary>
            public MissionTemplateInstance()
            {
            }
            
            public MissionTemplateInstance(MissionTemplate t)
            {
                template = t;
            }

            public MissionTemplate  template;
            public int              turnAdded;
            public int              lifespan = -1;
            public string           vehicleUpgradeRewardId;
            public bool             isRequestMission;
            public MissionTemplate.VariationData             variationData;
            public MissionTemplate.MissionReward[]           phaseRewards;
            public MissionTemplate.JointMission              jointMission;

            /// <summary>
            /// A null id and an empty id both mean there is no upgrade reward.
            /// </summary>
            public bool HasVehicleUpgradeReward => !string.IsNullOrEmpty(vehicleUpgradeRewardId);

            /// <summary>
            /// Rebuilds phaseRewards with one entry per template phase, each being that phase's
            /// reward times rewardFluctuation through MissionReward's operator*, which rounds every
            /// field with MathUtility.RoundToInt. For a phase worth 1000 funds and 4 science for 2
            /// turns, a fluctuation of 1.5 stores 1500 funds and 6 science for 3 turns. The
            /// template's own phase rewards are untouched because MissionReward is a struct and the
            /// operator works on its copy.
            /// </summary>
            public void SetVariationData(MissionTemplate.VariationData variationData)
            {
                // Allocated before the loop so the array length always equals the phase count,
                // replacing anything an earlier call stored.
                this.phaseRewards = new MissionTemplate.MissionReward[this.template.phases.Length];
                this.variationData = variationData;
                for(int i = 0; i < this.template.phases.Length; i++)
                {
                    var phase = this.template.phases[i];
                    this.phaseRewards[i] = phase.rewards * this.variationData.rewardFluctuation;
                }
            }

            /// <summary>
            /// Builds a key by appending to the template id: the context reference and type for a
            /// valid request mission, then a joint suffix naming the friendly agency type. With
            /// template id A, context reference B, type Lucrative and no joint partner, the result
            /// is AB Lucrative, since the context text follows the id directly.
            /// </summary>
            public string GetStatsId(RequestMissionData requestMissionData)
            {
                string id = this.template.id;

                if (this.isRequestMission && requestMissionData.IsValid)
                {
                    id += $"{requestMissionData.requestMissionContext.localisationReference} {requestMissionData.requestMissionType.type}";
                }

                if (this.isJointMission)
                {
                    id += $"_Joint_{this.jointMission.friendlyAgency.type}";
                }

                return id;
            }

            /// <summary>
            /// A joint partner counts only if the template allows joint missions and both
            /// jointMission and its friendlyAgency are set. JsonIgnore keeps this computed value
            /// out of the JSON.
            /// </summary>
            [JsonIgnore] public bool isJointMission => this.template.allowJointMissions && this.jointMission != null && this.jointMission.friendlyAgency != null;

        }
        
        [Serializable]
        public partial class MissionTemplate
        {
            /// <summary>
            /// Serves as the identity key: RequestMissionData compares it, GetStatsId starts from
            /// it, ToString returns it, and the two constants below are compared with it ignoring
            /// case.
            /// </summary>
            public string               id;
            public int                  missionOrder;
            public PlanetaryBody        planetaryBody;
            public Distance             distance;
            public PlanetaryBody        originBody                       = PlanetaryBody.Earth;
            /// <summary>
            /// Zero or below makes IsCrewed false; the default of -1 falls in that range.
            /// </summary>
            public int                  minCrew                          =  -1;
            [Space]
            public int                  suggestedUpperCapacityTolerance  = 10000;
            public int                  suggestedBoosterCapacityTolerance= 10000;
            /// <summary>
            /// Any negative value, the default included, makes GetSuggestedPartLimit return
            /// int.MaxValue.
            /// </summary>
            public int                  suggestedPartLimit               = -1;

            [Header("Request Missions")]
            public int                          requestWeighting;
            public RequestMissionContext[]      requestMissionContexts;
            public RequestMissionType[]         requestMissionTypes;

            [Header("Requirements")]
            [Popup("GetResearchIDs"), Obsolete] public string[]  researchDependencies;
            [Popup("GetInstallationIDs", null, true)]            public string[]  requiredInstallations;
            [Tooltip("Bonus requirements are multiplied by this value to get the basic requirements. Should probably be 0.5")]
            public float           requirementModifier = 0.5f;

            [Header("Payloads")]
            [Popup("GetPayloadIDs", order = 1)] public string[]  defaultPayloads;
            [Header("Payloads")]
            public PayloadThresholdGroup                         marsMissionDefaultPayloads;
            public Payload.LocalisationOverride[]                payloadLocalisationOverrides;

            [Header("Rewards & Penalties")]
            [Popup("GetMilestoneIDs")] public string   primaryMilestone;
            /// <summary>
            /// FormerlySerializedAs lets Unity load data saved under the old name missionReward
            /// into this field. GetTotalMissionRewards and GetPhaseMissionRewards return it when
            /// there are no phases or the phase index is out of range.
            /// </summary>
            [FormerlySerializedAs("missionReward")]
            public MissionReward       fallbackRewards;
            public MissionPenalty      missionPenalty;

            [Header("Mars Missions")]
            public bool     isMarsPreparationMission;
            public bool     isMarsRequiredMission;
            [Header("Installations")]
            public string   installationId;
            public bool     crewRemainOnStation;
            
            [Header("Joint Missions")]
            public bool allowJointMissions  = true;
            
            /// <summary>
            /// Range only limits editing in the inspector to 0 to 1; values set in code or loaded
            /// from JSON are not clamped by it.
            /// </summary>
            [Range(0, 1)]
            public float jointMissionPaymentPercentage = 0.5f;

            /// <summary>
            /// Created at construction so a new template never starts with a null experience
            /// object.
            /// </summary>
            public MarsReadiness.Experience marsReadinessExperience = new MarsReadiness.Experience();

            [Space]
            public Phase[]      phases;
            
            /// <summary>
            /// NonSerialized and private, so it is neither saved nor carried over by Copy;
            /// GenerateTaskIndices skips its work only while this is true.
            /// </summary>
            [NonSerialized] bool indicesGenerated;
            public int[]        suggestedPartEras;

            /// <summary>
            /// Flattens every phase's tasks in phase order, the same order GenerateTaskIndices
            /// numbers them, so requirementValues[i] and ruleValues[i] belong to the task with
            /// index i. Each task's two groups roll with Refresh for the given era and type. One
            /// reward fluctuation is drawn for the whole mission and one requirement fluctuation
            /// per requirement across all tasks, in the same flattened order. Needs
            /// Data.instance.rules loaded, and logs every call.
            /// </summary>
            public VariationData GenerateVariationData(int era, RequestMissionType.EType requestMissionType)
            {
                // tasks is a lazy query, so each Select below walks the phases again; the order
                // stays the same as long as phases is not changed while this runs.
                var tasks = this.phases.SelectMany(p => p.tasks);
                Debug.Log("GENERATING A VARIATION: " + era + " type: " + requestMissionType);
                return new VariationData
                { 
                    requestMissionType = requestMissionType,
                    era = era,
                    requirementValues  = tasks.Select(t => t.requirementVariations.Refresh(era, requestMissionType)).ToArray(),
                    ruleValues         = tasks.Select(t => t.missionRulesVariations.Refresh(era, requestMissionType)).ToArray(),
                    rewardFluctuation  = UnityEngine.Random.Range(
                        Data.instance.rules.requestMissionRewardFluctuationMin, 
                        Data.instance.rules.requestMissionRewardFluctuationMax),

                    requirementFluctuations = tasks
                        .SelectMany(t => t.requirements)
                        .Select(r => UnityEngine.Random.Range(
                            Data.instance.rules.requestMissionRequirementsFluctuationMin,
                            Data.instance.rules.requestMissionRequirementsFluctuationMax))
                        .ToArray()
                };
            }
            
            [Serializable]
            public partial struct MissionReward
            {
                /// <summary>
                /// Kept only so older data still loads; PrimaryMilestoneLegacy on the template
                /// reads it from fallbackRewards.
                /// </summary>
                [Obsolete, HideInInspector, Popup("GetMilestoneIDs")]
                public  string          primaryMilestone;
                
                [Tooltip("The amount of science awarded per turn")]
                public  int             science;
                [Tooltip("The amount of turns the science is rewarded for")]
                public  int             scienceTurns;
                public  int             funds;
                public  int             lucrativeFunds;
                public  int             pr;
                public  int             diplomacy;

                /// <summary>
                /// Supplies the choice list that the Popup attribute on primaryMilestone names.
                /// </summary>
                IEnumerable<string> GetMilestoneIDs()
                {
                    return DataUtility.GetMilestoneIds();
                }

                /// <summary>
                /// Scales each amount by multiplier and then by turnsRemaining, rounding once at
                /// the end so fractional per-turn bonuses are not lost. For 100 funds, a multiplier
                /// of 0.25 and 6 turns remaining, funds become 100 × 0.25 × 6 = 150. scienceTurns
                /// and primaryMilestone keep the input's values, and since the input is a struct
                /// copy the caller's reward is unchanged.
                /// </summary>
                public static MissionReward GetTurnsRemainingBonus(MissionReward missionReward, float multiplier, int turnsRemaining)
                {
                    var funds = missionReward.funds * multiplier;                    
                    var lucrativeFunds = missionReward.lucrativeFunds * multiplier;                    
                    var science = missionReward.science * multiplier;
                    var pr = missionReward.pr * multiplier;
                    var diplomacy = missionReward.diplomacy * multiplier;

                    missionReward.funds          = MathUtility.RoundToInt(funds         * turnsRemaining);                    
                    missionReward.lucrativeFunds = MathUtility.RoundToInt(lucrativeFunds         * turnsRemaining);
                    missionReward.science        = MathUtility.RoundToInt(science       * turnsRemaining);
                    missionReward.pr             = MathUtility.RoundToInt(pr            * turnsRemaining);
                    missionReward.diplomacy      = MathUtility.RoundToInt(diplomacy     * turnsRemaining);

                    return missionReward;
                }

                /// <summary>
                /// Unlike GetTurnsRemainingBonus this also scales scienceTurns, rounding each field
                /// separately; the left operand is a copy and is not modified. Multiplying 10
                /// science for 3 turns by 2 gives 20 science for 6 turns.
                /// </summary>
                public static MissionReward operator*(MissionReward missionReward, float multiplier)
                {
                    missionReward.science        = MathUtility.RoundToInt(missionReward.science * multiplier);
                    missionReward.funds          = MathUtility.RoundToInt(missionReward.funds * multiplier);
                    missionReward.lucrativeFunds = MathUtility.RoundToInt(missionReward.lucrativeFunds * multiplier);
                    missionReward.pr             = MathUtility.RoundToInt(missionReward.pr * multiplier);
                    missionReward.diplomacy      = MathUtility.RoundToInt(missionReward.diplomacy * multiplier);
                    missionReward.scienceTurns   = MathUtility.RoundToInt(missionReward.scienceTurns * multiplier);

                    return missionReward;
                }
            }
            
            /// <summary>
            /// Closes the generic ThresholdGroup over payload thresholds with
            /// MarsReadiness.Preparation as its second argument, giving the
            /// marsMissionDefaultPayloads field a concrete non-generic type.
            /// </summary>
            [Serializable]
            public class PayloadThresholdGroup : ThresholdGroup<PayloadThreshold, MarsReadiness.Preparation>
            {
            }
            
            [Serializable]
            public class PayloadThreshold : Threshold
            {
                [JsonProperty, SerializeField]
                public PayloadMapper[] payloadMappers;
                
                /// <summary>
                /// Lazily yields payload ids from every mapper open to the agency, where a mapper
                /// with no validAgencies is open to all. Mapper order and id order are kept, and
                /// ids repeated across mappers are not removed.
                /// </summary>
                public IEnumerable<string> GetPayloadIds(Agency.Type agencyType)
                {
                    foreach (var payloadMapper in this.payloadMappers)
                    {
                        if (payloadMapper.validAgencies.Length == 0 || payloadMapper.validAgencies.Contains(agencyType))
                        {
                            foreach (var payloadId in payloadMapper.payloadIds)
                            {
                                yield return payloadId;
                            }
                        }
                    }
                }
                
                /// <summary>
                /// Ignores agency restrictions and yields every mapper's ids in order.
                /// </summary>
                public IEnumerable<string> GetPayloadIds()
                {
                    foreach (var payloadMapper in this.payloadMappers)
                    {
                        foreach (var payloadId in payloadMapper.payloadIds)
                        {
                            yield return payloadId;
                        }
                    }
                }

                [Serializable]
                public struct PayloadMapper
                {
                    public                    Agency.Type[]                validAgencies;
                    [Popup("GetPayloadIDs")]  public string[]              payloadIds;

                    IEnumerable<string> GetPayloadIDs()
                    {
                        return DataUtility.GetPayloadIds();
                    }
                }
            }
            
            /// <summary>
            /// Closes ThresholdGroup over requirement thresholds with MarsReadiness.Experience as
            /// its second argument, as PayloadThresholdGroup does for payloads.
            /// </summary>
            [Serializable]
            public class RequirementsThresholdGroup : ThresholdGroup<RequirementsThreshold, MarsReadiness.Experience>
            {
            }
            
            [Serializable]
            public class RequirementsThreshold : Threshold
            {
                public MissionResource[] resources;
            }

            /// <summary>
            /// Match compares only localisationReference, while Equals also needs the very same
            /// eraDependencies array, since arrays compare by reference. Two contexts loaded
            /// separately with equal contents therefore match but are not equal.
            /// </summary>
            [Serializable]
            public class RequestMissionContext : IEquatable<RequestMissionContext>
            {
                public                                   string    localisationReference;
                public                                   int[]     eraDependencies;
                [Popup("GetResearchIDs")] public         string[]  researchDependencies;

                /// <summary>
                /// Supplies the choice list that the Popup attribute on researchDependencies names.
                /// </summary>
                IEnumerable<string> GetResearchIDs()
                {
                    return DataUtility.GetResearchIds();
                }
                
                public static bool Match(RequestMissionContext contextA, RequestMissionContext contextB)
                {
                    if ((contextA == null && contextB == null) ||
                        (contextA != null && contextB != null && contextA.localisationReference == contextB.localisationReference))
                    {
                        return true;
                    }

                    return false;
                }
                
                public override bool Equals(object obj) { return obj is RequestMissionContext && Equals((RequestMissionContext)obj); }

                public bool Equals(RequestMissionContext other)
                {
                    if ((other == null && this == null) ||
                        (other != null && this != null && other.localisationReference == localisationReference && other.eraDependencies == eraDependencies))
                    {
                        return true;
                    }
                    
                    return false;
                }

                /// <summary>
                /// Hashes the reference text and the array's reference hash, the same two things
                /// Equals compares, so equal contexts hash alike.
                /// </summary>
                public override int GetHashCode()
                {
                    int hashCode = 17*23;
                
                    hashCode = hashCode * 23 + localisationReference.GetHashCode();
                    hashCode = hashCode * 23 + eraDependencies.GetHashCode();
                
                    return hashCode;
                }
            }
            
            [Serializable]
            public class RequestMissionType : IEquatable<RequestMissionType>
            {
                /// <summary>
                /// None is not the first member, so an EType field left unset holds Standard, not
                /// None. The three Challenging members are the ones VariationGroup treats as
                /// challenging.
                /// </summary>
                public enum EType
                {
                    Standard,
                    Publicised,
                    ExperimentalPayload,
                    ExperimentalFuel,
                    
                    Challenging_1,
                    Challenging_2,
                    Challenging_3,

                    EfficiencyTest,
                    Lucrative,
                    MarsTechTest,

                    None,
                    JointCrew,
                    JointPayload,
                    JointVehicle
                };

                public enum EValueType { Percentage, Turn, Action };

                public EType                    type;
                public int                      weighting;
                public int[]                    eraDependencies;
                [Popup("GetResearchIDs")]
                public string[]                 researchDependencies;

                /// <summary>
                /// EnableIf ties each override's inspector fields to its flag; GetValue ignores the
                /// override value and type while the flag is false.
                /// </summary>
                public bool                     usePositiveValueOverride;
                [EnableIf(nameof(usePositiveValueOverride))]
                public EValueType               positiveValueType;
                [EnableIf(nameof(usePositiveValueOverride))]
                public float                    positiveValueOverride;
              
                public bool                     useNegativeValueOverride;
                [EnableIf(nameof(useNegativeValueOverride))]
                public EValueType               negativeValueType;
                [EnableIf(nameof(useNegativeValueOverride))]
                public float                    negativeValueOverride;

                /// <summary>
                /// Convenience form for callers that do not need the value type.
                /// </summary>
                public float       GetValue(bool isPositive)
                {
                    EValueType valueType;
                    return GetValue(isPositive, out valueType);
                }

                /// <summary>
                /// Checks the override for the requested sign first and otherwise asks the rules
                /// table for this type. With isPositive true, usePositiveValueOverride true and
                /// positiveValueOverride 0.2, it returns 0.2 with positiveValueType; with
                /// isPositive true but only the negative override enabled, the rules table decides.
                /// </summary>
                public float GetValue(bool isPositive, out EValueType valueType)
                {
                    if (isPositive && this.usePositiveValueOverride)
                    {
                        valueType = this.positiveValueType;
                        return this.positiveValueOverride;
                    }

                    if (!isPositive && this.useNegativeValueOverride)
                    {
                        valueType = this.negativeValueType;
                        return this.negativeValueOverride;
                    }

                    return Data.instance.rules.requestMissionTypeRules.GetValue(this.type, isPositive, out valueType);
                }
                
                /// <summary>
                /// Creates a new object, but eraDependencies and researchDependencies point to the
                /// same arrays, so the copy is Equals to the original and changing an element of
                /// either array shows in both.
                /// </summary>
                public RequestMissionType Copy()
                {
                    return new RequestMissionType
                    {
                        type                     = this.type,
                        weighting                = this.weighting,
                        eraDependencies          = this.eraDependencies,
                        researchDependencies     = this.researchDependencies,
                        
                        usePositiveValueOverride = this.usePositiveValueOverride,
                        positiveValueType        = this.positiveValueType,
                        positiveValueOverride    = this.positiveValueOverride,
                        
                        useNegativeValueOverride = this.useNegativeValueOverride,
                        negativeValueType        = this.negativeValueType,
                        negativeValueOverride    = this.negativeValueOverride
                    };
                }

                /// <summary>
                /// Reads research ids from the researchRework list of the loaded game data rather
                /// than from DataUtility as the template and context do; it serves the Popup on
                /// researchDependencies.
                /// </summary>
                IEnumerable<string> GetResearchIDs()
                {
                    foreach (var research in ScriptableObjectSingleton<View.GameDataLoader>.instance.GameData.researchRework)
                    {
                        yield return research.id;
                    }
                }
                
                /// <summary>
                /// Only the EType is compared, so types that differ in weighting, dependencies or
                /// overrides still match.
                /// </summary>
                public static bool Match(RequestMissionType typeA, RequestMissionType typeB)
                {
                    if ((typeA == null && typeB == null) ||
                        (typeA != null && typeB != null && typeA.type == typeB.type))
                    {
                        return true;
                    }

                    return false;
                }
                
                public override bool Equals(object obj) { return obj is RequestMissionType && Equals((RequestMissionType)obj); }

                /// <summary>
                /// Compares every field, the two arrays by reference, so separately loaded types
                /// with equal contents are unequal while a Copy and its source are equal.
                /// </summary>
                public bool Equals(RequestMissionType other)
                {
                    if ((other == null && this == null) ||
                        (other != null && this != null &&
                        other.type == this.type &&
                        other.weighting == this.weighting &&
                        other.eraDependencies == this.eraDependencies &&
                        other.researchDependencies == this.researchDependencies &&
                        other.usePositiveValueOverride == this.usePositiveValueOverride &&
                        other.positiveValueType == this.positiveValueType &&
                        other.positiveValueOverride == this.positiveValueOverride &&
                        other.useNegativeValueOverride == this.useNegativeValueOverride &&
                        other.negativeValueType == this.negativeValueType &&
                        other.negativeValueOverride == this.negativeValueOverride))
                    {
                        return true;
                    }
                    
                    return false;
                }

                /// <summary>
                /// Mixes the same fields Equals compares, using the arrays' reference hashes, so
                /// equal types hash alike.
                /// </summary>
                public override int GetHashCode()
                {
                    int hashCode = 17*23;
                
                    hashCode = hashCode * 23 + this.type.GetHashCode();
                    hashCode = hashCode * 23 + this.weighting.GetHashCode();
                    hashCode = hashCode * 23 + this.eraDependencies.GetHashCode();
                    hashCode = hashCode * 23 + this.researchDependencies.GetHashCode();
                    hashCode = hashCode * 23 + this.usePositiveValueOverride.GetHashCode();
                    hashCode = hashCode * 23 + this.positiveValueType.GetHashCode();
                    hashCode = hashCode * 23 + this.positiveValueOverride.GetHashCode();
                    hashCode = hashCode * 23 + this.useNegativeValueOverride.GetHashCode();
                    hashCode = hashCode * 23 + this.negativeValueType.GetHashCode();
                    hashCode = hashCode * 23 + this.negativeValueOverride.GetHashCode();

                    return hashCode;

                }

                public override string ToString()
                {
                    return this.type.ToString();
                }
            }
            
            [Serializable]
            public class RequirementsVariationGroup : VariationGroup<RequirementsVariation>
            {
            }
            
            /// <summary>
            /// One weighted choice of requirement resources for a task.
            /// </summary>
            [Serializable]
            public class RequirementsVariation : Variation
            {
                public MissionResource[] requirements;
            }
            
            [Serializable]
            public class MissionRulesVariationGroup : VariationGroup<MissionRulesVariation>
            {
            }
            
            /// <summary>
            /// One weighted choice of mission rule ids for a task.
            /// </summary>
            [Serializable]
            public class MissionRulesVariation : Variation
            {
                [Popup("GetMissionRuleIds")]
                public string[] missionRulesIds;

                /// <summary>
                /// Lists the ids of every rule in Data.instance.missionRules for the Popup on
                /// missionRulesIds.
                /// </summary>
                IEnumerable<string> GetMissionRuleIds()
                {
                    foreach (var missionRule in Data.instance.missionRules)
                    {
                        yield return missionRule.id;
                    }
                }
            }

            /// <summary>
            /// Weighted pick among variations filtered by era and request type: Refresh rolls a
            /// number and GetVariation turns it back into a variation. Both must receive the same
            /// era and type for the roll to land in range, which is why VariationData stores them
            /// alongside the rolled values.
            /// </summary>
            public abstract class VariationGroup<T> where T : Variation
            {
                [JsonProperty, SerializeField]
                public T[] variations;

                /// <summary>
                /// A variation with null or empty eras applies to every era, and skipChallenging
                /// drops it for the three Challenging types. A null variations array yields nothing
                /// rather than throwing.
                /// </summary>
                IEnumerable<T> GetValidVariations(int era, RequestMissionType.EType requestMissionType)
                {
                    if (this.variations == null)
                    {
                        return Enumerable.Empty<T>();
                    }

                    return this.variations.Where(x => (x.eras == null || x.eras.Length == 0 || x.eras.Contains(era))
                        && (!x.skipChallenging || !IsChallenging(requestMissionType)));
                }

                bool IsChallenging(RequestMissionType.EType requestMissionType)
                {
                    switch (requestMissionType)
                    {
                        case RequestMissionType.EType.Challenging_1:
                        case RequestMissionType.EType.Challenging_2:
                        case RequestMissionType.EType.Challenging_3:
                            return true;
                    }
                    return false;
                }
                
                /// <summary>
                /// Draws from 0 up to but not including the total weight of the valid variations,
                /// since Unity's integer Random.Range excludes its upper bound. A supplied
                /// randomValue is returned unchanged with no range check.
                /// </summary>
                public int         Refresh(int era, RequestMissionType.EType requestMissionType, int? randomValue = null)
                {
                    return randomValue ?? UnityEngine.Random.Range(0, GetValidVariations(era, requestMissionType).Sum(x => x.weighting));
                }

                public bool IsValid(int era, RequestMissionType.EType requestMissionType)
                {
                    return GetValidVariations(era, requestMissionType).Any();
                }

                /// <summary>
                /// Walks the valid variations adding up weights and returns the first whose running
                /// total reaches val. With weights 3 and 5, Refresh yields 0 to 7; values 0 to 3
                /// select the first and 4 to 7 the second. Returns null when nothing is valid, and
                /// logs an error and returns null when val exceeds the total, as 9 would here.
                /// </summary>
                public T GetVariation(int era, RequestMissionType.EType requestMissionType, int val)
                {
                    if (!IsValid(era, requestMissionType))
                    {
                        return null;
                    }
                    
                    int total = 0;
                    foreach (var x in GetValidVariations(era, requestMissionType))
                    {
                        total += x.weighting;
                        if (total >= val) return x;
                    }
                    Debug.LogError("Variation value: " + val + " exceeded max weight: " + GetValidVariations(era, requestMissionType).Sum(x => x.weighting));
                    return null;                    
                }
            }

            /// <summary>
            /// Null or empty eras means every era; weighting is this entry's share of the group's
            /// roll.
            /// </summary>
            public abstract class Variation
            {
                public int[] eras;
                public int   weighting;
                public bool  skipChallenging;
            }

            /// <summary>
            /// The rolled state kept on an instance: era and type so lookups can repeat the same
            /// filter, per-task roll values, one reward factor for all phases and one factor per
            /// requirement.
            /// </summary>
            [Serializable]
            public class VariationData
            {
                public int                             era;
                public RequestMissionType.EType        requestMissionType;
                public int[]                           requirementValues;            // num values must match the number of tasks
                public int[]                           ruleValues;                   // num values must match the number of tasks
                public float                           rewardFluctuation;
                public float[]                         requirementFluctuations;      // num values must match the number of requirements
            }

            /// <summary>
            /// A negative limit means no limit.
            /// </summary>
            public int          GetSuggestedPartLimit => suggestedPartLimit < 0 ? int.MaxValue : suggestedPartLimit;

            /// <summary>
            /// Safe on a template whose phases are null, unlike the loops over phases elsewhere.
            /// </summary>
            public int  PhaseCount => phases == null ? 0 : phases.Length;
            
            public bool  IsInstallationMission => !string.IsNullOrEmpty(installationId);

            [Obsolete] public string PrimaryMilestoneLegacy => fallbackRewards.primaryMilestone;
                       /// <summary>
                       /// Both flags compare id with the constants below ignoring case.
                       /// </summary>
                       public bool   IsSoundingRocking      => string.Equals(id, SoundingRocket, StringComparison.OrdinalIgnoreCase);
                       public bool   IsFinalMarsMission     => string.Equals(id, FinalMarsMission, StringComparison.OrdinalIgnoreCase);

            public const  string SoundingRocket   = "milestone_sounding_rocket";
            public const  string FinalMarsMission = "milestone_mars_final_mission";

            /// <summary>
            /// returns a deep copy of this mission
            /// </summary>
            public MissionTemplate Copy()
            {
                // Round-trips through Unity's JsonUtility, so only fields it serialises are
                // copied, and the NonSerialized indicesGenerated starts false on the copy.
                return JsonUtility.FromJson<MissionTemplate>(JsonUtility.ToJson(this));
            }

            public bool IsCrewed
            {
                get { return minCrew > 0; }
            }
            
            /// <summary>
            /// Numbers tasks consecutively across phases in order: a phase with 2 tasks followed by
            /// one with 3 gives 0 and 1, then 2, 3 and 4. GenerateVariationData flattens tasks in
            /// this same order, so a task's index locates its roll values.
            /// </summary>
            public void GenerateTaskIndices()
            {
                if (!indicesGenerated)
                {
                    int taskIndex = 0;
                    foreach (var phase in phases)
                    {
                        foreach (var task in phase.tasks)
                        {
                            task.taskIndex = taskIndex;
                            taskIndex++;
                        }
                    }
                }
            }

            /// <summary>
            /// Sums the phase rewards, adding science as science × scienceTurns so a per-turn rate
            /// becomes a total, while scienceTurns are simply summed. Phases worth 5 science for 4
            /// turns and 2 for 3 turns give science 26 and scienceTurns 7. primaryMilestone is left
            /// empty. With no phases, fallbackRewards is returned as authored, its science still a
            /// per-turn rate.
            /// </summary>
            public MissionReward GetTotalMissionRewards()
            {
                if (phases == null || phases.Length == 0)
                {
                    return fallbackRewards;
                }

                MissionReward totalRewards = new MissionReward();
                for (int i = 0; i < phases.Length; i++)
                {
                    var phaseRewards      = phases[i].rewards;
                    totalRewards.funds += phaseRewards.funds;
                    totalRewards.lucrativeFunds += phaseRewards.lucrativeFunds;
                    totalRewards.pr += phaseRewards.pr;
                    totalRewards.diplomacy += phaseRewards.diplomacy;
                    totalRewards.science += phaseRewards.science * phaseRewards.scienceTurns;
                    totalRewards.scienceTurns += phaseRewards.scienceTurns;
                }

                return totalRewards;
            }

            /// <summary>
            /// Any index outside the phases, and any template without phases, falls back to
            /// fallbackRewards instead of throwing.
            /// </summary>
            public MissionReward GetPhaseMissionRewards(int phase)
            {
                if (phases == null || phases.Length == 0 || phase < 0 || phase >= phases.Length)
                {
                    return fallbackRewards;
                }

                return phases[phase].rewards;
            }
            
            /// <summary>
            /// These three helpers supply choice lists for the Popup attributes on this template's
            /// fields that name them.
            /// </summary>
            IEnumerable<string> GetMilestoneIDs()
            {
                return DataUtility.GetMilestoneIds();
            }

            IEnumerable<string> GetResearchIDs()
            {
                return DataUtility.GetResearchIds();
            }

            IEnumerable<string> GetPayloadIDs()
            {
                return DataUtility.GetPayloadIds();
            }
            
            /// <summary>
            /// Returns the last payload GetDefaultPayloads yields, or null if it yields none;
            /// Reverse buffers the whole sequence to reach that last item.
            /// </summary>
            public Payload GetDefaultPayload(Agency agency, MarsReadiness marsReadiness, Func<Payload, bool> predicate = null)
            {
                Payload defaultPayload = null;
                {
                    foreach (var payload in GetDefaultPayloads(agency, marsReadiness, predicate).Reverse())
                    {
                        defaultPayload = payload;
                        break;
                    }
                }
                return defaultPayload;
            }
            
            /// <summary>
            /// A null marsReadiness falls back to the agency's current readiness, so agency itself
            /// must not be null. For each id in order it scans every loaded payload and yields
            /// those with that id which the agency type may use, an empty agencyTypeDependencies
            /// meaning any, and which pass the optional predicate; a repeated id yields its payload
            /// twice.
            /// </summary>
            public IEnumerable<Payload> GetDefaultPayloads(Agency agency, MarsReadiness marsReadiness, Func<Payload, bool> predicate = null)
            {
                foreach (var id in this.GetDefaultPayloadsIds(agency.type, marsReadiness ?? agency.marsReadinessCurrent))
                {
                    foreach (var payload in ScriptableObjectSingleton<View.GameDataLoader>.instance.GameData.payloads)
                    {
                        if (id == payload.id)
                        {
                            if (payload.agencyTypeDependencies.Length == 0 || payload.agencyTypeDependencies.Contains(agency.type))
                            {
                                if (predicate == null || predicate(payload))
                                {
                                    yield return payload;
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Same lookup as GetDefaultPayloads, without agency or predicate filtering, over
            /// GetAllDefaultPayloadIds.
            /// </summary>
            public IEnumerable<Payload> GetAllDefaultPayloads()
            {
                foreach (var id in GetAllDefaultPayloadIds())
                {
                    foreach (var payload in ScriptableObjectSingleton<View.GameDataLoader>.instance.GameData.payloads)
                    {
                        if (id == payload.id)
                        {
                            yield return payload;
                        }
                    }
                }
            }

            /// <summary>
            /// The threshold branch runs only for the final Mars mission with a readiness and an
            /// agency type other than None; GetCurrent chooses the threshold for that readiness and
            /// its ids are then filtered by agency. Every other case returns the defaultPayloads
            /// array itself, not a copy.
            /// </summary>
            public string[] GetDefaultPayloadsIds(Agency.Type agencyType, MarsReadiness marsReadiness)
            {
                if (IsFinalMarsMission && marsReadiness != null && agencyType != Agency.Type.None)
                {
                    return this.marsMissionDefaultPayloads.GetCurrent(marsReadiness)
                        .GetPayloadIds(agencyType)
                        .ToArray();
                }

                return this.defaultPayloads;
            }

            /// <summary>
            /// For the final Mars mission, collects ids from every threshold for every Agency.Type
            /// value, so each mapper contributes under whichever agencies it allows; Distinct then
            /// removes the repeats this produces.
            /// </summary>
            public string[] GetAllDefaultPayloadIds()
            {
                if (IsFinalMarsMission)
                {
                    List<string> payloadIds = new List<string>();
                    
                    foreach (var mars in marsMissionDefaultPayloads.Items)
                    {
                        foreach (Agency.Type agency in Enum.GetValues(typeof(Agency.Type)))
                        {
                            payloadIds.AddRange(mars.GetPayloadIds(agency));
                        }
                    }

                    return payloadIds.Distinct().ToArray();
                }

                return this.defaultPayloads;
            }
            
            /// <summary>
            /// Returns the first override in array order whose payloadId matches, whose name text
            /// is non-empty and whose context list is null, empty or contains the context's
            /// localisationReference. Entries with an empty name are skipped even if they carry a
            /// description, and a null context always gives false.
            /// </summary>
            public bool TryGetPayloadLocalisationNameOverride(string payloadId, RequestMissionContext requestMissionContext, out string localisationOverride)
            {
                if (this.payloadLocalisationOverrides != null && requestMissionContext != null)
                {
                    for (int i = 0; i < this.payloadLocalisationOverrides.Length; i++)
                    {
                        if (this.payloadLocalisationOverrides[i].payloadId == payloadId 
                            && !string.IsNullOrEmpty(this.payloadLocalisationOverrides[i].payloadLocalisationNameOverride))
                        {
                            if (this.payloadLocalisationOverrides[i].validRequestContexts == null || this.payloadLocalisationOverrides[i].validRequestContexts.Length == 0
                                || this.payloadLocalisationOverrides[i].validRequestContexts.Contains(requestMissionContext.localisationReference))
                            {
                                localisationOverride = this.payloadLocalisationOverrides[i].payloadLocalisationNameOverride;
                                return true;
                            }
                        }
                    }
                }

                localisationOverride = null;
                return false;
            }
            
            /// <summary>
            /// Same search as the name lookup but on the description text, so a payload's name and
            /// description overrides can come from different entries.
            /// </summary>
            public bool TryGetPayloadLocalisationDescriptionOverride(string payloadId, RequestMissionContext requestMissionContext, out string localisationOverride)
            {
                if (this.payloadLocalisationOverrides != null && requestMissionContext != null)
                {
                    for (int i = 0; i < this.payloadLocalisationOverrides.Length; i++)
                    {
                        if (this.payloadLocalisationOverrides[i].payloadId == payloadId 
                            && !string.IsNullOrEmpty(this.payloadLocalisationOverrides[i].payloadLocalisationDescriptionOverride))
                        {
                            if (this.payloadLocalisationOverrides[i].validRequestContexts == null || this.payloadLocalisationOverrides[i].validRequestContexts.Length == 0
                                || this.payloadLocalisationOverrides[i].validRequestContexts.Contains(requestMissionContext.localisationReference))
                            {
                                localisationOverride = this.payloadLocalisationOverrides[i].payloadLocalisationDescriptionOverride;
                                return true;
                            }
                        }
                    }
                }

                localisationOverride = null;
                return false;
            }

            /// <summary>
            /// Returns the id alone, so templates sharing an id print the same.
            /// </summary>
            public override string ToString()
            {
                return this.id;
            }
        }
    }
}
