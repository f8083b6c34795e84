/*
 * Applies debug cheats to an agency and holds the agency funding-tier and support helpers they
 * rely on. AgencyApplyCheat dispatches on the Cheat value. Some cases edit agency or game data in
 * place, while the mission cheats push NetMessages through the viewer's client so the simulation
 * walks its normal create, build, schedule, launch and finish steps. The TryCheatMission overloads
 * all narrow down to one routine that drives a whole mission, researching its template, payload
 * and parts and placing required buildings through TryCheatBuildSelectedBuildings along the way.
 * The funding helpers read universe.scenario.agencies, indexed by agency type minus one, and the
 * agency's per-turn support history.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Valrovel.TechTrees.Runtime;
using Valrovel.Common.Utilities;
using Mathf = UnityEngine.Mathf;
using NetMessages = Valrovel.View.NetMessages;
using Debug = UnityEngine.Debug;

namespace Valrovel.View
{
    public partial class Simulation
    {
        
        /// <summary>
        /// Runs one cheat against the agency. isActive is only passed on when the
        /// ScheduleMarsMission case calls back into this method, and no other case reads it. An
        /// unknown cheat falls to the empty default and does nothing.
        /// </summary>
        public void AgencyApplyCheat(Agency agency, Cheat cheat, bool isActive = true)
        {
            // Read once up front, so every mission-finish message built below agrees on whether
            // Mars readiness experience is awarded.
            var hasAgencyUnlockedMarsPreparation = HasAgencyUnlockedMarsPreparation(agency);
            // Mission cheats go through this client rather than editing missions directly, so the
            // simulation applies them through its own message handling.
            var client = Controller.Instance.clientViewer.client;
            // Only filled by the ScheduleMarsMission case, through the out parameter of
            // TryCheatMission.
            Mission launchMission;

            switch (cheat)
            {
                case Cheat.CompleteAllResearch:
                    // Active research is cleared first, so nothing is left queued for research
                    // that is about to be marked complete.
                    agency.ClearActiveResearch();
                    foreach (var techTree in gamedata.techTrees)
                    {
                        foreach (var techNode in techTree.GetTechNodes())
                        {
                            // Every node in every tech tree is completed for this agency's type.
                            // The era check runs after each node, so era progression follows the
                            // completed research.
                            AgencyCompleteResearch(agency, techNode.GetResearch(agency.type, this), false, true);
                            AgencyTryProgressEra(agency, techNode, false);
                        }
                    }

                    // A diagnostic pass that only runs when the two collections differ in size. It
                    // changes no state and only logs.
                    if (agency.researchProgress.Count != agency.researchCompleted.Count)
                    {
                        var completedIds = new HashSet<string>();

                        foreach (var id in agency.researchProgress.Keys)
                        {
                            // Progress keys are compared in lowercase, so two keys that differ
                            // only in case count once and the second one is logged.
                            if (!completedIds.Contains(id.ToLowerInvariant()))
                            {
                                completedIds.Add(id.ToLowerInvariant());
                            }
                            else
                            {
                                Debug.LogErrorFormat("{0} already completed '{1}'", agency, id);
                            }

                            // Also logs every progress key that has no case-insensitive match in
                            // the completed list.
                            if (!agency.researchCompleted.Any(x => x.ToLowerInvariant() == id.ToLowerInvariant()))
                            {
                                Debug.LogErrorFormat("{0} already completed '{1}'", agency, id);
                            }
                        }

                        // Prints the number of distinct lowercased progress keys, for comparison
                        // with the two counts.
                        Debug.Log(completedIds.Count);
                    }

                    break;

                case Cheat.CompleteAllMilestones:
                    // Each milestone goes through TryCheatMission with complete set, so milestones
                    // that already succeeded are skipped and the rest are launched and finished.
                    foreach (var milestone in gamedata.milestones)
                    {
                        if (milestone.id != "milestone_mars_final_mission") // Dont cheat in the final mission or the game can hang
                        {
                            TryCheatMission(agency, milestone.id, true);
                        }
                    }
                    // Hides the debug object once the batch is done.
                    Controller.Instance.debug.gameObject.SetActive(false);
                    break;

                case Cheat.FinishCurrentBuildings:
                    // Advances each unfinished building by exactly its remaining time. Example:
                    // buildTime 10 and age 4 gives 6. An age past buildTime clamps to 0, and the
                    // building is left alone.
                    for (int i = 0; i < agency.buildings.Count; ++i)
                    {
                        Data.Building building = agency.buildings[i];
                        var timeRemaining = Mathf.Max(0, building.buildTime - building.age);
                        if (timeRemaining > 0)
                        {
                            AgencyModifyBuildingAge(agency, building, timeRemaining);
                        }
                    }
                    break;

                case Cheat.IncreaseFunds:
                    // A flat one-off grant of 1000 funds.
                    agency.funds += 1000;
                    break;

                case Cheat.IncreaseFundsIncome:
                    // Each use appends another income entry of 100 with endTurn -1, so repeated
                    // cheats stack rather than replace each other.
                    agency.fundsIncomes.Add(new Agency.EventIncome { agency = agency, value = 100, endTurn = -1, context = "Cheat Funds" });
                    break;
                    
                case Cheat.IncreaseScienceIncome:
                    // Same stacking behaviour as the funds income, applied to the science income
                    // list.
                    agency.scienceIncomes.Add(new Agency.EventIncome { agency = agency, value = 100, endTurn = -1, context = "Cheat Science" });
                    break;

                case Cheat.IncreaseSupport:
                    // Goes through AgencyModifySupport, so support cannot drop below zero.
                    AgencyModifySupport(agency, 50);
                    break;

                case Cheat.FillHiringPools:
                    // Refreshes the recruit pool, passing the agency's pool limit as both of the
                    // first two arguments.
                    AgencyRefreshAstronautPool(agency, GetAgencyRecruitPoolLimit(agency), GetAgencyRecruitPoolLimit(agency), 0, -1);
                    break;

                case Cheat.SetAllPlayerDiplomaciesToAllied:
                    // Matches diplomacies by agency type rather than by instance; see
                    // SetAllPlayerDiplomaciesToAlliedCheat.
                    SetAllPlayerDiplomaciesToAlliedCheat(agency);
                    break;
                   
                case Cheat.IncreasePartLevel:
                    // Raises every vehicle part defined in game data by one level for this agency.
                    for (int i = 0; i < gamedata.vehicleParts.Length; ++i)
                    {
                        AddAgencyPartLevel(agency, gamedata.vehicleParts[i], 1);
                    }
                    break;

                case Cheat.StartEra0:
                    // Each StartEra case passes a fixed era. AgencyForceEra completes the research
                    // below that era and rolls back the rest.
                    AgencyForceEra(agency, 0);
                    break;
                case Cheat.StartEra1:
                    AgencyForceEra(agency, 1);
                    break;
                case Cheat.StartEra2:
                    AgencyForceEra(agency, 2);
                    break;
                case Cheat.StartEra3:
                    AgencyForceEra(agency, 3);
                    break;

                case Cheat.SucceedCurrentMissions:
                    // Fakes a successful outcome for each mission of the current turn by sending
                    // the same messages a real launch would. A successful launch comes first, then
                    // either a phase finish or a mission finish.
                    foreach (var x in GetAgencyCurrentTurnMissions(agency))
                    {
                        client.Send(new NetMessages.MissionSucceedLaunch
                        {
                            agency = agency,
                            missionGuid = x.guid,
                            launchResult = new Mission.LaunchResult { launchEvent = new Mission.LaunchResult.LaunchEvent(), state = Mission.LaunchResult.State.Success }
                        });

                        var phases = x.template.phases.Length;
                        // Only a multi-phase mission that is not yet on its last phase gets a
                        // phase finish. Example: with three phases at index 1, 1 < 2, so phase 1
                        // finishes. At index 2, or with a single phase, MissionFinish is sent
                        // instead.
                        if (phases > 1 && x.currentPhaseIndex < (phases - 1))
                        {
                            client.Send(new NetMessages.MissionPhaseFinish
                            {
                                agency = agency,
                                missionGuid = x.guid,
                                missionTemplateID = x.template.id,
                                phaseIndex = x.currentPhaseIndex,
                                totalPhases = phases,
                                resourceModifiers = null,
                                missionMarsReadiness = x.marsReadiness
                            });
                        }
                        else
                        {
                            // Rewards are taken for the mission's current phase. Mars readiness
                            // experience is replaced by an empty Experience when Mars preparation
                            // is not unlocked.
                            client.Send(new NetMessages.MissionFinish
                            {
                                agency = agency,
                                missionGuid = x.guid,
                                isFatal = false,
                                missionReward = x.template.GetPhaseMissionRewards(x.currentPhaseIndex),
                                missionPenalty = x.template.missionPenalty,
                                marsReadinessExperience = hasAgencyUnlockedMarsPreparation ? x.template.marsReadinessExperience : new Data.MarsReadiness.Experience(),
                                isMarsPreparationMission = hasAgencyUnlockedMarsPreparation && x.template.isMarsPreparationMission,
                                success = true
                            });
                        }
                    }
                    break;

                case Cheat.SucceedCurrentMissionsBonus:
                    // Same flow as SucceedCurrentMissions, except bonusObjectiveMet is set on both
                    // the phase finish and the mission finish.
                    foreach (var y in GetAgencyCurrentTurnMissions(agency))
                    {
                        client.Send(new NetMessages.MissionSucceedLaunch
                        {
                            agency = agency,
                            missionGuid = y.guid,
                            launchResult = new Mission.LaunchResult { launchEvent = new Mission.LaunchResult.LaunchEvent(), state = Mission.LaunchResult.State.Success }
                        });

                        var phases = y.template.phases.Length;
                        if (phases > 1 && y.currentPhaseIndex < (phases - 1))
                        {
                            client.Send(new NetMessages.MissionPhaseFinish
                            {
                                agency = agency,
                                missionGuid = y.guid,
                                missionTemplateID = y.template.id,
                                phaseIndex = y.currentPhaseIndex,
                                totalPhases = phases,
                                resourceModifiers = null,
                                missionMarsReadiness = y.marsReadiness,
                                bonusObjectiveMet = true
                            });
                        }
                        else
                        {
                            client.Send(new NetMessages.MissionFinish
                            {
                                agency = agency,
                                missionGuid = y.guid,
                                isFatal = false,
                                missionReward = y.template.GetPhaseMissionRewards(y.currentPhaseIndex),
                                missionPenalty = y.template.missionPenalty,
                                marsReadinessExperience = hasAgencyUnlockedMarsPreparation ? y.template.marsReadinessExperience : new Data.MarsReadiness.Experience(),
                                isMarsPreparationMission = hasAgencyUnlockedMarsPreparation && y.template.isMarsPreparationMission,
                                success = true,
                                bonusObjectiveMet = true
                            });
                        }
                    }
                    break;

                case Cheat.FailCurrentMissions:
                    // Launches each current-turn mission successfully and then finishes it with
                    // success false, skipping any phase messages.
                    foreach (var x in GetAgencyCurrentTurnMissions(agency))
                    {
                        client.Send(new NetMessages.MissionSucceedLaunch
                        {
                            agency = agency,
                            missionGuid = x.guid,
                            launchResult = new Mission.LaunchResult { launchEvent = new Mission.LaunchResult.LaunchEvent(), state = Mission.LaunchResult.State.Success }
                        });

                        // isFatal reads the current task only when the template has phases. With
                        // zero phases it is false.
                        client.Send(new NetMessages.MissionFinish
                        {
                            agency = agency,
                            missionGuid = x.guid,
                            isFatal = x.template.phases.Length > 0 && x.currentTask.isFatal,
                            missionReward = x.template.GetPhaseMissionRewards(x.currentPhaseIndex),
                            missionPenalty = x.template.missionPenalty,
                            marsReadinessExperience = hasAgencyUnlockedMarsPreparation ? x.template.marsReadinessExperience : new Data.MarsReadiness.Experience(),
                            isMarsPreparationMission = hasAgencyUnlockedMarsPreparation && x.template.isMarsPreparationMission,
                            success = false
                        });
                    }
                    break;

                case Cheat.ExperienceThresholdMoveUp:
                    // Each threshold cheat moves one Mars readiness category to the next or
                    // previous threshold; see AgencyMoveUpThreshold.
                    AgencyMoveUpThreshold<Data.MarsReadiness.Experience>(agency);
                    break;

                case Cheat.ExperienceThresholdMoveDown:
                    AgencyMoveDownThreshold<Data.MarsReadiness.Experience>(agency);
                    break;

                case Cheat.ExpertiseThresholdMoveUp:
                    AgencyMoveUpThreshold<Data.MarsReadiness.Expertise>(agency);
                    break;

                case Cheat.ExpertiseThresholdMoveDown:
                    AgencyMoveDownThreshold<Data.MarsReadiness.Expertise>(agency);
                    break;

                case Cheat.PreparationThresholdMoveUp:
                    AgencyMoveUpThreshold<Data.MarsReadiness.Preparation>(agency);
                    break;

                case Cheat.PreparationThresholdMoveDown:
                    AgencyMoveDownThreshold<Data.MarsReadiness.Preparation>(agency);
                    break;

                case Cheat.CompleteMarsRequiredMissions:
                    // Completes every template flagged as Mars required, skipping any that already
                    // succeeded.
                    foreach (var marsMission in gamedata.missionTemplates)
                    {
                        if (marsMission.isMarsRequiredMission)
                        {
                            TryCheatMission(agency, marsMission.id, true);
                        }
                    }
                    break;

                case Cheat.ScheduleMarsMission:
                    {
                        // Recursive call. The required missions are completed first, so the final
                        // mission can be scheduled after them.
                        AgencyApplyCheat(agency, Cheat.CompleteMarsRequiredMissions, isActive);
                        // Picks the first template flagged as the final Mars mission. If none is
                        // found, only the required missions are done.
                        Data.MissionTemplate template = gamedata.missionTemplates.FirstOrDefault(t => t.IsFinalMarsMission == true);
                        // complete is false, so the final mission is scheduled and flagged as
                        // needing attention rather than flown. The debug object is hidden only
                        // when scheduling succeeds.
                        if (template != null && TryCheatMission(agency, template.id, false, out launchMission))
                        {
                            Controller.Instance.debug.gameObject.SetActive(false);
                        }
                        break;
                    }

                case Cheat.IncreaseDiplomaticRelations:
                    // Changes status points by +25 on every diplomacy where the agency is on
                    // either side.
                    foreach (var diplomacy in universe.diplomacies)
                    {
                        if (diplomacy.agencyA == agency || diplomacy.agencyB == agency)
                        {
                            ModifyDiplomacyStatusPoints(diplomacy, +25);
                        }
                    }
                    break;

                case Cheat.DecreaseDiplomaticRelations:
                    // Mirror of the increase case, with a change of -25.
                    foreach (var diplomacy in universe.diplomacies)
                    {
                        if (diplomacy.agencyA == agency || diplomacy.agencyB == agency)
                        {
                            ModifyDiplomacyStatusPoints(diplomacy, -25);
                        }
                    }
                    break;

                case Cheat.IncreasePayloadReliability:
                    // Edits the shared payload entries in game data, not anything per agency.
                    // Reliability rises by 10 only from 90 or below, so 90 becomes 100 while 95
                    // stays 95.
                    foreach (var payload in gamedata.payloads)
                    {
                        if (payload.reliability <= 90)
                        {
                            payload.reliability += 10;
                        }
                    }
                    break;

                case Cheat.DecreasePayloadReliability:
                    // Reliability drops by 10 only from 10 or above, so 10 becomes 0 while 5 stays
                    // 5.
                    foreach (var payload in gamedata.payloads)
                    {
                        if (payload.reliability >= 10)
                        {
                            payload.reliability -= 10;
                        }
                    }
                    break;

                case Cheat.ModularSpaceStation1:
                    // Each single station cheat completes one named milestone, unless it already
                    // succeeded.
                    TryCheatMission(agency, "milestone_modular_space_station_01", true);
                    break;

                case Cheat.ModularSpaceStation2:
                    TryCheatMission(agency, "milestone_modular_space_station_02", true);
                    break;

                case Cheat.ModularSpaceStation3:
                    TryCheatMission(agency, "milestone_modular_space_station_03", true);
                    break;

                case Cheat.ModularSpaceStationFinalMission:
                    // Completes the first two station milestones and only schedules the third,
                    // leaving it for the player to fly.
                    TryCheatMission(agency, "milestone_modular_space_station_01", true);
                    TryCheatMission(agency, "milestone_modular_space_station_02", true);
                    TryCheatMission(agency, "milestone_modular_space_station_03", false);
                    break;

                case Cheat.GameSummary:
                    // Builds a local mission that is never sent to the simulation, with just
                    // enough for the summary screen: this agency, the final Mars template and a
                    // Successful state.
                    Mission fakeMission = new Mission
                    {
                        agency = agency, 
                        templateInstance = new Data.MissionTemplateInstance(
                                Data.instance.missionTemplates.FirstOrDefault(x => x.IsFinalMarsMission == true)), 
                        missionState = Mission.EState.Successful
                    };

                    // Opens the summary with the fake mission, then hides the debug object.
                    Controller.Instance.clientViewer.EnterGameSummaryContext(fakeMission);
                    Controller.Instance.debug.gameObject.SetActive(false);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Convenience overload that discards the resulting mission.
        /// </summary>
        public bool TryCheatMission(Agency agency, string id, bool complete)
        {
            Mission agencyMission;
            return TryCheatMission(agency, id, complete, out agencyMission);
        }

        /// <summary>
        /// Resolves a template by id and passes no request type, context or template instance.
        /// </summary>
        public bool TryCheatMission(Agency agency, string id, bool complete, out Mission mission)
        {
            // Any earlier success with this template id ends here with a null mission and false,
            // before the template is even looked up.
            if (agency.missions.Any(x => x.template.id == id && x.IsSuccess))
            {
                mission = null;
                return false;
            }

            // Delegates to the full overload, which repeats a stricter success check that also
            // matches request type and context.
            return TryCheatMission(
                agency,
                gamedata.missionTemplates.FirstOrDefault(x => x.id == id),
                null,
                null,
                null,
                complete,
                out mission);
        }

        /// <summary>
        /// Overload for callers that supply a request type, context or instance but do not need the
        /// mission back.
        /// </summary>
        public bool TryCheatMission(Agency agency, Data.MissionTemplate missionTemplate, Data.MissionTemplate.RequestMissionType requestMissionType, Data.MissionTemplate.RequestMissionContext requestMissionContext, Data.MissionTemplateInstance missionTemplateInstance, bool complete)
        {
            Mission agencyMission;
            return TryCheatMission(agency, missionTemplate, requestMissionType, requestMissionContext, missionTemplateInstance, complete, out agencyMission);
        }

        /// <summary>
        /// Drives a mission from creation to either scheduled or finished, sending each step as a
        /// NetMessage. It returns false as soon as any send fails, when the template has no payload
        /// and is not a sounding rocket, or when no suitable vehicle design is found. Steps already
        /// sent before a failure are not undone. On success, agencyMission holds the simulation's
        /// own mission, found by guid.
        /// </summary>
        public bool TryCheatMission(Agency agency, Data.MissionTemplate missionTemplate, Data.MissionTemplate.RequestMissionType requestMissionType, Data.MissionTemplate.RequestMissionContext requestMissionContext, Data.MissionTemplateInstance missionTemplateInstance, bool complete, out Mission agencyMission)
        {
            // Cleared first, so any early return before the schedule step leaves the out value
            // null.
            agencyMission = null;

            // Don't allow repeat milestone, flyall or recurring research missions if they're already successful
            // This is basically the same code as IsAgencyMissionValid, except ignoring the scheduling requirements
            if (agency.missions.Any(x => x.template.id == missionTemplate.id
                            && Data.MissionTemplate.RequestMissionType.Match(x.requestMissionType, requestMissionType)
                            && Data.MissionTemplate.RequestMissionContext.Match(x.requestMissionContext, requestMissionContext)
                            && x.IsSuccess))
            {
                return false;
            }

            // Decides whether the finish message carries the template's Mars readiness experience
            // or an empty one.
            var hasAgencyUnlockedMarsPreparation = HasAgencyUnlockedMarsPreparation(agency);
            var client = Controller.Instance.clientViewer.client;
            // A local mission used to gather the payload, vehicle and crew. The simulation creates
            // its own instance from MissionCreate, linked by this guid. The launch turn is the
            // current turn.
            var mission = new Mission
            {
                agency = agency,
                guid = Guid.NewGuid().ToString(),
                templateInstance = missionTemplateInstance ?? new Data.MissionTemplateInstance(missionTemplate),
                requestMissionType = requestMissionType,
                requestMissionContext = requestMissionContext,
                launchTurn = universe.turn,
                launchRecommendation = Data.LaunchRecommendation.SubOptimal,
                launchResult = new Mission.LaunchResult { state = Mission.LaunchResult.State.Success }
            };

            // A null template ends at the final false.
            if (mission.template != null)
            {
                // The payload comes from the template's default for the agency's current Mars
                // readiness, and it may be null.
                mission.Payload = mission.template.GetDefaultPayload(agency, agency.marsReadinessCurrent);
                
                // Continues only for sounding rockets or for templates that have a default
                // payload.
                if (mission.template.IsSoundingRocking || mission.Payload != null)
                {
                    // The first suitable vehicle design is taken, and its contractor and a random
                    // localised name are then set on that design object.
                    if (TryGetSuitableVehicleDesignsForMission(agency, mission, out var vehicles, false, false, true))
                    {
                        // From here on the code works on a Copy of the default payload.
                        if(mission.Payload != null) mission.Payload = mission.Payload.Copy();
                        mission.vehicle = vehicles[0];
                        mission.vehicle.contractor = GetAgencyStateContractor(agency);
                        mission.vehicle.localisedName = ScriptableObjectSingleton<ViewData>.instance.GenerateRandomVehicleName(agency);
                        if (mission.vehicle != null)
                        {
                            // Research the mission and its payloads and parts, so that we can build them straight away
                            if (AgencyCompleteResearch(agency, mission.template.id, out var techNodeData, false, true))
                            {
                                // When the template's research was completed here, the era check
                                // runs on its tech node.
                                AgencyTryProgressEra(agency, techNodeData, false);
                            }

                            // MissionCreate must come first, because every later message names the
                            // mission only by guid.
                            if (!client.Send(new NetMessages.MissionCreate
                            {
                                agency = agency,
                                missionGuid = mission.guid,
                                templateInstance = mission.templateInstance,
                                requestMissionType = mission.requestMissionType,
                                requestMissionContext = mission.requestMissionContext
                            }))
                            {
                                return false;
                            }

                            if (mission.Payload != null)
                            {
                                // The payload's research is completed before its build message is
                                // sent.
                                AgencyCompleteResearch(agency, mission.Payload.id, false, true);

                                if (!client.Send(new NetMessages.MissionPayloadBuildOrModify
                                {
                                    agency = agency,
                                    missionGuid = mission.guid,
                                    payload = mission.Payload,
                                    immediate = true,
                                    isFree = true
                                }))
                                {
                                    return false;
                                }
                            }

                            // Vehicle
                            foreach (var part in mission.vehicle.GetParts())
                            {
                                // Every part of the chosen design is researched before the vehicle
                                // build is sent.
                                AgencyCompleteResearch(agency, part.id, false, true);
                            }

                            if (!client.Send(new NetMessages.MissionVehicleBuildOrModify
                            {
                                agency = agency,
                                missionGuid = mission.guid,
                                vehicleDesign = mission.vehicle,
                                immediate = true,
                                isFree = true
                            }))
                            {
                                return false;
                            }

                            // Crew
                            if (mission.template.minCrew > 0)
                            {
                                // Crew is only added when the template needs any. The count then
                                // comes from the payload's maximum crew for current readiness, not
                                // from minCrew. Example: minCrew 1 and a max crew of 3 hires
                                // three.
                                for (int i = 0; i < mission.Payload.GetMaxCrew(agency.marsReadinessCurrent); ++i)
                                {
                                    CrewMember challengeMissionCrew = new CrewMember();
                                    try
                                    {
                                        // A fresh recruit is generated, then whoever is first in
                                        // the recruit pool is hired, and the newest astronaut is
                                        // taken as crew.
                                        AgencyGenerateRecruit(agency);
                                        AgencyHireCrew(agency, agency.astronautRecruitPool[0]);
                                        challengeMissionCrew = agency.astronauts.Last();
                                    }
                                    catch
                                    {
                                        //Generation of astronauts throws exception sometimes, creating a dummy in case it does
                                        challengeMissionCrew.agency = agency;
                                        agency.astronauts.Add(challengeMissionCrew);
                                    }
                                    // Either the hired astronaut or the fallback dummy joins the
                                    // local mission's crew list, which the schedule message sends
                                    // as guids.
                                    mission.astronauts.Add(challengeMissionCrew);
                                }
                            }

                            // Training
                            mission.missionTraining = gamedata.missionTrainings.Where(x => IsAgencyMissionTrainingValid(agency, mission, x)).RandomElementOrDefault();

                            // Schedule mission

                            if (!client.Send(new NetMessages.MissionScheduleOrReschedule
                            {
                                agency = agency,
                                missionGuid = mission.guid,
                                astronauts = mission.astronauts.Select(a => a.guid).ToArray(),
                                missionTraining = mission.missionTraining,
                                launchTurn = mission.launchTurn,
                                launchRecommendation = mission.launchRecommendation,
                                planState = Mission.EPlanState.Confirmed
                            }, false))
                            {
                                return false;
                            }

                            // The plan was confirmed at the current launch turn, with the chosen
                            // crew and a random valid training, or none when no training fits. The
                            // simulation's own mission is then looked up by guid; this is the
                            // object handed back and flagged below.
                            agencyMission = agency.missions.Find(x => x.guid == mission.guid);
                            
                            if (mission == null)
                            {
                                return false;
                            }

                            // Build spaceports first so that launch tasks can be fulfilled
                            if(!TryBuildMissionBuildings(agency))
                            {
                                // A failed build leaves the mission created and scheduled, but
                                // false is returned.
                                return false;
                            }

                            // Completing sends the launch, phase and finish messages in that
                            // order. Otherwise the mission stays scheduled.
                            if (complete)
                            {
                                if (!client.Send(new NetMessages.MissionSucceedLaunch
                                {
                                    agency = agency,
                                    missionGuid = mission.guid,
                                    launchResult = new Mission.LaunchResult { launchEvent = new Mission.LaunchResult.LaunchEvent(), state = Mission.LaunchResult.State.Success }
                                }))
                                {
                                    return false;
                                }

                                // Phase finishes are only sent for multi-phase templates, once for
                                // each index from 0 upward. Example: three phases sends indices 0,
                                // 1 and 2, then MissionFinish.
                                if (mission.template.phases.Length > 1)
                                {
                                    for (int phaseIndex = 0; phaseIndex < mission.template.phases.Length; phaseIndex++)
                                    {
                                        if (!client.Send(new NetMessages.MissionPhaseFinish
                                        {
                                            agency = agency,
                                            missionGuid = mission.guid,
                                            missionTemplateID = mission.template.id,
                                            phaseIndex = phaseIndex,
                                            totalPhases = mission.template.phases.Length,
                                            resourceModifiers = null,
                                            missionMarsReadiness = mission.marsReadiness
                                        }))
                                        {
                                            return false;
                                        }
                                    }
                                }

                                // The finish message here always reports a successful, non-fatal
                                // outcome.
                                if (!client.Send(new NetMessages.MissionFinish
                                {
                                    agency = agency,
                                    missionGuid = mission.guid,
                                    isFatal = false,
                                    missionReward = mission.template.GetPhaseMissionRewards(mission.currentPhaseIndex),
                                    missionPenalty = mission.template.missionPenalty,
                                    marsReadinessExperience = hasAgencyUnlockedMarsPreparation ? mission.template.marsReadinessExperience : new Data.MarsReadiness.Experience(),
                                    isMarsPreparationMission = hasAgencyUnlockedMarsPreparation && mission.template.isMarsPreparationMission,
                                    success = true
                                }))
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                // Set the notification on if the mission requires attention
                                agencyMission.RequiresAttention = true;
                            }

                            // Reached only after every send has succeeded.
                            return true;
                        }
                    }
                }
            }

            // Reached when there is no template, when a non-sounding-rocket template has no
            // payload, or when no suitable vehicle is found.
            return false;
        }

        public bool TryBuildRandomBuildings(Agency agency, int amount)
        {
            // Shuffles the blueprints by sorting on a random key and takes the first amount ids.
            // An amount larger than the blueprint count takes them all. Zero yields none, and
            // building none returns true.
            var blueprintIds = gamedata.blueprints.OrderBy(x => UnityEngine.Random.value).Take(amount).Select(x => x.id).ToArray();

            return TryCheatBuildSelectedBuildings(agency, blueprintIds);
        }

        public bool TryBuildMissionBuildings(Agency agency)
        {
            // Ids that are already built are filtered out later, so this can be called before
            // every cheated launch.
            string[] requiredBuildings = new string[]
            {
                "Building_LaunchPad_Small",
                "Building_LaunchPad_Medium",
                "Building_LaunchPad_Large",
                BuildingAstronautTraining,
            };

            return TryCheatBuildSelectedBuildings(agency, requiredBuildings);
        }

        /// <summary>
        /// Builds the requested blueprints for free, after first removing every base blocker.
        /// Returns true when nothing needs building or when all builds were sent. The first
        /// blueprint that cannot be placed or sent logs an error and returns false.
        /// </summary>
        public bool TryCheatBuildSelectedBuildings(Agency agency, params string[] buildingIds)
        {
            var client = Controller.Instance.clientViewer.client;
            // A deferred query, evaluated again by Any and by the foreach. The already-built check
            // runs against agency.buildings as it stands when each blueprint is reached.
            var buildingBlueprints = gamedata.blueprints.Where(x => buildingIds.Contains(x.id) &&
                                                          agency.buildings.All(b => b.Blueprint.id != x.id));

            if (buildingBlueprints.Any())
            {
                // Every blocker in the base layout is removed for free before any placement, not
                // only the ones in the way.
                for (int j = 0; j < agency.baseLayout.blockers.Count; ++j)
                {
                    var blocker = agency.baseLayout.blockers[j];
                    if (!client.Send(new NetMessages.BlockerRemove
                    {
                        agency = agency,
                        blocker = blocker,
                        isFree = true
                    }))
                    {
                        return false;
                    }
                }
                
                foreach (var blueprint in buildingBlueprints)
                {
                    // Dependencies are built first, by recursion under the same rules.
                    TryCheatBuildSelectedBuildings(agency, blueprint.dependencies);

                    // The blueprint's research is completed before the placement lookup.
                    AgencyCompleteResearch(agency, blueprint.id, false, true);

                    // Finds a placeable building for the blueprint. A placement failure and a send
                    // failure both reach the error below.
                    if (GetAgencyPlaceableBuildingFromBlueprint(agency, blueprint, out var building))
                    {
                        if(client.Send(new NetMessages.BuildingCreate
                        {
                            agency = agency,
                            building = building,
                            isFree = true,
                            isImmediate = true,
                            ignoreDependencies = true
                        }))
                        {
                            continue;
                        }
                    }

                    Debug.LogErrorFormat("Failed to build {0}", blueprint);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Raises one Mars readiness category to the value of the next threshold. Thresholds are
        /// indexed by the enum value of the current threshold type, and each threshold is a
        /// percentage of the target. Example: a target of 400 and a next threshold of 25 gives 400
        /// * 0.25 = 100, rounded to an int. At the last threshold nothing changes.
        /// </summary>
        private void AgencyMoveUpThreshold<T>(Agency agency)
            where T : Data.MarsReadiness.Catergory
        {
            var currentThreshold = (int) gamedata.rules.marsReadinessThresholds.GetCurrentThresholdType<T>(agency.marsReadinessCurrent);
            var allThresholds = gamedata.rules.marsReadinessThresholds.Items.ToArray();

            // Uses the enum index as a reference, thus the order in data must be preserved
            currentThreshold += 1;

            if (currentThreshold < allThresholds.Length)
            {
                agency.marsReadinessCurrent.GetCategory<T>().value = (gamedata.rules.marsReadinessTarget.GetCategory<T>().value * (allThresholds[currentThreshold].GetThreshold<T>() / 100f)).RoundToInt();
                Debug.Log(agency + " " + agency.marsReadinessCurrent.GetCategory<T>().value);
            }
        }

        /// <summary>
        /// Mirror of AgencyMoveUpThreshold, one index lower. At index 0 the value is left as it is.
        /// </summary>
        private void AgencyMoveDownThreshold<T>(Agency agency)
            where T : Data.MarsReadiness.Catergory
        {
            var oldThreshold = (int) gamedata.rules.marsReadinessThresholds.GetCurrentThresholdType<T>(agency.marsReadinessCurrent);
            var allThresholds = gamedata.rules.marsReadinessThresholds.Items.ToArray();

            // Uses the enum index as a reference, thus the order in data must be preserved
            oldThreshold -= 1;
            
            if (oldThreshold >= 0)
            {
                agency.marsReadinessCurrent.GetCategory<T>().value = (gamedata.rules.marsReadinessTarget.GetCategory<T>().value * (allThresholds[oldThreshold].GetThreshold<T>() / 100f)).RoundToInt();
                Debug.Log(agency + " " + agency.marsReadinessCurrent.GetCategory<T>().value);
            }
        }

        /// <summary>
        /// Support is floored at zero. Example: 30 with a change of -50 gives 0, not -20.
        /// </summary>
        public void AgencyModifySupport(Agency agency, int change)
        {
            agency.support = Mathf.Max(agency.support + change, 0);
        }

        /// <summary>
        /// Sets government funding to the tier's monthly income times the agency's multiplier,
        /// rounded, and records the tier number. Example: 500 with a multiplier of 1.5 gives 750.
        /// </summary>
        private void AgencyReviewFunding(Agency agency)
        {
            var fundingTier = GetAgencyFundingTier(agency);
            agency.governmentFunding = (fundingTier.monthlyIncome * agency.monthlyIncomeMultiplier).RoundToInt();
            agency.fundingTier = fundingTier.tier;
        }

        /// <summary>
        /// Walks the tier list from its end and returns the first entry that is either the agency's
        /// current tier or one whose required support the agency meets. Entries before the current
        /// tier are never reached, so the current tier is kept even when support has dropped below
        /// its requirement. Example: three tiers, agency on the second, support short of the third
        /// gives the second. Returns null with an error log when nothing matches.
        /// </summary>
        public Data.FundingTier GetAgencyFundingTier(Agency agency)
        {
            // Scenario agencies are indexed by agency type minus one, so type value 1 reads index
            // 0.
            var agencyTypeIndex = (int) agency.type - 1;
            var agencySetup = universe.scenario.agencies;

            for (int i = agencySetup[agencyTypeIndex].fundingTiers.Count - 1; i >= 0; --i)
            {
                var fundingTier = agencySetup[agencyTypeIndex].fundingTiers[i];

                if (agency.fundingTier == fundingTier.tier) // Already on this tier
                {
                    return fundingTier;
                }
                else
                {
                    var supportRequirement = GetAgencyFundingTierRequiredSupport(agency, fundingTier);
                    if (agency.support >= supportRequirement)
                    {
                        return fundingTier;
                    }
                }
            }

            Debug.LogError($"Agency support ({agency.support}) does not meet the required threshold for any funding tier.");
            return null;
        }

        /// <summary>
        /// True only when tier equals the number of configured tiers. With four tiers, only 4
        /// counts as the top.
        /// </summary>
        public bool IsAgencyTopFundingTier(Agency agency, int tier)
        {
            var agencyTypeIndex = (int)agency.type - 1;
            var agencySetup = universe.scenario.agencies;
            return (agencySetup[agencyTypeIndex].fundingTiers.Count == tier);
        }

        /// <summary>
        /// Returns the tier count of the agency's scenario setup.
        /// </summary>
        public int GetAgencyTopTier(Agency agency) 
        {
            var agencyTypeIndex = (int)agency.type - 1;
            var agencySetup = universe.scenario.agencies;
            return agencySetup[agencyTypeIndex].fundingTiers.Count;
        }

        /// <summary>
        /// Linear search by tier number. An unknown tier falls back to the last configured tier.
        /// </summary>
        public Data.FundingTier GetAgencyFundingTier(Agency agency, int tier)
        {
            var agencyTypeIndex = (int) agency.type - 1;
            var agencySetup = universe.scenario.agencies[agencyTypeIndex];

            foreach (var fundingTier in agencySetup.fundingTiers)
            {
                if (fundingTier.tier == tier)
                {
                    return fundingTier;
                }
            }

            return agencySetup.fundingTiers.Last();
        }

        /// <summary>
        /// Building Support_Tiers effects reduce the requirement by a percentage. Example: a
        /// reduction of 20 gives a multiplier of 0.8, so a requirement of 150 becomes 120.
        /// </summary>
        public int GetAgencyFundingTierRequiredSupport(Agency agency, Data.FundingTier fundingTier)
        {
            var reduction = GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Support_Tiers, false);
            var multiplier = 1f - reduction / 100f;
            return (fundingTier.requiredSupport * multiplier).RoundToInt();
        }

        /// <summary>
        /// A turn after the current one logs an error and gives 0. A past turn with no history
        /// entry gives the support of a newly constructed SupportHistory.
        /// </summary>
        public int GetAgencySupportAtTurn(Agency agency, int turn)
        {
            if (turn > universe.turn)
            {
                Debug.LogError("The specified turn must have already passed, it cannot be in the future.");
                return 0;
            }
            if (!agency.supportHistory.TryGetValue(turn, out var history))
            {
                history = new Agency.SupportHistory();
            }
            return history.support;
        }

        /// <summary>
        /// Out-of-range turns are clamped into 0 through the current turn, so -3 reads turn 0.
        /// Missing history gives null. Otherwise the recorded tier is looked up, falling back to
        /// the last tier.
        /// </summary>
        public Data.FundingTier GetAgencyFundingTierAtTurn(Agency agency, int turn)
        {
            turn = Mathf.Clamp(turn, 0, universe.turn);
            if (!agency.supportHistory.TryGetValue(turn, out var history))
            {
                return null;
            }
            return GetAgencyFundingTier(agency, history.tier);
        }

        /// <summary>
        /// Sets every diplomacy with a side of the same agency type as this agency to the maximum
        /// status points, without going through ModifyDiplomacyStatusPoints.
        /// </summary>
        private void SetAllPlayerDiplomaciesToAlliedCheat(Agency agency)
        {
            for (int i = 0; i < universe.diplomacies.Count; ++i)
            {
                var diplomacy = universe.diplomacies[i];
                if (diplomacy.agencyA.type == agency.type || diplomacy.agencyB.type == agency.type)
                {
                    diplomacy.statusPoints = Data.Diplomacy.MaxPoints;
                }
            }
        }

        /// <summary>
        /// Rebuilds research state so that the nodes below the target era are complete and the rest
        /// are rolled back. era is clamped to 0 through 3. Example: era 2 completes nodes of eras 0
        /// and 1 and resets eras 2 and 3. Only research that exists and is valid for the agency
        /// type is touched.
        /// </summary>
        private void AgencyForceEra(Agency agency, int era, bool showNotification = false)
        {
            era = Mathf.Clamp(era, 0, 3);

            agency.ClearActiveResearch();
            foreach (var techTree in gamedata.techTrees)
            {
                foreach (var techNode in techTree.GetTechNodes())
                {
                    var research = techNode.GetResearch(agency.type, this);
                    if (research != null && research.IsValidForAgency(agency.type))
                    {
                        if (techNode.era < era)
                        {
                            // The completed set and the turn record are keyed by lowercased id,
                            // while progress is keyed by the raw id.
                            agency.researchCompleted.Add(research.id.ToLowerInvariant());
                            agency.researchTurnCompleted[research.id.ToLowerInvariant()] = universe.turn;
                            // Progress is set to the full cost, and the research's expertise is
                            // added to the agency's Mars readiness.
                            agency.researchProgress[research.id] = research.GetCost(agency, this, true);
                            agency.marsReadinessCurrent.expertise.value += research.expertise;

                            // Make sure this plays nicely with research notifications
                            onResearchComplete?.Invoke(agency, research);

                            // Each completed node also gets the era check, as in
                            // CompleteAllResearch.
                            AgencyTryProgressEra(agency, techNode, false);
                        }
                        else if(techNode.era >= era)
                        {
                            // Expertise is taken back only when the research was actually in the
                            // completed set, so rolling back twice does not subtract twice.
                            if (agency.researchCompleted.Remove(research.id.ToLowerInvariant()))
                            {
                                agency.researchTurnCompleted.Remove(research.id.ToLowerInvariant());
                                agency.marsReadinessCurrent.expertise.value -= research.expertise;
                            }
                            // Progress is reset to zero whether or not the research was complete.
                            agency.researchProgress[research.id] = 0;
                        }
                    }
                }
            }

            // Assigned after the loop, so the agency ends on the clamped target era.
            agency.era = era;
        }
    }
}
