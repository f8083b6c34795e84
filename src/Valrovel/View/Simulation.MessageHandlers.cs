/*
 * Applies network messages to the shared game state: each On method reads an agency or mission
 * from the message and changes the universe, the agency lists or the event log. The bool methods
 * only read state and return whether a message may apply; ValidateMissionRequest also adds an
 * error to the message. Missions and crew are matched by guid: OnMissionCreate adds missions that
 * the phase-finish and task-restart handlers later look up, and OnCrewAddRecruit fills the recruit
 * pool that the hire, remove and rename handlers search. Rewards and upcoming phases are also
 * recorded in EventLog, using universe.turn as the current turn.
 */
using System;
using System.Linq;
using Valrovel.Control;
using static Valrovel.Data;
using static Valrovel.Data.Scenario;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = System.Object;


namespace Valrovel.View
{
    public partial class Simulation {
        // netcode
        void OnMissionPhaseFinish(NetMessages.MissionPhaseFinish @event){
            var agency = @event.agency;
            // The mission must already be on the agency's list under this guid, such as one
            // OnMissionCreate added; Find returns null when none matches.
            var mission = agency.missions.Find(m => m.guid == @event.missionGuid);
            mission.RequiresAttention = false;
            mission.resourceModifiers = @event.resourceModifiers;
            mission.marsReadiness = @event.missionMarsReadiness;
            mission.gameplayData = null;
            mission.bonusObjectiveMet = @event.bonusObjectiveMet;
            agency.hasNewChallenge = false;

            // apply rewards based on result.
            var rewards = mission.template.GetPhaseMissionRewards(mission.currentPhaseIndex);
            // This runs before the index is advanced, so it receives the finished phase's index.
            ApplyPhaseCompleteRewards(agency, mission, rewards, @event.turnsRemaining, mission.currentPhaseIndex);

            // update phase logic
            mission.currentTaskIndex = 0;
            // The mission moves to the next phase, and the task index was reset so that phase
            // begins at its first task.
            mission.currentPhaseIndex++;
            var phaseCount = mission.template.phases.Length;
            // Events are logged only when the mission has several phases and one remains. With 3
            // phases, finishing index 0 gives 1 < 3 and logs; finishing index 2 gives 3, which is
            // not below 3, so nothing is logged. A single-phase mission never logs here.
            if (phaseCount > 1 && mission.currentPhaseIndex < phaseCount){
                if (agency.isAI){
                    // AI agencies log only one occurred event and skip request missions; human
                    // agencies log both an upcoming and an occurred event.
                    if (!mission.IsRequestMission){
                        EventLog.AddOccurred(new GameEventLog.GameEvent(agency, GameEventLog.GameEvent.EType.AI, "AI_MissionPhase_Finish", universe.turn, "EventLog_AI_MissionPhaseFinish", false, false, new []{
                            "agency", agency.NameLocalised,
                            "mission", mission.LocalisationTag(),
                            "phase", mission.currentPhaseIndex.ToString()
                        }, IsMissionRelevantToPlayer(mission)));
                    }
                }
                else{
                    // calculate actual delay based on planned delays.
                    var actualTurnStarted = mission.launchTurn;
                    // The start turn is launchTurn plus the turnDelay of every phase up to and
                    // including the new current one. With launchTurn 10, delays 0, 3 and 2, and a
                    // new index of 1, it is 10 + 0 + 3 = 13.
                    for (var i = 0; i <= mission.currentPhaseIndex; i++){
                        actualTurnStarted += mission.template.phases[i].turnDelay;
                    }

                    // The key is built from the mission guid, so each mission has a single key for
                    // its upcoming-phase entry.
                    EventLog.AddUpcoming(agency, GameEventLog.GameEvent.EType.Mission_Phase, "MissionPhase_" + mission.guid, actualTurnStarted, "EventLog_MissionPhase", false, false, "mission", mission.LocalisationTag());

                    EventLog.AddOccurred(new GameEventLog.GameEvent(agency, GameEventLog.GameEvent.EType.Mission_Phase, "AI_MissionPhase_Finish", universe.turn, "EventLog_AI_MissionPhaseFinish", false, false, new []{
                        "agency", agency.NameLocalised,
                        "mission", mission.LocalisationTag(),
                        "phase", mission.currentPhaseIndex.ToString()
                    }, IsMissionRelevantToPlayer(mission)));
                }
            }
            // The bonus flag and missed-bonus count are cleared after rewards are applied, whether
            // or not another phase follows.
            mission.bonusObjectiveMet = false;
            mission.missedBonuses = 0;
        }

