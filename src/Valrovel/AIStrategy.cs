/*
 * Plans and drives one computer-controlled agency through a chain of milestone missions, turn by
 * turn. Evaluate runs MacroLogic, which moves past completed milestones and queues research,
 * mission, building and crew actions. It then runs MicroLogic, which steps each action's state
 * machine and fills the caller's list with snapshots of the game operations to perform now.
 * Actions are created, updated and removed by enqueuing messages on the simulation history; the
 * handlers registered in Setup apply those messages to actionList and the lookups once processed.
 * Each turn advance also runs EvaluateProgress, which rescales the agency's income multipliers
 * against the first human agency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel;
using Valrovel.TechTrees;
using Valrovel.TechTrees.Runtime;
using Valrovel.View;
using static Valrovel.View.NetMessages;
using static Valrovel.Data;
using Newtonsoft.Json;
using Messages;
using UnityEngine;
using Random = UnityEngine.Random;

#pragma warning disable 1591
namespace Valrovel
{
  /// <summary>
  /// Fields marked JsonProperty carry the plan across a save. Client and behaviour are ignored by
  /// serialisation and must be supplied again through Setup before any other member is used,
  /// because agency and simulation are read through client.
  /// </summary>
  [JsonObject]
  public class AIStrategy
  {
    [JsonIgnore]
    public Client      client;

    private Agency      agency { get => client.agency; }

    private Simulation  simulation { get => client.simulation; }

    [JsonIgnore]
    public AgencyBehaviour behaviour;

    [JsonIgnore]
    private int currentTurn
    {
      get => simulation.universe.turn;
    }

    /// <summary>
    /// Index into milestoneTargets. MacroLogic moves it forward while the milestone at it is
    /// complete; once it is past the end there is no current target.
    /// </summary>
    [JsonProperty]
    public int              currentMilestoneIndex;

    /// <summary>
    /// Null until Evaluate first builds it from the behaviour's target path. Setup with clearData
    /// sets it back to null so it is rebuilt on the next evaluation.
    /// </summary>
    [JsonProperty]
    public List<MissionTemplate> milestoneTargets;

    /// <summary>
    /// Pending actions in evaluation order. Entries are added only by OnAddAction and removed only
    /// by OnRemoveAction; MacroLogic replaces the list with a priority-first ordering on each pass.
    /// </summary>
    [JsonProperty]
    public List<AIAction>         actionList            = new List<AIAction>();
    /// <summary>
    /// Scratch list filled during MicroLogic's loop, so removal messages are sent only after every
    /// action has been stepped.
    /// </summary>
    [JsonProperty]
    public List<AIAction>         actionsToRemoveList   = new List<AIAction>();

    /// <summary>
    /// Keyed by action guid. The four typed lookups below are keyed by action id instead (research
    /// id, GetMissionId value, blueprint id, crew member guid), which keeps at most one planned
    /// action per id and type and is what the TryCreate methods check to skip duplicates.
    /// </summary>
    [JsonProperty]
    public Dictionary<string, AIAction> actionLookup     = new Dictionary<string, AIAction>();
    [JsonProperty]
    public Dictionary<string, AIAction> researchActionLookup      = new Dictionary<string, AIAction>();
    [JsonProperty]
    public Dictionary<string, AIAction> missionActionLookup       = new Dictionary<string, AIAction>();
    [JsonProperty]
    public Dictionary<string, AIAction> buildingActionLookup      = new Dictionary<string, AIAction>();
    [JsonProperty]
    public Dictionary<string, AIAction> crewActionLookup          = new Dictionary<string, AIAction>();

    /// <summary>
    /// The single research action allowed past ResearchWaiting. Others wait until it reaches
    /// ResearchFinish, or until a priority action takes its place when it is non-priority.
    /// </summary>
    [JsonProperty]
    public AIAction         currentResearchAction;

    [JsonProperty]
    public AIAction         currentMissionAction;

    [JsonProperty]
    public AIAction         currentBuildingAction;

    [JsonProperty]
    public AIAction         currentCrewAction;

    /// <summary>
    /// Cache of each connector's shuffled parent list. It keeps the random choice of prerequisite
    /// branch the same for every later lookup by this instance.
    /// </summary>
    private Dictionary<ConnectorNodeData, List<BaseNodeData>>  connectorParentNodesLookup = new Dictionary<ConnectorNodeData, List<BaseNodeData>>();
    
    /// <summary>
    /// Local queue fed by the history's processed events; the Listen calls in Setup dispatch from
    /// it.
    /// </summary>
    private Messages.EventStream<Message> aiStream;

    /// <summary>
    /// Scratch lists reused by PopulateMilestoneTargets for each target path entry, so their
    /// contents are only meaningful during that call.
    /// </summary>
    private List<TechNodeData>   dependencies = new List<TechNodeData>();
    private List<MissionTemplate>        targetMissions = new List<MissionTemplate>();

    /// <summary>
    /// Strategy lifecycle. MilestoneTargets and FinalMarsMission are set as a side effect of
    /// reading CurrentMilestoneTemplate; Complete, Victorious and Inactive all make HasEnded true
    /// and stop MacroLogic.
    /// </summary>
    public enum EState
    {
      None,
      Active,
      MilestoneTargets,
      FinalMarsMission,
      Complete,
      Victorious,
      Inactive,
    }

    public EState State { get; set; }

    /// <summary>
    /// Yields the live entries of actionList. The list must not gain or lose entries while a caller
    /// is still enumerating, or the List enumerator throws.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<AIAction> ActiveActions
    {
      get
      {
        foreach(AIAction action in actionList)
        {
          yield return action;
        }
      }
    }

    [JsonIgnore]
    public int ActiveActionsCount { get => actionList.Count; }

    [JsonIgnore]
    public bool HasEnded { get => IsComplete || IsVictorious || State == EState.Inactive; }

    /// <summary>
    /// True as soon as the universe is finished, whatever State holds.
    /// </summary>
    [JsonIgnore]
    public bool IsComplete { get => State == EState.Complete || simulation.universe.IsFinished; }

    [JsonIgnore]
    public bool IsVictorious { get => State == EState.Victorious || agency.victorious; }

    /// <summary>
    /// Mars readiness percentage the agency must reach before AttemptFinalMarsMission allows the
    /// final mission. It is rolled once in Setup when clearData is true.
    /// </summary>
    public int MarsReadinessTargetPercentage { get; set; }

    /// <summary>
    /// Reading this property also writes State. For example, with three targets, index 2 and the
    /// third target flagged as the final Mars mission, the read sets State to FinalMarsMission.
    /// When the index is past the end it returns null and leaves State alone.
    /// </summary>
    [JsonIgnore]
    public MissionTemplate CurrentMilestoneTemplate
    {
      get
      {
        if (milestoneTargets.Count > 0 && currentMilestoneIndex < milestoneTargets.Count)
        {
          State = milestoneTargets[currentMilestoneIndex].IsFinalMarsMission ? EState.FinalMarsMission : EState.MilestoneTargets;
          return milestoneTargets[currentMilestoneIndex];
        }

        return null;
      }
    }

    [JsonIgnore]
    public MissionTemplate NextMilestoneTemplate
    {
      get
      {
        if (milestoneTargets.Count > 0 && currentMilestoneIndex + 1 < milestoneTargets.Count)
        {
          return milestoneTargets[currentMilestoneIndex + 1];
        }

        return null;
      }
    }

    /// <summary>
    /// False when there is no current target, which lets MacroLogic's while loop end after stepping
    /// past the last milestone.
    /// </summary>
    [JsonIgnore]
    public bool IsCurrentMilestoneCompleted
    {
      get
      {
        return CurrentMilestoneTemplate != null && agency.HasCompletedMilestone(CurrentMilestoneTemplate);
      }
    }

    /// <summary>
    /// clearData true starts a fresh plan. false keeps whatever was deserialised and only rebinds
    /// client and behaviour. In both cases a new aiStream is created and subscribed, so Setup is
    /// meant to run once per instance lifetime.
    /// </summary>
    public void Setup(Client client, AgencyBehaviour behaviour, ILogger logger, bool clearData)
    {
      this.client = client;
      this.behaviour = behaviour;

      if (clearData == true)
      {
        State                 = EState.Active;
        currentMilestoneIndex = 0;
        // Target equals the behaviour value plus a random offset within plus or minus the
        // fluctuation, clamped to 0..100. For example, 60 with fluctuation 10 gives a value around
        // 50 to 70.
        MarsReadinessTargetPercentage = Mathf.Clamp(behaviour.marsReadinessTargetPercentage + Random.Range(-behaviour.marsReadinessTargetFluctuation, behaviour.marsReadinessTargetFluctuation), 0, 100);
        milestoneTargets      = null;
        actionList.Clear();
        missionActionLookup.Clear();
        researchActionLookup.Clear();
        buildingActionLookup.Clear();
        crewActionLookup.Clear();
      }
      else
      {
        Debug.Log($"___________ {agency} {actionList.Count}");
      }

      aiStream = new EventStream<Message>(null, () => false);
      // Subscribes to the controller host's history. Events with no sender, or sent by this
      // client, are fed into aiStream with forceAccept. This is how the AI sees the results of its
      // own create, update and remove messages.
      Controller.Instance.host.simulation.history.OnProcessed += (@event) =>
      {
        if (@event.sender == null || @event.sender == this.client)
        {
          aiStream.Enqueue(@event, forceAccept: true);
        }
      };
      // Every processed turn advance recalculates the agency's income multipliers.
      aiStream.Listen<UniverseAdvanceTurn>
      (
        (message) =>
        {
          EvaluateProgress();
        },
        null
      );

      // These handlers are where actions enter and leave actionList and the lookups. Each one
      // ignores messages meant for other agencies.
      aiStream.Listen<AIActionCreate>(OnAddAction, null);
      aiStream.Listen<AIActionUpdate>(OnUpdateAction, null);
      aiStream.Listen<AIActionRemove>(OnRemoveAction, null);
    }

    /// <summary>
    /// For each research id on the path, walks that node and its mission-tree prerequisites depth
    /// first, collecting templates whose milestone is not yet done. It appends them in reverse, so
    /// prerequisites come before the missions that need them. Example: C needs B, which needs A;
    /// the walk gives C, B, A and the list gains A, B, C.
    /// </summary>
    private void PopulateMilestoneTargets(string[] targetPath)
    {
      if (milestoneTargets == null)
      {
        milestoneTargets = new List<MissionTemplate>();
      }
      milestoneTargets.Clear();
      foreach (string nodePath in targetPath)
      {
        dependencies.Clear();
        // Path entries are research ids, so each is turned into its tech node as the root of the
        // walk.
        dependencies.Add(simulation.GetNodeFromResearch(nodePath));

        targetMissions.Clear();
        MapResearchFromDependencies
        (
          dependencies, (node, research) => !simulation.HasAgencyCompletedMilestone(agency, research.id), TechTree.Type.Missions, (missionResearch) =>
          {
            MissionTemplate missionTemplate = simulation.GetMissionTemplate(missionResearch.id, true);
            if (missionTemplate != null && !milestoneTargets.Contains(missionTemplate))
            {
              targetMissions.Add(missionTemplate);
            }
          }
        );

        // Reverses this entry's walk order before appending, as in the A, B, C example above.
        for(int i = 0; i < targetMissions.Count; i++)
        {
          milestoneTargets.Add(targetMissions[targetMissions.Count - i - 1]);
        }
      }
    }

    /// <summary>
    /// The caller's list is cleared and refilled with snapshots of actions to carry out now. The
    /// method returns true whenever MacroLogic found a current target, even if no action was ready
    /// this pass.
    /// </summary>
    public bool Evaluate(ref List<AIAction> actions)
    {
      // Targets are built lazily on the first evaluation, from the path the agency selected by
      // index.
      if(milestoneTargets == null && agency.aiMilestoneTargetsPathIndex != null)
      {
        PopulateMilestoneTargets(behaviour.milestoneTargets[agency.aiMilestoneTargetsPathIndex.Value].targets);
      }

      if (MacroLogic() == true)
      {
        MicroLogic(ref actions);

        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns false once the strategy has ended or runs out of targets. Otherwise it tops up the
    /// plan for the current target and reorders actions so priority ones are stepped first.
    /// </summary>
    public bool MacroLogic()
    {
      if (HasEnded == true)
      {
        return false;
      }

      // Skips every already-completed milestone in one pass. When the index runs past the end, the
      // strategy ends as Victorious or Complete depending on the agency's flag.
      while (IsCurrentMilestoneCompleted == true)
      {
        currentMilestoneIndex++;

        if (CurrentMilestoneTemplate == null)
        {
          if (agency.victorious)
          {
            State = EState.Victorious;
          }
          else
          {
            State = EState.Complete;
          }

          return false;
        }
      }

      if (CurrentMilestoneTemplate != null)
      {
        PopulateActions(CurrentMilestoneTemplate, NextMilestoneTemplate);
        
        // Sorting on isPriority == false puts true keys (non-priority) after false keys. OrderBy
        // is stable, so relative order within each group is kept.
        actionList = actionList.OrderBy(x => x.isPriority == false).ToList();

        return true;
      }

      // Reached when there was no current target to begin with, for example an empty target list.
      // Setting Inactive makes HasEnded true, so later passes stop early.
      Debug.LogError(string.Format("[{1} - AI Strategy] Could not find a mission that would complete milestone [{0}]. Make sure that there is a mission that can do this milestone otherwise the AI does not have a valid target goal.", CurrentMilestoneTemplate, client.name));
      State = EState.Inactive;

      return false;
    }

    /// <summary>
    /// Re-requests the current milestone as a priority mission on every pass; existing actions are
    /// only re-flagged, not duplicated. The next milestone is requested with researchOnly, so its
    /// prerequisites are queued while its own mission action stays non-priority. After that, each
    /// kind of non-priority action is topped up by one random pick while under its rule limit.
    /// </summary>
    private void PopulateActions(MissionTemplate currentTargetTemplate, MissionTemplate nextTargetTemplate = null)
    {
      TryCreateMilestoneMission(currentTargetTemplate);

      if (nextTargetTemplate != null && simulation.HasAgencyCompletedMilestone(agency, nextTargetTemplate.id) == false)
      {
        // A final Mars mission as the next target is only prepared once AttemptFinalMarsMission
        // allows it.
        if (nextTargetTemplate.IsFinalMarsMission == false || AttemptFinalMarsMission() == true)
        {
          TryCreateMissionAction(nextTargetTemplate, null, null, true, true);
        }
      }

      Rules rules = simulation.gamedata.rules;

      if (researchActionLookup.Values.Count(x => x.isPriority == false) < rules.aiMaxPlannedNonPriorityResearch)
      {
        // A milestone challenge bonus on a tree type fixes which tree the random research comes
        // from; otherwise a weighted pick chooses one.
        TechTree.Type type = agency.milestoneChallengeResearchBonus.Type;

        if(type == TechTree.Type.None)
        {
          // Weighted pick. For example, with weights 2, 1 and 1 the total is 4: a roll of 1.5
          // picks Missions, 2.5 picks Base and 3.5 picks Vehicles.
          float weightTotal  = behaviour.missionResearchChance + behaviour.buildingResearchChance + behaviour.vehicleResearchChance;
          float weightRandom = Random.value * weightTotal;

          if (weightRandom <= behaviour.missionResearchChance)
          {
            type = TechTree.Type.Missions;
          }
          else if(weightRandom <= behaviour.missionResearchChance + behaviour.buildingResearchChance)
          {
            type = TechTree.Type.Base;
          }
          else
          {
            type = TechTree.Type.Vehicles;
          }
        }
        TryDoRandomResearch(false, type);
      }

      if (missionActionLookup.Values.Count(x => x.isPriority == false && x.mission.IsRequestMission == false) < rules.aiMaxPlannedNonPriorityMilestoneMissions)
      {
        TryDoRandomMilestoneMission(false);
      }

      if (missionActionLookup.Values.Count(x => x.isPriority == false && x.mission.IsRequestMission == true) < rules.aiMaxPlannedNonPriorityRequestMissions)
      {
        TryDoRandomRequestMission(false);
      }

      // Building actions are capped by the same rule value as non-priority milestone missions.
      if (buildingActionLookup.Values.Count(x => x.isPriority == false) < rules.aiMaxPlannedNonPriorityMilestoneMissions)
      {
        TryDoRandomBuilding(false);
      }
    }

    /// <summary>
    /// Steps every action once. Actions whose machine reports false are removed afterwards through
    /// RemoveAction messages, so actionList is not changed by removals during the loop. Returns
    /// whether anything was emitted.
    /// </summary>
    private bool MicroLogic(ref List<AIAction> evaluatedActions)
    {
      evaluatedActions.Clear();
      actionsToRemoveList.Clear();

      for (int i = 0; i < actionList.Count; i++)
      {
        AIAction action = actionList[i];

        if(EvaluateAction(action, ref evaluatedActions) == false)
        {
          actionsToRemoveList.Add(action);
        }
      }

      while(actionsToRemoveList.Count > 0)
      {
        RemoveAction(actionsToRemoveList[0]);
        actionsToRemoveList.RemoveAt(0);
      }

      return evaluatedActions.Count > 0;
    }

    /// <summary>
    /// Advances one action's state machine as far as it can go this pass. States that represent a
    /// game operation add a Copy taken at that moment to validActions, so the caller sees the
    /// operation's state, not the state moved to afterwards. The loop stops when a state sets
    /// nextState to false to wait for a later pass. Returning false means the action is finished
    /// and should be removed; returning true keeps it.
    /// </summary>
    private bool EvaluateAction(AIAction action, ref List<AIAction> validActions)
    {
      if (action == null || action.type == AIAction.EType.None)
      {
        return false;
      }

      AIAction.EState actionBeginState = action.state;
      bool nextState = true;
      // Caps a pass at about a hundred transitions, so a state with no matching case cannot spin
      // forever.
      int safetyCounter = 100;

      while(nextState == true)
      {
        if(safetyCounter-- < 0)
        {
          Debug.LogErrorFormat("Stack Overflow when evaluating type: '{0}' state: '{1}'", action.type, action.state);
          break;
        }

        switch (action.type)
        {
          case AIAction.EType.Research:
          {
            switch (action.state)
            {
              case AIAction.EState.ResearchWaiting:
              {
                // Proceeds when no research is running, or when this priority action can take over
                // from a non-priority one.
                if (currentResearchAction == null || (currentResearchAction.isPriority == false && action.isPriority))
                {
                  action.state = AIAction.EState.ResearchBegin;
                }
                else
                {
                  nextState = false;
                }
              }
              break;

              case AIAction.EState.ResearchBegin:
              {
                if(simulation.HasAgencyCompletedResearch(agency, action.research.id))
                {
                  action.state = AIAction.EState.ResearchFinish;
                }
                else
                {
                  // Claims the research slot and emits a Begin snapshot. The next pass checks for
                  // completion.
                  currentResearchAction = action;
                  validActions.Add(AIAction.Copy(action));
                  action.state = AIAction.EState.ResearchCheck;
                }
              }
              break;

              case AIAction.EState.ResearchCheck:
              {
                if (simulation.HasAgencyCompletedResearch(agency, action.research.id))
                {
                  action.state = AIAction.EState.ResearchFinish;
                }
                else
                {
                  // Another action took the slot since this one began, so this one goes back to
                  // waiting for it.
                  if (currentResearchAction != action)
                  {
                    action.state = AIAction.EState.ResearchWaiting;
                  }

                  nextState = false;
                }
              }
              break;

              case AIAction.EState.ResearchFinish:
              {
                // Clears the research slot and returns false, so MicroLogic removes the action.
                currentResearchAction = null;
                return false;
              }
            }
          }
          break;

          case AIAction.EType.Mission:
          {
            switch (action.state)
            {
              case AIAction.EState.MissionResearch:
              {
                // A request mission is dropped as soon as the agency no longer holds a matching
                // request.
                if
                (
                  action.mission.IsRequestMission == true && agency.missionRequests.Any
                  (
                    x => x.Matches
                    (
                      new RequestMissionData
                      {
                        templateInstance = action.mission.templateInstance,
                        requestMissionType = action.mission.requestMissionType,
                        requestMissionContext = action.mission.requestMissionContext
                      }
                    )
                  ) == false
                )
                {
                  return false;
                }

                if(simulation.HasAgencyCompletedResearch(agency, action.mission.template.id))
                {
                  // Sounding rockets carry no payload, so they skip payload research here and
                  // payload affordability later. Their path is MissionResearch, VehicleResearch,
                  // VehicleAffordable, Slots, LaunchPad, Plan, then VehicleBuildBegin.
                  action.state = action.mission.template.IsSoundingRocking ? AIAction.EState.MissionVehicleResearch : AIAction.EState.MissionPayloadResearch;
                }
                else
                {
                  nextState = false;
                }
              }
              break;

              case AIAction.EState.MissionPayloadResearch:
              {
                if(simulation.HasAgencyCompletedResearch(agency, action.mission.Payload.ResearchId))
                {
                  action.state = AIAction.EState.MissionVehicleResearch;
                }
                else
                {
                  nextState = false;
                }
              }
              break;

              case AIAction.EState.MissionVehicleResearch:
              {
                if(simulation.HasAgencyResearchedVehicle(agency, action.mission.vehicle))
                {
                  action.state = action.mission.template.IsSoundingRocking ? AIAction.EState.MissionVehicleAffordableCheck : AIAction.EState.MissionPayloadAffordableCheck;
                }
                else
                {
                  nextState = false;
                }
              }
              break;

              case AIAction.EState.MissionPayloadAffordableCheck:
              {
                if(simulation.GetAgencyIsPayloadAffordable(agency, action.mission.Payload, action.mission) == true)
                {
                  action.state = AIAction.EState.MissionVehicleAffordableCheck;
                }
                else
                {
                  nextState = false;
                }
              }
              break;

              case AIAction.EState.MissionVehicleAffordableCheck:
              {
                if(simulation.GetAgencyIsVehicleBuildAffordable(agency, action.mission.vehicle, action.mission.Payload) == true)
                {
                  action.state = AIAction.EState.MissionSlotsLimitCheck;
                }
                else
                {
                  nextState = false;
                }
              }
              break;

              case AIAction.EState.MissionSlotsLimitCheck:
              {
                // At least one free mission slot is needed before the mission can be planned.
                if(simulation.GetAgencyAvailableMissionSlots(agency) > 0)
                {
                  action.state = AIAction.EState.MissionVehicleLaunchPadCheck;
                }
                else
                {
                  nextState = false;
                }
              }
              break;

              case AIAction.EState.MissionVehicleLaunchPadCheck:
              {
                if (simulation.AgencyHasVehicleLaunchpad(agency, Simulation.GetVehicleSize(action.mission.vehicle), true) == true)
                {
                  action.state = AIAction.EState.MissionPlan;
                }
                else
                {
                  nextState = false;
                }
              }
              break;

              case AIAction.EState.MissionPlan:
              {
                // When every check passes in one pass, this pass emits Plan, then
                // PayloadBuildBegin (skipped for sounding rockets), then VehicleBuildBegin
                // snapshots, and stops after the last.
                validActions.Add(AIAction.Copy(action));
                action.state = action.mission.template.IsSoundingRocking ? AIAction.EState.MissionVehicleBuildBegin : AIAction.EState.MissionPayloadBuildBegin;
              }
              break;

              case AIAction.EState.MissionPayloadBuildBegin:
              {
                validActions.Add(AIAction.Copy(action));
                action.state = AIAction.EState.MissionVehicleBuildBegin;
              }
              break;

              case AIAction.EState.MissionVehicleBuildBegin:
              {
                validActions.Add(AIAction.Copy(action));
                action.state = AIAction.EState.MissionCrewTrainingAndLaunchDate;
                nextState = false; // Need to wait a turn for the vehicle/payload to become enqueued from the simulation.
              }
              break;

              case AIAction.EState.MissionCrewTrainingAndLaunchDate:
              {
                // The processed plan message created the agency's own Mission with this guid. The
                // action takes that mission's payload and vehicle objects, which now carry
                // construction state.
                Mission mission = agency.missions.Find(x => x.guid == action.mission.guid);
                action.mission.Payload = mission.Payload;
                action.mission.vehicle = mission.vehicle;

                if (TryGetMissionCrewMembers(action.mission, true, out List<CrewMember> crewMembers, out ECrewBlock crewBlock) == true)
                {
                  action.mission.astronauts = crewMembers;
                }
                else
                {
                  // Without crew the state stays here, and training and launch turn wait for a
                  // later pass.
                  nextState = false;
                  break;
                }

                // Training is optional. When no valid training is found, the mission keeps
                // whatever training it already had.
                if(TryGetMissionTraining(action.mission, out MissionTraining missionTraining))
                {
                  action.mission.missionTraining = missionTraining;
                }

                // Launch spread window. For example, minLaunchWindowRange 2 in era 1 with an era-1
                // increase of 3 gives min 5. maxLaunchWindowRange 8, a difficulty modifier of 2,
                // era 2 and a per-era value of 1 give max 8 + 2 + 2 = 12.
                int minLaunchRange = (behaviour.minLaunchWindowRange) + ((agency.era == 1) ? simulation.gamedata.rules.aiEra1MinLaunchRangeIncrease.Get(simulation.universe.scenarioModification.aiDifficulty) : 0);
                int maxLaunchRange = behaviour.maxLaunchWindowRange + simulation.gamedata.rules.aiLaunchRangeModifier.Get(simulation.universe.scenarioModification.aiDifficulty) + (agency.era * simulation.gamedata.rules.aiPerEraMaxLaunchRangeDecrease.Get(simulation.universe.scenarioModification.aiDifficulty));

                // Windows may not be spanned. Sub-optimal turns count only for milestone missions,
                // and only when the behaviour allows them.
                if (TryGetMissionLaunchTurn(action.mission, out int launchTurn, out LaunchRecommendation launchRecommendation, false, action.mission.IsRequestMission == false && behaviour.considerSuboptimalLaunch == true, minLaunchRange, maxLaunchRange) == true)
                {
                  action.mission.launchTurn = launchTurn;
                  action.mission.launchRecommendation = launchRecommendation;

                  // A launch turn that is not in the future cannot be scheduled, so the mission
                  // goes to abort instead.
                  if (action.mission.launchTurn <= simulation.universe.turn)
                  {
                    action.state = AIAction.EState.MissionAbort;
                  }
                  else
                  {
                    validActions.Add(AIAction.Copy(action));
                    action.state = AIAction.EState.MissionSchedule;
                  }
                }
                else
                {
                  nextState = false;
                }
              }
              break;

              case AIAction.EState.MissionSchedule:
              {
                validActions.Add(AIAction.Copy(action));
                action.state = AIAction.EState.MissionWaiting;
                nextState = false; // Need to wait a turn for the schedule to become enqueued.
              }
              break;

              case AIAction.EState.MissionWaiting:
              {
                // Replaces the action's mission with the agency's live one, so the scheduled
                // launch turn and phase data are current.
                Mission mission = agency.missions.Find(x => x.guid == action.mission.guid);
                action.mission = mission;

                if (action.mission.launchTurn == simulation.universe.turn)
                {
                  action.state = AIAction.EState.MissionBegin;
                }
                else if (action.mission.launchTurn < simulation.universe.turn)
                {
                  action.state = AIAction.EState.MissionAbort;
                }
                else
                {
                  nextState = false;
                }
              }
              break;

              case AIAction.EState.MissionBegin:
              {
                // Begin is emitted and the same pass goes on to MissionCheck.
                validActions.Add(AIAction.Copy(action));
                action.state = AIAction.EState.MissionCheck;
              }
              break;

              case AIAction.EState.MissionCheck:
              {
                // A mission the agency already marked complete is dropped without emitting Finish.
                if(HasMissionCompleted(action.mission) == true)
                {
                  return false;
                }

                // Multi-phase missions are tracked phase by phase; single-phase missions use the
                // overall duration.
                if (action.mission.template.phases.Length > 1)
                {
                  if (HasPhaseEnded(action.mission))
                  {
                    action.state = AIAction.EState.MissionFinishPhase;
                  }
                  else
                  {
                    nextState = false;
                  }
                }
                else if(HasMissionEnded(action.mission))
                {
                  action.state = AIAction.EState.MissionFinish;
                }
                else
                {
                  nextState = false;
                }
              }
              break;

              case AIAction.EState.MissionFinishPhase:
              {
                // Emits a snapshot so the caller can advance the phase, then returns to
                // MissionCheck on a later pass, once the phase data has moved on.
                if(IsLastPhase(action.mission) == false)
                {
                  validActions.Add(AIAction.Copy(action));
                  action.state = AIAction.EState.MissionCheck;
                  nextState = false; // Need to wait a turn for the mission end date to become updated.
                }
                else
                {
                  action.state = AIAction.EState.MissionFinish;
                }
              }
              break;

              case AIAction.EState.MissionFinish:
              {
                // A successful final Mars mission ends the whole strategy as Complete.
                if(action.mission.template.IsFinalMarsMission == true && WasMissionSuccess(action.mission) == true)
                {
                  State = EState.Complete;
                }

                // Finish is emitted only while the agency has not already completed the mission,
                // then the action is dropped either way.
                if(HasMissionCompleted(action.mission) == false)
                {
                  validActions.Add(AIAction.Copy(action));
                }

                return false;
              }

              case AIAction.EState.MissionAbort:
              {
                validActions.Add(AIAction.Copy(action));
                return false;
              }
            }
          }
          break;

          case AIAction.EType.Building:
          {
            switch (action.state)
            {
              // Waits until the blueprint's research is done.
              case AIAction.EState.BuildingResearch:
              {
                if(simulation.HasAgencyCompletedResearch(agency, action.building.Blueprint.id))
                {
                  action.state = AIAction.EState.BuildingWaiting;
                }
                else
                {
                  nextState = false;
                }
              }
              break;

              case AIAction.EState.BuildingWaiting:
              {
                // Buildable now: begin. Not buildable: a priority action keeps waiting only while
                // the agency owns no building of that blueprint. Any other case drops the action,
                // so non-priority buildings are discarded as soon as they cannot start.
                if(simulation.GetAgencyIsBlueprintUnlocked(agency, action.building.Blueprint) == true && simulation.GetAgencyIsBuildingAffordable(agency, action.building.Blueprint, false) == true && simulation.GetAgencyIsBuildingLimitReached(agency, action.building.Blueprint) == false)
                {
                  action.state = AIAction.EState.BuildingBegin;
                }
                else if(action.isPriority == true && agency.buildings.Any(x => x.Blueprint.id == action.building.Blueprint.id) == false)
                {
                  nextState = false;
                }
                else
                {
                  return false;
                }
              }
              break;

              case AIAction.EState.BuildingBegin:
              {
                validActions.Add(AIAction.Copy(action));
                action.state = AIAction.EState.BuildingCheck;
              }
              break;

              case AIAction.EState.BuildingCheck:
              {
                // Reads the action's own Building object, the one created with the action or
                // rebuilt from its create message.
                if(action.building.IsComplete == true)
                {
                  action.state = AIAction.EState.BuildingFinish;
                }
                else
                {
                  nextState = false;
                }
              }
              break;

              case AIAction.EState.BuildingFinish:
              {
                return false;
              }
            }
          }
          break;

          case AIAction.EType.Crew:
          {
            switch (action.state)
            {
              // Crew actions are one-shot: the snapshot is emitted and the action is removed in
              // the same pass.
              case AIAction.EState.HireCrewMember:
              {
                validActions.Add(AIAction.Copy(action));
                return false; // Finish the action after the hire has been recorded.
              }

              case AIAction.EState.FireCrewMember:
              {
                validActions.Add(AIAction.Copy(action));
                return false; // Finish the action after the fire has been recorded.
              }
            }
          }
          break;
        }
      }

      // An update message goes out only when the pass ended in a different state from the one it
      // started in. Actions that finish return earlier and are removed instead.
      if(actionBeginState != action.state)
      {
        UpdateAction(action);
      }

      return true;
    }

    /// <summary>
    /// Compares the stored progress for the research id with its cost for this agency.
    /// </summary>
    private bool HasResearchCompleted(Research research)
    {
      float progress = agency.researchProgress[research.id];
      float costResearch = agency.science;

      return agency.researchProgress[research.id] >= research.GetCost(agency, simulation, true);
    }

    /// <summary>
    /// This and the mission helpers below fetch the agency's live Mission by guid first, because
    /// the action may hold a separate object. Each expects the guid to exist in agency.missions.
    /// </summary>
    private bool HasMissionLaunched(Mission mission)
    {
      mission = agency.missions.Find(x => mission.guid == x.guid);

      return (simulation.universe.turn >= mission.launchTurn);
    }

    /// <summary>
    /// Phase end equals launch turn plus the delays of all phases up to and including the current
    /// one. For example, launch 10, delays 3 and 4 and phase index 1 give 17, so the phase has
    /// ended from turn 17.
    /// </summary>
    private bool HasPhaseEnded(Mission mission)
    {
      mission = agency.missions.Find(x => mission.guid == x.guid);

      int phaseEndTurn = mission.launchTurn;
      for(int i = 0; i <= mission.currentPhaseIndex; i++)
      {
        phaseEndTurn += mission.template.phases[i].turnDelay;
      }

      return (simulation.universe.turn >= phaseEndTurn);
    }

    private bool IsLastPhase(Mission mission)
    {
      mission = agency.missions.Find(x => mission.guid == x.guid);

      return mission.currentPhaseIndex >= mission.template.phases.Length - 1;
    }

    private bool HasMissionEnded(Mission mission)
    {
      mission = agency.missions.First(x => mission.guid == x.guid);

      // For example, a duration of 5 launched on turn 10 counts as ended from turn 14 (10 + 5 -
      // 1).
      int missionDuration = simulation.GetMissionDuration(mission) - 1;

      return simulation.universe.turn >= mission.launchTurn + missionDuration;
    }

    private bool HasMissionCompleted(Mission mission)
    {
      mission = agency.missions.First(x => mission.guid == x.guid);

      return mission.IsComplete;
    }

    private bool WasMissionSuccess(Mission mission)
    {
      mission = agency.missions.First(x => mission.guid == x.guid);

      return mission.IsSuccess;
    }

    /// <summary>
    /// Picks one random research from the requested tree that can be started now and is not already
    /// planned.
    /// </summary>
    private bool TryDoRandomResearch(bool isPriority, TechTree.Type techTreeType = TechTree.Type.None)
    {
      Research research = FindAvailableResearch(techTreeType).RandomElementOrDefault();

      return research != null && TryCreateResearchAction(research, isPriority);
    }

    private bool TryDoRandomMilestoneMission(bool isPriority)
    {
      MissionTemplate missionTemplate = null;

      // While the final Mars mission is the target, Mars-preparation milestones are preferred. Any
      // available milestone is the fallback. Final Mars missions are excluded from this random
      // pick.
      if(State == EState.FinalMarsMission)
      {
        missionTemplate = FindAvailableMilestones(true, x => x.isMarsPreparationMission).RandomElementOrDefault();
      }

      if(missionTemplate == null)
      {
        missionTemplate = FindAvailableMilestones(true).RandomElementOrDefault();
      }

      return missionTemplate != null && TryCreateMilestoneMission(missionTemplate, isPriority);
    }

    private bool TryDoRandomRequestMission(bool isPriority)
    {
      RequestMissionData requestMissionData = agency.missionRequests.RandomElementOrDefault();

      // The randomly picked request has to report IsValid before an action is tried.
      return requestMissionData.IsValid == true && TryCreateRequestMission(requestMissionData, isPriority);
    }

    private bool TryDoRandomBuilding(bool isPriority)
    {
      Blueprint blueprint = FindAvailableBlueprints().RandomElementOrDefault();

      return blueprint != null && TryCreateBuildingAction(blueprint, isPriority);
    }

    private bool TryCreateResearchAction(string id, bool isPriority)
    {
      Research research = simulation.GetResearch(id);

      return TryCreateResearchAction(research, isPriority);
    }

    /// <summary>
    /// Skips research already planned or already completed, so repeated calls for shared
    /// prerequisites add nothing.
    /// </summary>
    private bool TryCreateResearchAction(Research research, bool isPriority)
    {
      if(researchActionLookup.ContainsKey(research.id) || simulation.HasAgencyCompletedResearch(agency, research.id))
      {
        return false;
      }

      AIAction action = new AIAction
        {
          agency    = agency,
          type      = AIAction.EType.Research,
          state     = AIAction.EState.ResearchWaiting,

          guid      = Guid.NewGuid().ToString(),
          id        = research.id,
          research  = research,

          isPriority = isPriority,
        };

      AddAction(action);

      return true;
    }

    /// <summary>
    /// Defaults to priority. A final Mars mission is only created when AttemptFinalMarsMission
    /// allows it, and a milestone the agency already completed is skipped.
    /// </summary>
    private bool TryCreateMilestoneMission(MissionTemplate missionTemplate, bool isPriority = true)
    {
      if(missionTemplate.IsFinalMarsMission == true && AttemptFinalMarsMission() == false)
      {
        return false;
      }
      if (simulation.HasAgencyCompletedMilestone(agency, missionTemplate.id))
      {
        return false;
      }

      return TryCreateMissionAction(missionTemplate, null, null, isPriority, false);
    }

    private bool TryCreateRequestMission(RequestMissionData requestMissionData, bool isPriority = false)
    {
      // Request missions need at least two free slots. For example, with one free slot this
      // returns false and the slot stays open.
      if(simulation.GetAgencyAvailableMissionSlots(agency) <= 1) // Leave 1 free slot for milestone missions.
      {
        return false;
      }

      return TryCreateMissionAction(requestMissionData.templateInstance.template, requestMissionData.requestMissionType, requestMissionData.requestMissionContext, isPriority, false);
    }

    /// <summary>
    /// Returns false for an existing action after re-flagging it, or when no payload or vehicle can
    /// be chosen. Otherwise it queues research for the template, its payload and the vehicle's
    /// parts, and can request a launchpad or mission-control building. It then sends the mission
    /// action's create message.
    /// </summary>
    private bool TryCreateMissionAction(MissionTemplate missionTemplate, MissionTemplate.RequestMissionType requestMissionType, MissionTemplate.RequestMissionContext requestMissionContext, bool isPriority, bool researchOnly = false)
    {
      string actionId = GetMissionId(missionTemplate, requestMissionType, requestMissionContext);

      if(missionActionLookup.TryGetValue(actionId, out AIAction action))
      {
        // Re-flagging works in both directions. A researchOnly call for the next milestone demotes
        // the action, and a later priority call for the current milestone promotes it again.
        action.isPriority = isPriority && !researchOnly; // Set to priority if this was an evaluation of the existing action.
        return false;
      }

      foreach (Research dependency in FindAvailableResearchFromDependencies(missionTemplate.id, TechTree.Type.Missions))
      {
        TryCreateResearchAction(dependency, isPriority);
      }

      // With as many mission actions as slots, and slots still below the era cap, a
      // mission-control building is requested. A non-priority mission stops here; a priority one
      // is still created.
      if (missionActionLookup.Count >= simulation.GetAgencyMaxMissionSlots(agency) && !HasMaxEraMissionSlots()) // Need to make more room for this action.
      {
        TryCreateMissionControl(isPriority, researchOnly);

        if (!isPriority) // We can only create mission control first if it is a priority mission.
        {
          return false;
        }
      }

      Mission mission = CreateMission(missionTemplate, requestMissionType, requestMissionContext);

      action = new AIAction
      {
        agency = agency,
        type = AIAction.EType.Mission,
        state = AIAction.EState.MissionResearch,

        guid = Guid.NewGuid().ToString(),
        id = actionId,
        mission = mission,

        isPriority = isPriority && !researchOnly,
      };

      // A fresh mission has no payload yet, so TryGetValidPayload either selects one or reports
      // that none exists. Sounding rockets get a null payload and succeed.
      if(TryGetValidPayload(mission, out Payload payload, out EPayloadBlock payloadBlock))
      {              
        if(payload != null)
        {
          mission.Payload = payload;

          foreach (var dependency in FindAvailableResearchFromDependencies(payload.ResearchId, TechTree.Type.Missions))
          {
            TryCreateResearchAction(dependency, isPriority);
          }
        }
      }
      else
      {
        return false;
      }

      if (TryGetValidVehicle(mission, out Vehicle vehicle, out EVehicleBlock vehicleBlock))
      {
        mission.vehicle = vehicle;

        // Each vehicle part is a research node; their unfinished vehicle-tree prerequisites are
        // queued.
        List<TechNodeData> vehicleDependencies = new List<TechNodeData>();
        foreach (VehiclePart part in vehicle.GetParts())
        {
          vehicleDependencies.Add(simulation.GetNodeFromResearch(part.id));
        }
        foreach (Research dependency in FindAvailableResearchFromDependencies(vehicleDependencies, TechTree.Type.Vehicles))
        {
          TryCreateResearchAction(dependency, isPriority);
        }

        if(vehicleBlock == EVehicleBlock.LaunchpadRequired)
        {
          // The launchpad request is sent as a priority building, whatever isPriority holds.
          TryCreateVehicleLaunchPad(mission.vehicle, isPriority, researchOnly);
        }
      }
      else
      {
        return false;
      }

      if(mission.template.IsFinalMarsMission)
      {
        Debug.Log(agency);
      }

      AddAction(action);

      return true;
    }

    private Mission CreateMission(MissionTemplate template, MissionTemplate.RequestMissionType requestMissionType = null, MissionTemplate.RequestMissionContext requestMissionContext = null)
    {
      if(template.IsFinalMarsMission)
      {
        Debug.Log(template);
      }

      MissionTemplateInstance templateInstance = new MissionTemplateInstance(template);
      // A request mission needs both a request type and a context.
      templateInstance.isRequestMission = requestMissionContext != null && requestMissionType != null;

      return new Mission
      {
        guid = Guid.NewGuid().ToString(),
        agency = agency,
        templateInstance = templateInstance,
        requestMissionType = requestMissionType,
        requestMissionContext = requestMissionContext,
      };
    }

    /// <summary>
    /// Dedupe key for mission actions. For example, template id A with request type B and context C
    /// gives "A_B_C"; a plain milestone uses the template id alone.
    /// </summary>
    private string GetMissionId(MissionTemplate template, MissionTemplate.RequestMissionType requestMissionType = null, MissionTemplate.RequestMissionContext requestMissionContext = null)
    {
      return template.id + (requestMissionType != null ? $"_{requestMissionType.type}" : string.Empty) + (requestMissionContext != null ? $"_{requestMissionContext.localisationReference}" : string.Empty);
    }

    /// <summary>
    /// True when any human agency has an unfinished joint final Mars mission that names this agency
    /// as its friendly agency.
    /// </summary>
    private bool AgencyIsPartOfJointFinalMarsMission()
    {
      foreach(Agency otherAgency in simulation.universe.agencies)
      {
        if(otherAgency == agency || otherAgency.isAI == true)
        {
          continue;
        }

        Mission mission = otherAgency.missions.Find(m => m.template.IsFinalMarsMission && !m.IsComplete && m.templateInstance.isJointMission && m.templateInstance.jointMission.friendlyAgency == agency);
        
        if(mission != null)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// All of these must hold: readiness has reached the target, the agency is not already
    /// victorious, it has no unfinished final Mars mission of its own, it is not a joint partner in
    /// one, and the simulation reports the mission unlocked.
    /// </summary>
    private bool AttemptFinalMarsMission()
    {
      if(agency.marsReadinessCurrent.GetPercentage() < MarsReadinessTargetPercentage || agency.victorious == true) // Do not attempt until the target Mars readiness percentage.
      {
        return false;
      }

      if(agency.missions.Any(x => x.template.IsFinalMarsMission == true && x.IsComplete == false))
      {
        return false;
      }

      if(AgencyIsPartOfJointFinalMarsMission() == true)
      {
        return false;
      }

      return simulation.HasAgencyUnlockedFinalMarsMission(agency);
    }

    /// <summary>
    /// True when the agency's max slots already reach the cap listed for its era. An era beyond the
    /// array's length gives false. For example, caps 2, 3, 4 with era 1 and 3 max slots give true.
    /// </summary>
    private bool HasMaxEraMissionSlots()
    {
      for(int i = 0; i < simulation.gamedata.rules.eraMaxMissionSlots.Length; i++)
      {
        if(i == agency.era)
        {
          return simulation.GetAgencyMaxMissionSlots(agency) >= simulation.gamedata.rules.eraMaxMissionSlots[i];
        }
      }

      return false;
    }

    /// <summary>
    /// A launch turn can be set only when payload (unless a sounding rocket) and vehicle are ready
    /// or under construction, a launchpad for the vehicle size exists, and enough astronauts are
    /// assigned.
    /// </summary>
    private bool CanSetMissionLaunchTurn(Mission mission)
    {
      if(mission == null)
      {
        return false;
      }

      if(mission.template.IsSoundingRocking == false)
      {
        if(mission.Payload.IsReady == false && mission.Payload.IsUnderConstruction == false)
        {
          return false;
        }
      }

      if((mission.vehicle.isReady == false && mission.vehicle.isUnderConstruction == false) || simulation.AgencyHasVehicleLaunchpad(agency, Simulation.GetVehicleSize(mission.vehicle), true) == false)
      {
        return false;
      }

      if(mission.AstronautCount < mission.template.minCrew)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Returns true with a block reason of ResearchRequired or Unaffordable too; those conditions
    /// are waited on later by the mission state machine. A mission that already has a payload
    /// reports Actioned and returns false.
    /// </summary>
    private bool TryGetValidPayload(Mission mission, out Payload payload, out EPayloadBlock payloadBlock)
    {
      payloadBlock = EPayloadBlock.None;

      if(mission.template.IsSoundingRocking)
      {
        payload = null;
        return true;
      }

      if(mission.Payload != null)
      {
        payload = mission.Payload;
        payloadBlock = EPayloadBlock.Actioned;

        return false;
      }

      // Chooses the payload with the least mass for this template, then works on payload.Copy()
      // rather than the list entry.
      payload = simulation.GetAgencyMissionPayloads(agency, mission.template).MinBy(p => simulation.GetPayloadMass(p, mission.template));
      
      if(payload != null)
      {
        payload = payload.Copy();

        if(simulation.HasAgencyCompletedResearch(agency, payload.ResearchId) == false)
        {
          payloadBlock = EPayloadBlock.ResearchRequired;
        }
        else if(simulation.GetAgencyIsPayloadAffordable(agency, payload, mission) == false)
        {
          payloadBlock = EPayloadBlock.Unaffordable;
        }

        return true;
      }

      payloadBlock = EPayloadBlock.PayloadNotFound;
      return false;
    }

    /// <summary>
    /// Tries three progressively looser searches. The first match decides the block reason: none or
    /// Unaffordable, then ResearchRequired, then LaunchpadRequired. Looser results are ordered so
    /// the design missing the least research comes first.
    /// </summary>
    private bool TryGetValidVehicle(Mission mission, out Vehicle vehicle, out EVehicleBlock vehicleBlock)
    {
      vehicleBlock = EVehicleBlock.None;

      if(mission.vehicle != null)
      {
        vehicle = mission.vehicle;
        vehicleBlock = EVehicleBlock.Actioned;

        return false;
      }

      if(simulation.TryGetSuitableVehicleDesignsForMission(agency, mission, out List<Vehicle> vehicles, true, true, true))
      {
        vehicle = vehicles.First();

        if(mission.template.IsSoundingRocking == false && simulation.GetAgencyIsVehicleBuildAffordable(agency, vehicle, mission.Payload) == false)
        {
          vehicleBlock = EVehicleBlock.Unaffordable;
        }

        return true;
      }
      else if(simulation.TryGetSuitableVehicleDesignsForMission(agency, mission, out vehicles, true, false, true))
      {
        PrioritiseVehicles(ref vehicles);

        vehicle = vehicles.First();
        vehicleBlock = EVehicleBlock.ResearchRequired;

        return true;
      }
      else if(simulation.TryGetSuitableVehicleDesignsForMission(agency, mission, out vehicles, false, false, true))
      {
        PrioritiseVehicles(ref vehicles);

        vehicle = vehicles.First();
        vehicleBlock = EVehicleBlock.LaunchpadRequired;

        return true;
      }

      vehicle = null;
      vehicleBlock = EVehicleBlock.VehicleDesignNotFound;

      return false;
    }

    private void PrioritiseVehicles(ref List<Vehicle> vehicles)
    {
      // Sort key is the count of unfinished vehicle-tree research across a design's part
      // prerequisites, in ascending order.
      vehicles = vehicles.OrderBy(x => GetResearchFromDependencies(x.GetParts().Select(p => simulation.GetNodeFromResearch(p.id)), (node, research) => simulation.GetAgencyResearchCompleted(agency, research) == false, TechTree.Type.Vehicles).Count()).ToList();
    }

    private bool TryCreateVehicleLaunchPad(Vehicle vehicle, bool isPriority, bool researchOnly = false)
    {
      Effect.Type launchpadSize = Simulation.GetLaunchpadSize(Simulation.GetVehicleSize(vehicle));
      // Uses the first blueprint whose effect type matches the launchpad size for this vehicle.
      Blueprint launchpad = simulation.gamedata.blueprints.FirstOrDefault(x => x.effect != null && x.effect.type == launchpadSize);

      if(launchpad != null)
      {
        return TryCreateBuildingAction(launchpad, true, researchOnly);
      }

      return false;
    }

    private bool TryCreateMissionControl(bool isPriority, bool researchOnly = false)
    {
      // Picks the first mission-slot blueprint the agency does not own yet and requests it as a
      // priority building.
      Blueprint missionControl = simulation.gamedata.blueprints.FirstOrDefault(x => x.effect != null && x.effect.type == Effect.Type.Mission_Slots && agency.buildings.Any(b => b.Blueprint == x) == false);

      if(missionControl != null)
      {
        return TryCreateBuildingAction(missionControl, true, researchOnly);
      }

      return false;
    }

    private bool TryCreateAstronautTraining(bool isPriority, bool researchOnly = false)
    {
      // Picks the first recruit-tier or recruit-pool blueprint the agency does not own yet.
      Blueprint astronautTraining = simulation.gamedata.blueprints.FirstOrDefault(x => x.effect != null && (x.effect.type == Effect.Type.Recruit_Talent_Tier || x.effect.type == Effect.Type.Recruit_Pool_Limit) && agency.buildings.Any(b => b.Blueprint == x) == false);

      if(astronautTraining != null)
      {
        return TryCreateBuildingAction(astronautTraining, true, researchOnly);
      }

      return false;
    }

    private bool TryCreateRandomBuilding(bool isPriority, bool researchOnly = false)
    {
      // Prefers blueprints the agency has researched; falls back to ones that are merely unlocked.
      Blueprint blueprint = simulation.gamedata.blueprints.Where(x => buildingActionLookup.ContainsKey(x.id) == false && simulation.HasAgencyCompletedResearch(agency, x.id) == true && simulation.GetAgencyIsBuildingLimitReached(agency, x) == false).RandomElementOrDefault();

      if (blueprint == null)
      {
        blueprint = simulation.gamedata.blueprints.Where(x => buildingActionLookup.ContainsKey(x.id) == false && simulation.GetAgencyIsBlueprintUnlocked(agency, x) == true && simulation.GetAgencyIsBuildingLimitReached(agency, x) == false).RandomElementOrDefault();
      }

      if (blueprint != null)
      {
        return TryCreateBuildingAction(blueprint, isPriority, researchOnly);
      }

      return false;
    }

    private bool TryCreateBuildingAction(Blueprint blueprint, bool isPriority, bool researchOnly = false)
    {
      // Skips blueprints that already have an action or that have reached the agency's build
      // limit.
      if (buildingActionLookup.ContainsKey(blueprint.id) || simulation.GetAgencyIsBuildingLimitReached(agency, blueprint) == true)
      {
        return false;
      }

      if(simulation.HasAgencyCompletedResearch(agency, blueprint.id) == false)
      {
        foreach (Research dependency in FindAvailableResearchFromDependencies(blueprint.id, TechTree.Type.Base))
        {
          TryCreateResearchAction(dependency, isPriority);
        }
      }

      // With researchOnly, the blueprint's research is queued and true is returned without a
      // building action.
      if(researchOnly == true)
      {
        return true;
      }

      Building building = new Building
      {
        Blueprint = blueprint,
      };
      
      AIAction action = new AIAction
      {
        agency = agency,
        type = AIAction.EType.Building,
        state = AIAction.EState.BuildingWaiting,

        guid = Guid.NewGuid().ToString(),
        id = blueprint.id,
        building = building,

        isPriority = isPriority,
      };

      AddAction(action);

      return true;
    }

    private bool TryHireCrewMember(CrewMember crewMember, bool isPriority)
    {
      // Keyed by the crew member's guid, so one person gets at most one hire action at a time.
      if(crewMember == null || crewActionLookup.ContainsKey(crewMember.guid))
      {
        return false;
      }

      AIAction action = new AIAction
      {
        agency = agency,
        type = AIAction.EType.Crew,
        state = AIAction.EState.HireCrewMember,

        guid = Guid.NewGuid().ToString(),
        id = crewMember.guid,

        isPriority = isPriority,

        crewMember = crewMember,
      };

      AddAction(action);

      return true;
    }

    /// <summary>
    /// Clears the mission's astronauts, then takes employable crew, highest trait level first. It
    /// queues hires for any shortfall but still returns false until those hires exist. For example,
    /// minCrew 3 with one employable astronaut queues two hires and waits. An empty recruit pool
    /// requests an astronaut-training building instead.
    /// </summary>
    private bool TryGetMissionCrewMembers(Mission mission, bool isPriority, out List<CrewMember> crewMembers, out ECrewBlock crewBlock)
    {
      crewBlock = ECrewBlock.None;

      mission.astronauts.Clear();

      crewMembers = agency.astronauts.Where(x => IsCrewEmployable(x)).OrderByDescending(x => x.Trait.Level).ToList();

      // Hiring only queues an action and does not add to crewMembers, so queued hires are counted
      // separately; the mission waits a turn for hires to take effect.
      int hireCount = 0;
      while(crewMembers.Count + hireCount < mission.template.minCrew)
      {
        if(TryGetAvailableCrewMember(out CrewMember crewMember, out crewBlock) == true)
        {
          TryHireCrewMember(crewMember, isPriority);
          hireCount++;
        }
        else
        {
          TryCreateAstronautTraining(isPriority);
          return false;
        }
      }

      if(crewMembers.Count < mission.template.minCrew)
      {
        return false;
      }

      // Only the best minCrew astronauts are assigned.
      crewMembers = crewMembers.Take(mission.template.minCrew).ToList();
      return true;
    }

    private bool TryGetAvailableCrewMember(out CrewMember crewMember, out ECrewBlock crewBlock)
    {
      crewMember = null;
      crewBlock = ECrewBlock.None;

      // Candidates are recruits who are employable and not already planned for a hire or for a
      // planned mission.
      IEnumerable<CrewMember> recruitPool = agency.astronautRecruitPool.Where(x => IsCrewEmployable(x));

      if(recruitPool.Any())
      {
        crewMember = recruitPool.RandomElementOrDefault();

        if(crewMember == null)
        {
          crewBlock = ECrewBlock.NotEmployable;
          return false;
        }

        return true;
      }

      crewBlock = ECrewBlock.NoneAvailable;
      return false;
    }

    private bool IsCrewEmployable(CrewMember crewMember)
    {
      if(crewMember == null)
      {
        return false;
      }

      // Employable here also means no crew action targets the person and no planned mission action
      // already lists them.
      return crewMember.isEmployable == true && crewActionLookup.ContainsKey(crewMember.guid) == false && missionActionLookup.Values.Any(m => m.mission.astronauts.Any(a => a.guid == crewMember.guid)) == false;
    }

    private bool TryGetMissionTraining(Mission mission, out MissionTraining missionTraining)
    {
      missionTraining = default(MissionTraining);
      
      List<MissionTraining> poll = new List<MissionTraining>();
      // Builds a pool in which each valid training appears once per unit of its weighting. For
      // example, weights 3 and 1 give chances of 3/4 and 1/4.
      foreach(MissionTraining validTraining in simulation.gamedata.missionTrainings.Where(x => simulation.IsAgencyMissionTrainingValid(agency, mission, x)))
      {
        AgencyBehaviour.AIMissionTrainingWeighting weighting = behaviour.missionTrainingWeightings.FirstOrDefault(x => x.type == validTraining.type);

        for(int i = 0; i < weighting.weight; i++)
        {
          poll.Add(validTraining);
        }
      }

      if(poll.Count > 0)
      {
        missionTraining = poll[Random.Range(0, poll.Count)];
      }

      // An empty pool leaves the default value, whose type is None, so the method returns false.
      return missionTraining.type != MissionTraining.EType.None;
    }

    private bool TryGetMissionLaunchTurn(Mission mission, out int launchTurn, out LaunchRecommendation launchRecommendation, bool canSpanMultipleWindows = true, bool considerSuboptimal = false, int minRange = 0, int maxRange = 0)
    {
      launchTurn = -1;
      launchRecommendation = LaunchRecommendation.None;

      if (mission.vehicle == null)
      {
        return false;
      }

      int currentTurn = simulation.universe.turn;
      int remainingTurns = 0;
      // Earliest turn equals now + 1 + minRange + payload construction left + the larger of
      // vehicle construction and refit left. For example, turn 10, minRange 2, payload 3 and
      // vehicle 4 give turn 20.
      remainingTurns += 1 + minRange;
      if (mission.Payload != null)
      {
        remainingTurns += mission.Payload.RemainingConstructionTime;
      }
      remainingTurns += Mathf.Max(mission.vehicle.remainingConstructionTime, mission.vehicle.remainingRefitTime);

      // Find the next launch window
      MissionTemplate.LaunchWindow launchWindow = simulation.GetAgencyLaunchWindow(agency, mission.template.planetaryBody);

      // Number of qualifying turns to skip, from 0 to below maxRange - minRange. For example, min
      // 2 and max 6 give 0 to 3.
      int launchRange = Mathf.Max(0, Random.Range(0, maxRange - minRange));

      const int scanRange = 500;

      // Find the most optimal launch turn, or the first sub optimal.
      for (int i = currentTurn + remainingTurns; i < currentTurn + remainingTurns + scanRange; i++)
      {
        LaunchRecommendation recommendation = simulation.AgencyGetLaunchRecommendation(agency, mission, i);

        if(canSpanMultipleWindows == false && recommendation == LaunchRecommendation.Invalid)
        {
          if(launchRecommendation == LaunchRecommendation.Optimal || recommendation == LaunchRecommendation.SubOptimal)
          {
            return true;
          }
        }

        // Each qualifying turn replaces the candidate. The scan returns when the skip count runs
        // out, or at the first non-qualifying turn after a candidate. For example, a skip of 2
        // with turns 25 and 26 qualifying and 27 not returns 26.
        if ((considerSuboptimal == true && recommendation == LaunchRecommendation.SubOptimal) || recommendation == LaunchRecommendation.Optimal)
        {
          launchTurn = i;
          launchRecommendation = recommendation;

          if(launchRange <= 0)
          {
            return true;
          }

          launchRange -= 1;
        }
        else if(launchTurn > -1)
        {
          // This recommendation is no longer optinal/sub optimal and we already found a launch window for the mission.
          return true; 
        }
      }

      return false;
    }

    /// <summary>
    /// Yields templates whose milestone is not done, that have no mission action with their plain
    /// id, and whose own research is complete.
    /// </summary>
    private IEnumerable<MissionTemplate> FindAvailableMilestones(bool ignoreFinalMarsMission = false, Func<MissionTemplate, bool> predicate = null)
    {
      foreach (var missionTemplate in simulation.gamedata.missionTemplates)
      {
        if ((missionTemplate.IsFinalMarsMission && ignoreFinalMarsMission) || (predicate != null && predicate(missionTemplate) == false))
        {
          continue;
        }

        if (simulation.HasAgencyCompletedMilestone(agency, missionTemplate.id) == false && missionActionLookup.ContainsKey(GetMissionId(missionTemplate)) == false && simulation.HasAgencyCompletedResearch(agency, missionTemplate.id) == true)
        {
          yield return missionTemplate;
        }
      }
    }

    private IEnumerable<Blueprint> FindAvailableBlueprints()
    {
      foreach (var blueprint in simulation.gamedata.blueprints)
      {
        // Yields blueprints that are researched, below the build limit and not already planned.
        if (simulation.GetAgencyIsBuildingLimitReached(agency, blueprint) == false && buildingActionLookup.ContainsKey(blueprint.id) == false && simulation.HasAgencyCompletedResearch(agency, blueprint.id) == true)
        {
          yield return blueprint;
        }
      }
    }

    /// <summary>
    /// Scans every tree for research the agency can start, has not completed and has not already
    /// planned.
    /// </summary>
    private IEnumerable<Research> FindAvailableResearch(TechTree.Type techTreeFilter = TechTree.Type.None)
    {
      foreach (TechTreeData techTreeData in simulation.gamedata.techTrees)
      {
        foreach(TechNodeData node in techTreeData.GetTechNodes())
        {
          Research research = node.GetResearch(agency.type, simulation);

          if(research != null)
          {
            TechTree.Type type = simulation.GetTechTreeType(node);

            if(techTreeFilter == TechTree.Type.None || techTreeFilter == type)
            {
              if(simulation.GetAgencyCanResearch(agency, node) && simulation.GetAgencyResearchCompleted(agency, research) == false && researchActionLookup.ContainsKey(research.id) == false)
              {
                yield return research;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Uses the shared worker list as the single root. The order is reversed so deeper
    /// prerequisites come first. For example, C needs B, which needs A: the walk yields C, B, A and
    /// callers queue A, B, C.
    /// </summary>
    private IEnumerable<Research> FindAvailableResearchFromDependencies(string researchId, TechTree.Type techTreeFilter = TechTree.Type.None)
    {
      dependenciesWorker.Clear();
      dependenciesWorker.Add(simulation.GetNodeFromResearch(researchId));

      return FindAvailableResearchFromDependencies(dependenciesWorker, techTreeFilter);
    }

    private List<TechNodeData> dependenciesWorker = new List<TechNodeData>();
    private IEnumerable<Research> FindAvailableResearchFromDependencies(IEnumerable<TechNodeData> dependencies, TechTree.Type techTreeFilter = TechTree.Type.None)
    {
      return GetResearchFromDependencies(dependencies, (node, research) => simulation.GetAgencyResearchCompleted(agency, research) == false, techTreeFilter).Reverse();
    }

    /// <summary>
    /// Eager depth-first walk. A node outside the tree filter is neither tested nor descended into,
    /// while the predicate only controls whether action runs.
    /// </summary>
    private void MapResearchFromDependencies(List<TechNodeData> dependencies, Func<TechNodeData, Research, bool> predicate, TechTree.Type techTreeFilter, Action<Research> action)
    {
      for(int i = 0; i < dependencies.Count; i++)
      {
        TechNodeData node = dependencies[i];
        TechTree.Type type = simulation.GetTechTreeType(node);

        if(techTreeFilter == TechTree.Type.None || techTreeFilter == type)
        {
          Research research = node.GetResearch(agency.type, simulation);

          if(predicate(node, research))
          {
            action(research);
          }

          MapResearchFromDependencies(GetNodeDependencies(node), predicate, techTreeFilter, action);
        }
      }
    }

    /// <summary>
    /// Lazy form of the same walk: each node is yielded before its prerequisites.
    /// </summary>
    private IEnumerable<Research> GetResearchFromDependencies(IEnumerable<TechNodeData> dependencies, Func<TechNodeData, Research, bool> predicate, TechTree.Type techTreeFilter = TechTree.Type.None)
    {
      foreach (TechNodeData node in dependencies)
      {
        TechTree.Type type = simulation.GetTechTreeType(node);

        if(techTreeFilter == TechTree.Type.None || techTreeFilter == type)
        {
          Research research = node.GetResearch(agency.type, simulation);

          if(predicate(node, research))
          {
            yield return research;
          }

          foreach (Research dependency in GetResearchFromDependencies(GetNodeDependencies(node), predicate, techTreeFilter))
          {
            yield return dependency;
          }
        }
      }
    }

    /// <summary>
    /// Caches prerequisites per agency type on the node itself, so the first computation is reused
    /// afterwards. Only connector parents contribute. From each connector, up to nodesRequired
    /// valid parents are taken in shuffled order; for example, nodesRequired 1 with three parents
    /// keeps one random parent.
    /// </summary>
    private List<TechNodeData> GetNodeDependencies(TechNodeData node)
    {
      if(node.dependencies.ContainsKey(agency.type))
      {
        return node.dependencies[agency.type];
      }

      node.dependencies[agency.type] = new List<TechNodeData>();

      foreach (var parent in node.GetParentNodes())
      {
        if (parent is ConnectorNodeData connector)
        {
          int connectorCount = 0;
         
          foreach (var convectorParent in GetConnectorParentNodes(connector))
          {
            if (convectorParent is TechNodeData parentNode && parentNode.ValidForAgency(agency.type, simulation) == true && connectorCount < connector.nodesRequired)
            {
              node.dependencies[agency.type].Add(parentNode);
              connectorCount++;
            }
          }
        }
      }

      return node.dependencies[agency.type];
    }

    private IEnumerable<BaseNodeData> GetConnectorParentNodes(ConnectorNodeData connectorNode)
    {
      if(connectorParentNodesLookup.TryGetValue(connectorNode, out List<BaseNodeData> parentNodes) == false)
      {
        // Sorting on a random key gives a random order, which is then stored for this connector.
        parentNodes = connectorNode.GetParentNodes().OrderBy(x => Random.value).ToList();
        connectorParentNodesLookup[connectorNode] = parentNodes;
      }

      // Shuffle so that the AI will select a random sub tech tree to verify later instead of always the first one.

      foreach(var node in parentNodes)
      {
        yield return node;
      }
    }
    
    /// <summary>
    /// Science multiplier equals the rule base plus an era bonus, multiplied by the research and
    /// Mars readiness feedback factors. For example, base 1.0 in era 3 gives 1.15, and an AI ahead
    /// on Normal gets 0.5 of that, 0.575. The funding tier is clamped to a band around the first
    /// human agency's tier; without a human agency only the base multipliers are set.
    /// </summary>
    private void EvaluateProgress()
    {
      float scienceIncomeMultiplier = simulation.gamedata.rules.aiScienceIncomeMultiplier;

      switch (agency.missionResearchEra)
      {
        case 0:
        case 1:
          scienceIncomeMultiplier += 0.0f;
          break;
        case 2:
          scienceIncomeMultiplier += 0.1f;
          break;
        case 3:
          scienceIncomeMultiplier += 0.15f;
          break;
        case 4:
          scienceIncomeMultiplier += 0.2f;
          break;
      }

      agency.scienceIncomeMultiplier = scienceIncomeMultiplier;
      agency.fundsIncomeMultiplier = simulation.gamedata.rules.aiFundsIncomeMultiplier;

      Agency playerAgency = simulation.universe.agencies.Where(x => x.isAI == false).FirstOrDefault();
      if (playerAgency == null)
      {
        return;
      }

      // For example, player tier 4 with allowances of 1 below and 2 above clamps the AI tier to
      // 3..6.
      int minFundingTier = playerAgency.fundingTier - (int)simulation.gamedata.rules.aiFundingTierDifferenceNegative.Get(simulation.universe.scenarioModification.aiDifficulty);
      int maxFundingTier = playerAgency.fundingTier + (int)simulation.gamedata.rules.aiFundingTierDifferencePositive.Get(simulation.universe.scenarioModification.aiDifficulty);
      agency.fundingTier = Mathf.Clamp(agency.fundingTier, minFundingTier, maxFundingTier);

      // Science Feedback Loop

      float researchCompleteFeedbackLoopMultiplier = GetResearchCompleteFeedbackLoopMultiplier(playerAgency, agency, simulation.universe.scenarioModification.aiDifficulty);
      agency.scienceIncomeMultiplier *= researchCompleteFeedbackLoopMultiplier;

      // Correct Mars Readiness

      if(agency.marsReadinessCurrent != null && playerAgency.marsReadinessCurrent != null)
      {
        float marsReadinessFeedbackLoopMultiplier = GetMarsReadinessFeedbackLoopMultiplier(playerAgency, agency, simulation.universe.scenarioModification.aiDifficulty);
        agency.scienceIncomeMultiplier *= marsReadinessFeedbackLoopMultiplier;
      }
    }

    /// <summary>
    /// Ahead in mission era and not behind in base or vehicle research counts gives a slowdown.
    /// Behind in era and not ahead in either count gives a speed-up. Any mixed position gives 1.
    /// </summary>
    private float GetResearchCompleteFeedbackLoopMultiplier(Agency player, Agency aIAgency, EDifficulty aIDifficulty)
    {
      float result = 1.0f;

      if(aIAgency.missionResearchEra > player.missionResearchEra && aIAgency.baseResearchCompletedCount >= player.baseResearchCompletedCount && aIAgency.vehicleResearchCompletedCount >= player.vehicleResearchCompletedCount)
      {
        switch (aIDifficulty)
        {
          case EDifficulty.VeryEasy:
          {
            result = 0.25f;
          }
          break;

          case EDifficulty.Easy:
          case EDifficulty.Normal:
          case EDifficulty.Hard:
          {
            result = 0.5f;
          }
          break;

          case EDifficulty.VeryHard:
          {
            result = 1.0f;
          }
          break;
        }
      }
      else if(aIAgency.missionResearchEra < player.missionResearchEra && aIAgency.baseResearchCompletedCount <= player.baseResearchCompletedCount && aIAgency.vehicleResearchCompletedCount <= player.vehicleResearchCompletedCount)
      {
        switch (aIDifficulty)
        {
          case EDifficulty.VeryEasy:
          {
            result = 1.0f;
          }
          break;

          case EDifficulty.Easy:
          case EDifficulty.Normal:
          case EDifficulty.Hard:
          case EDifficulty.VeryHard:
          {
            result = 1.5f;
          }
          break;
        }
      }

      return result;
    }

    private float GetMarsReadinessFeedbackLoopMultiplier(Agency player, Agency aIAgency, EDifficulty aIDifficulty)
    {
      // Positive when the AI is ahead. Thresholds are checked from the largest down; for example,
      // AI 60 against player 48 gives 12, which on Normal gives 0.75.
      int marsReadinessPercentageDifference = (aIAgency.marsReadinessCurrent.GetPercentage() - player.marsReadinessCurrent.GetPercentage());

      float marsReadinessMultiplier = 1.0f;

      if(marsReadinessPercentageDifference >= 15)
      {
        switch (aIDifficulty)
        {
          case EDifficulty.VeryEasy:
          {
            marsReadinessMultiplier = 0.25f;
          }
          break;

          case EDifficulty.Easy:
          case EDifficulty.Normal:
          case EDifficulty.Hard:
          {
            marsReadinessMultiplier = 0.5f;
          }
          break;

          case EDifficulty.VeryHard:
          {
            marsReadinessMultiplier = 0.75f;
          }
          break;
        }
      }
      else if(marsReadinessPercentageDifference >= 10)
      {
        switch (aIDifficulty)
        {
          case EDifficulty.VeryEasy:
          {
            marsReadinessMultiplier = 0.25f;
          }
          break;

          case EDifficulty.Easy:
          case EDifficulty.Normal:
          case EDifficulty.Hard:
          {
            marsReadinessMultiplier = 0.75f;
          }
          break;

          case EDifficulty.VeryHard:
          {
            marsReadinessMultiplier = 1.0f;
          }
          break;
        }
      }
      else if(marsReadinessPercentageDifference <= -15)
      {
        switch (aIDifficulty)
        {
          case EDifficulty.VeryEasy:
          {
            marsReadinessMultiplier = 1.0f;
          }
          break;

          case EDifficulty.Easy:
          case EDifficulty.Normal:
          case EDifficulty.Hard:
          case EDifficulty.VeryHard:
          {
            marsReadinessMultiplier = 1.5f;
          }
          break;
        }
      }
      else if(marsReadinessPercentageDifference <= -10)
      {
        switch (aIDifficulty)
        {
          case EDifficulty.VeryEasy:
          case EDifficulty.Easy:
          {
            marsReadinessMultiplier = 1.0f;
          }
          break;

          case EDifficulty.Normal:
          case EDifficulty.Hard:
          case EDifficulty.VeryHard:
          {
            marsReadinessMultiplier = 1.25f;
          }
          break;
        }
      }

      return marsReadinessMultiplier;
    }

    /// <summary>
    /// Builds a create message with everything OnAddAction needs to rebuild the action, then
    /// enqueues and steps the history. The action joins actionList only when that processed message
    /// reaches OnAddAction.
    /// </summary>
    private void AddAction(AIAction action)
    {
      if (action == null || action.type == AIAction.EType.None)
      {
        return;
      }

      AIActionCreate message = new AIActionCreate
      {
        agency    = action.agency,

        actionType  = action.type,
        actionState = action.state,

        guid      = action.guid,
        id        = action.id,
        isPriority = action.isPriority,
      };

      switch (action.type)
      {
        case AIAction.EType.Building:
        {
          message.building  = action.building;
        }
        break;

        case AIAction.EType.Research:
        {
          message.researchId     = action.research.id;
        }
        break;

        case AIAction.EType.Mission:
        {
          message.missionGuid    = action.mission.guid;
          message.templateInstance = action.mission.templateInstance;
          message.requestMissionType = action.mission.requestMissionType;
          message.requestMissionContext = action.mission.requestMissionContext;
          message.payload        = action.mission.Payload;
          // The vehicle is sent as a VehicleDesign.
          message.vehicleDesign  = (VehicleDesign)action.mission.vehicle;
        }
        break;

        case AIAction.EType.Crew:
        {
          message.crewMemberGuid                    = action.crewMember.guid;
          message.crewMemberState                   = action.crewMember.state;
          message.crewMemberStateDuration           = action.crewMember.stateDuration;
        }
        break;
      }

      simulation.history.Enqueue(message, true);
      simulation.history.Step();
    }

    /// <summary>
    /// Rebuilds the action from the message. Missions and crew members become new objects holding
    /// only the message's fields, not the agency's live instances.
    /// </summary>
    private void OnAddAction(AIActionCreate actionCreate)
    {
      if(actionCreate.agency != agency)
      {
        return;
      }

      AIAction action = new AIAction
      {
        agency = actionCreate.agency,
        type   = actionCreate.actionType,
        state  = actionCreate.actionState,

        guid   = actionCreate.guid,
        id     = actionCreate.id,

        isPriority = actionCreate.isPriority,
      };

      switch (actionCreate.actionType)
      {
        case AIAction.EType.Building:
        {
          action.building     = actionCreate.building;
        }
        break;

        case AIAction.EType.Research:
        {
          action.research     = simulation.GetResearch(actionCreate.researchId);
        }
        break;

        case AIAction.EType.Mission:
        {
          action.mission      = new Mission
          {
            guid                = actionCreate.missionGuid,
            templateInstance    = actionCreate.templateInstance,
            requestMissionType  = actionCreate.requestMissionType,
            requestMissionContext = actionCreate.requestMissionContext,
            Payload             = actionCreate.payload,
            vehicle             = actionCreate.vehicleDesign,
          };
        }
        break;

        case AIAction.EType.Crew:
        {
          action.crewMember   = new CrewMember
          {
            agency            = agency,
            guid              = actionCreate.crewMemberGuid,
            state             = actionCreate.crewMemberState,
            stateDuration     = actionCreate.crewMemberStateDuration,
          };
        }
        break;
      }

      actionList.Add(action);

      AddActionToLookup(action);
    }

    /// <summary>
    /// Writing by key replaces any earlier action with the same id of the same type.
    /// </summary>
    private void AddActionToLookup(AIAction action)
    {
      actionLookup[action.guid] = action;

      if (action.type == AIAction.EType.Research)
      {
        researchActionLookup[action.id] = action;
      }
      if(action.type == AIAction.EType.Mission)
      {
        missionActionLookup[action.id] = action;
      }
      if (action.type == AIAction.EType.Building)
      {
        buildingActionLookup[action.id] = action;
      }
      if (action.type == AIAction.EType.Crew)
      {
        crewActionLookup[action.id] = action;
      }
    }

    private void UpdateAction(AIAction action)
    {
      if(action == null)
      {
        return;
      }

      // Only guid and the new state are sent; other fields are left as they are locally.
      AIActionUpdate message = new AIActionUpdate
      {
        agency      = action.agency,
        
        guid        = action.guid,
        actionState = action.state,
      };

      simulation.history.Enqueue(message, true);
      simulation.history.Step();
    }

    private void OnUpdateAction(AIActionUpdate actionUpate)
    {
      if (actionUpate.agency != agency)
      {
        return;
      }

      // Checks the action's state before the update. An action still at MissionBegin switches to
      // the agency's live mission, then takes the new state.
      AIAction action = actionList.Find(x => x.guid == actionUpate.guid);

      switch(action.type)
      {
        case AIAction.EType.Mission:
        {
          switch(action.state)
          {
            case AIAction.EState.MissionBegin:
            {
              Mission missionChange = agency.missions.Find(x => x.guid == action.mission.guid);

              action.mission = missionChange;
            }
            break;
          }
        }
        break;
      }

      action.state = actionUpate.actionState;
    }

    /// <summary>
    /// Sends a remove message. The lists change only when OnRemoveAction handles the processed
    /// message.
    /// </summary>
    public void RemoveAction(AIAction action)
    {
      if(action == null)
      {
        return;
      }

      AIActionRemove message = new AIActionRemove
      {
        agency = action.agency,
        guid = action.guid,
      };

      simulation.history.Enqueue(message, true);
      simulation.history.Step();
    }

    private void OnRemoveAction(AIActionRemove actionRemove)
    {
      if(actionRemove.agency != agency)
      {
        return;
      }

      AIAction action = actionList.Find(x => x.guid == actionRemove.guid);
      // The lookups are cleared only when the guid was found in actionList.
      if (actionList.Remove(action) == true)
      {
        actionLookup.Remove(action.guid);

        if (action.type == AIAction.EType.Research)
        {
          researchActionLookup.Remove(action.id);
        }
        if (action.type == AIAction.EType.Mission)
        {
          missionActionLookup.Remove(action.id);
        }
        if (action.type == AIAction.EType.Building)
        {
          buildingActionLookup.Remove(action.id);
        }
        if (action.type == AIAction.EType.Crew)
        {
          crewActionLookup.Remove(action.id);
        }
      }
    }

    /// <summary>
    /// Reason codes set beside TryGetValidPayload's result. Actioned means the mission already had
    /// a payload.
    /// </summary>
    public enum EPayloadBlock
    {
      None = 0,
      Actioned,

      PayloadNotFound,
      ResearchRequired,
      Unaffordable,
    }

    /// <summary>
    /// Reason codes set by TryGetValidVehicle. Actioned means the mission already had a vehicle;
    /// LaunchpadRequired makes the creator request a launchpad.
    /// </summary>
    public enum EVehicleBlock
    {
      None = 0,
      Actioned,

      VehicleDesignNotFound,
      ResearchRequired,
      Unaffordable,
      LaunchpadRequired,
    }

    public enum EMissionBlock
    {
      None = 0,
      Actioned,

      MissionNotFound,
      ResearchRequired,
      MissionSlotsLimitReached,
      PayloadBlocked,
      VehicleBlocked,
      CrewBlocked,

      JointFinalMarsMission,
    }

    public enum EBuildingBlock
    {
      None = 0,
      Actioned,

      BlueprintNotFound,
      ResearchRequired,
      Unaffordable,
      BuildLimitReached,
    }

    /// <summary>
    /// Reason codes set by TryGetAvailableCrewMember.
    /// </summary>
    public enum ECrewBlock
    {
      None = 0,
      NoneAvailable,
      NotEmployable,
      Unaffordable,
      LimitReached,
    }

    /// <summary>
    /// One planned step. guid identifies the action in messages; id is the dedupe key in the typed
    /// lookups. The reference field used depends on type: research, mission, building or
    /// crewMember.
    /// </summary>
    [JsonObject]
    public class AIAction
    {
      public Agency        agency;

      public string        guid;
      public string        id;

      public EType         type;
      public EState        state;
      public bool          isPriority;

      public Research      research;
      public Mission       mission;
      public Building      building;
      public CrewMember    crewMember;

      public enum EType
      {
        None,
        Research,
        Mission,
        Building,
        Crew,
      }

      public enum EState
      {
        None,

        // Research

        ResearchWaiting,
        ResearchBegin,
        ResearchCheck,
        ResearchFinish,

        // Mission

        MissionResearch,
        MissionPayloadResearch,
        MissionVehicleResearch,
        MissionPayloadAffordableCheck,
        MissionVehicleAffordableCheck,
        MissionSlotsLimitCheck,
        MissionVehicleLaunchPadCheck,
        MissionPlan,
        MissionCrewTrainingAndLaunchDate,
        MissionPayloadBuildBegin,
        MissionVehicleBuildBegin,
        MissionPayloadBuildCheck,
        MissionPayloadBuildFinish,
        MissionVehicleBuildCheck,
        MissionVehicleBuildFinish,
        MissionSchedule,
        MissionWaiting,
        MissionAbort,
        MissionBegin,
        MissionCheck,
        MissionFinishPhase,
        MissionFinish,

        // Building

        BuildingResearch,
        BuildingWaiting,
        BuildingBegin,
        BuildingCheck,
        BuildingFinish,

        // Hire Crew

        HireCrewMember,

        // Fire Crew

        FireCrewMember,
      }

      /// <summary>
      /// Copies each field, so the snapshot keeps this moment's state and priority. Reference
      /// members still point at the same research, mission, building and crew objects.
      /// </summary>
      public static AIAction Copy(AIAction action)
      {
        return new AIAction
        {
          agency      = action.agency,
          guid        = action.guid,
          id          = action.id,

          type        = action.type,
          state       = action.state,
          isPriority  = action.isPriority,

          research    = action.research,
          mission     = action.mission,
          building    = action.building,
          crewMember  = action.crewMember,
        };
      }

      /// <summary>
      /// Type and state joined by an underscore, for example "Mission_MissionPlan".
      /// </summary>
      public override string ToString()
      {
        return $"{type}_{state}";
      }
    }
  }
}
#pragma warning restore 1591
