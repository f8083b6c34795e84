/*
 * Holds the state of one agency mission: its template instance, payload, vehicle, crew, schedule
 * turns, launch outcome, progress through template phases and tasks, and cached rewards, and is
 * saved with Newtonsoft.Json. Assigning a payload rebuilds two private lookups, which
 * GetModuleFromAction and GetActionEvents then read: the payload's module actions keyed by action
 * name, and the game-data mission events grouped by module type. Read-only properties derive the
 * current, previous and next phase and task from currentPhaseIndex and currentTaskIndex, and the
 * state enum decides completion and success. Reward methods prefer per-phase values stored by
 * UpdateCachedPhaseRewards and otherwise ask the passed Simulation. The localisation methods build
 * string tags from the template id, the request context and the joint-mission partner.
 */
using System;
using System.Collections.Generic;
using Valrovel.Common.Utilities;
using Valrovel.Model.Modifiers;
using Valrovel.View;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Linq;
using static Valrovel.View.MissionGameplaySimulation;
using static Valrovel.Data;
namespace Valrovel
{
    [JsonObject]
    public class Mission
    {
        /// <summary>
        /// Why the mission ended; its type selects the localisation tag, and the other fields fill
        /// that message's resource, amount, min and max variables.
        /// </summary>
        public EndReason endReason;

        /// <summary>
        /// Setting a non-null payload rebuilds the action and event lookups through SetupModules;
        /// assigning null leaves the lists built for the previous payload in place.
        /// </summary>
        [JsonIgnore]
        public Payload Payload
        {
            get => payload;
            set
            {
                payload = value;
                if(value != null)
                {
                    SetupModules();
                }
            }
        }
        /// <summary>
        /// Newtonsoft.Json serializes this field, not the property, so loading a mission fills it
        /// without running SetupModules; the private lookups are not serialized and stay empty
        /// until SetupModules runs or Payload is assigned.
        /// </summary>
        [JsonProperty]
        public Payload payload;

        public Agency agency;
        public bool canRestartTask;
        public LaunchRecommendation launchRecommendation;
        public LaunchReliabilityBonus launchReliabilityBonus;
        public MarsReadiness marsReadiness;
        public MissionTemplateInstance templateInstance;
        public MissionTemplate.RequestMissionContext requestMissionContext;
        public MissionTemplate.RequestMissionType requestMissionType;
        public MissionTraining missionTraining;
        public EPlanState planState;
        public EState missionState;
        public int launchReliabilityBonusCalculationTurn;
        /// <summary>
        /// -1 means not yet scheduled; isScheduled and CanEditTrainingAndLaunch test against it.
        /// </summary>
        public int initialScheduleTurn = -1;
        public int initialTrainingTurn = -1;

        public LaunchResult launchResult;
        /// <summary>
        /// -1 until launch; GetPhaseTurn adds the phase delays onto this value.
        /// </summary>
        public int launchTurn = -1;

        public string guid;

        /// <summary>
        /// Computed on every read from the base training, the vehicle, the launch recommendation
        /// and the crew, so it follows later changes to any of them.
        /// </summary>
        [JsonIgnore]
        public MissionTraining ModifiedMissionTraining => missionTraining.GetModifiedTraining(vehicle, launchRecommendation, astronauts);
        [JsonIgnore]
        public int AstronautCount => astronauts.Count;
        public List<CrewMember> astronauts = new List<CrewMember>();
        public Vehicle vehicle;
        public List<Effect> mutatorEffects = new List<Effect>();
        /// <summary>
        /// Starts at int.MinValue until a completion turn is assigned.
        /// </summary>
        public int completionTurn = int.MinValue;
        public MissionGameplaySimulation.GameplayData gameplayData;
        public List<Milestone> milestonesCompleted = new List<Milestone>();
        public Color displayColour = Color.clear;
        public bool bonusObjectiveMet;
        public int missedBonuses = 0;
        /// <summary>
        /// Snapshot of the crew taken by RegisterParticipation; null until then.
        /// </summary>
        public CrewMember[] participatingAstronauts;
        [JsonIgnore]
        public bool CrewParticipated => participatingAstronauts!=null && participatingAstronauts.Length != 0;
        /// <summary>
        /// Returns an empty array rather than null, so callers can iterate it before any
        /// participation is registered.
        /// </summary>
        [JsonIgnore]
        public CrewMember[] ParticipatingAstronauts
        {
            get
            {
                if(participatingAstronauts == null) return new CrewMember[0];
                return participatingAstronauts;
            }
        }
        public int payloadBuildCostAtConstruction;
        public int payloadBuildTimeAtConstruction;
        [JsonIgnore] public int missionCostLegacy;
        /// <summary>
        /// Null when templateInstance is null; members that read template.phases or template.id
        /// directly need a template to be set.
        /// </summary>
        public MissionTemplate template => templateInstance?.template;