        bool HasNoVictorYet(NetMessages.GameFinish @event)
        {
            // The message is not used. All returns true for an empty agency list, so this is true
            // until some agency is marked victorious, as OnGameFinish does.
            return universe.agencies.All(x => !x.victorious);
        }

        void OnAgencyCheat(NetMessages.AgencyCheat @event){
            AgencyApplyCheat(@event.agency, @event.cheat, @event.isActive);
        }

        void OnCrewHire(NetMessages.CrewHire @event){
            // The cost deducted is the hireCost in the message, not the value stored on the
            // recruit.
            @event.agency.funds -= @event.hireCost;
            // First throws when no recruit has the guid; IsCrewHirable checks that the recruit
            // exists.
            var astronaut = @event.agency.astronautRecruitPool.First(x => x.guid == @event.guid);
            astronaut.state = @event.state;
            astronaut.stateDuration = @event.stateDuration;
            AgencyHireCrew(@event.agency, astronaut);
        }

        bool IsCrewHirable(NetMessages.CrewHire @event)
        {
            var crew = @event.agency.astronautRecruitPool.Find(x => x.guid == @event.guid);
            var income = GetAgencyIncomeFunds(@event.agency);
            // A hire needs the recruit in the pool, funds that cover the one-off cost, and income
            // at least equal to the monthly salary. With funds 100, cost 80, income 20 and salary
            // 25, it fails on the salary.
            return crew != null && @event.agency.funds >= @event.hireCost && (income >= @event.monthlySalary);
        }

        void OnCrewDismiss(NetMessages.CrewDismiss @event){
            // First throws when the guid is not among the hired astronauts; only the guid is
            // passed on.
            var astronaut = @event.agency.astronauts.First(x => x.guid == @event.guid);
            AgencyDismissCrew(@event.agency, astronaut.guid);
        }

        void OnDiplomacyModify(NetMessages.DiplomacyModify @event){
            // The pair matches only in the order agencyA then agencyB. A reversed pair is not
            // found, and relation is then null.
            var relation = universe.diplomacies.Find(d => d.agencyA == @event.agencyA && d.agencyB == @event.agencyB);
            // The points are overwritten with the message value, not added to the old value.
            relation.statusPoints = @event.statusPoints;
        }
        
