/*
 * Applies incoming simulation messages to the game state: universe events and their chosen or
 * background outcomes, the active research choice, and each step of a mission's life (payload and
 * vehicle build or scrap, scheduling, abort, launch success or failure, and finish). Most handlers
 * find the mission by guid in the agency's mission list, then change funds, crew states, mission
 * and plan states, and rewards or penalties in place. Upcoming and occurred entries go to EventLog
 * under string keys such as "Payload_", "Vehicle_" and "MissionLaunch_" plus a guid; later
 * handlers remove entries by the same keys. The launch-success, finish and game-end handlers
 * enqueue follow-up messages into history and call Step at once; the mission-path messages are
 * skipped while Host.isReplayingHistory is set. Shared state is universe (turn, currentEvents,
 * agencies), history and EventLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Common;
using Valrovel.Common.Utilities;
using Valrovel.Control;
using Valrovel.Model;
using Valrovel.Model.ConstructionTraits;
using Valrovel.Model.Modifiers;
using Valrovel.View;
using UnityEngine;

namespace Valrovel.View
{
    public partial class Simulation
    {
        #region Event Handling

        /// <summary>
        /// Each incoming occurrence gets a context rebuilt from its two agencies, is checked with
        /// CheckEvent, has its context cleaned up, and is then added to universe.currentEvents,
        /// where the option and background handlers below look it up.
        /// </summary>
        void OnPopulateUniverseEvents(NetMessages.PopulateUniverseEvents @event)
        {
            // A null or empty batch returns before EventPreCalculations, so that step only runs
            // when there is at least one occurrence to process.
            if (@event.events == null || @event.events.Length == 0)
            {
                return;
            }

            // Runs once per batch, before any CheckEvent call in the loop.
            EventPreCalculations();

            for (int i = 0; i < @event.events.Length; ++i)
            {
                NetMessages.EventOccurance thisEvent = @event.events[i];
                if (thisEvent != null)
                {
                    // Reads agency1 and agency2 from the incoming context before replacing it, so
                    // every non-null occurrence must arrive with a non-null context; any other
                    // data on the incoming context is not carried into the new one.
                    thisEvent.context = CreateContext(thisEvent.context.agency1, thisEvent.context.agency2); // build a proper context
                    CheckEvent(thisEvent.@event, thisEvent.context);
                    // Cleanup happens after CheckEvent, and the occurrence stored in currentEvents
                    // keeps this same cleaned-up context object for later ApplyOption or
                    // ApplyEffect calls.
                    CleanupContext(thisEvent.context);
                    universe.currentEvents.Add(thisEvent);
                }
            }
        }

        /// <summary>
        /// Takes the pending occurrence for this event out of currentEvents, marks it as happened,
        /// and then applies the chosen option with that occurrence's stored context.
        /// </summary>
        void OnEventOptionChosen(NetMessages.EventOptionChosen @event)
        {
            // Finds the first pending occurrence whose event matches the one in the message.
            NetMessages.EventOccurance newContext = universe.currentEvents.Find((e) => { return e.@event == @event.@event; });
            if (newContext != null && universe.currentEvents.Contains(newContext))
            {
                universe.currentEvents.Remove(newContext);
                universe.SetEventHappened(newContext);
            }

            // ApplyOption reads newContext.context, so when the event has options a matching
            // occurrence must still be pending in currentEvents; an event with no options is only
            // removed and marked.
            if (@event.@event.options.Count > 0)
            {
                // @event.option indexes the event's options list and must lie between 0 and Count
                // minus 1; the message's effects are passed through as they are.
                ApplyOption(@event.@event.options[@event.option], newContext.context, @event.effects);
            }
        }

        /// <summary>
        /// Same removal and marking as for a chosen option, but no option is picked: every
        /// background effect is applied in list order using the pending occurrence's context, which
        /// therefore has to exist.
        /// </summary>
        void OnEventBackground(NetMessages.EventBackground @event)
        {
            NetMessages.EventOccurance newContext = universe.currentEvents.Find((e) => { return e.@event == @event.@event; });
            if (newContext != null && universe.currentEvents.Contains(newContext))
            {
                universe.currentEvents.Remove(newContext);
                universe.SetEventHappened(newContext);
            }

            for(int i = 0; i < @event.@event.backgroundEffects.Count; ++i)
            {
                Data.Event.Effect effect = @event.@event.backgroundEffects[i];
                ApplyEffect(effect, newContext.context);
            }
        }

        /// <summary>
        /// Stores both the resolved research object and the node from the message on the agency.
        /// </summary>
        void OnAgencySetActiveResearch(NetMessages.AgencySetActiveResearch @event)
        {
            @event.agency.activeResearch = GetResearch(@event.research);
            @event.agency.ActiveResearchNode = @event.node;
        }
        #endregion Event Handling

        #region Mission Logic Events

        /// <summary>
        /// Attaches a payload to a mission. While the plan is not confirmed the payload is only
        /// stored, with no cost, build time or trait. Once confirmed, cost and time are computed,
        /// funds are charged, the construction timer and trait are set, and human agencies get an
        /// upcoming completion entry.
        /// </summary>
        void OnMissionPayloadBuildOrModify(NetMessages.MissionPayloadBuildOrModify @event)
        {
            Agency agency = @event.agency;
            Mission mission = @event.agency.missions.Find(x => { return x.guid == @event.missionGuid; });
            Data.Payload payload = @event.payload;
            // Cleared on every payload action, whether or not the plan is confirmed.
            agency.hasNewChallenge = false;
            mission.planState = @event.planState;
            if (mission.planState != Mission.EPlanState.Confirmed)
            {
                mission.Payload = payload;
                return;
            }

            // isFree zeroes the cost and immediate zeroes the build time; the two flags act
            // independently, so a free payload can still take turns to build.
            int buildCost = (@event.isFree ? 0 : GetAgencyPayloadCost(agency, payload));
            int constructionTime = (@event.immediate ? 0 : GetAgencyPayloadBuildTime(agency, payload));

            // The cost and time are recorded on the mission as they were at confirmation,
            // including the zero values forced by isFree or immediate.
            mission.payloadBuildCostAtConstruction = buildCost;
            mission.payloadBuildTimeAtConstruction = constructionTime;

            // GetJointMissionModifiedAmount gives this agency's portion and the friendly agency
            // pays the rest, so the two deductions always add up to buildCost; if the helper
            // returns 600 of 1000, the friendly agency pays 400.
            if (mission.IsJointMission)
            {
                Agency friendlyAgency = mission.templateInstance.jointMission.friendlyAgency;
                float otherAgencyShare = mission.templateInstance.jointMission.otherAgencyContribution;
                int friendlyCost = GetJointMissionModifiedAmount(buildCost, otherAgencyShare);
                int remainingCost = (buildCost - friendlyCost);

                agency.funds -= friendlyCost;
                friendlyAgency.funds -= remainingCost;
            }
            else
            {
                agency.funds -= buildCost;
            }

            // Both the modified build time and the remaining countdown start from the same value,
            // so an immediate build starts with 0 turns remaining.
            payload.ModifiedBuildTime = constructionTime;
            payload.SetRemainingConstructionTime(constructionTime);
            // The trait is worked out with whatever vehicle the mission holds at this moment,
            // which may not be set yet.
            payload.ConstructionTrait = GetConstructionTrait(ConstructionTrait.EType.Payload, agency, mission, payload, mission.vehicle);

            mission.Payload = payload;

            // For the final Mars mission, a Copy of the agency's current readiness is stored on
            // the mission at payload confirmation; OnMissionSucceedLaunch later refreshes only its
            // experience.
            if (HasAgencyUnlockedMarsPreparation(@event.agency) && mission.template.IsFinalMarsMission)
            {
                mission.marsReadiness = @event.agency.marsReadinessCurrent.Copy();
            }

            // Only human agencies get upcoming log entries, which is why the scrap and abort
            // handlers only remove "Payload_" entries for non-AI agencies.
            if (!agency.isAI)
            {
                // The completion turn is the current turn plus the remaining construction time: on
                // turn 12 with 5 turns remaining, the entry is placed at turn 17.
                EventLog.AddUpcoming(agency, GameEventLog.GameEvent.EType.Payload, "Payload_" + payload.guid, universe.turn + payload.RemainingConstructionTime, "EventLog_PayloadComplete", false, false, "payload", Localisation.instance.Localise("Name_" + payload.id));
            }
        }

        /// <summary>
        /// Only a mission that currently has a payload matches. Its upcoming completion entry is
        /// removed, the agency is credited with GetAgencyPayloadRefund, and the payload is detached
        /// from the mission.
        /// </summary>
        void OnMissionPayloadScrap(NetMessages.MissionPayloadScrap @event)
        {
            Mission mission = @event.agency.missions.Find(m => m.Payload != null && m.guid == @event.missionGuid);
            if (mission != null && mission.Payload != null)
            {
                // An entry only exists for human agencies and only while the payload is still
                // being built, matching the conditions under which the build handler added it.
                if (!@event.agency.isAI && mission.Payload.IsUnderConstruction)
                {
                    EventLog.RemoveUpcoming("Payload_" + mission.Payload.guid);
                }
                
                if (mission.IsJointMission)
                {
                    int refund = GetAgencyPayloadRefund(@event.agency, mission);
                    @event.agency.funds += refund;
                }
                else
                {
                    int refund = GetAgencyPayloadRefund(@event.agency, mission);
                    @event.agency.funds += refund;
                }

                // The payload is detached after the refund is computed, because the refund helper
                // receives the mission while it still holds the payload.
                mission.Payload = null;
            }
        }

        /// <summary>
        /// Attaches a new or refitted vehicle to a mission. While the plan is not confirmed it only
        /// stores the vehicle with a -1 timer. When confirmed it charges the fitting or the build
        /// cost (split for joint missions), sets the matching timer and cost fields and the
        /// construction trait, and schedules a completion log entry.
        /// </summary>
        void OnMissionVehicleBuildOrModify(NetMessages.MissionVehicleBuildOrModify @event)
        {
            Agency agency = @event.agency;
            Mission mission = @event.agency.missions.Find(x => { return x.guid == @event.missionGuid; });
            Vehicle vehicle = @event.vehicleDesign;
            if (vehicle != null)
            {
                // A refit keeps the design's guid, while a new build gets a fresh one so the built
                // vehicle is distinct from its design; the guid is written onto the message's
                // vehicle object itself.
                vehicle.guid = ((@event.isRefit) ? @event.vehicleDesign.guid : Guid.NewGuid().ToString()); // create a new Guid to override the *DESIGN GUID*, either refit or new build
            }
            mission.planState = @event.planState;

            // An unconfirmed plan marks only the timer that matches the build kind as -1 and
            // charges nothing.
            if (mission.planState != Mission.EPlanState.Confirmed)
            {
                if (vehicle != null)
                {
                    if (@event.isRefit)
                    {
                        vehicle.remainingRefitTime = -1;
                    }
                    else
                    {
                        vehicle.remainingConstructionTime = -1;
                    }
                }

                mission.vehicle = vehicle;
                return;
            }

            int constructionTime;
            int constructionCost;

            // The fitting and build values are both computed, but only one pair is charged and
            // stored, chosen by isRefit. This confirmed path reads vehicle.contractor, so a
            // confirmed plan must carry a vehicle.
            int fittingTime = (@event.immediate ? 0 : GetAgencyVehicleFittingTime(agency, vehicle, mission.Payload, vehicle.contractor));
            int fittingCost = (@event.isFree ? 0 : GetAgencyVehicleFittingCost(agency, vehicle, mission.Payload, vehicle.contractor, vehicle.vehicleUpgrade));

            constructionTime = @event.immediate ? 0 : GetAgencyVehicleBuildTime(agency, vehicle, mission.Payload, vehicle.contractor, vehicle.vehicleUpgrade);
            constructionCost = @event.isFree ? 0 : GetAgencyVehicleBuildCost(agency, vehicle, mission.Payload, vehicle.contractor, vehicle.vehicleUpgrade);

            // A refit charges only the fitting cost and a new build only the construction cost.
            int totalCost = @event.isRefit ? fittingCost : constructionCost;
            // Same split as for payloads: this agency pays the helper's portion and the friendly
            // agency pays the remainder of totalCost.
            if (mission.IsJointMission)
            {
                Agency friendlyAgency = mission.templateInstance.jointMission.friendlyAgency;
                float otherAgencyShare = mission.templateInstance.jointMission.otherAgencyContribution;
                int friendlyCost = GetJointMissionModifiedAmount(totalCost, otherAgencyShare);
                int remainingCost = totalCost - friendlyCost;

                agency.funds -= friendlyCost;
                friendlyAgency.funds -= remainingCost;
            }
            else
            {
                agency.funds -= totalCost;
            }

            // Only the fields for the chosen kind are written; the timer of the other kind keeps
            // whatever value the vehicle already had.
            if (@event.isRefit)
            {
                vehicle.remainingRefitTime = fittingTime;
                vehicle.fittingTime = fittingTime;
                vehicle.fittingCost = fittingCost;
            }
            else
            {
                vehicle.remainingConstructionTime = constructionTime;
                vehicle.buildTime = constructionTime;
                vehicle.buildCost = constructionCost;
            }

            // The start turn is stamped for both refits and new builds.
            vehicle.startBuildTurn = universe.turn;
            vehicle.ConstructionTrait = GetConstructionTrait(ConstructionTrait.EType.Vehicle, agency, mission, mission.Payload, vehicle);

            mission.vehicle = vehicle;

            if (!agency.isAI)
            {
                // Uses the larger of the two remaining timers, since only one was set here; a
                // refit with 3 turns left on turn 20 is logged for turn 23. The key "Vehicle_"
                // plus guid is the one the abort handler removes.
                EventLog.AddUpcoming(agency, GameEventLog.GameEvent.EType.Vehicle, "Vehicle_" + vehicle.guid, universe.turn + Mathf.Max(vehicle.remainingConstructionTime, vehicle.remainingRefitTime), "EventLog_VehicleComplete", false, false, "vehicle", vehicle.Name ?? string.Empty);
            }
        }

        /// <summary>
        /// Only a mission that currently has a vehicle matches; the scrapping and any refund are
        /// left to ScrapMissionVehicle.
        /// </summary>
        void OnMissionVehicleScrap(NetMessages.MissionVehicleScrap @event)
        {
            Mission mission = @event.agency.missions.Find(m => m.vehicle != null && m.guid == @event.missionGuid);
            if (mission != null)
            {
                ScrapMissionVehicle(@event.agency, mission);
            }
        }

        /// <summary>
        /// Replaces the mission's crew and schedule. Old crew are set to Available and unlinked,
        /// new crew guids are resolved against the agency (unknown ones are logged and skipped) and
        /// linked, and the training start is reset when needed. Then either the mission is returned
        /// to Planning (unconfirmed) or set to Waiting with crew in Training, and it is charged if
        /// launching this turn and logged.
        /// </summary>
        void OnMissionScheduleOrReschedule(NetMessages.MissionScheduleOrReschedule @event)
        {
            Agency agency = @event.agency;
            Mission mission = agency.missions.Find(x => { return x.guid == @event.missionGuid; });

            for (int i = 0; i < mission.astronauts.Count; ++i)
            {
                if (mission.astronauts[i] != null)
                {
                    mission.astronauts[i].state = CrewMember.State.Available;
                }
            }

            // Every old crew member drops every entry for this mission's guid, so a member who
            // stays on the crew is removed here and added back once below.
            foreach (CrewMember astronaut in mission.astronauts)
            {
                astronaut.missions.RemoveAll(m => { return m.guid == mission.guid; });
            }

            List<CrewMember> newAstronauts = new List<CrewMember>();
            for (int i = 0; i < @event.astronauts.Length; ++i)
            {
                // idx is a per-iteration copy used inside the lambda.
                int idx = i;
                CrewMember astronaut = agency.astronauts.Find(a => { return a.guid == @event.astronauts[idx]; });
                if (astronaut == null)
                {
                    Debug.LogErrorFormat("Mission Astronaut '{0}' not found", @event.astronauts[i]);
                    continue;
                }

                newAstronauts.Add(astronaut);
            }

            foreach (CrewMember astronaut in newAstronauts)
            {
                astronaut.missions.Add(mission);
            }

            // The crew counts as changed when the training type differs, the head count differs,
            // or any old member's guid is missing from the new list. Old {A,B} to new {A,C} is a
            // change because B is missing; {A,B} to {B,A} is not, since order is ignored.
            bool crewChange = mission.missionTraining.type != @event.missionTraining.type ||
						      mission.astronauts.Count != newAstronauts.Count ||
						      mission.astronauts.Any(a1 => !newAstronauts.Any(a2 => a1.guid == a2.guid));

            // New mission astronauts are set, or astronauts changed
            if (@event.launchTurn < 0)
            {
                // Launch in the past, so no astronaut training
                mission.initialTrainingTurn = -1;
            }
            else if (mission.initialTrainingTurn < 0 || crewChange)
            {
                // Start training from scratch - this is the first time assigning astronauts (first schedule), or they are
                // exchanged later on.
                mission.initialTrainingTurn = universe.turn;
            }

            // The training months are the launch turn minus the training start, floored at 0:
            // training from turn 10 with launch at 16 gives 6. A negative launch turn sets the
            // start to -1 above, so for example -1 minus -1 gives 0.
            mission.astronauts = newAstronauts.ToList();
            mission.missionTraining = @event.missionTraining;
            mission.missionTraining.months = Mathf.Max(@event.launchTurn - mission.initialTrainingTurn, 0);
            mission.launchTurn = @event.launchTurn;
            mission.launchRecommendation = @event.launchRecommendation;
            mission.planState = @event.planState;
            // An unconfirmed plan goes back to Planning with no schedule timestamp, its crew are
            // marked Assigned rather than Training, and no charges or log entries follow.
            if (mission.planState != Mission.EPlanState.Confirmed)
            {
                mission.RequiresAttention = false;
                mission.missionState = Mission.EState.Planning;
                mission.initialScheduleTurn = -1; // mission unscheduled, set timestamp to -1

                for (int i = 0; i < mission.astronauts.Count; ++i)
                {
                    if (mission.astronauts[i] != null)
                    {
                        mission.astronauts[i].state = CrewMember.State.Assigned;
                    }
                }

                return;
            }
            // Confirmed plans wait for launch, and their crew switch to Training below.
            mission.missionState = Mission.EState.Waiting;

            // Reset the timestamp of the first time this mission was scheduled.
            // Needed to catch the case where there may have been previously another mission traveling in the same direction while this one was not scheduled. In this case trainingTurn would be stale.
            if (mission.initialScheduleTurn < 0)
            {
                mission.initialScheduleTurn = universe.turn;
            }

            for (int i = 0; i < mission.astronauts.Count; ++i)
            {
                mission.astronauts[i].state = CrewMember.State.Training;
            }

            // launch now, costly!
            if (mission.launchTurn == universe.turn && mission.vehicle != null)
            {
                // Launching on the current turn costs the vehicle build cost times
                // reschedulingCostPercentage, rounded and at least 1; with a cost of 2000 and a
                // factor of 0.25 this charges 500, and a zero cost still charges 1.
                int funds = GetAgencyVehicleBuildCost(agency, mission.vehicle, mission.Payload, mission.vehicle.contractor, mission.vehicle.vehicleUpgrade);
                funds = Mathf.Max(1, (funds * gamedata.rules.launch.reschedulingCostPercentage).RoundToInt());
                agency.funds -= funds;
            }
            else if (mission.vehicle != null)
            {
                if (mission.vehicle.vehicleUpgrade != null)
                {
                    ++agency.vehicleUpgradesUsageCounter;
                }

                if (mission.vehicle.contractor != null)
                {
                    ++agency.contractorsUsageCounter;
                }
            }

            if (agency.isAI)
			{
                // For AI agencies an occurred entry is written for ordinary missions and for the
                // final Mars mission, but not for other request missions.
                if (!mission.IsRequestMission || mission.template.IsFinalMarsMission)
				{
					EventLog.AddOccurred(new GameEventLog.GameEvent(agency, GameEventLog.GameEvent.EType.AI, "AI_Mission_Schedule", universe.turn, "EventLog_AI_MissionSchedule", false, false, new string[] { "agency", agency.NameLocalised, "mission", mission.LocalisationTag(), "turns", GetTurnsTilMission(mission).ToString() }, IsMissionRelevantToPlayer(mission), null));
				}
            }
            else
            {
                // The existing launch entry is moved to the new turn, and a new one is added only
                // when SetUpcomingTurn returns false, so rescheduling does not duplicate the
                // entry.
                if (!EventLog.SetUpcomingTurn("MissionLaunch_" + mission.guid, mission.launchTurn))
                {
                    EventLog.AddUpcoming(agency, GameEventLog.GameEvent.EType.Mission_Launch, "MissionLaunch_" + mission.guid, mission.launchTurn, "EventLog_MissionLaunch", false, false, "mission", mission.LocalisationTag());
                }
            }
        }

        /// <summary>
        /// Ends a mission early. An installation that is still running is decommissioned and
        /// nothing else below runs. Otherwise the mission becomes Aborted, crew become Available,
        /// pending log entries are removed, a mission that has not begun is refunded and dropped,
        /// request entries may be cleared, and joint missions cost diplomacy.
        /// </summary>
        void OnMissionAbort(NetMessages.MissionAbort @event)
        {
            Agency agency = @event.agency;
            Mission mission = agency.missions.Find(s => s.guid == @event.missionGuid);

            // gameplayData and completionTurn are cleared and stamped on both branches, including
            // the decommission path.
            mission.gameplayData = null;
            mission.completionTurn = universe.turn;

            // An installation whose end turn is still in the future is handed to
            // AgencyDecommissionInstallation instead of being aborted.
            if (mission.InstallationEndTurn > universe.turn && mission.template.IsInstallationMission)
            {
                AgencyDecommissionInstallation(agency, mission);
            }
            else
            {
                mission.missionState = Mission.EState.Aborted;

                foreach (CrewMember crew in mission.astronauts)
                {
                    crew.state = CrewMember.State.Available;
                }

                Data.Payload payload = mission.Payload;
                if (payload != null && !agency.isAI && payload.IsUnderConstruction)
                {
                    EventLog.RemoveUpcoming("Payload_" + payload.guid);
                }

                Vehicle vehicle = mission.vehicle;
                if (vehicle != null)
                {
                    // A shuttle that is already built only has its fitting time reset to 0; for
                    // other vehicles, the upcoming completion entry is removed only while they are
                    // still under construction.
                    if (vehicle.isShuttle && !vehicle.isUnderConstruction)
                    {
                        vehicle.fittingTime = 0;
                    }
                    else
                    {
                        if (!agency.isAI && vehicle.isUnderConstruction)
                        {
                            EventLog.RemoveUpcoming("Vehicle_" + vehicle.guid);
                        }
                    }
                }

                // A mission that has not begun is refunded and removed from agency.missions; one
                // that has begun stays in the list as Aborted. The rest of this method keeps using
                // the local reference either way.
                if (!mission.hasBegun)
                {
                    ApplyAgencyMissionAbortRefund(agency, mission);
                    agency.missions.Remove(mission);
                }

                if (mission.IsRequestMission)
                {
                    Data.RequestMissionData reqData = new Data.RequestMissionData();
                    reqData.templateInstance = mission.templateInstance;
                    reqData.requestMissionContext = mission.requestMissionContext;
                    reqData.requestMissionType = mission.requestMissionType;

                    // The request is withdrawn only if the mission had begun or its lifespan has
                    // run out; one added on turn 10 with a lifespan of 6 is withdrawn from turn 17
                    // on, and before that it stays available to pick again.
                    if (mission.hasBegun || mission.templateInstance.turnAdded + mission.templateInstance.lifespan < universe.turn)
                    {
                        if (mission.IsJointMission)
                        {
                            agency.jointMissionRequests.RemoveAll(x => x.Matches(reqData));
                        }
                        else
                        {
                            agency.missionRequests.RemoveAll(x => x.Matches(reqData));
                        }

                        GameStats.RemoveEntry("MissionSelect", mission.templateInstance.GetStatsId(reqData));
                    }
                }

                // Aborting a joint mission lowers diplomacy with the partner by the modified
                // penalty from GetModifiedMissionDiplomacyPenalty.
                if (mission.IsJointMission)
                {
                    Agency other = mission.templateInstance.jointMission.friendlyAgency;
                    Data.Diplomacy diplomacy = GetDiplomacy(agency, other);
                    int importance = GetModifiedMissionDiplomacyPenalty(agency, mission);
                    ModifyDiplomacyStatusPoints(diplomacy, -importance);
                }

                // Remove event log entries
                if (!agency.isAI)
                {
                    // A begun mission has phase entries pending, and an unbegun one has a launch
                    // entry, so the prefix picks the key that the scheduling or phase logic
                    // registered.
                    string prefix = mission.hasBegun ? "MissionPhase_" : "MissionLaunch_";
                    EventLog.RemoveUpcoming(prefix + mission.guid);
                }
            }
        }

        /// <summary>
        /// Records a successful launch. The mission becomes Active and Confirmed, its Mars
        /// readiness snapshot is taken or refreshed, participation is registered, restart
        /// permission is granted from the trait or the upgrade, crew move to the Mission state,
        /// vehicle parts level up, and a randomly angled mission path is created.
        /// </summary>
        void OnMissionSucceedLaunch(NetMessages.MissionSucceedLaunch @event)
        {
            Mission mission = @event.agency.missions.Find(s => s.guid == @event.missionGuid);

            // The handler does nothing unless the mission exists and the result carries a launch
            // event.
            if (mission == null || @event.launchResult == null || @event.launchResult.launchEvent == null)
            {
                return;
            }

            mission.launchResult = @event.launchResult;

            // particulars
            mission.missionState = Mission.EState.Active;
            mission.planState = Mission.EPlanState.Confirmed;

            if (HasAgencyUnlockedMarsPreparation(@event.agency) && mission.template.IsFinalMarsMission)
            {
                // SET MARS READINESS
                if (mission.marsReadiness == null)
                {
                    mission.marsReadiness = @event.agency.marsReadinessCurrent.Copy();
                }
                else
                {
                    // A snapshot already taken at payload confirmation keeps its other fields;
                    // only the experience is replaced with a copy of the agency's current
                    // experience.
                    mission.marsReadiness.experience = @event.agency.marsReadinessCurrent.experience.Copy<Data.MarsReadiness.Experience>();
                }
            }

            mission.RegisterParticipation();

            // Either source grants restart permission; nothing here sets it back to false.
            if (@event.agency.HasTrait(Data.AgencyTrait.EAgencyTrait.RestartMissionTask))
            {
                mission.canRestartTask = true;
            }

            // This line reads mission.vehicle, so a launched mission must have a vehicle attached.
            if (mission.vehicle.vehicleUpgrade != null && mission.vehicle.vehicleUpgrade.effect.type == Data.VehicleUpgrade.Effect.EType.RestartTask)
            {
                mission.canRestartTask = true;
            }

            // and the astronauts
            for (int i = 0; i < mission.astronauts.Count; ++i)
            {
                mission.astronauts[i].state = CrewMember.State.Mission;
            }

            AgencyLevelUpVehicleParts(@event.agency, mission.vehicle, mission.Payload);

            // The plane angle is drawn from 90 plus or minus a spread that depends on distance:
            // Orbit 90, Moon 70, InnerPlanets 45, and 20 for any other distance. The Moon gives a
            // range of 20 to 160, negated when UnityEngine.Random.seed is not positive.
            const float OuterLimits = 20f;
            float limits = OuterLimits;

            switch (mission.template.distance)
            {
                case Data.Distance.Orbit: limits = 90f; break;
                case Data.Distance.Moon: limits = 70f; break;
                case Data.Distance.InnerPlanets: limits = 45f; break;
            }

            // During replay no path message is built, so the random angles are drawn only once and
            // kept in the message that goes into history.
            if (!Host.isReplayingHistory)
            {
                NetMessages.CreateMissionPath msg = new NetMessages.CreateMissionPath
                {
                    agency = (@event.agency),
                    missionGUID = (@event.missionGuid),
                    launchAngle = UnityEngine.Random.Range(-180f, 180f),
                    planeAngle = UnityEngine.Random.Range(90f - limits, 90f + limits) * ((UnityEngine.Random.seed > 0) ? 1 : -1)
                };

                history.Enqueue(msg, true);
                history.Step();
                // The message object itself is kept in missionPaths; OnMissionFinish removes it by
                // missionGUID when the mission fails.
                msg.agency.missionPaths.Add(msg);
            }
        }

        /// <summary>
        /// Records a failed launch. The recent-failure tag is added before the mission lookup, so
        /// it is recorded even when no mission matches. The mission then gets its parts levelled,
        /// its result stored, a confirmed plan and registered participation, but its mission state
        /// is not changed here.
        /// </summary>
        void OnMissionFailLaunch(NetMessages.MissionFailLaunch @event)
        {
            // add a say log on the failure
            Agency agency = @event.agency;

            agency.recentEventTags.Add(Data.Event.Condition.Type.Legacy_RecentlyFailedLaunch);
            Mission mission = agency.missions.Find(s => s.guid == @event.missionGuid);

            if (mission == null)
            {
                return;
            }

            AgencyLevelUpVehicleParts(agency, mission.vehicle, mission.Payload);

            mission.launchResult = @event.launchResult;
            mission.planState = Mission.EPlanState.Confirmed;
            mission.RegisterParticipation();

            Debug.Log(string.Format("{0} is the launch result for the failed mission", mission.launchResult.state));

            // && binds tighter than ||, so this logs every human mission and AI missions that are
            // not request missions.
            if (agency.isAI && !mission.IsRequestMission || !agency.isAI)
            {
                EventLog.AddOccurred(new GameEventLog.GameEvent(agency, GameEventLog.GameEvent.EType.AI, "AI_Launch_Failure", universe.turn, "EventLog_AI_LaunchFailure", false, false, new string[] { "agency", agency.NameLocalised, "mission", mission.LocalisationTag() }, IsMissionRelevantToPlayer(mission), null));
            }
        }

        /// <summary>
        /// Settles a finished mission phase. On success, crew move to their post-mission state,
        /// phase, Mars and upgrade rewards are applied, installations are created, challenge
        /// progress counts and spacepedia unlocks are granted. On failure, crew are killed or
        /// returned, rewards and clamped penalties apply and the mission path is destroyed. Both
        /// outcomes then clear request entries, log the result and may end the game.
        /// </summary>
        void OnMissionFinish(NetMessages.MissionFinish @event)
        {
            Agency agency = @event.agency;
            // First throws when no mission has the guid, unlike the Find lookups in the other
            // handlers.
            Mission mission = agency.missions.First(m => m.guid == @event.missionGuid);
            mission.RequiresAttention = false;
            mission.bonusObjectiveMet = @event.bonusObjectiveMet;
            agency.hasNewChallenge = false;


            if (@event.success)
            {
                // crew go back to available
                foreach (CrewMember astronaut in mission.astronauts)
                {
                    if (astronaut == null)
                    {
                        return;
                    }

                    CrewMember crew = agency.astronauts.Find((c) => { return c.guid == astronaut.guid; });
                    if (crew == null)
                    {
                        return;
                    }

                    // Whether crew stay on a station comes from the template; the vehicle and the
                    // final-Mars flag decide the rest inside SetPostMissionState.
                    crew.SetPostMissionState(mission.template.crewRemainOnStation, mission.vehicle, mission.template.IsFinalMarsMission);
                }

                // setup the rewards
                Data.MissionTemplate.MissionReward reward = mission.template.GetPhaseMissionRewards(mission.currentPhaseIndex);
                // Rewards are taken for the current phase index and applied with the turns
                // remaining that the message reports.
                ApplyPhaseCompleteRewards(agency, mission, reward, @event.turnsRemaining, mission.currentPhaseIndex);

                ApplyMarsPreparationRewards(agency, mission, @event.marsReadinessExperience, @event.isMarsPreparationMission);

                // vehicle upgrade rewards
                if (mission.templateInstance.HasVehicleUpgradeReward)
                {
                    agency.vehicleUpgradeRewardIds.Add(mission.templateInstance.vehicleUpgradeRewardId);
                }

                Data.VehicleUpgrade vehicleUpgrade = mission.vehicle.vehicleUpgrade;
                if (vehicleUpgrade != null && vehicleUpgrade.effect.type == Data.VehicleUpgrade.Effect.EType.DiplomacyGain)
                {
                    Agency other = GetAgency(vehicleUpgrade.effect.otherAgency);

                    Data.Diplomacy diplomacy = GetDiplomacy(agency, other);
                    ModifyDiplomacyStatusPoints(diplomacy, vehicleUpgrade.effect.value.RoundToInt());
                }

                // now the success rewards logic
                if (mission.template.IsInstallationMission)
                {
                    // When AgencyCreateNewInstallation reports that work is still needed, the
                    // mission is not marked Successful and gets no completion turn here.
                    bool workNeeded = AgencyCreateNewInstallation(@event.agency, mission);

                    if (!workNeeded)
                    {
                        mission.missionState = Mission.EState.Successful;
                        mission.completionTurn = universe.turn;
                    }
                }
                else
                {
                    mission.missionState = Mission.EState.Successful;
                    mission.completionTurn = universe.turn;
                }

                // Every completed challenge task adds to the counter. When the challenge is done,
                // its reward is granted, a new challenge is drawn, and a rank from 0 to 3 (Range
                // excludes 4) is set for the new challenge's reward.
                if (MissionWasMilestoneChallenge(agency, mission))
                {
                    ++agency.challengeTasksCompleted;

                    if (CheckMilestoneChallengeCompleted(agency))
                    {
                        GetMilestoneChallengeReward(agency);
                        GetNewMilestoneChallenge(agency);

                        int rank = UnityEngine.Random.Range(0, 4);
                        SetMilestoneChallengeReward(agency, rank, agency.activeMilestoneChallenge);
                    }
                }

                // Unlock ids for human, non-request missions come from the additional mission
                // unlocks and the milestone's own spacepedia ids, and are all unlocked in one
                // call. First throws if no milestone matches the template's primaryMilestone.
                if (!agency.isAI && !mission.IsRequestMission)
                {
                    List<string> spacepedias = new List<string>();

                    Data.Milestone milestone = Data.instance.milestones.First((m) => { return m.id == mission.template.primaryMilestone; });

                    string[] missionUnlocks;
                    ViewData.GetAdditionalMissionUnlocks(agency, milestone, out missionUnlocks);
                    if (missionUnlocks.Length > 0)
                    {
                        foreach (string missionUnlock in missionUnlocks)
                        {
                            spacepedias.Add(missionUnlock);
                        }
                    }

                    foreach (string spacepediaId in milestone.spacepediaIDs)
                    {
                        spacepedias.Add(spacepediaId);
                    }

                    Controller.Instance.spacepedia.UnlockArticle(true, spacepedias.ToArray());
                }

                if (agency.isAI && MissionWasMilestoneChallenge(agency, mission))
                {
                    if (CheckMilestoneChallengeCompleted(agency))
                    {
                        GetMilestoneChallengeReward(agency);
                        GetNewMilestoneChallenge(agency);

                        int rank = UnityEngine.Random.Range(0, 4);
                        SetMilestoneChallengeReward(agency, rank, agency.activeMilestoneChallenge);
                    }
                }
            }
            else
            {
                Data.VehicleUpgrade vehicleUpgrade = mission.vehicle.vehicleUpgrade;
                // A fatal failure kills the crew unless the vehicle upgrade is CrewSurviveMission;
                // in that case, and for non-fatal failures, crew return without staying on a
                // station and without the final-Mars flag.
                if (@event.isFatal && (vehicleUpgrade == null || vehicleUpgrade.effect.type != Data.VehicleUpgrade.Effect.EType.CrewSurviveMission))
                {
                    foreach (CrewMember astronaut in mission.astronauts)
                    {
                        if (astronaut == null)
                        {
                            return;
                        }

                        AgencyKillAstronaut(agency, astronaut.guid);
                    }
                }
                else
                {
                    // crew go back to available
                    foreach (CrewMember astronaut in mission.astronauts)
                    {
                        if (astronaut == null)
                        {
                            return;
                        }

                        CrewMember crew = agency.astronauts.Find((c) => { return c.guid == astronaut.guid; });
                        if (crew == null)
                        {
                            return;
                        }

                        crew.SetPostMissionState(false, mission.vehicle, false);
                    }
                }

                // Failure rewards come from the current phase's reward data and are applied before
                // the penalties.
                ApplyMissionFailureRewards(agency, mission, mission.template.GetPhaseMissionRewards(mission.currentPhaseIndex));

                ModifiedMissionRewards missionPenalty = GetModifiedAgencyMissionPenalties(agency, mission, @event.missionPenalty);

                // Each penalty is clamped so the resource cannot drop below 0: funds of 100 with a
                // penalty of 150 end at 0.
                agency.funds = Mathf.Max(agency.funds - missionPenalty.Funds, 0);
                agency.science = Mathf.Max(agency.science - missionPenalty.Science, 0);
                agency.support = Mathf.Max(agency.support - missionPenalty.Support, 0);

                // Only joint missions lose diplomacy with the partner, by the penalty's Diplomacy
                // amount.
                if (mission.IsJointMission)
                {
                    Data.Diplomacy diplomacy = GetDiplomacy(agency, mission.templateInstance.jointMission.friendlyAgency);
                    ModifyDiplomacyStatusPoints(diplomacy, -missionPenalty.Diplomacy);
                }

                mission.completionTurn = universe.turn;
                mission.missionState = Mission.EState.Failed; // now we set the mission failed, should have all necessary IDs referenced now

                // Mirrors path creation at launch: the destroy message is recorded and stepped
                // only outside replay, and then every path with this mission's GUID is removed
                // from the agency.
                if (!Host.isReplayingHistory)
                {
                    NetMessages.DestroyMissionPath missionPathMessage = new NetMessages.DestroyMissionPath
                    {
                        agency = @event.agency,
                        missionGUID = @event.missionGuid
                    };
                    history.Enqueue(missionPathMessage, true);

                    history.Step();

                    missionPathMessage.agency.missionPaths.RemoveAll(x => { return x.missionGUID == missionPathMessage.missionGUID; });
                }
            }

            // The request is withdrawn whether the mission succeeded or failed, using the same
            // matching as in the abort handler.
            if (mission.IsRequestMission)
            {
                Data.RequestMissionData reqData = new Data.RequestMissionData();
                reqData.templateInstance = mission.templateInstance;
                reqData.requestMissionContext = mission.requestMissionContext;
                reqData.requestMissionType = mission.requestMissionType;

                if (mission.IsJointMission)
                {
                    agency.jointMissionRequests.RemoveAll(x => x.Matches(reqData));
                }
                else
                {
                    agency.missionRequests.RemoveAll(x => x.Matches(reqData));
                }

                GameStats.RemoveEntry("MissionSelect", mission.templateInstance.GetStatsId(reqData));
            }

            // Same precedence as in the launch-failure handler. Only missions whose launch
            // succeeded are logged, and the message key is chosen by whether the finish succeeded
            // and whether this was a request mission.
            if (agency.isAI && !mission.IsRequestMission || !agency.isAI)
            {
                if (mission.launchResult.state == Mission.LaunchResult.State.Success)
                {
                    int rank = GetAgencyMilestoneRank(agency, mission.template.id);

                    Debug.Log(string.Format("agency {0} finished mission {1} with a launch state of {2}", agency, mission.template.id, mission.launchResult.state.ToString()));

                    string successResult = mission.IsRequestMission ? "EventLog_AI_MissionFinish_Request" : "EventLog_AI_MissionFinish";
                    EventLog.AddOccurred(new GameEventLog.GameEvent(agency, GameEventLog.GameEvent.EType.AI, "AI_Mission_Finish", universe.turn, @event.success ? successResult : "EventLog_AI_MissionFailure", @event.success, false, new string[] { "agency", agency.NameLocalised, "mission", mission.LocalisationTag(), "rank", ViewData.GetMilestoneRankText(rank) }, IsMissionRelevantToPlayer(mission), mission.template.id));
                }
            }

            // The bonus state is reset only after the reward calls above have used
            // bonusObjectiveMet.
            mission.bonusObjectiveMet = false;
            mission.missedBonuses = 0;

            Agency human = universe.agencies.Find((x) => { return x.isAI == false; });

            // With the AIGameSummary cheat active for the human agency, an AI finish adds a
            // successful mission for the first final-Mars template. mission now refers to this
            // added mission, so the check below tests it instead of the mission that just
            // finished.
            if (agency.isAI && human != null && human.HasCheat(Cheat.AIGameSummary))
            {
                // just to test
                mission = new Mission
                {
                    agency = agency,
                    guid = "gamesummary",
                    templateInstance = new Data.MissionTemplateInstance(Data.instance.missionTemplates.FirstOrDefault<Data.MissionTemplate>(x => x.IsFinalMarsMission)),
                    missionState = Mission.EState.Successful
                };
                agency.missions.Add(mission);
            }

            // GameFinish is enqueued and stepped only while no agency is already victorious, so
            // only the first successful final-Mars finish triggers it.
            if (@event.success && mission.template.IsFinalMarsMission)
            {
                if (universe.agencies.All((x) => !x.victorious))
                {
                    NetMessages.GameFinish message = new NetMessages.GameFinish
                    {
                        agency = (agency),
                        missionGuid = (mission.guid)
                    };
                    history.Enqueue(message, true);
                    history.Step();
                }
            }
        }

        #endregion Mission Logic Events
    }
}