        public int currentPhaseIndex;
        public int currentTaskIndex;
        public int currentTurnSequenceIndex;
        public ResourceModifier[] resourceModifiers;
        public Contractor.Effect[] contractorEffects;
        /// <summary>
        /// Indexed by phase; a null array or a null slot means that phase's rewards are recomputed
        /// through the Simulation instead of read from the cache.
        /// </summary>
        public CachedPhaseRewards[] cachedPhaseRewards;
        /// <summary>
        /// True when the template has no phases or the index is on the last one; e.g. three phases
        /// and currentPhaseIndex 2 gives true.
        /// </summary>
        [JsonIgnore] public bool IsLastPhase => template.phases == null || template.phases.Length == 0 || currentPhaseIndex == template.phases.Length - 1;
        [JsonIgnore] public bool IsRequestMission => templateInstance.isRequestMission;
        /// <summary>
        /// Needs both the flag and a jointMission object, so a flagged instance without joint data
        /// counts as not joint.
        /// </summary>
        [JsonIgnore] public bool IsJointMission => templateInstance != null && templateInstance.isJointMission && templateInstance.jointMission != null;
        [JsonIgnore] public bool IsLucrative => IsRequestMission && requestMissionType.type == MissionTemplate.RequestMissionType.EType.Lucrative;
        [JsonIgnore] public bool CanEditPayload => Payload == null || Payload.IsTemp;
        [JsonIgnore] public bool CanEditVehicle => vehicle == null || vehicle.isTemp;
        [JsonIgnore] public bool CanEditTrainingAndLaunch => !isScheduled;
        /// <summary>
        /// One turn plus every phase's turnDelay; phase delays 2 and 3 give 6, and no template
        /// gives -1.
        /// </summary>
        [JsonIgnore] public int Duration =>template == null? -1: 1 + template.phases.Sum(phase=>phase.turnDelay);
        /// <summary>
        /// Makes RequiresAction return true for a mission that is already scheduled.
        /// </summary>
        [JsonProperty] public bool RequiresAttention;
        [JsonProperty] public int InstallationEndTurn;
        [JsonIgnore] public bool isScheduled => initialScheduleTurn > -1;
        /// <summary>
        /// A mission with no payload is treated as a test launch.
        /// </summary>
        [JsonIgnore] public bool isTestLaunch => Payload == null;
        /// <summary>
        /// No launch result, or one still Pending, means the mission has not begun.
        /// </summary>
        [JsonIgnore] public bool hasBegun => launchResult != null && launchResult.state != LaunchResult.State.Pending;
        /// <summary>
        /// Null when there is no template or currentPhaseIndex lies outside the phases array, so
        /// callers only need a null check.
        /// </summary>
        [JsonIgnore] public MissionTemplate.Phase currentPhase
        {
            get
            {
                if (template == null)
                    return null;
                if (currentPhaseIndex < 0 || currentPhaseIndex >= template.phases.Length)
                    return null;
                return template.phases[currentPhaseIndex];
            }
        }
        /// <summary>
        /// Null at the first phase or below; it indexes template.phases directly, so a template is
        /// required.
        /// </summary>
        [JsonIgnore] public MissionTemplate.Phase previousPhase
        {
            get
            {
                if (currentPhaseIndex <= 0)
                    return null;

                return template.phases[currentPhaseIndex - 1];
            }
        }
        /// <summary>
        /// Null once the index reaches the last phase, e.g. index 2 of 3 phases.
        /// </summary>
        [JsonIgnore] public MissionTemplate.Phase nextPhase
        {
            get
            {
                if (currentPhaseIndex >= template.phases.Length - 1)
                    return null;

                return template.phases[currentPhaseIndex + 1];
            }
        }

        /// <summary>
        /// Null when there is no current phase or currentTaskIndex lies outside that phase's task
        /// array.
        /// </summary>
        [JsonIgnore]
        public MissionTemplate.Phase.Task currentTask
        {
            get
            {
                if (currentPhase == null)
                    return null;

                if (currentTaskIndex < 0 || currentTaskIndex >= currentPhase.tasks.Length)
                    return null;

                return currentPhase.tasks[currentTaskIndex];
            }
        }
        /// <summary>
        /// Actions gathered from the payload's modules by SetupModules; ClearActions replaces this
        /// list with a new one.
        /// </summary>
        [JsonProperty] public List<MissionAction> MissionActions { get; set; }
        /// <summary>
        /// Every mission event from the game data, refilled by SetupModules.
        /// </summary>
        [JsonProperty] public List<MissionEvent> MissionEvents { get; set; }

