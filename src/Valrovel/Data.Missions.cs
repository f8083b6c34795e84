/*
 * Serializable mission data nested in Data: rewards that add field by field, penalties, phases
 * made of tasks, launch windows, rules, resources, actions, events and a Mars readiness score.
 * Task is where the logic sits. GetMissionRules and GetRequirements each choose between a
 * variation group and the task's own lists, based on the template instance's variationData and the
 * mission's request type. The chosen variation is picked by an index read at the task's position,
 * and that position is filled in lazily by the template's GenerateTaskIndices. The inspector
 * popups get their choices from MissionResource.GetResourceNames, which merges the built-in enum
 * names with the custom resources in the loaded game data.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

using Valrovel.Common.Utilities;
using Valrovel.Model;
using Valrovel.View;
using Valrovel.View.Cinematics;

namespace Valrovel
{
    public partial class Data
    {
        public partial class MissionTemplate
        {
            public partial struct MissionReward
            {
				#region Custom operators

                /// <summary>
                /// MissionReward is a struct, so the left operand arrives as a copy: the caller's
                /// value is unchanged, and the sum is built in that copy, six fields at a time. Any
                /// field not listed here keeps the left operand's value.
                /// </summary>
                public static MissionReward operator + (MissionReward missionReward, MissionReward missionRewardToAdd) {
                    missionReward.science += missionRewardToAdd.science;
                    missionReward.funds += missionRewardToAdd.funds;
                    missionReward.lucrativeFunds += missionRewardToAdd.lucrativeFunds;
                    missionReward.pr += missionRewardToAdd.pr;
                    missionReward.diplomacy += missionRewardToAdd.diplomacy;
                    missionReward.scienceTurns += missionRewardToAdd.scienceTurns;
                    return missionReward;
                }

				#endregion
            }

            [Serializable]
            public struct MissionPenalty
            {
                public int science;
                public int funds;
                public int pr;
                public int diplomacy;
                public bool loseVehicle;
                public int vehicleRepairCost;
                public bool loseDiplomaticRelations;

				#region Custom operators

			    /// <summary>
			    /// Only the four numeric fields are checked, so a penalty that only sets
			    /// loseVehicle, vehicleRepairCost or loseDiplomaticRelations still counts as empty.
			    /// </summary>
			    public static bool IsEmpty(MissionPenalty missionPenalty) {
                    return missionPenalty.science == 0 && missionPenalty.funds == 0 && missionPenalty.pr == 0 && missionPenalty.diplomacy == 0;
			    }

			    #endregion
            }

            [Serializable]
            public class Phase
            {
                public string name;
                /// <summary>
                /// Lets data saved under the field name given in the attribute load into this
                /// field.
                /// </summary>
                [FormerlySerializedAs("cinemtaticPlanetaryBodyOverride")]
                public PlanetaryBody cinematicPlanetaryBodyOverride;
                public int turnDelay;
                public Task[] tasks;
                public MissionReward rewards;
                public MissionReward bonusRewards;

                /// <summary>
                /// True as soon as any task is fatal and false for an empty task array. Any throws
                /// if tasks is null.
                /// </summary>
                public bool isFatal
                {
                    get
                    {
                        return tasks.Any(t => t.isFatal);
                    }
                }
    
                [Serializable]
                public class Task
                {
                    public string name;
                    [Popup(nameof(GetBackgroundIds))]
                    public string backgroundId;
                    public Data.Payload.ModelOverride[] payloadModelOverrides;
                    [Space]
                    public PlanetaryBody cinematicPlanetaryBodyOverride;
                    public CinematicSetup.ECategory[] cinematicIntroSequence;
                    public CinematicSetup.ECategory[] cinematicSuccessSequence;
                    public CinematicSetup.ECategory[] cinematicFailureSequence;
                    [Space]
                    public int turnCount;
                    public int actionCount;
                    public bool isFatal;
                    public Data.Payload.Module.EType[] validModuleTypes;
                    [Popup(nameof(GetMissionRuleIds), null, false)]
                    [JsonProperty]
                    [SerializeField]
                    public string[] missionRulesIds;
                    /// <summary>
                    /// -1 means no index has been assigned yet. The field is not serialized, so
                    /// each new object starts at -1 until GetTaskIndex has it filled in.
                    /// </summary>
                    [NonSerialized]
                    public int taskIndex = -1;

                    public MissionRulesVariationGroup missionRulesVariations;
                    public MissionResource[] requirements;
                    public RequirementsVariationGroup requirementVariations;
                    public RequirementsThresholdGroup marsMissionRequirements;
                    public MissionResource[] initialResources;
                    [Obsolete("Not used anymore"), HideInInspector] public TurnBonus[] turnBonusesLegacy;
                    public TaskReward[] taskRewards;
                    public MissionPenalty missionPenaltyOverride;

                    /// <summary>
                    /// Lazily resolves this task's position by asking the owning template to number
                    /// its tasks. The assert catches the case where that pass did not set this
                    /// task's index.
                    /// </summary>
                    private int GetTaskIndex(Mission mission)
                    {
                        if (taskIndex < 0)
                        {
                            mission.templateInstance.template.GenerateTaskIndices();
                        }

                        Debug.Assert(taskIndex >= 0, "Task Index was negative!");
                        return taskIndex;
                    }

                    /// <summary>
                    /// Runs as an iterator, so the assert, the variation lookup and the rule scan
                    /// only happen when the caller enumerates the result. With no variationData it
                    /// falls back to era 0, the Standard type and variation 0.
                    /// </summary>
                    public IEnumerable<MissionRule> GetMissionRules(Mission mission)
                    {
                        Debug.Assert(mission.templateInstance != null, "Mission has no template instance when getting rules");

                        int era = 0;
                        MissionTemplate.RequestMissionType.EType type = MissionTemplate.RequestMissionType.EType.Standard;
                        int variationIndex = 0;

                        if (mission.templateInstance.variationData != null)
                        {
                            era = mission.templateInstance.variationData.era;
                            type = mission.templateInstance.variationData.requestMissionType;
                            // ruleValues holds one chosen variation index per task, addressed by
                            // this task's position in the template.
                            variationIndex = mission.templateInstance.variationData.ruleValues[GetTaskIndex(mission)];
                        }

                        // If a request mission with a valid variation -> use variation data
                        // Else -> use basic rules
                        HashSet<string> ruleIds = mission.IsRequestMission && missionRulesVariations.IsValid(era, type) ? missionRulesVariations.GetVariation(era, type, variationIndex).missionRulesIds.ToHashSet() : missionRulesIds.ToHashSet();
                        
                        // The output follows the order of Data.instance.missionRules, not the
                        // order of the ids. Duplicate ids collapse in the set, and ids with no
                        // matching rule produce nothing.
                        foreach (MissionRule rule in Data.instance.missionRules)
                        {
                            if (ruleIds.Contains(rule.id))
                            {
                                yield return rule;
                            }
                        }
                    }

                    /// <summary>
                    /// The steps run in a fixed order: copy the base or variation list, optionally
                    /// scale it by the template modifier, swap in Mars readiness requirements for
                    /// the final Mars mission, apply the player agency multiplier, raise the
                    /// amounts for Challenging_1 requests, and then spend crew trait reductions at
                    /// random. Because every entry is copied first, later changes to amounts do not
                    /// write back into the template's arrays.
                    /// </summary>
                    public MissionResource[] GetRequirements(Mission mission, bool getBasicRequirements, bool ignoreCrewModifier = false) {
                        Debug.Assert(mission.templateInstance != null, "Mission has no template instance when getting requirements");

                        int era = 0;
                        MissionTemplate.RequestMissionType.EType type = MissionTemplate.RequestMissionType.EType.Standard;
                        int variationIndex = 0;

                        if (mission.templateInstance.variationData != null)
                        {
                            era = mission.templateInstance.variationData.era;
                            type = mission.templateInstance.variationData.requestMissionType;
                            variationIndex = mission.templateInstance.variationData.requirementValues[GetTaskIndex(mission)];
                        }

                        MissionResource[] requirements = null;

                        // If a request mission with a valid variation -> use variation data
                        // Else -> use basic requirements
                        if (mission.IsRequestMission && requirementVariations.IsValid(era, type))
                        {
                            // Request missions with a valid variation for this era and type take
                            // their requirements from the variation at variationIndex instead of
                            // the task's own list.
                            requirements = requirementVariations.GetVariation(era, type, variationIndex).requirements.Select(x => x.Copy()).ToArray();
                        }
                        else
                        {
                            requirements = this.requirements.Select(x => x.Copy()).ToArray();
                        }

                        if (getBasicRequirements) {
                            foreach (MissionResource requirement in requirements) {
                                // For example, with a requirementModifier of 1.3, an amount of 4
                                // becomes RoundToInt(5.2) = 5. With 0.1, an amount of 3 gives 0.3,
                                // rounds to 0, and is then raised to the floor of 1.
                                requirement.amount = MathUtility.RoundToInt(requirement.amount * mission.template.requirementModifier);
                                if (requirement.amount < 1) {
                                    requirement.amount = 1;
                                }
                            }
                        }

                        // This replaces the whole array, so any scaling from the
                        // basic-requirements step is discarded for the final Mars mission. The
                        // mission's own marsReadiness is used when it is set, and the agency's
                        // current value otherwise. The steps below still apply.
                        if (mission.template.IsFinalMarsMission) {
                            requirements = marsMissionRequirements.GetCurrent(mission.marsReadiness ?? mission.agency.marsReadinessCurrent).resources.Select(x => x.Copy()).ToArray();
                        }

                        // Only non-AI agencies get the task requirement multiplier.
                        if (!mission.agency.isAI)
                        {
                            float taskRequirementMultiplier = mission.agency.taskRequirementMultiplier;

                            // Apply task requirement multiplier
                            for (int i = 0; i < requirements.Length; i++)
                            {
                                // Don't increase thrust requirements
                                if ((taskRequirementMultiplier <= 1 || requirements[i].Name != "Thrust"))
                                {
                                    // Example: with a multiplier of 1.2, Power 5 becomes 6 while
                                    // Thrust 5 stays 5. With 0.8, Thrust 5 also drops to 4. No
                                    // floor of 1 is applied at this step.
                                    requirements[i].amount = MathUtility.RoundToInt(requirements[i].amount * taskRequirementMultiplier);
                                }
                            }
                        }

                        // Apply request mission
                        if (mission.requestMissionType != null && mission.requestMissionType.type == MissionTemplate.RequestMissionType.EType.Challenging_1)
                        {
                            // Example: with a value of 0.25, an amount of 8 becomes RoundToInt(8 ×
                            // 1.25) = 10.
                            for (int i = 0; i < requirements.Length; i++)
                            {
                                float multiplier = mission.requestMissionType.GetValue(false);
                                requirements[i].amount = MathUtility.RoundToInt(requirements[i].amount * (1f + multiplier));
                            }
                        }

                        // If crew has requirement modification traits, reduce requirements randomly
                        if (!ignoreCrewModifier) {
                            // Each astronaut with a RequirementModification trait removes |Value|
                            // points, one at a time, from randomly picked entries whose amount is
                            // above 1, so no entry goes below 1. The Length check avoids indexing
                            // into an empty array, since Range(0, 0) returns 0. Results differ
                            // between calls because UnityEngine.Random is used.
                            foreach (CrewMember astronaut in mission.astronauts) {
                                if (astronaut.Trait.Type == Model.AstronautTraits.AstronautTrait.EffectType.RequirementModification && requirements.Length > 0) {
                                    int bonusAmount = Mathf.Abs(astronaut.Trait.Value);
                                    // A pick that lands on an entry already at 1 spends nothing,
                                    // and the loop simply tries again.
                                    while (bonusAmount > 0) {
                                        MissionResource resource = requirements[UnityEngine.Random.Range(0, requirements.Length)];
                                        if (resource.amount > 1) {
                                            resource.amount -= 1;
                                            bonusAmount -= 1;
                                        }

                                        // None of the resource amounts are greater than one, break
                                        if (requirements.All(r => r.amount <= 1)) break;
                                    }
                                }
                            }
                        }

                        return requirements;
                    }

                    /// <summary>
                    /// Returns the first override whose modelName matches, using a linear search.
                    /// When there is no match or the array is null, it returns false with a null
                    /// out value.
                    /// </summary>
                    public bool TryGetPayloadModelNameOverride(string modelName, out string modelNameOverride) {
                        if (payloadModelOverrides != null) {
                            for (int i = 0; i < payloadModelOverrides.Length; i++) {
                                if (payloadModelOverrides[i].modelName == modelName) {
                                    modelNameOverride = payloadModelOverrides[i].modelNameOverride;
                                    return true;
                                }
                            }
                        }

                        modelNameOverride = null;
                        return false;
                    }

                    /// <summary>
                    /// Supplies the inspector popup for missionRulesIds with every rule id in
                    /// Data.instance.missionRules.
                    /// </summary>
                    IEnumerable<string> GetMissionRuleIds()
                    {
                        foreach (MissionRule rule in Data.instance.missionRules)
                        {
                            yield return rule.id;
                        }
                    }

                    private IEnumerable<string> GetBackgroundIds()
                    {
                        return DataUtility.GetMissionBackgroundIds();
                    }

                    /// <summary>
                    /// Per-turn resource bonus. When bonusType is Replenish, the DisabledIf
                    /// attribute greys out amount in the inspector.
                    /// </summary>
                    [Serializable]
                    public struct TurnBonus
                    {
                        public enum EType
                        {
                            Add,
                            Replenish
                        }
    
                        [Popup(nameof(GetPopupResourceNames), null, false)]
                        public string resourceName;
                        public EType bonusType;
                        [DisabledIf(nameof(IsAmountDisabled))]
                        public int amount;

                        IEnumerable<string> GetPopupResourceNames()
                        {
                            foreach (string name in MissionResource.GetResourceNames())
                            {
                                yield return name;
                            }
                        }

                        bool IsAmountDisabled()
                        {
                            return bonusType == EType.Replenish;
                        }
                    }
    
                    /// <summary>
                    /// Equality is value-based over resourceName, rewardType and amount. The hash
                    /// comes from the same three fields as a tuple, so it stays consistent with
                    /// Equals.
                    /// </summary>
                    [Serializable]
                    public struct TaskReward : IEquatable<TaskReward>
                    {
                        public enum EType
                        {
                            TurnsRemainingMultiplier,
                            Amount,
                        }

                        [Popup(nameof(GetPopupResourceNames), null, false)]
                        public string resourceName;
                        public EType rewardType;
                        [DisabledIf(nameof(IsAmountDisabled))]
                        public int amount;
    
                        IEnumerable<string> GetPopupResourceNames()
                        {
                            foreach (string name in MissionResource.GetResourceNames())
                            {
                                yield return name;
                            }
                        }

                        bool IsAmountDisabled()
                        {
                            return false;
                        }

                        public bool Equals(TaskReward other)
                        {
                            return resourceName == other.resourceName &&
                                   rewardType == other.rewardType &&
                                   amount == other.amount;
                        }

                        public override int GetHashCode()
                        {
                            return (resourceName, rewardType, amount).GetHashCode();
                        }
                    }
                }
            }

            [Serializable]
            public class LaunchWindow
            {
                public int startYear;
                public Month startMonth;
                public int turnSpan;
                public int suboptimalEdge;
                public int repeatPeriod;
            }

            [Serializable]
            public class JointMission
            {
                public Agency friendlyAgency;
                public float otherAgencyContribution;
            }
        }
    
        [Serializable]
        public class MissionRule
        {
            public string id;
            public bool useMaxPowerActionsInput;
            public int maxPowerActionsInput;
            public bool useMaxPowerActionsOutput;
            public int maxPowerActionsOutput;
            public bool useMaxPowerActionsTotal;
            public int maxPowerActionsTotal;
            
            public MissionResourceModifier[] resourceModifiers;
        }
        
        [Serializable]
        public class MissionResourceModifier
        {
            [Serializable]
            public class Modifier
            {
                public enum EType
                {
                    Input,
                    Output,
                    Generating,
                    Decaying,
                    Ephemeral,
                    Volatile,
                    Critical_GreaterThanOrEqualTo,
                    Critical_LessThanOrEqualTo,
                    Replenish,
                    Fluctuating,
                    Precision,
                    PrecisionRange,
                    Drift,
                    None,
                }

                public EType type;
                public int amount;
                public int min;
                public int max;
            }
            
            [Popup(nameof(GetResourceNames), null, false)]
            public string resourceName;
            public Modifier[] modifiers;

            IEnumerable<string> GetResourceNames() {
                return MissionResource.GetResourceNames();
            }

            public MissionResourceModifier()
            {
                
            }

            public MissionResourceModifier(string resourceName, params Modifier[] modifiers)
            {
                this.resourceName = resourceName;
                this.modifiers = modifiers;
            }

            /// <summary>
            /// Array.Copy gives the new resource its own array, but both arrays point at the same
            /// Modifier objects, so editing one modifier affects both copies. A null modifiers
            /// array makes this throw.
            /// </summary>
            public MissionResourceModifier Copy()
            {
                int l = modifiers.Length;
                Modifier[] copyModifiers = new Modifier[l];
                Array.Copy(modifiers, copyModifiers, l);
                return new MissionResourceModifier(this.resourceName, copyModifiers);
            }
        }

        [Serializable]
        public class CustomMissionResource : MissionResource
        {
            public MissionResourceModifier.Modifier[] modifiers;

            public CustomMissionResource()
            {
                
            }
            
            public CustomMissionResource(string name, int amount, params MissionResourceModifier.Modifier[] modifiers) : base(name, amount)
            {
                this.modifiers = modifiers;
            }

            /// <summary>
            /// The copy gets its own name and amount, but it shares the same modifiers array with
            /// the original.
            /// </summary>
            public override MissionResource Copy()
            {
                return new CustomMissionResource(name, amount, modifiers);
            }
        }

        [Serializable]
        public class MissionResource
        {
            public enum EType
            {
                Power,
                Communication,
                Data,
                Navigation
            }

            [Popup(nameof(GetPopupResourceNames), null, false)]
            public string name;
            public int amount;

            /// <summary>
            /// GetRequirements relies on Copy being virtual, so a custom resource stays custom
            /// after copying.
            /// </summary>
            public bool IsCustomResource => this is CustomMissionResource;
            /// <summary>
            /// Null means the popup filters nothing out. A subclass can override this to hide some
            /// names from its popup.
            /// </summary>
            protected virtual HashSet<string> InvalidNames => null;
            
            IEnumerable<string> GetPopupResourceNames()
            {
                foreach (string s in GetResourceNames())
                {
                    if (InvalidNames == null || !InvalidNames.Contains(s))
                    {
                        yield return s;
                    }
                }
            }

            /// <summary>
            /// Yields the EType names first and then each custom resource name from the loaded game
            /// data. Because the method is lazy, the game data loader is only touched after the
            /// enum names have been consumed. Names are not de-duplicated.
            /// </summary>
            public static IEnumerable<string> GetResourceNames()
            {
                foreach (string resourceName in Enum.GetNames(typeof(EType)))
                {
                    yield return resourceName;
                }

                foreach (CustomMissionResource resource in ScriptableObjectSingleton<GameDataLoader>.instance.GameData.customResources)
                {
                    yield return resource.name;
                }
            }

            /// <summary>
            /// Virtual so subclasses can report a different name. GetRequirements compares this
            /// value with "Thrust".
            /// </summary>
            public virtual string Name => name;
            
            public MissionResource()
            {
                
            }

            public MissionResource(string name, int amount)
            {
                this.name = name;
                this.amount = amount;
            }

            public virtual MissionResource Copy()
            {
                return new MissionResource(this.name, this.amount);
            }
        }

        [Serializable]
        public class MissionAction
        {
            [Serializable]
            public struct EventMapper
            {
                public bool all;
                [DisabledIf(nameof(all), order = 0)]
                [Popup(nameof(GetEventNames), null, false, order = 1)]
                public string[] eventNames;
    
                IEnumerable<string> GetEventNames()
                {
                    foreach (MissionEvent missionEvent in ScriptableObjectSingleton<GameDataLoader>.instance.GameData.missionEvents)
                    {
                        yield return missionEvent.name;
                    }
                }
            }
    
            public string name;
            public bool excludeFromCustomResources;
            public MissionResource[] resourcesFrom;
            public MissionResource[] resourcesTo;
            [HideInInspector, Obsolete] public EventMapper eventMapper;
            public MissionEvent[] customEvents;
    
            /// <summary>
            /// Shallow copy: the resource arrays and customEvents are shared with the source
            /// action, not duplicated.
            /// </summary>
            public static MissionAction Copy(MissionAction other)
            {
                return new MissionAction()
                {
                    name = other.name,
                    excludeFromCustomResources = other.excludeFromCustomResources,
                    resourcesFrom = other.resourcesFrom,
                    resourcesTo = other.resourcesTo,
                    eventMapper = other.eventMapper,
                    customEvents = other.customEvents
                };
            }
        }
    
        [Serializable]
        public class MissionEvent
        {
            public enum EAttribute
            {
                None,
                Positive,
                Negative
            }

            public enum EScreenEffectType
            {
                Thruster,
                Comms,
                Power,
                Air,
                Camera,
                Vibration,
                Processing,
                EVAConsole,
                EVAFix,
                ThrustPositive,
                ThrustNegative,
                Drift,
                Heat,
            }

            public string name;
            public string description;
            public EAttribute eventAttribute;
            public EScreenEffectType screenEffectType;
            /// <summary>
            /// Defaults to 1, so events created without a weight still take part.
            /// </summary>
            public float weight = 1;
            public string[] validModuleIds;
            public Payload.Module.EType[] validModuleTypes;
            public bool unique;
            public bool allowActionFailure;
            public MissionResource[] resistCost;
            public MissionResource[] inputChanges;
            public MissionResource[] outputChanges;

            /// <summary>
            /// Each of these two checks is true only when its array exists and has at least one
            /// entry.
            /// </summary>
            public bool IsInputModifier { get { return inputChanges != null && inputChanges.Length > 0; } }
            public bool IsOutputModifier { get { return outputChanges != null && outputChanges.Length > 0; } }

            /// <summary>
            /// Shallow copy that shares the resource arrays with the source. validModuleIds and
            /// validModuleTypes are not assigned, so in the copy they keep their default null.
            /// </summary>
            public static MissionEvent Copy(MissionEvent other)
            {
                return new MissionEvent()
                {
                    name = other.name,
                    description = other.description,
                    eventAttribute = other.eventAttribute,
                    screenEffectType = other.screenEffectType,
                    weight = other.weight,
                    unique = other.unique,
                    allowActionFailure = other.allowActionFailure,
                    resistCost = other.resistCost,
                    inputChanges = other.inputChanges,
                    outputChanges = other.outputChanges
                };
            }

            #region Editor Helpers

            IEnumerable<string> GetResourceNames()
            {
                return MissionResource.GetResourceNames();
            }

            string GetInfoMessage()
            {
                return "TTFSDFSD";
            }

            #endregion Editor Helpers
        }

        [Serializable]
        public partial class MarsReadiness {
            /// <summary>
            /// Matches T exactly by type, so a subclass of Experience, Expertise or Preparation, or
            /// any other T, gets default (null).
            /// </summary>
            public T GetCategory<T>() where T : Catergory {
                if (typeof(T) == typeof(Experience)) {
                    return experience as T;
                }
                else if (typeof(T) == typeof(Expertise)) {
                    return expertise as T;
                }
                else if (typeof(T) == typeof(Preparation)) {
                    return preparation as T;
                }

                return default;
            }

            /// <summary>
            /// Shortcut that scores the agency's current readiness against the rules' target.
            /// </summary>
            public static int GetPercentage(Agency agency) {
                return agency.marsReadinessCurrent.GetPercentage();
            }

            /// <summary>
            /// Scores a single category of the agency's current readiness. It relies on GetCategory
            /// returning a value for T.
            /// </summary>
            public static int GetPercentage<T>(Agency agency) where T : Catergory {
                return agency.marsReadinessCurrent.GetCategory<T>().GetPercentage();
            }

            /// <summary>
            /// Each category is capped at its target value, the capped values are summed, divided
            /// by the sum of the targets, clamped to 0–1 and scaled to a rounded percentage. For
            /// example, current values 20, 10, 10 against targets 10, 10, 10 give 30/30, which is
            /// 100: the extra 10 experience counts for nothing.
            /// </summary>
            public int GetPercentage() {
                Data.MarsReadiness target = Data.instance.rules.marsReadinessTarget;

                return MathUtility.RoundToInt(Mathf.Clamp01((Mathf.Min(this.experience.value, target.experience.value) + Mathf.Min(this.expertise.value, target.expertise.value) + Mathf.Min(this.preparation.value, target.preparation.value)) / (target.experience.value + target.expertise.value + target.preparation.value)) * 100f);
            }
        }
    }
}
