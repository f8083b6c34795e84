/*
 * Builds lookup caches from loaded game data, maps each message type on the history stream to its
 * handler and, for some types, a validator, and restores saved research, mission path and event
 * log state when a game loads. The constructor must run before OnLoad, which reads universe and
 * expects it to be set. The rest of this part works on the shared gamedata and universe. It grants
 * mission failure, phase and Mars readiness rewards, answers and changes installation state
 * through mission states and timed incomes, scores mission difficulty, and computes or applies
 * abort refunds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Valrovel;
using Valrovel.TechTrees.Runtime;
using Valrovel.Control;
using Valrovel.Model;
using static Valrovel.Data;
using static Valrovel.Data.Event;
using Messages;
using static Valrovel.View.NetMessages;
using UnityEngine;

namespace Valrovel.View {
    public partial class Simulation {
        /// <summary>
        /// Static events, so one subscription hears every Simulation instance rather than a single
        /// game.
        /// </summary>
        public static event OnResearchComplete onResearchComplete;
        public static event OnBuildingComplete onBuildingComplete;
        public static event OnVehiclePartLevelIncrease onVehiclePartLevelIncrease;

        
        const string BuildingAstronautTraining = "Building_AstronautTraining";
        /// <summary>
        /// Keyed by the exact runtime type of a message, one validator per type. Validate looks up
        /// GetType(), so a subclass of a registered message type does not inherit its base type's
        /// validator.
        /// </summary>
        readonly Dictionary<Type, Func<Message, bool>> validators = new Dictionary<Type, Func<Message, bool>>();
        Data.Event.Context templateContext;
        
        public Data gamedata { get; private set; }
        public Universe universe { get; private set; }
        /// <summary>
        /// Message stream that SetupListeners subscribes to; OnLoad also pushes saved mission paths
        /// through it.
        /// </summary>
        public EventStream<Message> history { get; private set; }
        // Do not modify EventLog, as it is not sent to clients as part of the game state update
        public GameEventLog EventLog { get; private set; }

        // Searches a decision message to see if it has any milestone completions
        private Regex milestonePattern = new Regex(@"(\d+)\s*,\s*(\w+)");
        // Used to circumvent complex simulations when evaluating conditions
        private Regex memoryPattern = new Regex(@"(\w+)\s*=\s*(\d+.\d*)");
        /// <summary>
        /// Maps a planet to its moons. Planets missing from this map, and the moons themselves,
        /// have no key, so a plain indexer lookup on them would throw.
        /// </summary>
        private Dictionary<PlanetaryBody, List<PlanetaryBody>> planetaryBodyMoons = new Dictionary<PlanetaryBody, List<PlanetaryBody>>()
        {
            { PlanetaryBody.Earth, new List<PlanetaryBody>{PlanetaryBody.Moon}},
            { PlanetaryBody.Mars, new List<PlanetaryBody>{PlanetaryBody.Phobos, PlanetaryBody.Deimos}},
            { PlanetaryBody.Jupiter, new List<PlanetaryBody>{ PlanetaryBody.Io, PlanetaryBody.Europa, PlanetaryBody.Ganymede, PlanetaryBody.Callisto}},
            { PlanetaryBody.Saturn, new List<PlanetaryBody>{ PlanetaryBody.Mimas, PlanetaryBody.Iapetus, PlanetaryBody.Enceladus, PlanetaryBody.Rhea, PlanetaryBody.Tethys, PlanetaryBody.Titan, PlanetaryBody.Hyperion, PlanetaryBody.Phoebe, PlanetaryBody.Dione}},
            { PlanetaryBody.Uranus, new List<PlanetaryBody>{ PlanetaryBody.Ariel, PlanetaryBody.Umbriel, PlanetaryBody.Titania, PlanetaryBody.Oberon}},
            { PlanetaryBody.Neptune, new List<PlanetaryBody>{ PlanetaryBody.Triton}},
        };
        readonly HashSet<Data.Event> failedEvents = new HashSet<Data.Event>();
        readonly List<Data.Event.Context> contexts = new List<Data.Event.Context>();
        readonly List<EventOccurance> eventsList = new List<EventOccurance>();
        readonly Dictionary<string, bool> attemptedEvents = new Dictionary<string, bool>();

        /// <summary>
        /// Prepares the shared gamedata in place. Each tech node is stamped with its tree's type,
        /// and the research and mission template caches are filled under both the exact id and its
        /// lower-invariant form. A later entry with the same id overwrites an earlier one. universe
        /// may be null here, but OnLoad dereferences it.
        /// </summary>
        public Simulation(Data data, Universe universe = null,  ILogger logger = null) {
            gamedata = data;
            foreach(TechTreeData techTree in gamedata.techTrees)
            {
                foreach(BaseNodeData node in techTree.nodes)
                {
                    // Gives each node its tree type directly, so code holding only a node need not
                    // search the trees for its owner.
                    node.techTree = techTree.type;
                }
            }
            foreach (Data.Research tech in gamedata.researchRework)
            {
                // Stored twice so either casing finds it. "Rocket_A" is stored under "Rocket_A"
                // and "rocket_a"; an id that is already lowercase just writes the same key twice.
                gamedata.researchCache[tech.id] = tech;
                gamedata.researchCache[tech.id.ToLowerInvariant()] = tech;
            }

            foreach(var missionTemplate in gamedata.missionTemplates)
            {
                gamedata.missionTemplateCache[missionTemplate.id] = missionTemplate;
                gamedata.missionTemplateCache[missionTemplate.id.ToLowerInvariant()] = missionTemplate;
            }

            this.universe = universe;
            // Created before SetupListeners, which subscribes to this stream; the listeners would
            // have nothing to attach to if the order were reversed.
            history = new EventStream<Message>(logger, null);
            EventLog = new GameEventLog();
            
            SetupListeners();
        }

        /// <summary>
        /// Research saves are pruned first. Then every agency's saved mission paths are replayed as
        /// messages, the recent occurred events and the upcoming events are moved into EventLog,
        /// and the log is refreshed for the current turn. Clearing the universe lists means a
        /// second OnLoad would not add the same events again.
        /// </summary>
        public void OnLoad() {
            ValidateResearchSaves();
            foreach (var agency in universe.agencies)
            {
                foreach (var missionPath in agency.missionPaths)
                {
                    // Push any saved mission templates back to AI construction code
                    history.Enqueue(missionPath, true);
                    // Step runs right after each Enqueue rather than once at the end, so each path
                    // is handled before the next is queued, in agency then path order.
                    history.Step();
                }
            }
            
            // Restore recent logs, dropping those that are now out of date
            foreach (var gameEvent in universe.expiredEvents)
            {
                // Keeps events from the last eleven turns. At turn 30 the cutoff is 18, so an
                // event from turn 19 is kept and one from turn 18 is dropped (18 > 18 is false).
                if (gameEvent.Turn > universe.turn - 12)
                {
                    EventLog.AddOccurred(gameEvent);
                }
            }
            universe.expiredEvents.Clear();
            
            // Set up upcoming events on the event log
            foreach (GameEventLog.GameEvent upcomingGameEvent in universe.upcomingEvents)
            {
                EventLog.AddUpcoming(upcomingGameEvent);
            }
            universe.upcomingEvents.Clear();
            // Called after both lists are loaded, so the refresh sees occurred and upcoming events
            // together.
            EventLog.RefreshEvents(universe.turn, false);
        }

        /// <summary>
        /// For each agency, collects the research ids reachable from every tech tree node for that
        /// agency type and from every era reward. Any missing id gets a zero progress entry.
        /// Progress for ids outside that set is then removed, along with the completion record, the
        /// completion turn and the active research slot when they refer to such an id.
        /// </summary>
        void ValidateResearchSaves() {
            HashSet<string> validResearchIDs = new HashSet<string>();
            foreach (Agency agency in universe.agencies)
            {
                foreach (TechTreeData techTree in gamedata.techTrees)
                {
                    foreach (var node in techTree.GetTechNodes())
                    {
                        // Returns null for a node that has no research for this agency type; such
                        // nodes are skipped and add no valid id.
                        Data.Research research = node.GetResearch(agency.type, this);
                        if (research != null)
                        {
                            if (!agency.researchProgress.ContainsKey(research.id))
                            {
                                agency.researchProgress.Add(research.id, 0);
                            }
                            validResearchIDs.Add(research.id);
                        }
                    }

                    foreach (EraCompletionReward reward in techTree.eraRewards)
                    {
                        // Era rewards are resolved by id rather than through a node, and an
                        // unknown id yields null and is skipped.
                        Data.Research research = GetResearch(reward.id);
                        if (research != null)
                        {
                            if (!agency.researchProgress.ContainsKey(research.id))
                            {
                                agency.researchProgress.Add(research.id, 0);
                            }
                            validResearchIDs.Add(research.id);
                        }
                    }

                }

                // clear any stale data
                foreach (string researchId in new HashSet<string>(agency.researchProgress.Keys)) //copy so that we can modify the collection when we remove the bad data.
                {
                    // Iterates a copy of the keys, so removing entries from researchProgress
                    // inside the loop does not invalidate the enumeration.
                    if (!validResearchIDs.Contains(researchId))
                    {
                        agency.researchProgress.Remove(researchId);
                        if (agency.researchCompleted.Contains(researchId))
                        {
                            agency.researchCompleted.Remove(researchId);
                        }
                        if (agency.researchTurnCompleted.ContainsKey(researchId))
                        {
                            agency.researchTurnCompleted.Remove(researchId);
                        }

                        // Matches by id, so active research whose id was pruned is dropped through
                        // ClearActiveResearch rather than left pointing at removed data.
                        if (agency.activeResearch != null && agency.activeResearch.id == researchId)
                        {
                            agency.ClearActiveResearch();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// OnReceived is attached for every message; each Listen call binds one message type to its
        /// handler. Validators registered here are stored in the validators map and are read by
        /// Validate.
        /// </summary>
        void SetupListeners() {
            history.OnReceived += History_HandleMessage;

            // universe
            history.Listen<UniverseCreate>(UniverseCreate_HandleMessage);
            history.Listen<UniverseStart>(UniverseStart_HandleMessage);
            SetValidator<UniverseAdvanceTurn>(UniverseAdvanceTurn_Validate);
            history.Listen<UniverseAdvanceTurn>(UniverseAdvanceTurn_ApplyEdits);

            // agency
            history.Listen<AgencyCreate>(AgencyCreate_HandleMessage);
            SetValidator<AgencyEndTurn>(AgencyEndTurn_Validate);
            history.Listen<AgencyEndTurn>(PerformAgencyEndTurn);
            history.Listen<AgencySetAI>(OnAgencySetAI);
            history.Listen<AgencySetActiveResearch>(OnAgencySetActiveResearch);
            history.Listen<AgencyCheat>(OnAgencyCheat);
            history.Listen<ChangeDifficulty>(OnChangeDifficulty);
            history.Listen<DiplomacyModify>(OnDiplomacyModify);

            // base
            SetValidator<AgencyBuyPlotLegacy>(AgencyBuyPlotLegacy_Validate);
            history.Listen<AgencyBuyPlotLegacy>(AgencyBuyPlotLegacy_ApplyEdits);
            history.Listen<BaseLayoutCreate>(BaseLayoutCreate_ApplyEdits);
            SetValidator<BlockerRemove>(BlockerRemove_Validate);
            history.Listen<BlockerRemove>(BlockerRemove_ApplyEdits);
            SetValidator<BuildingCreate>(BuildingCreate_Validate);
            history.Listen<BuildingCreate>(BuildingCreate_ApplyEdits);
            history.Listen<BuildingCreateLegacy>(BuildingCreateLegacy_ApplyEdits);
            history.Listen<BuildingDestroy>(BuildingDestroy_ApplyEdits);

            // vehicle designs
            history.Listen<VehicleDesignSave>(OnVehicleDesignSave);
            history.Listen<VehicleDesignDelete>(OnVehicleDesignDelete);

            // events
            history.Listen<PopulateUniverseEvents>(OnPopulateUniverseEvents);
            history.Listen<EventOptionChosen>(OnEventOptionChosen);
            history.Listen<EventBackground>(OnEventBackground);

            // missions
            history.Listen<MissionCreate>(OnMissionCreate);
            history.Listen<MissionPayloadBuildOrModify>(OnMissionPayloadBuildOrModify);
            history.Listen<MissionPayloadScrap>(OnMissionPayloadScrap);
            history.Listen<MissionVehicleBuildOrModify>(OnMissionVehicleBuildOrModify);
            history.Listen<MissionVehicleScrap>(OnMissionVehicleScrap);
            history.Listen<MissionScheduleOrReschedule>(OnMissionScheduleOrReschedule);
            history.Listen<MissionAbort>(OnMissionAbort);
            history.Listen<MissionSucceedLaunch>(OnMissionSucceedLaunch);
            history.Listen<MissionFailLaunch>(OnMissionFailLaunch);
            history.Listen<MissionTaskRestart>(OnMissionTaskRestart);
            history.Listen<MissionPhaseFinish>(OnMissionPhaseFinish);
            history.Listen<MissionFinish>(OnMissionFinish);
            history.Listen<CreateMissionPath>(OnCreateMissionPath);
            history.Listen<DestroyMissionPath>(OnDestroyMissionPath);
            SetValidator<MissionRequest>(ValidateMissionRequest);
            history.Listen<MissionRequest>(OnMissionRequest);
            SetValidator<GameFinish>(HasNoVictorYet);
            history.Listen<GameFinish>(OnGameFinish);

            // crew
            history.Listen<CrewAddRecruit>(OnCrewAddRecruit);
            history.Listen<CrewRemoveRecruit>(OnCrewRemoveRecruit);
            SetValidator<CrewHire>(IsCrewHirable);
            history.Listen<CrewHire>(OnCrewHire);
            history.Listen<CrewDismiss>(OnCrewDismiss);
            history.Listen<CrewMemberRename>(OnCrewMemberRename);
        }

        /// <summary>
        /// Wraps the typed validator so it can sit in the type-keyed map. The cast holds because
        /// Validate looks up by the message's exact type. A second call for the same type replaces
        /// the earlier validator.
        /// </summary>
        public void SetValidator<TEvent>(Func<TEvent, bool> validator) where TEvent : Message {
            validators[typeof(TEvent)] = (@event) => validator((TEvent)@event);
        }

        /// <summary>
        /// A null message fails. A type with no registered validator passes. For example, a
        /// MissionCreate has no validator set in SetupListeners and returns true.
        /// </summary>
        public bool Validate(Message @event) {
            if (@event == null) {
                return false;
            }
            if (validators.TryGetValue(@event.GetType(), out Func<Message, bool> validator)) {
                return validator(@event);
            }
            return true;
        }
        
        void HandleFunc(Mission arg1) {
        }
        
        /// <summary>
        /// Without the FailedLaunchScienceReward trait, science is granted only when the launch
        /// succeeded and the template has phases. With the trait, science is granted for any
        /// failure. The value comes from the agency's modified rewards and becomes a timed science
        /// income; a joint mission adds the same income to the friendly agency.
        /// </summary>
        void ApplyMissionFailureRewards(Agency agency, Mission mission, Data.MissionTemplate.MissionReward missionReward)
        {
            float missionFailureScienceMultiplier = 1;
            if (!agency.HasTrait(Data.AgencyTrait.EAgencyTrait.FailedLaunchScienceReward))
            {
                if (mission.launchResult.state != Mission.LaunchResult.State.Success
                    || mission.template.PhaseCount == 0) //Spacefaring collective missions that didn't actually launch anything in reality shouldn't grant values.
                {
                    return;
                }
            }
            var missionModifiers = GetModifiedAgencyMissionRewards(agency, mission, missionReward);
            int sciencePoints = missionModifiers.Science;
            sciencePoints = Mathf.RoundToInt(missionModifiers.Science * missionFailureScienceMultiplier);
            int failureTurns = GetMissionFailureRewardDuration(mission, missionReward);

            // The income runs until the current turn plus the failure duration, for example turn
            // 20 with 3 failure turns gives endTurn 23.
            agency.scienceIncomes.Add(new Agency.EventIncome()
            {
                agency = agency,
                context = mission.RewardScienceContext(),
                value = sciencePoints,
                endTurn = universe.turn + failureTurns,
                missionGuid = mission.guid,
            });
            if (mission.IsJointMission)
            {
                // The partner's entry still names the primary agency in its agency field, with the
                // same value and mission guid.
                mission.templateInstance.jointMission.friendlyAgency.scienceIncomes.Add(new Agency.EventIncome()
                {
                    agency = agency,
                    context = mission.RewardScienceContext(),
                    value = sciencePoints,
                    endTurn = universe.turn + failureTurns,
                    missionGuid = mission.guid,
                });
            }
        }

        // This is scored when a phase of a template is scored, not when the mission has completed
        void ApplyPhaseCompleteRewards(Agency agency, Mission mission, Data.MissionTemplate.MissionReward missionReward, int turnsRemaining, int phaseIndex)
        {
            // On the last phase the template's primary milestone is also achieved. Turn bonuses
            // are computed before the phase rewards are cached and granted, so the cache and the
            // grants below use the same missionModifiers object.
            var missionModifiers = GetModifiedAgencyMissionRewards(agency, mission, missionReward);
            if (mission.IsLastPhase)
            {
                AgencyAchieveMilestone(agency, mission.template.primaryMilestone,
                mission);
            }
            
            var modifier = GetAgencyTurnRewardPercentage(agency, mission);
            GetTurnsRemainingBonuses(turnsRemaining, modifier, missionModifiers);

            // Caches the rewards for this phase index on the mission before any agency totals
            // change.
            mission.UpdateCachedPhaseRewards(phaseIndex, missionModifiers);

            // Funds and support are added at once, while science is paid as an income lasting
            // scienceTurns from the current turn.
            agency.funds += missionModifiers.Funds;
            agency.support += missionModifiers.Support;
            agency.scienceIncomes.Add(new Agency.EventIncome()
            {
                agency = agency,
                context = mission.RewardScienceContext(),
                value = missionModifiers.Science,
                endTurn = universe.turn + missionReward.scienceTurns,
                missionGuid = mission.guid,
            });

            // A joint mission also changes diplomacy points between the two agencies by the
            // reward's Diplomacy value and gives the friendly agency the same funds, support and
            // science income.
            if (mission.IsJointMission)
            {
                var otherAgency = mission.templateInstance.jointMission.friendlyAgency;
                var diplomacy = GetDiplomacy(agency, otherAgency);
                ModifyDiplomacyStatusPoints(diplomacy, missionModifiers.Diplomacy);
                otherAgency.funds += missionModifiers.Funds;
                otherAgency.support += missionModifiers.Support;
                otherAgency.scienceIncomes.Add(new Agency.EventIncome()
                {
                    agency = agency,
                    context = mission.RewardScienceContext(),
                    value = missionModifiers.Science,
                    endTurn = universe.turn + missionReward.scienceTurns,
                    missionGuid = mission.guid,
                });
            }
        }
        
        /// <summary>
        /// Adds modified Mars experience to each agency that has unlocked Mars preparation. For a
        /// preparation mission it also tries to complete the preparation step. Only the primary
        /// agency's gains are cached on the mission; the partner's gains in a joint mission are
        /// applied but their returned values are discarded.
        /// </summary>
        void ApplyMarsPreparationRewards(Agency agency, Mission mission, Data.MarsReadiness.Experience marsReadinessExperience, bool isMarsPreparationMission)
        {
            Tuple<float, float> IncreaseMarsPreparation(Agency agency)
            {
                float cachedExperience = 0;
                float cachedPreparation = 0;
                
                float experience = marsReadinessExperience.value;
                Valrovel.Model.Modifiers.ModifiedMarsReadiness modifiedValues =
                    GetModifiedAgencyMarsReadiness(agency, mission, experience);
                agency.marsReadinessCurrent.experience.value += modifiedValues.Experience;
                cachedExperience = modifiedValues.Experience;

                if (isMarsPreparationMission)
                {
                    // The share of the preparation target one mission needs, for example a target
                    // of 200 at 25 percent gives 50.
                    float requiredExperience =
                        gamedata.rules.marsReadinessTarget.preparation.value *
                        (GetMarsPreparationPercentageAmount() / 100f);
                    // cachedPreparation stays 0 unless the agency accepts the completion for this
                    // template and turn.
                    if (agency.TryCompletePreparationMission(mission.template, universe.turn,
                            requiredExperience))
                    {
                        cachedPreparation = requiredExperience;
                    }
                }

                return new Tuple<float, float>(cachedExperience, cachedPreparation);
            }

            float cachedExperience = 0, cachedPreparation = 0;
            if (HasAgencyUnlockedMarsPreparation(agency))
            {
                (cachedExperience, cachedPreparation) = IncreaseMarsPreparation(agency);
            }
            // When the agency has not unlocked Mars preparation, both cached values are written as
            // 0, which replaces any earlier values on the mission.
            mission.cachedMarsExperience = cachedExperience;
            mission.cachedMarsPreparation = cachedPreparation;
            if (mission.IsJointMission)
            {
                Agency otherAgency = mission.templateInstance.jointMission.friendlyAgency;
                if (HasAgencyUnlockedMarsPreparation(otherAgency))
                {
                    IncreaseMarsPreparation(otherAgency);
                }
            }
        }
        
        /// <summary>
        /// Positive means the launch is still ahead, 0 means this turn, negative means it has
        /// passed.
        /// </summary>
        int GetTurnsTilMission(Mission mission)
        {
            return mission.launchTurn - universe.turn;
        }
        
        //=== Installation Controller
        
        public bool AgencyHasActiveInstallations(Agency agency)
        {
            return AgencyHasActiveInstallations(agency, out _);
        }
        
        /// <summary>
        /// Collects the installation id of every mission in the InstallationActive state. The set
        /// removes duplicates, so two active missions for one installation count once.
        /// </summary>
        public bool AgencyHasActiveInstallations(Agency agency, out HashSet<string> installationIds)
        {
            installationIds = new HashSet<string>();
            foreach (var mission in agency.missions)
            {
                if (mission.missionState == Mission.EState.InstallationActive)
                {
                    installationIds.Add(mission.template.installationId);
                }
            }
            return installationIds.Count > 0;
        }
        public bool AgencyHasStartedInstallations(Agency agency)
        {
            return AgencyHasStartedInstallations(agency, out _);
        }
        /// <summary>
        /// Counts non-request installation missions that are unfinished or succeeded. The ids of
        /// expired ones are then subtracted from the rest, so an installation with any expired
        /// mission is excluded even if another of its missions is still running.
        /// </summary>
        public bool AgencyHasStartedInstallations(Agency agency, out HashSet<string> installationIds)
        {
            installationIds = new HashSet<string>();
            HashSet<string> installationIdsUnti = new HashSet<string>();
            foreach (Mission mission in agency.missions)
            {
                if (!mission.IsRequestMission && mission.template.IsInstallationMission)
                {
                    if (!mission.IsComplete || mission.IsSuccess)
                    {
                        if (mission.missionState == Mission.EState.InstallationExpired) 
                        {
                            installationIdsUnti.Add(mission.template.installationId);
                        }
                        else
                        {
                            installationIds.Add(mission.template.installationId);
                        }
                    }
                }
            }
            installationIds.ExceptWith(installationIdsUnti);
            return installationIds.Count > 0;
        }
        public bool IsAgencyInstallationActive(Agency agency, string installationId)
        {
            return AgencyHasActiveInstallations(agency, out var installationIds) && installationIds.Contains(installationId);
        }
       
        public bool IsAgencyInstallationStarted(Agency agency, string installationId)
        {
            return AgencyHasStartedInstallations(agency, out var installationIds) && installationIds.Contains(installationId);
        }
        public bool IsAgencyInstallationComplete(Agency agency, string installationId)
        {
            return IsAgencyInstallationComplete(agency, installationId, out _);
        }

        /// <summary>
        /// Finds the installation by a linear scan of gamedata. An unknown id gives false with a
        /// null installation. Otherwise it is complete once every milestone dependency is
        /// completed, so an installation with no dependencies is complete at once.
        /// </summary>
        public bool IsAgencyInstallationComplete(Agency agency, string installationId, out Installation installation)
        {
            installation = Array.Find(gamedata.installations, i => i.id == installationId);
            if (installation == null)
            {
                return false;
            }
            foreach (var milestoneId in installation.milestoneDependencies)
            {
                if (!HasAgencyCompletedMilestone(agency, milestoneId))
                {
                    return false;
                }
            }
            return true;
        }
        
        public bool TryGetInstallationLaunchDate(Agency agency, string installationId, out Data.Date date)
        {
            return TryGetInstallationLaunchDate(agency, installationId, out _, out date);
        }
        
        /// <summary>
        /// For a complete installation, takes the first successful mission per milestone dependency
        /// and picks the one with the latest end turn. It subtracts the lifetime from that end
        /// turn. Created on turn 40 with lifetime 24, the end turn is 64 and the date is for turn
        /// 40.
        /// </summary>
        public bool TryGetInstallationLaunchDate(Agency agency, string installationId, out Installation installation, out Data.Date date)
        {
            if (IsAgencyInstallationComplete(agency, installationId, out installation))
            {
                var launchedMissions = new List<Mission>();
                foreach (var milestoneId in installation.milestoneDependencies)
                {
                    // Find returns the first successful mission whose template id equals the
                    // milestone id; later successes for the same template are ignored.
                    var mission = agency.missions.Find(x => x.template.id == milestoneId && x.IsSuccess);
                    if (mission != null)
                    {
                        launchedMissions.Add(mission);
                    }
                }
                launchedMissions.Sort((a, b) => a.InstallationEndTurn.CompareTo(b.InstallationEndTurn));
                var lastMissionComplete = launchedMissions.LastOrDefault();
                if (lastMissionComplete != null)
                {
                    date = gamedata.GetDate(lastMissionComplete.InstallationEndTurn - installation.data.lifetime);
                    return true;
                }
            }
            date = null;
            return false;
        }
        
        /// <summary>
        /// Any failed guard or unmet milestone returns false before any state changes. On success
        /// it sets the end turn and adds upkeep as a negative funds income and science as a
        /// positive income, both ending at that turn. It then marks the mission active and unlocks
        /// the spacepedia article for human agencies.
        /// </summary>
        public bool AgencyCreateNewInstallation(Agency agency, Mission mission)
        {
            if (agency == null || mission == null || mission.template == null || !mission.template.IsInstallationMission || mission.IsRequestMission)
                    return false;

            var installation = Array.Find(gamedata.installations, i => i.id == mission.template.installationId);
            if (installation == null)
                return false;

            // Check Milestone requirements
            // Mission Request has already been validated prior to creation
            foreach (var milestoneId in installation.milestoneDependencies)
            {
                if (!HasAgencyCompletedMilestone(agency, milestoneId))
                {
                    return false;
                }
            }
            var rewards = installation.data;
            // At turn 10 with lifetime 20, both incomes end at turn 30, for example a funds income
            // of -5 when upkeep is 5.
            int turn = universe.turn + rewards.lifetime;

            mission.InstallationEndTurn = turn;
            
            agency.fundsIncomes.Add(new Agency.EventIncome()
            {
                agency = agency,
                context = mission.InstallationUpkeepContext(),
                value = -rewards.upkeep,
                endTurn = turn,
                missionGuid = mission.guid
            });

            agency.scienceIncomes.Add(new Agency.EventIncome()
            {
                agency = agency,
                context = mission.InstallationScienceContext(),
                value = rewards.science,
                endTurn = turn,
                missionGuid = mission.guid
            });
            
            mission.missionState = Mission.EState.InstallationActive;
            if (!agency.isAI)
            {
                // Only human agencies unlock the article; AI agencies skip the spacepedia.
                Controller.Instance.spacepedia.UnlockArticle(true, new string[] { installation.LocalisationContext(agency.type) });
            }
            return true;
        }

        /// <summary>
        /// An unknown id returns default(Installation.Data) instead of failing.
        /// </summary>
        public Installation.Data GetInstallationRewards(string installationId)
        {
            var installation = Array.Find(gamedata.installations, i => i.id == installationId);
            if (installation == null)
            {
                return default;
            }
            return installation.data;
        }

        public Installation GetInstallation(string installationId)
        {
            return Array.Find(gamedata.installations, i => i.id == installationId);
        }
        
        /// <summary>
        /// Has no effect unless the mission is InstallationActive. Otherwise it removes the
        /// installation's upkeep and science incomes before their end turn and marks the mission
        /// expired. It also drops pending solo and joint requests for the same installation that
        /// are not already in progress.
        /// </summary>
        public void AgencyDecommissionInstallation(Agency agency, Mission mission)
        {
            if (mission.missionState != Mission.EState.InstallationActive)
                return;
            agency.fundsIncomes.RemoveAll(x => x.context == mission.InstallationUpkeepContext()); // these will expire anyway but in the case of big events this might just be more accurate.
            agency.scienceIncomes.RemoveAll(x => x.context == mission.InstallationScienceContext());
            // Moves the end turn to now, so InstallationEndTurn records when the installation
            // actually stopped.
            mission.InstallationEndTurn = universe.turn;
            mission.missionState = Mission.EState.InstallationExpired;
            // Any request missions that have not been started are to be destroyed
            agency.missionRequests.RemoveAll(mr => mr.templateInstance.template.installationId == mission.template.installationId
                                                   && !GetAgencyMissionInProgress(agency, mr.templateInstance, mr.requestMissionType, mr.requestMissionContext));
            // Joint mission requests should have the same rules
            agency.jointMissionRequests.RemoveAll(mr => mr.templateInstance.template.installationId == mission.template.installationId
                                                   && !GetAgencyMissionInProgress(agency, mr.templateInstance, mr.requestMissionType, mr.requestMissionContext));
        }
        
        /// <summary>
        /// A null or phaseless mission, or one with no milestone matching its template id, scores
        /// 1. Otherwise it starts from the milestone's difficulty, adds 1 for a Challenging request
        /// type and adds 1 when the template's research node is era 1 and any task has mission
        /// rules. The result is clamped to 1–5. For example 3 + 1 + 1 gives 5, 5 + 2 is clamped to
        /// 5, and 0 is raised to 1.
        /// </summary>
        public int GetMissionDifficulty(Mission mission)
        {
            if (mission == null || mission.template.PhaseCount == 0)
                return 1;
            var milestone = Array.Find(gamedata.milestones, m => m.id == mission.template.id);
            if (milestone == null)
                return 1; // No milestone = lowest difficulty.
            int difficulty = milestone.difficulty;
            if (mission.IsRequestMission)
            {
                if (mission.requestMissionType.type == Data.MissionTemplate.RequestMissionType.EType.Challenging_1
                    || mission.requestMissionType.type == Data.MissionTemplate.RequestMissionType.EType.Challenging_2
                    || mission.requestMissionType.type == Data.MissionTemplate.RequestMissionType.EType.Challenging_3
                ) // Challenging missions are medium difficulty.
                {
                    difficulty++;
                }
            }
            // Any mission that requires slightly better scientific tools increases in difficulty.
            var node = GetNodeFromResearch(mission.template.id);
            if (node != null && node.era == 1)
            {
                bool checkedMissionRules = false;
                foreach (var phase in mission.template.phases)
                {
                    foreach (var task in phase.tasks)
                    {
                        if (task.GetMissionRules(mission).Any())
                        {
                            checkedMissionRules = true;
                            // This break leaves only the task loop; later phases are still
                            // scanned, but the flag cannot change back.
                            break;
                        }
                    }
                }
                if (checkedMissionRules)
                {
                    difficulty++;
                }
            }
            return Mathf.Clamp(difficulty, 1, 5);
        }

        // This is the view of what will be refunded and what the respective status is
        public int GetAgencyMissionAbortRefund(Agency agency, Mission mission)
        {
            return GetAgencyMissionAbortRefund(agency, mission, out _, out _);
        }
       
        /// <summary>
        /// Once the mission has begun there is no refund and both percentages are 0. Before that,
        /// the total is the payload refund plus the vehicle refund, each also reporting its
        /// percentage.
        /// </summary>
        public int GetAgencyMissionAbortRefund(Agency agency, Mission mission, out int payloadPercentage, out int vehiclePercentage)
        {
            if (mission.hasBegun)
            {
                payloadPercentage = 0;
                vehiclePercentage = 0;
                return 0;
            }

            return GetAgencyPayloadRefund(agency, mission, out payloadPercentage) + GetAgencyVehicleRefund(agency, mission, out vehiclePercentage);
        }
        
        /// <summary>
        /// Does nothing after the mission has begun. Otherwise it applies the payload refund and
        /// then the vehicle refund.
        /// </summary>
        public void ApplyAgencyMissionAbortRefund(Agency agency, Mission mission)
        {
            if (mission.hasBegun)
            {
                return;
            }
            ApplyAgencyPayloadRefund(agency, mission);
            ApplyAgencyVehicleRefund(agency, mission);
        }

        /// <summary>
        /// Returns only the payload share, discarding its percentage.
        /// </summary>
        public int GetAgencyPayloadRefund(Agency agency, Mission mission)
        {
            return GetAgencyPayloadRefund(agency, mission, out _);
        }
    }
}