        [Serializable]
        public struct ResourceModifier
        {
            public string resourceName;
            public int amount;
        }

        [Serializable]
        public struct EndReason
        {
            /// <summary>
            /// Assigning a fresh default value to this zeroes every field first; resource is then
            /// set to the empty string instead of null.
            /// </summary>
            public EndReason(Type type)
            {
                this = new EndReason();
                this.type = type;
                resource = string.Empty;
            }

            /// <summary>
            /// Chains to the single-argument constructor, then fills in the resource details used
            /// by the localised message.
            /// </summary>
            public EndReason(Type type, string resource, int amount, int min, int max) : this(type)
            {
                this.resource = resource;
                this.amount = amount;
                this.min = min;
                this.max = max;
            }
            public enum Type
            {
                Success,
                LaunchFailure,
                OutOfTurns,
                Critical_GTE,
                Critical_LTE,
                Aborted
            }

            /// <summary>
            /// The tag comes from the enum name, e.g. Critical_GTE gives
            /// Mission_EndReason_Critical_GTE; variables are written only when the component has a
            /// variables object.
            /// </summary>
            public void Localise(AutoLocalise autoLocalise)
            {
                if(autoLocalise == null) return;
                autoLocalise.tag = $"Mission_EndReason_{type}";
                if(autoLocalise.variables!=null)
                    autoLocalise.variables.Set("resource", resource, "amount", amount, "min", min, "max", max);
            }
            /// <summary>
            /// Same tag as the other overload, but the variables go into the given object instead
            /// of the component's own.
            /// </summary>
            public void Localise(AutoLocalise autoLocalise, LocalisationVariables variables)
            {
                if(autoLocalise == null) return;
                autoLocalise.tag = $"Mission_EndReason_{type}";
                if(variables!=null)
                    variables.Set("resource", resource, "amount", amount, "min", min, "max", max);
            }

            public Type type;
            public string resource;
            public int amount;
            public int min;
            public int max;
        }

        [Serializable]
        public class LaunchResult
        {
            /// <summary>
            /// Leaves state at Pending, the first enum member, with no launch event.
            /// </summary>
            public LaunchResult()
            {

            }

            /// <summary>
            /// Copies the state and the launch event reference, so both results share the same
            /// LaunchEvent object.
            /// </summary>
            public LaunchResult(LaunchResult launchResult)
            {
                this.launchEvent = launchResult.launchEvent;
                this.state = launchResult.state;
            }
            public enum State
            {
                Pending,
                Aborted,
                Failure,
                Success,
            }

            [Serializable]
            public class LaunchEvent
            {
                public enum Type               
                {
                    None,
                    LoseRocket, 
                    LoseRocketAndCrew, 
                    LoseRandomAction,
                    ModuleReliabilityModification,
                    ResourceModification,
                    TurnModification,
                    ActionModification,
                    ResourceInvalid,
                    ModuleInvalid,
                    PayloadModification,
                    RewardModification
                }

                public enum Rating
                {
                    Critical,
                    Negative,
                    Neutral,
                    Positive
                }

                public enum Requirement
                {
                    None,
                    Crew,
                    NoCrew,
                    Resource
                }

                [Serializable]
                public struct EventData
                {
                    public string target;
                    public int value;
                }

                public List<EventData> eventDatas = new List<EventData>();
                public string id;
                public Type type;
                public bool isFirstTurnOnly;
                public Rating rating;
                public Requirement requirement;
                public int launchChance;
            }

            public State state;
            public LaunchEvent launchEvent;
        }

        public enum EPlanState
        {
            Editing,
            Confirmed
        }

        public enum EState
        {
            Planning,
            Waiting,
            Active,
            Successful,
            Failed,
            Aborted,
            InstallationActive,
            InstallationExpired
        }

        /// <summary>
        /// Planning, Waiting and Active are the only states that are not complete; both
        /// installation states also count as successes in IsSuccess.
        /// </summary>
        [JsonIgnore] public bool IsComplete => missionState == EState.Successful || missionState == EState.Failed || missionState == EState.Aborted || missionState == EState.InstallationActive || missionState == EState.InstallationExpired;
        [JsonIgnore] public bool IsSuccess => missionState == EState.Successful || missionState == EState.InstallationActive || missionState == EState.InstallationExpired;