        void OnMissionRequest(NetMessages.MissionRequest @event){
            var templateInstance = new MissionTemplateInstance();
            templateInstance.template = @event.template; 
            templateInstance.turnAdded = universe.turn;
            templateInstance.lifespan = Random.Range(gamedata.rules.requestMinExpiryTurns, gamedata.rules.requestMaxExpiryTurns);
            // The era stays 0 when the template has no research node.
            var era = 0;
            var requiredResearch = GetNodeFromResearch(templateInstance.template.id, false);
            if(requiredResearch != null)
                era = requiredResearch.era;
            
            // Only the out value is kept; the call's return value is ignored.
            TryGetVehicleUpgradeReward(@event.agency, @event.friendlyAgency, era, out templateInstance.vehicleUpgradeRewardId);
            
            templateInstance.isRequestMission = true;
            templateInstance.SetVariationData(@event.requestVariationData);
            var data = new RequestMissionData {
                templateInstance = templateInstance,
                requestMissionContext = @event.requestMissionContext,
                requestMissionType = @event.requestMissionType
            };
            
            // The countdown comes from the message and is set for joint and ordinary requests
            // alike.
            @event.agency.turnsUntilNextMissionRequest = @event.turnsUntilNextMissionRequest;
            // Joint requests go on their own list with the partner's contribution; only a prompted
            // one records the current turn as the last prompt.
            if (@event.isJointMission){
                templateInstance.jointMission = new MissionTemplate.JointMission{
                    otherAgencyContribution = @event.advancePaymentPercentage,
                    friendlyAgency = @event.friendlyAgency
                };
                @event.agency.jointMissionRequests.Add(data);
                if (@event.isJointPrompt)
                    @event.agency.previousJointPromptTurn = universe.turn;
                // Only human agencies get a log entry for a new request.
                if (!@event.agency.isAI){
                    EventLog.AddOccurred(new GameEventLog.GameEvent(@event.agency, GameEventLog.GameEvent.EType.Request_Mission_Generation, @event.requestMissionContext.localisationReference, universe.turn, "EventLog_JointGeneration", false, false, new []{"body", templateInstance.template.planetaryBody.ToString()}, false));
                }
            }
            else{
                @event.agency.missionRequests.Add(data);
                if (!@event.agency.isAI){
                    EventLog.AddOccurred(new GameEventLog.GameEvent(@event.agency, GameEventLog.GameEvent.EType.Request_Mission_Generation, @event.requestMissionContext.localisationReference, universe.turn, "EventLog_RequestGeneration", false, false, new []{"body", templateInstance.template.planetaryBody.ToString()}, false));
                }
            }
        }

        bool ValidateMissionRequest(NetMessages.MissionRequest @event){
            // The milestone check comes first, so an agency missing the milestone gets that error
            // even when it is also at its request limit.
            var predecessor = @event.agency.HasCompletedMilestone(@event.milestoneMissionID);
            if (!predecessor){
                @event.AddError($"Mission Request invalid because agency '{@event.agency.NameLocalised}' has not achieved primary milestone '{@event.milestoneMissionID}'.");
                return false;
            }

            var maxRequests = gamedata.GetEraRequestLimit(@event.agency.era);
            var currentRequests = @event.agency.RequestMissionCount;
            // The limit depends on the agency's era. With a limit of 3, an agency already holding
            // 3 requests is rejected.
            if (currentRequests >= maxRequests){
                @event.AddError("Mission Request invalid because agency already has max number of mission request.");
                return false;
            }

            return true;
        }

        void OnChangeDifficulty(NetMessages.ChangeDifficulty @event){
            // These settings apply to the whole scenario, but the multipliers below are recomputed
            // only for the agency in the message.
            universe.scenarioModification.aiDifficulty = @event.aiDifficulty;
            universe.scenarioModification.missionDifficulty = @event.missionDifficulty;
            universe.scenarioModification.resourceDifficulty = @event.resourceDifficult;
            universe.scenarioModification.autoResolve = @event.autoResolve;
            
            var agency = @event.agency;

            if (!agency.isAI){
                // Human agencies apply SetMinDifficulty before their multipliers are read.
                agency.SetMinDifficulty();
            }
            // AI agencies read their multipliers by aiDifficulty and human agencies by
            // resourceDifficulty. The task requirement multiplier is set only for human agencies,
            // from missionDifficulty.
            agency.researchCostMultiplier = agency.isAI ? gamedata.rules.aiResearchCostMultiplier.Get(universe.scenarioModification.aiDifficulty) : gamedata.rules.playerResearchCostMultiplier.Get(universe.scenarioModification.resourceDifficulty);
            agency.monthlyIncomeMultiplier = agency.isAI ? gamedata.rules.aiFundingTierIncomeMultiplier.Get(universe.scenarioModification.aiDifficulty) : gamedata.rules.playerFundingTierIncomeMultiplier.Get(universe.scenarioModification.resourceDifficulty);
            if (!agency.isAI){
                agency.taskRequirementMultiplier = gamedata.rules.playerTaskRequirementsMultiplier.Get(universe.scenarioModification.missionDifficulty);
            }
            
            // Funding is reviewed after the income multiplier changes, so the review uses the new
            // value.
            AgencyReviewFunding(agency);
        }

