/*
 * Runs the turns of one AI-controlled agency and draws an IMGUI debug overlay for it. Start picks
 * or creates the agency's AIStrategy, starts the Run coroutine and adds OnGUI to Controller.onGUI;
 * Stop removes the handler and stops the coroutine. Each turn, Run waits for any human player to
 * commit, then PerformTurn asks the strategy for its actions and passes each to PerformAction,
 * which routes it to a method that sends one network message through the client; Run then sends
 * AgencyEndTurn. Launch and mission outcomes for the AI are rolled locally before they are sent.
 * The static autoPlay, nextTurn and debugSelectedAgency fields are shared by every controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Valrovel.Model.LaunchConditions;

namespace Valrovel.View
{
    using GUI = UnityEngine.GUI;

    /// <summary>
    /// One instance exists per AI client and is used in the order constructor, Start, then Stop.
    /// Agency and simulation are always read through the client and never cached, so they follow
    /// whatever the client currently holds.
    /// </summary>
    public class AIController
    {
        /// <summary>
        /// Resolved through the client on every access, so a replaced client agency is picked up
        /// without any re-binding.
        /// </summary>
        private Agency agency { get { return client.agency; } }
        private Client client;
        private Simulation simulation { get { return client.simulation; } }
        private Data.AgencyBehaviour behaviour;
        /// <summary>
        /// Either the strategy already stored on the agency or a new one created in Start. Its
        /// Evaluate fills the per-turn action list.
        /// </summary>
        private AIStrategy aiStrategy;
        public AIStrategy Strategy { get { return aiStrategy; } }
        private AIEvents aiEvents;
        /// <summary>
        /// Reused every turn and passed by ref to AIStrategy.Evaluate, which fills it with the
        /// actions to perform.
        /// </summary>
        private List<AIStrategy.AIAction> turnActions = new List<AIStrategy.AIAction>();
        /// <summary>
        /// Per-client log file opened in the constructor, handed to the strategy and written by the
        /// payload, vehicle and building build methods.
        /// </summary>
        private ILogger logger;
        /// <summary>
        /// Handle of the Run coroutine, kept so Stop can end it.
        /// </summary>
        private Coroutine coroutine;
        /// <summary>
        /// Position of this agency among the AI agencies only. OnGUI uses it to stack each
        /// controller's agency button one row lower, so the buttons do not overlap.
        /// </summary>
        private int agencyIndex;
        // Debug Display data
        private static Agency debugSelectedAgency = null;
        /// <summary>
        /// Entry in the on-screen logs. An entry with a null action marks the start of a turn and
        /// is drawn as a dated separator line.
        /// </summary>
        private struct LogAction
        {
            public int turn;
            public AIStrategy.AIAction action;
        }
        /// <summary>
        /// Every performed action for the whole game, plus turn separators, shown under the "Game
        /// Log" foldout until Clear is pressed.
        /// </summary>
        private List<LogAction> gameLogActions = new List<LogAction>();
        /// <summary>
        /// Only the current turn's actions, cleared at the start of each PerformTurn and shown when
        /// the strategy has not ended.
        /// </summary>
        private List<LogAction> turnLogActions = new List<LogAction>();
        /// <summary>
        /// This list and the four after it are cleared and refilled on each OnGUI call from the
        /// agency's research, missions, vehicles and buildings.
        /// </summary>
        private List<string> researchInfo = new List<string>();
        private List<string> milestoneMissionInfo = new List<string>();
        private List<string> requestMissionInfo = new List<string>();
        private List<string> vehileInfo = new List<string>();
        private List<string> buildingInfo = new List<string>();
        /// <summary>
        /// Shortcut to the universe turn, used to stamp the log file lines.
        /// </summary>
        private int currentTurn { get { return simulation.universe.turn; } }
        /// <summary>
        /// Stays null until RefreshSaveInfos first finishes. In this class that happens after a
        /// save, a Load click or a delete, so the Load button stays disabled until then.
        /// </summary>
        private List<SaveInfo> savesInfos = null;
        /// <summary>
        /// Open or closed state of each foldout, keyed by the id passed to DrawFoldout, or by its
        /// label when no id is given.
        /// </summary>
        private Dictionary<string, bool> foldoutLookup = new Dictionary<string, bool>();
        private static bool showOverview = false;
        /// <summary>
        /// Static, so toggling auto-play on one controller's overlay lets every AI agency in an
        /// AI-only game advance turns on its own.
        /// </summary>
        private static bool autoPlay = false;
        /// <summary>
        /// Static one-shot request to advance a single turn. Run clears it one frame after it is
        /// seen.
        /// </summary>
        private static bool nextTurn = false;
        /// <summary>
        /// Date captured the first time OnGUI sees the strategy has ended, so the end label keeps
        /// that date as turns go on.
        /// </summary>
        private Data.Date dateEnded = null;
        private Vector2 scrollPosition = Vector2.zero;
        /// <summary>
        /// Created lazily on the first DrawFoldout call, because GUI.skin can only be read inside
        /// an OnGUI call.
        /// </summary>
        GUIStyle foldoutStyle = null;
        // Action selection
        private bool showFailedMissions = false;
        /// <summary>
        /// Per-controller toggles for the Missions foldout. Request missions and failed missions
        /// are hidden by default.
        /// </summary>
        private bool showRequestMissions = false;
        // AI saves
        private bool showSavesInfos = false;
        /// <summary>
        /// Y position of the Load button, saved on click, so the save list panel opens level with
        /// it.
        /// </summary>
        private float saveInfoAreaY = 0.0f;
        /// <summary>
        /// Handler for expired event log entries. It only checks AI mission-schedule events that
        /// belong to this agency.
        /// </summary>
        private void UpdateRecentEvents(Valrovel.Control.GameEventLog.GameEvent @event)
        {
            if (@event.Type == Valrovel.Control.GameEventLog.GameEvent.EType.AI)
            {
                if (@event.Tag == "EventLog_AI_MissionSchedule")
                {
                    if (@event.Values != null)
                    {
                        var eventValues = @event.Values;
                        // The event values are read by position: index 1 holds the agency type
                        // string, index 3 the mission, index 5 the turns until launch.
                        if ((eventValues[1] as string) == agency.type.ToString())
                        {
                            // int.Parse throws if the value at index 5 is not a number. A count of
                            // zero or less is reported as an error, because a scheduled mission
                            // should still have turns left.
                            if (int.Parse(eventValues[5] as string) <= 0)
                            {
                                Debug.LogErrorFormat("Event Log Error: Agency '{0}' Mission '{1}' Turns '{2}'", eventValues[1], eventValues[3], eventValues[5]);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Only stores the client and opens a log file named after the client; the strategy,
        /// coroutine and GUI hooks are created in Start.
        /// </summary>
        public AIController(Client client)
        {
            this.client = client;
            this.logger = LocalLogger.Create("logs/ai/" + client.name + ".log.txt");
        }
        /// <summary>
        /// Must run after the client's agency exists, since it reads agency.aiStrategy and the
        /// universe's agency list.
        /// </summary>
        public void Start(Data.AgencyBehaviour behaviour)
        {
            this.behaviour = behaviour;
            // A strategy already stored on the agency is reused and set up with false, keeping its
            // state. Otherwise a new one is set up with true.
            if (agency.aiStrategy == null)
            {
                aiStrategy = new AIStrategy();
                aiStrategy.Setup(client, behaviour, logger, true);
            }
            else
            {
                aiStrategy = agency.aiStrategy;
                aiStrategy.Setup(client, behaviour, logger, false);
            }
            aiEvents = new AIEvents(client);
            coroutine = CoroutineSingleton.Start(Run());
            // Finds this agency's position among the AI agencies only, e.g. agencies [human, AI-A,
            // AI-B] give AI-B the index 1. The agency must be one of them, because FirstOrDefault
            // returns null otherwise and reading .i would throw.
            agencyIndex = client.agency.universe.agencies.Where(x => x.isAI).Select((a, i) => new { a, i }).FirstOrDefault(x => x.a == agency).i;
            gameLogActions.Clear();
            turnLogActions.Clear();
            Controller.onGUI += OnGUI;
            // Removing the handler before adding it keeps it from being registered twice when
            // Start is called again on the same controller.
            Control.GameEventLog.OnEventExpired -= UpdateRecentEvents;
            Control.GameEventLog.OnEventExpired += UpdateRecentEvents;
        }
        /// <summary>
        /// Only undoes the GUI hook and the coroutine; the event log handler added in Start stays
        /// registered.
        /// </summary>
        public void Stop()
        {
            Controller.onGUI -= OnGUI;
            CoroutineSingleton.Stop(coroutine);
        }
        /// <summary>
        /// Main turn loop. It yields until a condition holds, then acts, so it spreads over many
        /// frames and checks client.playing after each wait so it can leave promptly when the game
        /// stops.
        /// </summary>
        private IEnumerator Run()
        {
            // Nothing happens until the client is playing and the universe is active.
            while (!client.playing || !simulation.universe.IsActive)
            {
                yield return null;
            }
            // Worked out once. In an AI-only game no human viewer agency exists, and turns are
            // paced by the Play Auto and Next Turn buttons instead.
            bool isAiOnlyGame = simulation.universe.agencies.All(x => x.isAI);
            if (!isAiOnlyGame)
            {
                // In a mixed game the viewer's agency must exist before its committedTurn can be
                // checked in the loop below.
                while (Controller.Instance.clientViewer.agency == null)
                {
                    yield return null;
                }
            }
            while (client.playing)
            {
                // Waits while this agency still has its end turn from the previous turn committed.
                // Once the turn advances and the flag is cleared, a new turn can start.
                while (client.playing && agency.committedTurn)
                {
                    yield return null;
                }
                // The AI acts only after the human viewer has committed their turn.
                while (client.playing && Controller.Instance.clientViewer.agency != null && !Controller.Instance.clientViewer.agency.committedTurn)
                {
                    yield return null;
                }
                // Introduce variance depending on human or AI only games. Humans take longer
                if (!isAiOnlyGame && UnityEngine.Random.Range(0, 1) == 1)
                {
                    yield return null;
                }
                if (client.playing)
                {
                    // Yielding a started coroutine makes Run wait until PerformTurn has run
                    // through all of its actions.
                    yield return CoroutineSingleton.Start(PerformTurn());
                }
                // In AI-only games the end of turn is held back until auto-play is on or Next Turn
                // is pressed.
                while (client.playing && isAiOnlyGame && !autoPlay && !nextTurn)
                {
                    yield return null;
                }
                if (client.playing && isAiOnlyGame)
                {
                    // The one-frame wait before clearing nextTurn lets other controllers that
                    // check the static flag in the same frame still see it set.
                    yield return null;
                    nextTurn = false;
                }
                if (client.playing)
                {
                    // Ends the agency's turn. The loop then goes back to waiting for committedTurn
                    // to clear.
                    client.Send(new NetMessages.AgencyEndTurn { agency = agency });
                }
            }
        }
        /// <summary>
        /// Performs one turn. It refreshes AIEvents, asks the strategy to evaluate, then performs
        /// the returned actions one per frame.
        /// </summary>
        private IEnumerator PerformTurn()
        {
            turnLogActions.Clear();
            aiEvents.Update();
            // Evaluate fills turnActions by ref; when it returns false, no actions are performed
            // this turn.
            if (client.playing && aiStrategy.Evaluate(ref turnActions))
            {
                foreach (var action in turnActions)
                {
                    if (!client.playing)
                    {
                        yield break;
                    }
                    // An action that could not be performed (null, type None, a failed send, or an
                    // already completed mission) is removed from the strategy.
                    if (!PerformAction(action))
                    {
                        aiStrategy.RemoveAction(action);
                    }
                    // One action per frame. Events are refreshed after each action so the next one
                    // sees the latest state.
                    yield return null;
                    aiEvents.Update();
                }
            }
            // A turn with no actions adds no separator, so empty turns leave no trace in either
            // log.
            if (turnLogActions.Count > 0)
            {
                LogAction pad = new LogAction { turn = simulation.universe.turn };
                // Puts the separator before this turn's entries in the game log. For example, with
                // 7 game entries of which 3 are from this turn, it goes in at index 4.
                gameLogActions.Insert(gameLogActions.Count - turnLogActions.Count, pad);
                turnLogActions.Insert(0, pad);
            }
        }
        /// <summary>
        /// Returns false only for a null or None action, or when the routed method fails. Any type
        /// and state pair with no case here, such as the check and waiting states, sends nothing
        /// and counts as done.
        /// </summary>
        private bool PerformAction(AIStrategy.AIAction action)
        {
            if (action == null || action.type == AIStrategy.AIAction.EType.None)
            {
                return false;
            }
            if (action != null)
            {
                // The action is logged before it runs, so failed actions also appear in both logs.
                LogAction item = new LogAction { turn = simulation.universe.turn, action = action };
                gameLogActions.Add(item);
                turnLogActions.Add(item);
            }
            switch (action.type)
            {
                case AIStrategy.AIAction.EType.Research:
                    switch (action.state)
                    {
                        case AIStrategy.AIAction.EState.ResearchBegin:
                            return BeginResearch(action);
                    }
                    break;

                case AIStrategy.AIAction.EType.Mission:
                    switch (action.state)
                    {
                        case AIStrategy.AIAction.EState.MissionPlan:
                            return PlanMission(action);
                        case AIStrategy.AIAction.EState.MissionPayloadBuildBegin:
                            return BuildMissionPayload(action);
                        case AIStrategy.AIAction.EState.MissionVehicleBuildBegin:
                            return BuildMissionVehicle(action);
                        case AIStrategy.AIAction.EState.MissionSchedule:
                            return ScheduleMission(action);
                        case AIStrategy.AIAction.EState.MissionBegin:
                            return BeginMission(action);
                        case AIStrategy.AIAction.EState.MissionFinishPhase:
                            return FinishMissionPhase(action);
                        case AIStrategy.AIAction.EState.MissionFinish:
                            return FinishMission(action);
                        case AIStrategy.AIAction.EState.MissionAbort:
                            return AbortMission(action);
                    }
                    break;

                case AIStrategy.AIAction.EType.Building:
                    switch (action.state)
                    {
                        case AIStrategy.AIAction.EState.BuildingBegin:
                            return BeginBuilding(action);
                    }
                    break;

                case AIStrategy.AIAction.EType.Crew:
                    switch (action.state)
                    {
                        case AIStrategy.AIAction.EState.HireCrewMember:
                            return HireCrewMember(action);
                        case AIStrategy.AIAction.EState.FireCrewMember:
                            return FireCrewMember(action);
                    }
                    break;
            }
            return true;
        }
        /// <summary>
        /// Sets the agency's active research, sending the research id together with the tech node
        /// the simulation finds for it. Returns false when the action has no research or the send
        /// fails.
        /// </summary>
        private bool BeginResearch(AIStrategy.AIAction action)
        {
            var research = action.research;
            if (research == null)
            {
                return false;
            }
            var techNodeData = simulation.GetNodeFromResearch(research);
            bool success = client.Send(new NetMessages.AgencySetActiveResearch
            {
                agency = agency,
                research = research.id,
                node = techNodeData
            });
            if (success)
            {
                Log("Begin research " + research.id);
            }
            return success;
        }
        /// <summary>
        /// Creates the mission on the network side. A guid is assigned if the mission has none, and
        /// every later mission message refers to the mission by that same guid.
        /// </summary>
        private bool PlanMission(AIStrategy.AIAction action)
        {
            Mission mission = action.mission;
            // This writes back into the action's mission object, so the guid stays with the action
            // for its later states.
            mission.guid = !string.IsNullOrEmpty(mission.guid) ? mission.guid : System.Guid.NewGuid().ToString();
            if (!client.Send(new NetMessages.MissionCreate
            {
                agency = this.agency,
                missionGuid = mission.guid,
                templateInstance = mission.templateInstance,
                requestMissionType = mission.requestMissionType,
                requestMissionContext = mission.requestMissionContext,
            }))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sends the mission's payload design to be built or modified, then logs the payload's
        /// remaining construction time.
        /// </summary>
        private bool BuildMissionPayload(AIStrategy.AIAction action)
        {
            Mission mission = action.mission;
            Data.Payload payload = mission.Payload;
            if (!client.Send(new NetMessages.MissionPayloadBuildOrModify
            {
                agency = this.agency,
                missionGuid = mission.guid,
                payload = payload,
            }))
            {
                return false;
            }
            logger.LogFormat(LogType.Log, "[AI] [Turn {0}] {1} Began building payload '{2}' with a build time of '{3}'.",
                currentTurn, agency.NameLocalised, ScriptableObjectSingleton<Localisation>.instance.Localise("Name_" + payload.id), payload.RemainingConstructionTime);
            return true;
        }
        /// <summary>
        /// Sends the mission's vehicle design to be built or modified, then logs the vehicle's
        /// remaining construction time.
        /// </summary>
        private bool BuildMissionVehicle(AIStrategy.AIAction action)
        {
            Mission mission = action.mission;
            Vehicle vehicle = mission.vehicle;
            if (!client.Send(new NetMessages.MissionVehicleBuildOrModify
            {
                agency = this.agency,
                missionGuid = mission.guid,
                vehicleDesign = vehicle,
            }))
            {
                return false;
            }
            logger.LogFormat(LogType.Log, "[AI] [Turn {0}] {1} Began building vehicle '{2}' with a build time of '{3}'.",
                currentTurn, agency.NameLocalised, vehicle.Name, vehicle.remainingConstructionTime);
            return true;
        }
        /// <summary>
        /// Sends the crew (as astronaut guids), the training and the launch turn for the mission,
        /// identified by guid.
        /// </summary>
        private bool ScheduleMission(AIStrategy.AIAction action)
        {
            var mission = action.mission;
            if (!client.Send(new NetMessages.MissionScheduleOrReschedule
            {
                agency = this.agency,
                missionGuid = mission.guid,
                astronauts = mission.astronauts.Select(a => a.guid).ToArray(),
                missionTraining = mission.missionTraining,
                launchTurn = mission.launchTurn,
            }))
            {
                return false;
            }
            Log("SCHEDULE MISSION '" + mission.template.id + "' is Request Mission: " + mission.templateInstance.isRequestMission);
            return true;
        }
        /// <summary>
        /// Rolls the launch and sends either a successful or a failed launch. A failed launch also
        /// finishes the mission at once as unsuccessful.
        /// </summary>
        private bool BeginMission(AIStrategy.AIAction action)
        {
            Mission mission = action.mission;
            // Switches to the agency's own mission with the same guid, so the roll uses that
            // record's current state. The mission must already exist on the agency, because Find
            // returns null otherwise.
            mission = agency.missions.Find(m => m.guid == mission.guid);

            float value;
            LaunchConditions launchConditions;
            // The launch conditions are created inside GenerateLaunchResult and their Status goes
            // into either message. The returned chance value is not used here.
            if (GenerateLaunchResult(mission, out value, out launchConditions))
            {
                if (!client.Send(new NetMessages.MissionSucceedLaunch
                {
                    agency = agency,
                    missionGuid = mission.guid,
                    launchConditionsState = launchConditions.Status,
                    launchResult = new Mission.LaunchResult
                    {
                        launchEvent = new Mission.LaunchResult.LaunchEvent(),
                        state = Mission.LaunchResult.State.Success
                    }
                }))
                {
                    return false;
                }
            }
            else
            {
                if (!client.Send(new NetMessages.MissionFailLaunch
                {
                    agency = agency,
                    missionGuid = mission.guid,
                    launchConditionsState = launchConditions.Status,
                    launchResult = new Mission.LaunchResult
                    {
                        launchEvent = new Mission.LaunchResult.LaunchEvent(),
                        state = Mission.LaunchResult.State.Failure
                    }
                }))
                {
                    return false;
                }
                // Passing false skips the mission roll, so the mission is recorded as failed after
                // the failed launch.
                return FinishMission(mission, false);
            }

            return true;
        }
        /// <summary>
        /// Sends an abort for the mission, giving it a guid first if it has none, in the same way
        /// as PlanMission.
        /// </summary>
        private bool AbortMission(AIStrategy.AIAction action)
        {
            Mission mission = action.mission;
            mission.guid = !string.IsNullOrEmpty(mission.guid) ? mission.guid : System.Guid.NewGuid().ToString();
            if (!client.Send(new NetMessages.MissionAbort
            {
                agency = this.agency,
                missionGuid = mission.guid,
            }))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Rolls the current phase. On success it sends MissionPhaseFinish; on failure the whole
        /// mission is finished as failed.
        /// </summary>
        private bool FinishMissionPhase(AIStrategy.AIAction action)
        {
            Mission mission = action.mission;
            // Uses the agency's own mission record found by guid, as BeginMission does, so the
            // phase index and template come from current state.
            mission = agency.missions.Find(m => m.guid == mission.guid);

            bool additionalReward;
            float value;
            if (GenerateMissionResult(mission, out value, out additionalReward))
            {
                // Passes the phase index and the template's phase count; rewards are not sent with
                // a phase (resourceModifiers is null), and the bonus flag comes from the roll.
                if (!client.Send(new NetMessages.MissionPhaseFinish
                {
                    agency = agency,
                    missionGuid = mission.guid,
                    missionTemplateID = mission.template.id,
                    phaseIndex = mission.currentPhaseIndex,
                    totalPhases = mission.template.phases.Length,
                    resourceModifiers = null,
                    missionMarsReadiness = mission.marsReadiness,
                    bonusObjectiveMet = additionalReward,
                }))
                {
                    return false;
                }
            }
            else
            {
                return FinishMission(mission, false);
            }
            return true;
        }
        private bool FinishMission(AIStrategy.AIAction action)
        {
            Mission mission = action.mission;
            return FinishMission(mission);
        }
        /// <summary>
        /// Sends the final result of a mission. A success value that is passed in is used as it is;
        /// when none is given, it is worked out here. Returns false when the mission is already
        /// complete, so the strategy drops the action.
        /// </summary>
        private bool FinishMission(Mission mission, bool? missionSuccess = null)
        {
            mission = agency.missions.Find(m => m.guid == mission.guid);

            if (mission.IsComplete)
            {
                return false;
            }
            bool launchSuccess = mission.launchResult.state == Mission.LaunchResult.State.Success;
            bool bonusObjectivesMet = false;
            // Sounding rockets succeed exactly when their launch succeeded. Any other mission
            // rolls through GenerateMissionResult, which can also set the bonus flag.
            if (!missionSuccess.HasValue)
            {
                if (mission.template.IsSoundingRocking)
                {
                    missionSuccess = launchSuccess;
                }
                else
                {
                    float value;
                    missionSuccess = GenerateMissionResult(mission, out value, out bonusObjectivesMet);
                }
            }

            // The reward is the template's reward for the current phase.
            var missionReward = mission.template.GetPhaseMissionRewards(mission.currentPhaseIndex);
            // Sounding rockets always use the template penalty. Other missions use the current
            // task's override unless that override is empty.
            var missionPenalty = mission.template.IsSoundingRocking || Data.MissionTemplate.MissionPenalty.IsEmpty(mission.currentTask.missionPenaltyOverride) ? mission.template.missionPenalty : mission.currentTask.missionPenaltyOverride;
            bool isMarsPreparationMission = simulation.HasAgencyUnlockedMarsPreparation(agency);
            // Agencies that have not unlocked Mars preparation get a default, newly created
            // Experience as their readiness reward.
            Data.MarsReadiness.Experience marsReadinessReward = isMarsPreparationMission ? mission.template.marsReadinessExperience : new Data.MarsReadiness.Experience();

            if (!client.Send(new NetMessages.MissionFinish
            {
                agency = agency,
                missionGuid = mission.guid,
                isFatal = (!launchSuccess && mission.template.minCrew > 0) || (!mission.template.IsSoundingRocking && !missionSuccess.Value && mission.currentTask.isFatal),
                missionReward = missionReward,
                missionPenalty = missionPenalty,
                marsReadinessExperience = marsReadinessReward,
                isMarsPreparationMission = isMarsPreparationMission && mission.template.isMarsPreparationMission,
                success = missionSuccess.Value,
                bonusObjectiveMet = bonusObjectivesMet,
            }))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns whether the launch succeeds and outputs a success chance. The chance is 1 minus
        /// the first Critical event's launchChance as a percentage, raised for each earlier failed
        /// mission with the same stats id. Request missions always succeed.
        /// </summary>
        private bool GenerateLaunchResult(Mission mission, out float value, out LaunchConditions launchConditions)
        {
            // Creates the launch conditions from the rules with a factor of 1.0. The caller sends
            // their Status with the launch message.
            launchConditions = new LaunchConditions(simulation.gamedata.rules.launch, 1.0f);
            float failChanceSum;
            Mission.LaunchResult.LaunchEvent worstEvent = simulation.GenerateLaunchEvents(agency, mission, launchConditions, out failChanceSum).FirstOrDefault(x => x.rating == Mission.LaunchResult.LaunchEvent.Rating.Critical);
            // A launchChance below 1 is raised to 1, so value stays at or below 0.99 before the
            // bonuses below. For example, 20 gives 0.8 and 0.5 gives 0.99.
            float launchChanceSum = Mathf.Max(1.0f, worstEvent.launchChance);
            value = 1.0f - (launchChanceSum / 100.0f);
            float chanceIncrement = simulation.gamedata.rules.aiLaunchSuccessChanceIncrement;
            // Completed, unsuccessful missions with the same stats id count here. For example, an
            // increment of 0.05 with 2 such missions adds 0.1, so 0.8 becomes 0.9.
            chanceIncrement *= agency.missions.Count(x => x.GetStatsId() == mission.GetStatsId() && x.IsComplete && !x.IsSuccess);
            value += chanceIncrement;
            // Request missions always launch successfully, after value has been computed.
            if (mission.IsRequestMission)
            {
                return true;
            }
            // Random.value is in [0, 1]. A flat rules bonus is added only for this roll and is not
            // included in the value that is output.
            return UnityEngine.Random.value <= value + simulation.gamedata.rules.aiLaunchSuccessChanceIncrease;
        }
        /// <summary>
        /// Overload for callers that do not need the bonus objective result.
        /// </summary>
        private bool GenerateMissionResult(Mission mission, out float value)
        {
            bool bonusObjectivesMet;
            return GenerateMissionResult(mission, out value, out bonusObjectivesMet);
        }
        /// <summary>
        /// Rolls a mission or phase result and outputs its success chance. A failed launch always
        /// gives failure without a bonus; the bonus is only rolled on success.
        /// </summary>
        private bool GenerateMissionResult(Mission mission, out float value, out bool bonusObjectivesMet)
        {
            bool launchSuccess = mission.launchResult.state == Mission.LaunchResult.State.Success;

            // Stays at 1.0 for the request-mission case below, which returns before any chance is
            // computed.
            value = 1.0f;
            // Request missions after a successful launch always succeed, except the final Mars
            // mission, and only roll for the bonus.
            if (launchSuccess && mission.IsRequestMission && !mission.template.IsFinalMarsMission)
            {
                bonusObjectivesMet = UnityEngine.Random.value <= simulation.gamedata.rules.aiMissionSuccessBonusChance;
                return true;
            }
            if (mission.template.IsFinalMarsMission)
            {
                // Final mars mission only uses Mars readiness
                value = (agency.marsReadinessCurrent.GetPercentage() + simulation.gamedata.rules.aiFinalMarsMissionSuccessModifier.Get(simulation.universe.scenarioModification.aiDifficulty)) / 100.0f;
            }
            else
            {
                // Reliability is a percentage raised to at least 1, then scaled to 0..1. Each
                // completed phase adds the phase increment: for example, 70 at phase index 2 with
                // an increment of 0.05 gives 0.7 + 0.1 = 0.8.
                float payloadReliability = Mathf.Max(1, simulation.GetAgencyPayloadReliability(agency, mission, mission.vehicle)) / 100.0f;
                value = payloadReliability + (simulation.gamedata.rules.aiPayloadReliabiltyPhaseIncrement * mission.currentPhaseIndex);
            }
            // As in GenerateLaunchResult, each earlier completed, unsuccessful mission with the
            // same stats id raises the chance by the increment.
            float chanceIncrement = simulation.gamedata.rules.aiMissionSuccessChanceIncrement;
            chanceIncrement *= agency.missions.Count(x => x.GetStatsId() == mission.GetStatsId() && x.IsComplete && !x.IsSuccess);
            value += chanceIncrement;
            // only apply the flat bonus increase only after launches not failures. Otherwise the AI will own the pads to death
            if (launchSuccess && UnityEngine.Random.value <= value + simulation.gamedata.rules.aiMissionSuccessChanceIncrease)
            {
                // The bonus objective is rolled separately, only after a successful result.
                bonusObjectivesMet = UnityEngine.Random.value <= simulation.gamedata.rules.aiMissionSuccessBonusChance;
                return true;
            }
            // Reached after a failed launch or a failed roll; both always report no bonus.
            bonusObjectivesMet = false;
            return false;
        }
        /// <summary>
        /// Sends a building order. isFree is true exactly when the agency cannot afford the
        /// blueprint, and a priority action asks for immediate construction.
        /// </summary>
        private bool BeginBuilding(AIStrategy.AIAction action)
        {
            Data.Building building = action.building;
            // Affordability is checked against the blueprint before sending, so an unaffordable
            // blueprint is still ordered, marked free.
            bool isFree = !simulation.GetAgencyIsBuildingAffordable(agency, building.Blueprint);
            bool isPriority = action.isPriority;
            if (!client.Send(new NetMessages.BuildingCreate
            {
                agency = agency,
                building = building,
                isFree = isFree,
                isImmediate = isPriority
            }))
            {
                return false;
            }
            // The build time in the log is asked of the simulation for this agency and blueprint,
            // not read from the building.
            logger.LogFormat(LogType.Log, "[AI] [Turn {0}] {1} Began constructing building '{2}' with a build time of '{3}'.",
                currentTurn, agency.NameLocalised, building.Blueprint.id, simulation.GetAgencyBuildingBuildTime(agency, building.Blueprint));
            return true;
        }
        /// <summary>
        /// Sends every detail of the crew member, so the hired member matches the strategy's
        /// candidate.
        /// </summary>
        private bool HireCrewMember(AIStrategy.AIAction action)
        {
            CrewMember crewMember = action.crewMember;
            if (!client.Send(new NetMessages.CrewHire
            {
                agency = agency,
                guid = crewMember.guid,
                firstName = crewMember.firstName,
                lastName = crewMember.lastName,
                customName = crewMember.customName,
                type = crewMember.type,
                birthDate = crewMember.birthDate,
                retirementDate = crewMember.retirementDate,
                monthlySalary = Mathf.Min(crewMember.monthlySalary, simulation.GetAgencyIncomeFunds(agency)),
                hireCost = Mathf.Min(crewMember.hireCost, agency.funds),
                state = crewMember.state,
                stateDuration = crewMember.stateDuration,
                trait = crewMember.traitId,
            }))
            {
                return false;
            }
            Log("Hire crew member " + crewMember.Name);
            return true;
        }
        /// <summary>
        /// Dismisses a crew member, identified by guid and sent with the member's names.
        /// </summary>
        private bool FireCrewMember(AIStrategy.AIAction action)
        {
            CrewMember crewMember = action.crewMember;
            if (!client.Send(new NetMessages.CrewDismiss
            {
                agency = agency,
                guid = crewMember.guid,
                firstName = crewMember.firstName,
                lastName = crewMember.lastName,
                customName = crewMember.customName
            }))
            {
                return false;
            }
            Log("Dismiss crew member " + crewMember.Name);
            return true;
        }
        /// <summary>
        /// Called through Controller.onGUI on every IMGUI event. The control buttons are shown only
        /// in AI-only games, the agency button is always shown, and the detail or save panel opens
        /// to the left of the buttons.
        /// </summary>
        private void OnGUI(Rect screenRect)
        {
            if (aiStrategy.HasEnded && dateEnded == null)
            {
                dateEnded = simulation.gamedata.GetDate(simulation.universe.turn);
            }
            // Starts as a 100 by 20 rectangle in the top-right corner. Each control moves it down
            // by its height plus a 2-pixel gap.
            Rect areaRect = new Rect(screenRect.width, 0.0f, 100.0f, 20.0f);
            areaRect.x -= areaRect.width;
            var originalColor = GUI.color;
            // The Main Menu, save, load and turn controls are drawn only in AI-only games. In a
            // mixed game the overlay is drawn only while the viewer is in its default context.
            if (simulation.universe.agencies.All(x => x.isAI))
            {
                if (GUI.Button(areaRect, "Main Menu"))
                {
                    Controller.Instance.clientViewer.EnterTitleContext();
                }
                areaRect.y += areaRect.height + 2.0f;
                // Saving is disabled while auto-play runs; the next row then holds the Save
                // button.
                GUI.enabled = !autoPlay;
                areaRect.y += areaRect.height + 2.0f;
                if (GUI.Button(areaRect, "Save Game"))
                {
                    var info = GenerateSaveInfo();
                    // Saving runs through a callback. The save list is refreshed when it returns,
                    // whatever the outcome, so the Load button can become enabled.
                    Saves.Save(simulation, info, (outcome) =>
                    {
                        if (outcome == SaveLoad.Outcome.Success)
                        {
                            Debug.LogFormat("Create New AI Save {0}? {1}", info.name, outcome);
                        }
                        RefreshSaveInfos();
                    });
                }
                GUI.enabled = true;
                // Load needs a refreshed, non-empty list of AI saves and auto-play turned off.
                GUI.enabled = !autoPlay && savesInfos != null && savesInfos.Count > 0;
                areaRect.y += areaRect.height + 2.0f;
                if (GUI.Button(areaRect, "Load Game"))
                {
                    RefreshSaveInfos();
                    // Clicking Load again hides the list. The list opens level with the Load
                    // button, and any selected agency panel is closed.
                    showSavesInfos = !showSavesInfos;
                    debugSelectedAgency = null;
                    saveInfoAreaY = areaRect.y;
                }
                GUI.enabled = true;
                areaRect.y += 10.0f;
                GUI.color = Color.green;
                areaRect.y += areaRect.height + 2.0f;
                if (GUI.Button(areaRect, autoPlay ? "Stop Auto" : "Play Auto"))
                {
                    autoPlay = !autoPlay;
                }
                GUI.enabled = !autoPlay;
                areaRect.y += areaRect.height + 2.0f;
                if (GUI.Button(areaRect, "Next Turn"))
                {
                    nextTurn = true;
                }
                GUI.enabled = true;

                GUI.color = originalColor;
                areaRect.y += areaRect.height + 2.0f;
                // While the universe is finished, auto-play and next turn are reset on every
                // frame, so turns stay paused until Continue is pressed.
                if (simulation.universe.state == Universe.EState.Finished)
                {
                    autoPlay = false;
                    nextTurn = false;
                    if (GUI.Button(areaRect, "Continue"))
                    {
                        // Continue moves the universe to the Continued state and turns auto-play
                        // back on.
                        simulation.universe.state = Universe.EState.Continued;
                        autoPlay = true;
                    }
                    areaRect.y += areaRect.height + 2.0f;
                }
                areaRect.y += 10.0f;
            }
            else if (!Controller.Instance.clientViewer.IsDefaultContext)
            {
                return;
            }
            // Moves this controller's agency button down by its AI index, so every AI controller
            // draws its button on a separate row.
            areaRect.y += (areaRect.height + 2.0f) * agencyIndex;
            researchInfo.Clear();
            milestoneMissionInfo.Clear();
            requestMissionInfo.Clear();
            vehileInfo.Clear();
            buildingInfo.Clear();
            if (agency.activeResearch != null)
            {
                int researchedValue;
                if (agency.researchProgress.TryGetValue(agency.activeResearch.id, out researchedValue))
                {
                    // Progress is the researched amount over the research cost, as a percentage.
                    // For example, 30 out of a cost of 120 gives 25.
                    researchInfo.Add(string.Format("'{0}' {1}%", agency.activeResearch.id, ((float)researchedValue / agency.activeResearch.GetCost(agency, simulation) * 100.0f)));
                }
            }
            foreach (var item in agency.missions)
            {
                if (!item.IsComplete)
                {
                    // Missions whose template id is a completed milestone go in the milestone
                    // list; all other missions go in the request list.
                    if (simulation.HasAgencyCompletedMilestone(agency, item.template.id))
                    {
                        if (!item.hasBegun)
                        {
                            // The launch countdown is the launch turn minus the current turn.
                            milestoneMissionInfo.Add(string.Format("'{0}' Days until launch:{1}", item.template.id, item.launchTurn - simulation.universe.turn));
                        }
                        else
                        {
                            milestoneMissionInfo.Add(string.Format("'{0}' Current Phase:{1}", item.template.id, item.currentPhaseIndex + 1));
                        }
                    }
                    else
                    {
                        if (!item.hasBegun)
                        {
                            requestMissionInfo.Add(string.Format("'{0}' Days until launch:{1}", item.template.id, item.launchTurn - simulation.universe.turn));
                        }
                        else
                        {
                            requestMissionInfo.Add(string.Format("'{0}' Current Phase:{1} Request Type:{2}", item.template.id, item.currentPhaseIndex + 1, item.requestMissionType));
                        }
                    }
                }
                else
                {
                    // A finished milestone mission is only listed during the turn it launched on.
                    if (simulation.universe.turn == item.launchTurn && simulation.HasAgencyCompletedMilestone(agency, item.template.id))
                    {
                        milestoneMissionInfo.Add("'" + item.template.id + "' : " + (item.IsSuccess ? "Success" : "Failure"));
                    }
                }
            }
            foreach (var item in agency.vehicles)
            {
                if (item.isUnderConstruction)
                {
                    vehileInfo.Add(string.Format("'{0}' Remaining construction time:{1}", item.Name, item.remainingConstructionTime));
                }
                else if (item.isUnderRefit)
                {
                    vehileInfo.Add(string.Format("'{0}' Remaining refit time:{1}", item.Name, item.remainingRefitTime));
                }
            }
            foreach (var item in agency.buildings)
            {
                if (!item.IsComplete)
                {
                    buildingInfo.Add(string.Format("{0}: Remaining construction time:{1}", item.Blueprint.id, item.ConstructionTimeRemaining));
                }
            }
            // The selected agency is static, so selecting one agency's button deselects the
            // others, and clicking the same button again clears the selection.
            if (GUI.Button(areaRect, agency.NameLocalised))
            {
                if (debugSelectedAgency != agency)
                {
                    debugSelectedAgency = agency;
                }
                else
                {
                    debugSelectedAgency = null;
                }
            }
            // Any selected agency closes this controller's save list, so the save list and the
            // detail panel are never open at the same time.
            if (debugSelectedAgency != null)
            {
                showSavesInfos = false;
            }
            // Only the selected agency's controller, or a controller with its save list open, goes
            // on to draw the panel.
            if (debugSelectedAgency != agency && !showSavesInfos)
            {
                return;
            }
            // The 600 by 500 panel sits to the left of the button column, with a 2-pixel gap.
            Rect regionRect = areaRect;
            regionRect.width = 600.0f;
            regionRect.height = 500.0f;
            regionRect.x -= regionRect.width + 2.0f;
            if (showSavesInfos)
            {
                regionRect.y = saveInfoAreaY;
            }
            Rect scrollRect = regionRect;
            scrollRect.height = 1000.0f;
            // The same box is drawn twice, so the two layers give a darker panel background.
            GUI.Box(regionRect, GUIContent.none);
            GUI.Box(regionRect, GUIContent.none);
            // A 10-pixel inset on every side for the panel's content area.
            regionRect.x += 10.0f;
            regionRect.y += 10.0f;
            regionRect.width -= 20.0f;
            regionRect.height -= 20.0f;
            GUILayout.BeginArea(regionRect);
            GUILayout.Label(showSavesInfos ? "AI Saves" : agency.NameLocalised);
            GUILayout.Space(10.0f);
            scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUIStyle.none, GUI.skin.verticalScrollbar);
            if (showSavesInfos)
            {
                // Each save row offers Load and Delete. Loading hides the list and hides the
                // loading screen once the load succeeds.
                foreach (var item in savesInfos)
                {
                    GUILayout.BeginHorizontal();
                    if (GUILayout.Button(item.name))
                    {
                        showSavesInfos = false;
                        Controller.Instance.clientViewer.LoadAndEnterGame(item, (success) =>
                        {
                            if (success)
                            {
                                ClientViewer.GetViewElement<LoadingScreen>().Hide();
                            }
                        });
                    }
                    if (GUILayout.Button("Delete", GUILayout.MaxWidth(100.0f)))
                    {
                        Saves.Delete(item, (outcome) =>
                        {
                            // The list is refreshed only when the delete outcome equals the enum's
                            // default value.
                            if (outcome == default(SaveLoad.Outcome))
                            {
                                RefreshSaveInfos();
                            }
                        });
                    }
                    GUILayout.EndHorizontal();
                }
            }
            else if (debugSelectedAgency != null && debugSelectedAgency == agency)
            {
                GUILayout.Label("Era: " + agency.era);
                GUILayout.Label("Date: " + simulation.gamedata.GetDate(simulation.universe.turn));
                GUILayout.Label("Funds: " + agency.funds);
                GUILayout.Label("Science: " + agency.science);
                GUILayout.Label("PR: " + agency.support);
                string sActiveResearch = string.Empty;
                // If there is no active research, or no progress entry for it, the resulting
                // exception is caught and "None" is shown instead.
                try
                {
                    sActiveResearch = string.Format("{0} {1}/{2}", agency.activeResearch.id, agency.researchProgress[agency.activeResearch.id], agency.activeResearch.GetCost(agency, simulation));
                }
                catch
                {
                    sActiveResearch = "None";
                }
                GUILayout.Label("Active Research: " + sActiveResearch);
                GUILayout.Space(10.0f);
                // Mars Readiness
                GUI.color = Color.red;
                // The Mars Readiness foldout appears only once the agency has unlocked Mars
                // preparation. It uses a fixed id, because its label changes with the percentages.
                if (simulation.HasAgencyUnlockedMarsPreparation(agency) && DrawFoldout("Mars Readiness: " + agency.marsReadinessCurrent.GetPercentage() + "% (Target: " + aiStrategy.MarsReadinessTargetPercentage + "%)", "Mars Readiness"))
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(20.0f);
                    GUILayout.BeginVertical();
                    GUILayout.Label("Expertise: " + agency.marsReadinessCurrent.GetCategory<Data.MarsReadiness.Expertise>().GetPercentage() + "%");
                    GUILayout.Label("Experience: " + agency.marsReadinessCurrent.GetCategory<Data.MarsReadiness.Experience>().GetPercentage() + "%");
                    GUILayout.Label("Preparation: " + agency.marsReadinessCurrent.GetCategory<Data.MarsReadiness.Preparation>().GetPercentage() + "%");
                    GUILayout.EndVertical();
                    GUILayout.EndHorizontal();
                }
                GUI.color = originalColor;

                // The label includes counts that change, so the fixed id "Research" keeps the
                // foldout's open state stable.
                if (DrawFoldout("Research Completed: " + agency.researchCompleted.Count + "  (missions: " + agency.missionResearchCompletedCount + "  base: " + agency.baseResearchCompletedCount + "  vehicle parts: " +
                        agency.vehicleResearchCompletedCount + "  other: " + agency.otherResearchCompletedCount + ")", "Research"))
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(20.0f);
                    GUILayout.BeginVertical();
                    foreach (var item in agency.researchTurnCompleted)
                    {
                        GUILayout.Label(item.Key + "  (" + simulation.gamedata.GetDate(item.Value) + ")");
                    }
                    GUILayout.EndVertical();
                    GUILayout.EndHorizontal();
                }
                // The completed count includes request missions only while their toggle is on.
                if (DrawFoldout("Missions Completed: " + agency.missions.Count(x => x.IsSuccess && (!x.IsRequestMission || showRequestMissions)), "Milestones"))
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(20.0f);
                    GUILayout.BeginVertical();
                    GUILayout.BeginHorizontal(); // Controler
                    showRequestMissions = GUILayout.Toggle(showRequestMissions, "Show Request Missions");
                    showFailedMissions = GUILayout.Toggle(showFailedMissions, "Show Failed Missions");
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                    // Failed entries are kept only when Show Failed Missions is on and the mission
                    // state is Failed; any other non-successful mission is skipped.
                    foreach (var item in agency.missions.Where(x => x.IsComplete && (!x.IsRequestMission || showRequestMissions)))
                    {
                        string success = (item.IsRequestMission ? "REQUEST MISSION " : "MILESTONE MISSION ") + item.template.id;
                        if (item.IsSuccess)
                        {
                            success += " : Success";
                            if (!item.IsRequestMission)
                            {
                                // Milestone successes are shown in yellow with the date of launch
                                // turn plus duration. The color is reset after each entry.
                                success += " (" + simulation.gamedata.GetDate(item.launchTurn + item.Duration) + ")";
                                GUI.color = Color.yellow;
                            }
                        }
                        else if (showFailedMissions && item.missionState == Mission.EState.Failed)
                        {
                            success += " : " + (item.launchResult.state == Mission.LaunchResult.State.Failure ? "Launch Failure" : "Mission Failure");
                        }
                        else
                        {
                            continue;
                        }

                        // Each mission's details fold under its own guid, so entries with the same
                        // label still open separately.
                        if (DrawFoldout(success, item.guid))
                        {
                            GUILayout.BeginHorizontal();
                            GUILayout.Space(20.0f);
                            GUILayout.BeginVertical();
                            if (item.Payload != null)
                            {
                                GUILayout.Label("Payload : " + item.Payload.id);
                            }
                            if (item.vehicle.booster != null)
                            {
                                GUILayout.Label((item.vehicle.singular ? "Rocket" : "Vehicle Booster") + " : " + item.vehicle.booster);
                            }
                            if (item.vehicle.upper != null)
                            {
                                GUILayout.Label("Vehicle Upper : " + item.vehicle.upper);
                            }
                            if (item.vehicle.supplementary != null)
                            {
                                GUILayout.Label("Vehicle Supplementaries : " + item.vehicle.supplementary + "(x" + item.vehicle.supplementaryCount + ")");
                            }
                            GUILayout.EndVertical();
                            GUILayout.EndHorizontal();
                        }
                        GUI.color = originalColor;
                    }
                    GUILayout.EndVertical();
                    GUILayout.EndHorizontal();
                }
                if (DrawFoldout("Buildings Completed: " + agency.buildings.Count(x => x.IsComplete), "Buildings"))
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(20.0f);
                    GUILayout.BeginVertical();
                    foreach (var item in agency.buildings.Where(x => x.IsComplete))
                    {
                        // The completion date is worked back from the current turn. For example,
                        // turn 100 with age 30 and build time 12 gives turn 82.
                        GUILayout.Label(item.Blueprint.id + " (" + simulation.gamedata.GetDate(simulation.universe.turn - item.age + item.buildTime) + ")");
                    }
                    GUILayout.EndVertical();
                    GUILayout.EndHorizontal();
                }
                if (DrawFoldout("Astronauts: " + agency.astronauts.Count, "Astronauts"))
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(20.0f);
                    GUILayout.BeginVertical();
                    foreach (var item in agency.astronauts)
                    {
                        GUILayout.Label(item.Name + (item.Trait == null ? string.Empty : " - " + item.Trait.Type + "(" + item.Trait.Level + ")"));
                    }
                    GUILayout.EndVertical();
                    GUILayout.EndHorizontal();
                }
                if (DrawFoldout("Active Actions: " + aiStrategy.ActiveActionsCount, "Actions"))
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(20.0f);
                    GUILayout.BeginVertical();
                    foreach (var item in aiStrategy.ActiveActions)
                    {
                        DrawActionInfo(item, simulation.universe.turn);
                    }
                    GUILayout.EndVertical();
                    GUILayout.EndHorizontal();
                }
                // With no id, the constant label "Game Log" is the key for this foldout's state.
                if (DrawFoldout("Game Log"))
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(20.0f);
                    GUILayout.BeginVertical();
                    if (GUILayout.Button("Clear", GUILayout.Width(100.0f)))
                    {
                        gameLogActions.Clear();
                    }
                    foreach (LogAction item in gameLogActions)
                    {
                        // Entries with a null action are the turn separators inserted by
                        // PerformTurn.
                        if (item.action != null)
                        {
                            DrawActionInfo(item.action, item.turn, true);
                        }
                        else
                        {
                            GUILayout.Label(string.Format("---- {0} ----", simulation.gamedata.GetDate(item.turn)));
                        }
                    }
                    GUILayout.EndVertical();
                    GUILayout.EndHorizontal();
                }
                GUILayout.Space(10.0f);
                // Once the strategy has ended, the status (victorious, complete or failed)
                // replaces the current turn's actions, with the date captured in dateEnded.
                if (aiStrategy.HasEnded)
                {
                    GUI.color = Color.green;
                    if (aiStrategy.IsVictorious)
                    {
                        GUILayout.Label("VICTORIOUS! - " + dateEnded);
                    }
                    else if (aiStrategy.IsComplete)
                    {
                        GUILayout.Label("COMPLETE - " + dateEnded);
                    }
                    else
                    {
                        GUI.color = Color.red;
                        GUILayout.Label("FAILED - " + dateEnded);
                    }
                }
                else
                {
                    GUI.color = Color.green;
                    foreach (LogAction item in turnLogActions)
                    {
                        if (item.action != null)
                        {
                            DrawActionInfo(item.action, item.turn, true);
                        }
                        else
                        {
                            GUILayout.Label(string.Format("---- {0} ----", simulation.gamedata.GetDate(item.turn)));
                        }
                    }
                }
            }
            // The color is reset before the scroll view and area are closed, so later GUI drawing
            // is not tinted.
            GUI.color = originalColor;
            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }
        /// <summary>
        /// Draws a clickable label that toggles a foldout and returns whether it is open. Every
        /// foldout starts closed.
        /// </summary>
        private bool DrawFoldout(string label, string id = null)
        {
            // The foldout is a button drawn with a copy of the skin's Label style, so it looks
            // like plain text.
            foldoutStyle = foldoutStyle ?? new GUIStyle(GUI.skin.GetStyle("Label"));
            bool foldout;
            if (!foldoutLookup.TryGetValue(id ?? label, out foldout))
            {
                foldout = false;
            }
            if (GUILayout.Button(label, foldoutStyle))
            {
                foldout = !foldout;
            }
            // The state is written back on every call, so the first draw of a key records it as
            // closed.
            foldoutLookup[id ?? label] = foldout;
            return foldout;
        }
        /// <summary>
        /// Draws a one-line description of an action for the given turn. A type and state with no
        /// case leave the text empty, and nothing is drawn.
        /// </summary>
        private void DrawActionInfo(AIStrategy.AIAction action, int turn, bool ignoreCheckActions = false)
        {
            string str = string.Empty;
            switch (action.type)
            {
                case AIStrategy.AIAction.EType.Research:
                    switch (action.state)
                    {
                        case AIStrategy.AIAction.EState.ResearchWaiting:
                            str = "Pending Research: '" + action.research.id + "'";
                            break;
                        case AIStrategy.AIAction.EState.ResearchBegin:
                            str = "Begin Research: '" + action.research.id + "'";
                            break;
                        case AIStrategy.AIAction.EState.ResearchCheck:
                            // Indexes researchProgress directly, so the research must already have
                            // a progress entry.
                            str = "Check Research: '" + action.research.id + "' " + agency.researchProgress[action.research.id] + "/" + action.research.GetCost(agency, simulation);
                            break;
                        case AIStrategy.AIAction.EState.ResearchFinish:
                            str = "Finish Research: '" + action.research.id + "'";
                            break;
                    }
                    break;

                case AIStrategy.AIAction.EType.Mission:
                    switch (action.state)
                    {
                        case AIStrategy.AIAction.EState.MissionResearch:
                            str = string.Format("Researching {0} Mission: '{1}'", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag());
                            break;
                        case AIStrategy.AIAction.EState.MissionSlotsLimitCheck:
                            str = string.Format("{0} Mission Waiting For Slot: '{1}'", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag());
                            break;
                        case AIStrategy.AIAction.EState.MissionPlan:
                            str = string.Format("Plan {0} Mission: '{1}'", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag());
                            break;
                        case AIStrategy.AIAction.EState.MissionPayloadResearch:
                            str = string.Format("{0} Mission: '{1}', Researching Payload: '{2}'", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag(), action.mission.PayloadLocalisationNameTag());
                            break;
                        case AIStrategy.AIAction.EState.MissionPayloadAffordableCheck:
                            str = string.Format("{0} Mission: '{1}', Payload: '{2}'", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag(), action.mission.PayloadLocalisationNameTag());
                            break;
                        case AIStrategy.AIAction.EState.MissionPayloadBuildBegin:
                            str = string.Format("{0} Mission: '{1}', Begin Payload: '{2}' (build time '{3}')", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag(), action.mission.PayloadLocalisationNameTag(), action.mission.Payload.ModifiedBuildTime);
                            break;
                        case AIStrategy.AIAction.EState.MissionPayloadBuildCheck:
                            str = string.Format("{0} Mission: '{1}', Check Payload: '{2}' (build time remaining '{3}')", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag(), action.mission.PayloadLocalisationNameTag(), action.mission.Payload.RemainingConstructionTime);
                            break;
                        case AIStrategy.AIAction.EState.MissionPayloadBuildFinish:
                            str = string.Format("{0} Mission: '{1}', Finish Payload: '{2}'", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag(), action.mission.PayloadLocalisationNameTag());
                            break;
                        case AIStrategy.AIAction.EState.MissionVehicleResearch:
                            str = string.Format("{0} Mission: '{1}', Researching Vehicle: '{2}'", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag(), action.mission.vehicle.Name);
                            break;
                        case AIStrategy.AIAction.EState.MissionVehicleAffordableCheck:
                            str = string.Format("{0} Mission: '{1}', Researching Vehicle: '{2}'", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag(), action.mission.vehicle.Name);
                            break;
                        case AIStrategy.AIAction.EState.MissionVehicleBuildBegin:
                            str = string.Format("{0} Mission: '{1}', Begin Vehicle: '{2}' (build time '{3}')", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag(), action.mission.vehicle.Name, action.mission.vehicle.buildTime);
                            break;
                        case AIStrategy.AIAction.EState.MissionVehicleBuildCheck:
                            str = string.Format("{0} Mission: '{1}', Check Vehicle: '{2}' (build time remaining '{3}')", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag(), action.mission.vehicle.Name, action.mission.vehicle.remainingConstructionTime);
                            break;
                        case AIStrategy.AIAction.EState.MissionVehicleBuildFinish:
                            str = string.Format("{0} Mission: '{1}', Finish Vehicle: '{2}'", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag(), action.mission.vehicle.Name);
                            break;
                        case AIStrategy.AIAction.EState.MissionVehicleLaunchPadCheck:
                            str = string.Format("{0} Mission: '{1}' (waiting for launchpad)", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag());
                            break;
                        case AIStrategy.AIAction.EState.MissionSchedule:
                            // The count is the launch turn minus the turn passed in. For logged
                            // actions that is the turn they were recorded on, not the current
                            // turn.
                            str = string.Format("Schedule {0} Mission: '{1}' (months to launch '{2}')", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag(), action.mission.launchTurn - turn);
                            break;
                        case AIStrategy.AIAction.EState.MissionWaiting:
                            str = string.Format("Pending {0} Mission Launch '{1}' (days to launch '{2}')", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag(), action.mission.launchTurn - turn);
                            break;
                        case AIStrategy.AIAction.EState.MissionBegin:
                            str = string.Format("Begin {0} Mission: '{1}'", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag());
                            break;
                        case AIStrategy.AIAction.EState.MissionCheck:
                            str = string.Format("{0} Mission: '{1}' (in progress)", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag());
                            break;
                        case AIStrategy.AIAction.EState.MissionFinishPhase:
                            // Shows the current phase index minus one.
                            str = string.Format("{0} Finish Mission Phase: '{1}' phase '{2}", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag(), action.mission.currentPhaseIndex - 1);
                            break;
                        case AIStrategy.AIAction.EState.MissionFinish:
                            str = string.Format("{0} Mission Complete: '{1}' '{2}'", action.mission.IsRequestMission ? "Request" : "Milestone", action.mission.LocalisationTag(), action.mission.IsSuccess ? "Success" : "Failure");
                            break;
                    }
                    break;

                case AIStrategy.AIAction.EType.Building:
                    switch (action.state)
                    {
                        case AIStrategy.AIAction.EState.BuildingWaiting:
                            str = string.Format("Researching Building: '{0}'", action.building.Blueprint.id);
                            break;
                        case AIStrategy.AIAction.EState.BuildingBegin:
                            str = string.Format("Begin Building: '{0}': build time '{1}'", action.building.Blueprint.id, action.building.buildTime);
                            break;
                        case AIStrategy.AIAction.EState.BuildingCheck:
                            // Remaining time is build time minus age. For example, 12 and 5 give
                            // 7.
                            str = string.Format("Check Building: '{0}': build time remaining '{1}'", action.building.Blueprint.id, action.building.buildTime - action.building.age);
                            break;
                        case AIStrategy.AIAction.EState.BuildingFinish:
                            str = string.Format("Finish Building: '{0}'", action.building.Blueprint.id);
                            break;
                    }
                    break;

                case AIStrategy.AIAction.EType.Crew:
                    switch (action.state)
                    {
                        case AIStrategy.AIAction.EState.HireCrewMember:
                            str = string.Format("Hire Astronaut: '{0}'", action.crewMember.Name);
                            break;
                        case AIStrategy.AIAction.EState.FireCrewMember:
                            str = string.Format("Fire Astronaut: '{0}'", action.crewMember.Name);
                            break;
                    }
                    break;
            }
            if (!string.IsNullOrEmpty(str))
            {
                GUILayout.Label(str);
            }
        }
        private void RefreshSaveInfos()
        {
            // Read from storage as the load screen reads the player's saves; this list holds the
            // AI saves only.
            CoroutineSingleton.Start(Saves.GetAllSaveInfos(all => savesInfos = all.Where(x => x.type == SaveType.AI).ToList()));
        }
        /// <summary>
        /// Describes a new AI save of the current game. The name is the save type followed by the
        /// local time to the second.
        /// </summary>
        private SaveInfo GenerateSaveInfo()
        {
            DateTime now = DateTime.Now;
            // Every agency except this controller's own agency. In an AI-only game these are the
            // other AI agencies.
            var aiAgencies = agency.universe.agencies.Where(a => a != agency);
            return new SaveInfo
            {
                name = string.Format("{1}-{0:yyyy-MM-dd-hh-mm-ss}", now, SaveType.AI),
                type = SaveType.AI,
                turn = simulation.universe.turn,
                scenario = simulation.universe.scenario.id,
                time = now,
                count = Controller.Instance.gameNumber,
                version = Controller.Instance.version,
                ai = aiAgencies.Select(a => a.type).ToList(),
                aiMarsReadiness = aiAgencies.Select(a => simulation.HasAgencyUnlockedMarsPreparation(a) ? a.marsReadinessCurrent.GetPercentage() : -1).ToList(),
                completedMilestonePositions = new int[0],
            };
        }
        private void Log(string message)
        {
        }
    }
}