        /// <summary>
        /// Starts with empty action lists and lookups; MissionEvents stays null until SetupModules
        /// runs or deserialization fills it.
        /// </summary>
        public Mission()
        {
            ClearActions();
        }

        /// <summary>
        /// Copies field by field. The astronauts, milestones and mutator effect lists become new
        /// lists with the same elements, and launchResult is rebuilt through its copy constructor.
        /// Everything else is shared by reference, including arrays such as participatingAstronauts
        /// and cachedPhaseRewards.
        /// </summary>
        public Mission(Mission mission)
        {
            agency = mission.agency;
            astronauts = new List<CrewMember>(mission.astronauts);
            completionTurn = mission.completionTurn;
            contractorEffects = mission.contractorEffects;
            currentPhaseIndex = mission.currentPhaseIndex;
            currentTaskIndex = mission.currentTaskIndex;
            currentTurnSequenceIndex = mission.currentTurnSequenceIndex;
            displayColour = mission.displayColour;
            guid = mission.guid;
            initialScheduleTurn = mission.initialScheduleTurn;
            initialTrainingTurn = mission.initialTrainingTurn;
            InstallationEndTurn = mission.InstallationEndTurn;
            launchRecommendation = mission.launchRecommendation;
            launchReliabilityBonus = mission.launchReliabilityBonus;
            launchReliabilityBonusCalculationTurn = mission.launchReliabilityBonusCalculationTurn;
            launchResult = mission.launchResult == null ? new LaunchResult() : new LaunchResult(mission.launchResult);
            launchTurn = mission.launchTurn;
            marsReadiness = mission.marsReadiness;
            milestonesCompleted = new List<Milestone>(mission.milestonesCompleted);
            missionCostLegacy = mission.missionCostLegacy;
            missionState = mission.missionState;
            missionTraining = mission.missionTraining;
            mutatorEffects = new List<Effect>(mission.mutatorEffects);
            participatingAstronauts = mission.participatingAstronauts;
            // The setter runs SetupModules here while templateInstance is still unassigned, so
            // template is null and the actions of every module are added.
            Payload = mission.Payload;
            planState = mission.planState;
            requestMissionContext = mission.requestMissionContext;
            requestMissionType = mission.requestMissionType;
            RequiresAttention = mission.RequiresAttention;
            resourceModifiers = mission.resourceModifiers;
            templateInstance = mission.templateInstance;
            vehicle = mission.vehicle;
            gameplayData = mission.gameplayData;
            payloadBuildCostAtConstruction = mission.payloadBuildCostAtConstruction;
            payloadBuildTimeAtConstruction = mission.payloadBuildTimeAtConstruction;
            cachedMarsExperience = mission.cachedMarsExperience;
            cachedMarsPreparation = mission.cachedMarsPreparation;
            cachedPhaseRewards = mission.cachedPhaseRewards;

            // Second pass now that templateInstance and the indexes are set, so the final-Mars
            // module filter in SetupModules applies; without a payload the action lists are reset
            // instead.
            if (Payload != null)
                SetupModules();
            else
                ClearActions();
        }

        private const string RewardScienceSuffix = "_RewardScience";

        /// <summary>
        /// Requires a non-null Payload. Rebuilds MissionActions and the name-to-module lookup from
        /// the payload's modules, then rebuilds the event list and the per-module-type event lookup
        /// from the loaded game data.
        /// </summary>
        public void SetupModules()
        {
            ClearActions();
            
            foreach (Payload.Module module in Payload.Modules)
            {
                // A module's actions are added when there is no template or the module is not of
                // MarsFinal type. MarsFinal modules count only when the template is the final Mars
                // mission and the current task is the last task of the last phase.
                if(template == null || (template.IsFinalMarsMission && IsLastPhase && currentTaskIndex == currentPhase.tasks.Length-1 || module.type != Payload.Module.EType.MarsFinal))
                {
                    foreach (MissionAction action in module.actions)
                    {
                        MissionActions.Add(action);
                        // Keyed by action name, so if two modules have same-named actions, the
                        // later module wins the lookup while both actions stay in the list.
                        missionActionModuleLookup[action.name] = module;
                    }
                }
            }

            ClearEvents();
            MissionEvent[] events = GameDataLoader.instance.GameData.missionEvents;
            foreach (MissionEvent evt in events)
            {
                MissionEvents.Add(evt);
                // An event listed for several module types is added to the list of each type.
                foreach (Payload.Module.EType eType in evt.validModuleTypes)
                {
                    if(!missionEventLookup.ContainsKey(eType))
                    {
                        missionEventLookup[eType] = new List<MissionEvent>();
                    }
                    missionEventLookup[eType].Add(evt);
                }
            }
        }