        void OnAgencySetAI(NetMessages.AgencySetAI @event){
            @event.agency.isAI = @event.isAI;
            // The path index is taken from the message even when isAI is set to false.
            @event.agency.aiMilestoneTargetsPathIndex = @event.milestoneTargetsPathIndex;
        }

        void OnVehicleDesignSave(NetMessages.VehicleDesignSave @event){
            // A design with the guid of a saved one replaces it; any other guid adds a new design.
            var index = @event.agency.vehicleDesigns.FindIndex(x => x.guid == @event.vehicleDesign.guid);
            if (index >= 0)
                @event.agency.vehicleDesigns[index] = @event.vehicleDesign;
            else
                @event.agency.vehicleDesigns.Add(@event.vehicleDesign);
        }

        void OnVehicleDesignDelete(NetMessages.VehicleDesignDelete @event){
            // RemoveAll leaves the list unchanged when no design has the guid.
            @event.agency.vehicleDesigns.RemoveAll(x => x.guid == @event.vehicleDesignGuid);
        }

        void OnMissionCreate(NetMessages.MissionCreate @event){
            // Later mission messages find the mission by this guid, so a guid is only added once.
            if (@event.agency.missions.Exists(m => m.guid == @event.missionGuid))
                return;
            @event.agency.missions.Add(new Mission {
                agency = @event.agency,
                guid = @event.missionGuid,
                templateInstance = @event.templateInstance,
                requestMissionContext = @event.requestMissionContext,
                requestMissionType = @event.requestMissionType
            });
        }

        void OnMissionTaskRestart(NetMessages.MissionTaskRestart @event){
            // The restart is used up once the player takes it.
            var mission = @event.agency.missions.Find(m => m.guid == @event.missionGuid);
            if (mission != null)
                mission.canRestartTask = false;
        }

        void OnCreateMissionPath(NetMessages.CreateMissionPath @event){
            // Live, the launch handler stores the path after sending it; during a replay it sends
            // none, so the replayed message is stored here. Loading replays the stored ones, which
            // are already on the list.
            if (Host.isReplayingHistory && !@event.agency.missionPaths.Contains(@event))
                @event.agency.missionPaths.Add(@event);
        }

        void OnDestroyMissionPath(NetMessages.DestroyMissionPath @event){
            // Live, the finish handler removes the stored path itself after sending this.
            if (Host.isReplayingHistory)
                @event.agency.missionPaths.RemoveAll(x => x.missionGUID == @event.missionGUID);
        }

        void OnGameFinish(NetMessages.GameFinish @event){
            // After this, HasNoVictorYet returns false.
            @event.agency.victorious = true;
            // The whole universe is marked finished, not just the winning agency.
            universe.state = Universe.EState.Finished;
        }

        void OnCrewAddRecruit(NetMessages.CrewAddRecruit @event){
            // The recruit is built only from message fields, and the pool is not checked for an
            // existing guid.
            @event.agency.astronautRecruitPool.Add(new CrewMember {
                guid = @event.guid,
                agency = @event.agency,
                type = @event.type,
                gender = @event.gender,
                firstName = @event.firstName,
                lastName = @event.lastName,
                customName = @event.customName,
                portraitAssetId = @event.portraitAssetId,
                birthDate = @event.birthDate,
                retirementDate = @event.retirementDate,
                traitId = @event.trait,
                monthlySalary = @event.monthlySalary,
                hireCost = @event.hireCost
            });
        }

        void OnCrewRemoveRecruit(NetMessages.CrewRemoveRecruit @event){
            // Every pool entry with the guid is removed, and nothing happens when there is none.
            @event.agency.astronautRecruitPool.RemoveAll(x => x.guid == @event.guid);
        }

        void OnCrewMemberRename(NetMessages.CrewMemberRename @event){
            // The member may be hired crew or still a recruit; hired crew are checked first.
            var crew = @event.agency.astronauts.Find(x => x.guid == @event.guid) ?? @event.agency.astronautRecruitPool.Find(x => x.guid == @event.guid);
            // An unknown guid is ignored.
            if (crew != null)
                crew.customName = @event.customName;
        }
    }
}