        private void ClearActions()
        {
            MissionActions = new List<MissionAction>();
            missionActionModuleLookup = new Dictionary<string, Payload.Module>();
        }

        private void ClearEvents()
        {
            MissionEvents = new List<MissionEvent>();
            missionEventLookup = new Dictionary<Payload.Module.EType, List<MissionEvent>>();
        }

        /// <summary>
        /// Lazy iterator: yields the action's own customEvents first, then the shared events for
        /// the action's module type. An event with no validModuleIds applies to every module of
        /// that type; otherwise the module's id must be listed. The lookups are read when the
        /// sequence is enumerated, not when the method is called.
        /// </summary>
        public IEnumerable<MissionEvent> GetActionEvents(Data.MissionAction action)
        {
            foreach (Data.MissionEvent evt in action.customEvents)
            {
                yield return evt;
            }
            Payload.Module module = GetModuleFromAction(action);
            // An action missing from the lookup yields only its custom events.
            if(module == null)
                yield break;
            if(missionEventLookup.TryGetValue(module.type, out List<Data.MissionEvent> events))
            {
                foreach (Data.MissionEvent evt in events)
                {
                    bool eventIsValidModule = false;
                    if (evt.validModuleIds == null || evt.validModuleIds.Length == 0)
                        eventIsValidModule = true;
                    else if(evt.validModuleIds.Contains(module.id))
                        eventIsValidModule = true;
                    if(eventIsValidModule)
                        yield return evt;
                }
            }
        }

        public PlanetaryBody GetCinematicPlanetaryBody()
        {
            return GetCinematicPlanetaryBody(currentPhaseIndex, currentTaskIndex);
        }

        /// <summary>
        /// The most specific setting wins: a task override beats a phase override, which beats the
        /// template's body; None when there is no template. Only the upper bounds of the indexes
        /// are checked, and an index past the end falls back to the coarser level.
        /// </summary>
        public PlanetaryBody GetCinematicPlanetaryBody(int phaseIndex, int taskIndex)
        {
            PlanetaryBody cinematicPlanetaryBody = PlanetaryBody.None;
            if (template != null)
            {
                cinematicPlanetaryBody = template.planetaryBody;
                if (phaseIndex < template.phases.Length)
                {
                    MissionTemplate.Phase phase = template.phases[phaseIndex];
                    if (phase.cinematicPlanetaryBodyOverride != PlanetaryBody.None)
                    {
                        cinematicPlanetaryBody = phase.cinematicPlanetaryBodyOverride;
                    }
                    if (taskIndex < phase.tasks.Length)
                    {
                        MissionTemplate.Phase.Task task = phase.tasks[taskIndex];
                        if (task.cinematicPlanetaryBodyOverride != PlanetaryBody.None)
                        {
                            cinematicPlanetaryBody = task.cinematicPlanetaryBodyOverride;
                        }
                    }
                }
            }

            return cinematicPlanetaryBody;
        }

        public Payload.Module GetModuleFromAction(MissionAction action)
        {
            // Null for any action name SetupModules did not register.
            if(!missionActionModuleLookup.TryGetValue(action.name, out Payload.Module module))
            {
                return null;
            }
            return module;
        }

        public override string ToString()
        {
            if (template == null)
                return base.ToString();

            return $"MISSION: {template.id}";
        }

        /// <summary>
        /// Needs a template. Checks run in order: a complete mission never needs action. Unless
        /// template.IsSoundingRocking, a missing or unready payload needs action only until
        /// construction starts, so a payload under construction returns false even with no vehicle.
        /// Next, a missing or unready vehicle needs action until construction or refit starts. A
        /// scheduled mission then needs action only when RequiresAttention is set; anything else
        /// returns true.
        /// </summary>
        public bool RequiresAction()
        {
            if(IsComplete)
                return false;

            if (!template.IsSoundingRocking)
            {
                if (payload == null || !payload.IsReady) // If already under construction, no longer need to construct it
                    return payload == null || !payload.IsUnderConstruction;
            }

            if(vehicle == null || !vehicle.isReady)
                return vehicle == null || (!vehicle.isUnderConstruction && !vehicle.isUnderRefit);

            if (isScheduled) // Once launched, starting a task doesn't require an action
            {
                if(RequiresAttention) // Except for when we manually force an update notice
                    return true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the partner agency's contribution and sets other to that agency; for a non-joint
        /// mission it returns 0 and other is null.
        /// </summary>
        public float GetJointMissionContribution(out Agency other)
        {
            other = null;
            if (IsJointMission)
            {
                other = templateInstance.jointMission.friendlyAgency;
                return templateInstance.jointMission.otherAgencyContribution;
            }
            return 0;
        }

        public float GetJointMissionContribution()
        {
            if (IsJointMission)
            {
                return templateInstance.jointMission.otherAgencyContribution;
            }
            return 0;
        }

        /// <summary>
        /// Copies the current crew into a new array so later crew changes don't alter it; a null or
        /// empty crew list leaves any earlier snapshot untouched.
        /// </summary>
        public void RegisterParticipation()
        {
            if (astronauts == null)
                return;
            int count = astronauts.Count;
            if(count == 0)
                return;
            participatingAstronauts = new CrewMember[count];
            for (int i = 0; i < count; i++)
            {
                participatingAstronauts[i] = astronauts[i];
            }
        }

        /// <summary>
        /// Each context string appends a fixed suffix to the template id, e.g. id M gives
        /// M_InstallationUpkeep; a template is required.
        /// </summary>
        public string InstallationUpkeepContext()
        {
            return $"{template.id}_InstallationUpkeep";
        }

        public string InstallationScienceContext()
        {
            return $"{template.id}_InstallationScience";
        }

        /// <summary>
        /// Request missions with both a context and a type use the context's localisation
        /// reference, and other missions use the template id; reference R in phase 2 gives
        /// R_RewardScience_2.
        /// </summary>
        public string RewardScienceContext()
        {
            if (requestMissionContext != null && requestMissionType != null)
            {
               return requestMissionContext.localisationReference + RewardScienceSuffix +  string.Format("_{0}", currentPhaseIndex);
            }
            else
            {
                return template.id + RewardScienceSuffix + string.Format("_{0}", currentPhaseIndex);
            }
        }

        /// <summary>
        /// Same format for any base string and phase, so a caller can build the context for a phase
        /// other than the current one.
        /// </summary>
        public static string AddRewardScienceSuffix(string str, int phase)
        {
            return str + RewardScienceSuffix + string.Format("_{0}", phase);
        }

        /// <summary>
        /// Packs the request type, context and instance into a RequestMissionData, and the template
        /// instance derives the id from it.
        /// </summary>
        public string GetStatsId()
        {
            return templateInstance.GetStatsId(new RequestMissionData()
            {
                requestMissionType = requestMissionType,
                requestMissionContext = requestMissionContext,
                templateInstance = templateInstance
            });
        }

        /// <summary>
        /// The first match wins. A joint final-Mars mission gets a partner-specific name, with a
        /// separate Soviet Union tag while Simulation.HasSovietUnionFallen is false and the
        /// partner's type is Russia. A request mission with a context uses its localisation
        /// reference; otherwise Name_ plus a non-empty template id. Returns the empty string when
        /// none applies.
        /// </summary>
        public string LocalisationTag()
        {
            string tag = string.Empty;
            if (template != null)
            {
                if (template.IsFinalMarsMission && IsJointMission)
                {
                    if(!Simulation.HasSovietUnionFallen() && templateInstance.jointMission.friendlyAgency.type == Agency.Type.Russia)
                        tag = "Name_" + template.id + "_Joint_Soviet_Union";
                    else
                        tag = $"Name_{template.id}_Joint_{templateInstance.jointMission.friendlyAgency.type}";
                }
                else if (IsRequestMission && requestMissionContext != null)
                {
                    tag = requestMissionContext.localisationReference;
                }
                else if (!string.IsNullOrEmpty(template.id))
                {
                    tag = "Name_" + template.id;
                }
            }
            return tag;
        }

        /// <summary>
        /// Same precedence as LocalisationTag, but without the partner split or the empty-id check:
        /// joint final-Mars missions share one _Joint tag, and request descriptions add _Desc to
        /// the reference.
        /// </summary>
        public string LocalisationTagDescription()
        {
            string tag = string.Empty;
            if (template != null)
            {
                if (template.IsFinalMarsMission && IsJointMission)
                {
                    tag = "Description_" + template.id + "_Joint";
                }
                else if (IsRequestMission && requestMissionContext != null)
                {
                    tag = requestMissionContext.localisationReference + "_Desc";
                }
                else
                {
                    tag = "Description_" + template.id;
                }
            }
            return tag;
        }

        /// <summary>
        /// Joint is tested before request, so a joint request mission is categorised as joint;
        /// every other mission is a milestone.
        /// </summary>
        public string LocalisationTagType()
        {
            string tag = string.Empty;
            if (IsJointMission)
            {
                tag = "Mission_Category_Joint";
            }
            else if (IsRequestMission)
            {
                tag = "Mission_Category_Request";
            }
            else
            {
                tag = "Mission_Category_Milestone";
            }
            return tag;
        }

        /// <summary>
        /// Adds the turn delays of phases 0 through phase inclusive to launchTurn; launch turn 10
        /// with delays 2 and 3 gives 12 for phase 0 and 15 for phase 1. phase must be below the
        /// phase count, and before launch the -1 launchTurn offsets the result.
        /// </summary>
        public int GetPhaseTurn(int phase)
        {
            int turn = launchTurn;
            for (int i = 0; i <= phase; i++)
            {
                turn += template.phases[i].turnDelay;
            }
            return turn;
        }

        /// <summary>
        /// Uses the phase's own name when the template has phases and falls back to the mission
        /// name tag when it has none; phaseIndex must lie within the phases array.
        /// </summary>
        public string PhaseLocalisationTag(int phaseIndex)
        {
            string tag = string.Empty;
            if (template != null) 
            {
                if (template.phases != null && template.phases.Length > 0)
                {
                    tag = template.phases[phaseIndex].name;
                }
                else
                {
                    tag = LocalisationTag(); 
                }
            } 
            return tag;            
        }

        /// <summary>
        /// An explicit payload takes the place of the mission's own. The default tag is Name_ plus
        /// the payload id, and a template override for the request context can replace it. No
        /// payload gives the empty string.
        /// </summary>
        public string PayloadLocalisationNameTag(Payload payloadOverride = null) 
        {
            string tag = string.Empty;
            Payload actualPayload = payloadOverride != null ? payloadOverride : Payload;
            if (actualPayload != null)
            {
                tag = "Name_" + actualPayload.id;
                if (template != null)
                {
                    if (template.TryGetPayloadLocalisationNameOverride(actualPayload.id, requestMissionContext, out string outTag))
                    {
                        tag = outTag;
                    }
                }
            }
            return tag;
        }

        /// <summary>
        /// Description counterpart of PayloadLocalisationNameTag, with the same payload choice and
        /// override order.
        /// </summary>
        public string PayloadLocalisationDescriptionTag(Payload payloadOverride = null) 
        {
            string tag = string.Empty;
            Payload actualPayload = payloadOverride != null ? payloadOverride : Payload;
            if (actualPayload != null)
            {
                tag = "Description_" + actualPayload.id;
                if (template != null)
                {
                    if (template.TryGetPayloadLocalisationDescriptionOverride(actualPayload.id, requestMissionContext, out string outTag))
                    {
                        tag = outTag;
                    }
                }
            }
            return tag;
        }
        
        /// <summary>
        /// Maps each action name to its owning module; filled by SetupModules and read by
        /// GetModuleFromAction. Private, so it is not saved with the mission.
        /// </summary>
        private Dictionary<string, Payload.Module> missionActionModuleLookup = new Dictionary<string, Payload.Module>();

        /// <summary>
        /// Maps each module type to the events valid for it; GetActionEvents narrows each list
        /// further by module id.
        /// </summary>
        private Dictionary<Payload.Module.EType, List<MissionEvent>> missionEventLookup = new Dictionary<Payload.Module.EType, List<MissionEvent>>();

        /// <summary>
        /// A negative value means not cached; GetModifiedMarsReadinessRewards lets a value of 0 or
        /// more replace the computed base value.
        /// </summary>
        public float cachedMarsExperience = -1;
        public float cachedMarsPreparation = -1;

        /// <summary>
        /// Sums rewards over every phase. Each phase is read from cachedPhaseRewards when its slot
        /// holds a value, otherwise from simulation.GetModifiedAgencyMissionRewards with the flags
        /// passed through. A template with no phases is still evaluated once as phase 0. Cached and
        /// computed phases can mix: a cache of length 1 with three phases reads phase 0 from the
        /// cache and computes phases 1 and 2.
        /// </summary>
        public UnifiedMissionRewards GetTotalMissionRewards(Agency agency, Simulation simulation, bool ignoreMilestone = true, bool getBasicRewards = false, bool ignoreContractor = false)
        {
            UnifiedMissionRewards totalRewards = new UnifiedMissionRewards();
            void GetRewards(int i)
            {
                if(cachedPhaseRewards != null && i < cachedPhaseRewards.Length && cachedPhaseRewards[i] != null)
                {
                    totalRewards.Add(cachedPhaseRewards[i]);
                    return;
                }

                MissionTemplate.MissionReward reward = template.GetPhaseMissionRewards(i);
                ModifiedMissionRewards phaseRewards = simulation.GetModifiedAgencyMissionRewards(agency, this, reward, ignoreMilestone, getBasicRewards, ignoreContractor);
                totalRewards.Add(phaseRewards);
            }

            if (template.PhaseCount == 0)
            {
                GetRewards(0);
            }
            else
            {
                for (int i = 0; i < template.PhaseCount; i++)
                {
                    GetRewards(i);
                }
            }

            return totalRewards;
        }

        /// <summary>
        /// Single-phase version of GetTotalMissionRewards with the same cache check, except the
        /// contractor flag is always passed as false.
        /// </summary>
        public UnifiedMissionRewards GetMissionPhaseRewards(Agency agency, Simulation simulation, int phaseIndex, bool ignoreMilestone = true, bool getBasicRewards = false)
        {
            UnifiedMissionRewards totalRewards = new UnifiedMissionRewards();
            if(cachedPhaseRewards != null && phaseIndex < cachedPhaseRewards.Length && cachedPhaseRewards[phaseIndex] != null)
            {
                totalRewards.Add(cachedPhaseRewards[phaseIndex]);
            }
            else
            {
                MissionTemplate.MissionReward reward = template.GetPhaseMissionRewards(phaseIndex);
                ModifiedMissionRewards phaseRewards = simulation.GetModifiedAgencyMissionRewards(agency, this, reward, ignoreMilestone, getBasicRewards, false);
                totalRewards.Add(phaseRewards);
            }
            return totalRewards;
        }

        /// <summary>
        /// Crew preparation is the rules' preparation target scaled by the simulation's percentage
        /// and rounded, e.g. target 200 at 15 percent gives 30. It is passed only for Mars
        /// preparation missions. Cached experience or preparation values of 0 or more then replace
        /// the matching base value.
        /// </summary>
        public ModifiedMarsReadiness GetModifiedMarsReadinessRewards(Agency agency, Simulation simulation)
        {
            float preparationPercentageFromCrew = simulation.GetMarsPreparationPercentageAmount();
            int baseMarsPreparationFromCrewAstronauts = MathUtility.RoundToInt(Data.instance.rules.marsReadinessTarget.preparation.value * (preparationPercentageFromCrew / 100f));
            ModifiedMarsReadiness modifiedMarsReadinessRewards = simulation.GetModifiedAgencyMarsReadiness(agency, this, template.marsReadinessExperience.value, 0, (template.isMarsPreparationMission ? baseMarsPreparationFromCrewAstronauts : 0));

            if (cachedMarsExperience >= 0)
                modifiedMarsReadinessRewards.SetBaseValue(ModifiedMarsReadiness.EReward.Experience, cachedMarsExperience, true);
            if (cachedMarsPreparation >= 0)
                modifiedMarsReadinessRewards.SetBaseValue(ModifiedMarsReadiness.EReward.Preparation, cachedMarsPreparation, true);

            return modifiedMarsReadinessRewards;
        }

        /// <summary>
        /// Stores a phase's funds, science, science turns, support and diplomacy; null rewards are
        /// ignored. The array is created or grown to phaseIndex + 1: length 2 with phaseIndex 4
        /// grows to 5 and leaves slots 2 and 3 null, which the reward getters treat as not cached.
        /// Array.Resize allocates a new array, so a mission copied earlier stops sharing the cache
        /// once it grows.
        /// </summary>
        public void UpdateCachedPhaseRewards(int phaseIndex, ModifiedMissionRewards rewards)
        {
            if(rewards == null)
                return;
            if(cachedPhaseRewards == null)
                cachedPhaseRewards = new CachedPhaseRewards[phaseIndex+1];
            else if(cachedPhaseRewards.Length <= phaseIndex)
                Array.Resize(ref cachedPhaseRewards, phaseIndex+1);
            if(cachedPhaseRewards[phaseIndex] == null)
                cachedPhaseRewards[phaseIndex] = new CachedPhaseRewards();
            cachedPhaseRewards[phaseIndex].funds = rewards.Funds;
            cachedPhaseRewards[phaseIndex].science = rewards.Science;
            cachedPhaseRewards[phaseIndex].scienceTurns = rewards.ScienceTurns;
            cachedPhaseRewards[phaseIndex].support = rewards.Support;
            cachedPhaseRewards[phaseIndex].diplomacy = rewards.Diplomacy;
        }   
    }
}
