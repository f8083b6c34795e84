/*
 * Computes and applies refunds for payloads and vehicles, splitting them with a partner agency on
 * joint missions, and emits the message sequence that sets up a new agency. It also advances each
 * agency's state from turn to turn: Mars readiness thresholds, request missions, mission and
 * installation upkeep, funding reviews, milestone challenges, and building and vehicle
 * construction. Refunds are reported through Get methods and credited through Apply methods, and
 * both rely on the same private Calculate methods. The tick methods read and mutate shared
 * `universe` and `agency` state and write into the notification list, `EventLog` and `GameStats`.
 * Upkeep helpers sum salaries, building upkeep and installation upkeep for display and budgeting.
 */
using Valrovel.Common.Utilities;
using Valrovel.Control;
using static Valrovel.Data;
using Valrovel.Model.MilestoneChallenge;
using Valrovel.TechTrees;
using DG.Tweening;
using static Valrovel.View.NetMessages;
using UnityEngine;
using Random = UnityEngine.Random;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Valrovel.Data.MissionTemplate;

namespace Valrovel.View
{
    public partial class Simulation
    {
        /// <summary>
        /// Returns only this agency's share of the payload refund, and gives the matching
        /// percentage through the out parameter; on a joint mission both the share and the
        /// percentage are already reduced by the split.
        /// </summary>
        public int GetAgencyPayloadRefund(Agency agency, Mission mission, out int percentage)
        {
            CalculateAgencyPayloadRefund(agency, mission, out int agencyRefund, out _, out percentage);
            return agencyRefund;
        }

        public void ApplyAgencyPayloadRefund(Agency agency, Mission mission)
        {
            // A joint mission needs both halves of the split, so it calls the calculator directly
            // to credit the friendly agency with the remainder as well.
            if (mission.IsJointMission)
            {
                CalculateAgencyPayloadRefund(agency, mission, out int agencyRefund, out int otherAgencyRefund,
                    out _);
                agency.funds += agencyRefund;
                mission.templateInstance.jointMission.friendlyAgency.funds += otherAgencyRefund;
            }
            else
            {
                agency.funds += GetAgencyPayloadRefund(agency, mission);
            }
        }

        /// <summary>
        /// Refunds the payload build cost in tiers based on how much construction time remains:
        /// untouched pays 100%, at least half remaining pays 75%, and less than half pays 50%. For
        /// example, with a cost of 1000 and a build time of 10, 10 remaining turns refund 1000, 6
        /// refund 750 and 3 refund 500.
        /// </summary>
        private void CalculateAgencyPayloadRefund(Agency agency, Mission mission, out int agencyRefund,
            out int otherAgencyRefund, out int agencyPercentage)
        {
            // All outputs start at zero, so a mission with no payload, or a payload that matches
            // no tier, refunds nothing.
            agencyRefund = otherAgencyRefund = agencyPercentage = 0;
            if (mission?.Payload == null)
            {
                return;
            }
            
            Data.Payload payload = mission.Payload;
            // Cost and time come from values captured when the payload was built, so later changes
            // to build prices do not alter the refund.
            int initialCost = mission.payloadBuildCostAtConstruction;
            int initialTime = mission.payloadBuildTimeAtConstruction;

            // The tiers are checked from the most generous down, so the first one that matches
            // wins.
            if (payload.RemainingConstructionTime == initialTime)
            {
                agencyPercentage = 100;
                agencyRefund = initialCost;
            }
            else if (payload.RemainingConstructionTime >= initialTime * 0.5f)
            {
                agencyPercentage = 75;
                agencyRefund = MathUtility.RoundToInt(initialCost * 0.75f);
            }
            else if (!gamedata.HasMinVersion("v.0.9.6.8") || payload.RemainingConstructionTime > -1)
            {
                //This is a workaround for a bug that caused payloads to have reduced construction time and never finish
                //That bug has been fixed but this remains to catch any existing games that have it. -1 was the lowest value because
                //payloads could stick at -1 indefinitely so other methods there may also apply.
                agencyPercentage = 50;
                agencyRefund = MathUtility.RoundToInt(initialCost * 0.5f);
            }

            // The other agency gets whatever `GetJointMissionModifiedAmount` leaves, so the two
            // refunds always add up to the tier amount.
            if (mission.IsJointMission)
            {
                JointMission jointMission = mission.templateInstance.jointMission;
                Agency friendlyAgency = jointMission.friendlyAgency;
                float contributionMultiplier = jointMission.otherAgencyContribution;
                int totalRefund = agencyRefund;
                agencyRefund = GetJointMissionModifiedAmount(totalRefund, contributionMultiplier);
                otherAgencyRefund = totalRefund - agencyRefund;
                try
                {
                    // The percentage is scaled by this agency's share of the refund. For example,
                    // a 75% tier where this agency receives 600 of a 750 refund reports 75 * 0.8 =
                    // 60. When the whole refund is zero the scaling is skipped.
                    if (totalRefund != 0)
                        agencyPercentage = Mathf.RoundToInt(agencyPercentage * ((float)agencyRefund / totalRefund));
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Convenience overload for callers that don't need the percentage.
        /// </summary>
        public int GetAgencyVehicleRefund(Agency agency, Mission mission)
        {
            return GetAgencyVehicleRefund(agency, mission, out _);
        }

        public int GetAgencyVehicleRefund(Agency agency, Mission mission, out int percentage)
        {
            CalculateAgencyVehicleRefund(agency, mission, out int agencyRefund, out _, out percentage);
            return agencyRefund;
        }

        /// <summary>
        /// Follows the same pattern as the payload version: a joint mission credits both agencies
        /// from one calculation, and a solo mission credits the caller only.
        /// </summary>
        public void ApplyAgencyVehicleRefund(Agency agency, Mission mission)
        {
            if (mission.IsJointMission)
            {
                CalculateAgencyVehicleRefund(agency, mission, out int agencyRefund, out int otherAgencyRefund, out _);
                agency.funds += agencyRefund;
                mission.templateInstance.jointMission.friendlyAgency.funds += otherAgencyRefund;
            }
            else
            {
                agency.funds += GetAgencyVehicleRefund(agency, mission);
            }
        }

        /// <summary>
        /// Uses the same 100/75/50 tiers as the payload refund, but picks its basis from the
        /// vehicle: a positive `buildTime` is measured against construction cost and time, and
        /// anything else against fitting cost and refit time.
        /// </summary>
        private void CalculateAgencyVehicleRefund(Agency agency, Mission mission, out int agencyRefund,
            out int otherAgencyRefund, out int percentage)
        {
            // Zero is the default result when there is no vehicle or no tier matches.
            agencyRefund = otherAgencyRefund = percentage = 0;
            if (mission?.vehicle == null)
            {
                return;
            }
            
            Vehicle vehicle = mission.vehicle;
            if (vehicle.buildTime > 0)
            {
                int initialCost = vehicle.buildCost;
                if (vehicle.remainingConstructionTime == vehicle.buildTime)
                {
                    percentage = 100;
                    agencyRefund = initialCost;
                }
                else if (vehicle.remainingConstructionTime >= vehicle.buildTime * 0.5f)
                {
                    percentage = 75;
                    agencyRefund = MathUtility.RoundToInt(initialCost * 0.75f);
                }
                else if (!gamedata.HasMinVersion("v.0.9.6.8") || vehicle.remainingConstructionTime > -1)
                {
                    //This is a workaround for a bug that caused vehicles to have reduced construction time and never finish
                    //That bug has been fixed but this remains to catch any existing games that have it. -1 was the lowest value because
                    //vehicles could stick at -1 indefinitely so other methods there may also apply.
                    percentage = 50;
                    agencyRefund = MathUtility.RoundToInt(initialCost * 0.5f);
                }
            }
            else
            {
                // This refit branch uses a strict comparison for the 75% tier, so exactly half of
                // the refit time remaining falls to 50%. For example, with a fitting time of 4, 2
                // remaining turns refund 50%.
                int initialCost = vehicle.fittingCost;
                if (vehicle.remainingRefitTime == vehicle.fittingTime)
                {
                    percentage = 100;
                    agencyRefund = initialCost;
                }
                else if (vehicle.remainingRefitTime > vehicle.fittingTime * 0.5f)
                {
                    percentage = 75;
                    agencyRefund = MathUtility.RoundToInt(initialCost * 0.75f);
                }
                else if (!gamedata.HasMinVersion("v.0.9.6.8") || vehicle.remainingRefitTime > -1)
                {
                    //This is a workaround for a bug that caused refits to have reduced refit time and never finish
                    //That bug has been fixed but this remains to catch any existing games that have it. -1 was the lowest value because
                    //refits could stick at -1 indefinitely so other methods there may also apply.
                    percentage = 50;
                    agencyRefund = MathUtility.RoundToInt(initialCost * 0.5f);
                }
            }

            // The joint-mission split and the percentage scaling here match the payload
            // calculation.
            if (mission.IsJointMission)
            {
                JointMission jointMission = mission.templateInstance.jointMission;
                Agency friendlyAgency = jointMission.friendlyAgency;
                float contributionMultiplier = jointMission.otherAgencyContribution;
                int totalRefund = agencyRefund;
                agencyRefund = GetJointMissionModifiedAmount(totalRefund, contributionMultiplier);
                otherAgencyRefund = totalRefund - agencyRefund;
                try
                {
                    if (totalRefund != 0)
                        percentage = Mathf.RoundToInt(percentage * ((float)agencyRefund / totalRefund));
                }
                catch
                {
                    // ignored
                }
            }
        }


        /// <summary>
        /// Projects the finishing turn as the current turn plus the remaining construction time,
        /// for example turn 40 with 5 turns left gives 45.
        /// </summary>
        public int GetTurnBuildingCompleted(Building building)
        {
            int timeRemaining = building.ConstructionTimeRemaining;
            return universe.turn + timeRemaining;
        }

        /// <summary>
        /// Iterator that yields the messages to create an agency rather than applying them, so
        /// nothing happens until a caller enumerates it. The order is: the agency itself, then
        /// template rocket designs, its base layout, and finally, once enough agencies exist, the
        /// universe start.
        /// </summary>
        public IEnumerable<Message> AgencySetup(Agency agency, Agency.Type type, bool isAI,
            Scenario.AgencySetup.CustomData customData = null)
        {
            yield return new AgencyCreate { agency = agency, type = type, isAI = isAI, customData = customData };

            //Setup default rockets for agency
            VehiclePart[] vehicleParts = gamedata.vehicleParts;
            for (int i = 0, len = vehicleParts.Length; i < len; i++)
            {
                VehiclePart part = vehicleParts[i];
                if (part.type != VehiclePart.Type.Rocket)
                    continue;

                // A rocket part is given to this agency when it has no dependencies, when it lists
                // `None`, or when it names this agency's type. Each part becomes its own template
                // design with a fresh guid.
                if (part.agencyTypeDependencies.Count == 0 || part.agencyTypeDependencies.Contains(Agency.Type.None) ||
                    part.agencyTypeDependencies.Contains(type))
                {
                    var defaultRocket = new VehicleDesign
                    {
                        booster = part,
                        localisedName = part.id,
                        guid = Guid.NewGuid().ToString(),
                        isTemplate = true
                    };
                    yield return new VehicleDesignSave { agency = agency, vehicleDesign = defaultRocket };
                }
            }

            // Give the agency what they need in the Base Layout
            int agencyIndex = (int)type - 1;
            Scenario.AgencySetup agencySetup = universe.scenario.agencies[agencyIndex];

            if (!string.IsNullOrEmpty(agencySetup.baseLayout))
            {
                BaseLayout baseLayout = gamedata.GetBaseLayout(agencySetup.baseLayout);
                if (baseLayout != null)
                {
                    // The layout is copied so that each agency owns its own instance rather than
                    // sharing the gamedata object.
                    yield return new BaseLayoutCreate
                    {
                        agency = agency,
                        name = agencySetup.baseLayout,
                        baseLayout = baseLayout.Copy()
                    };
                }
                else
                {
                    Debug.LogErrorFormat("No BaseLayout found for {0} with layout name {1}", agency,
                        agencySetup.baseLayout);
                }
            }
            else
            {
                Debug.LogErrorFormat("No BaseLayout found for {0}", agency);
            }

            // The check reads `universe.agencies` at the moment enumeration reaches this point.
            // `UniverseStart` is therefore yielded only when the agency count has caught up with
            // the number of active scenario slots.
            if (universe.agencies.Count >= universe.scenario.agencies.Count(x => x.isActive))
            {
                yield return new UniverseStart { universe = universe };
                if (universe.scenarioModification.diplomacyGeneration == Scenario.DiplomacyGeneration.Random)
                {
                    for (int i = 0; i < universe.diplomacies.Count; i++)
                    {
                        Data.Diplomacy diplomacy = universe.diplomacies[i];
                        // `Random.Range` with integers excludes the upper bound, so the `+ 1`
                        // makes the starting status points span -250 to 250 inclusive.
                        yield return new DiplomacyModify
                        {
                            agencyA = diplomacy.agencyA,
                            agencyB = diplomacy.agencyB,
                            statusPoints = Random.Range(-250, 250 + 1)
                        };
                    }
                }
            }
        }


        /// <summary>
        /// Wraps any integer into 0..max with a cycle length of `max + 1`. For example, with max 3,
        /// a value of 5 gives 1, and -1 gives -1 % 4 = -1, which becomes 3 after the correction
        /// below.
        /// </summary>
        public int IntRepeat(int value, int max)
        {
            // [ 0, 1, 2, 3, 0, 1, 2, 3]
            int r = value % (max + 1);
            if (r < 0)
                r += max + 1;

            return r;
        }

        /// <summary>
        /// Searches for the first free cell and rotation where every cell of the blueprint's shape
        /// fits on available land. On success it returns true with `building` positioned and
        /// rotated; otherwise it returns false with `building` set to null.
        /// </summary>
        public bool GetAgencyPlaceableBuildingFromBlueprint(Agency agency, Blueprint blueprint,
            out Building building, HashSet<IntVector2> availableLandOverride = null)
        {
            building = null;
            HashSet<IntVector2> available = agency.baseLayout.GetAvailableLand().ToHashSet();
            // An override replaces the agency's free land entirely instead of adding to it.
            if (availableLandOverride != null) 
                available = availableLandOverride;
            // This is a quick rejection: a shape with more cells than there are free cells can
            // never fit.
            if (blueprint.shape.cells.Count > available.Count)
                return false;

            building = new Building { Blueprint = blueprint };
            // A single `Building` is reused and moved for every try. The `HashSet` iteration order
            // decides which valid spot is found first, so that spot is not ordered by position.
            foreach (IntVector2 position in available)
            {
                for (int rotation = 0; rotation < 360; rotation += 90)
                {
                    building.position = position;
                    building.rotation = rotation;
                    if (building.Cells.All(available.Contains))
                        return true;
                }
            }

            building = null;
            return false;
        }

        /// <summary>
        /// Simulation is delegated to the history object, which drives the returned coroutine.
        /// </summary>
        public IEnumerator Simulate()
        {
            return history.Simulate();
        }

        private void PerformAgencyEndTurn(AgencyEndTurn message)
        {
            message.agency.committedTurn = true;
        }

        /// <summary>
        /// For each agency, finds the highest readiness band reached (25, 50, 75, 90 or 100) and
        /// logs it once, keyed in `GameStats`. Only the highest band is checked, so a jump from 20%
        /// to 95% records only the 90 band and never logs 25, 50 or 75.
        /// </summary>
        public void EvaluateMarsPreparationThresholds()
        {
            foreach (Agency agency in universe.agencies)
            {
                int progress = agency.marsReadinessCurrent.GetPercentage();
                string statisticsString = null;
                string threshold = string.Empty;
                if (progress >= 100)
                {
                    statisticsString = agency.type + "_MarsPrep_100";
                    threshold = "100";
                }
                else if (progress >= 90)
                {
                    statisticsString = agency.type + "_MarsPrep_90";
                    threshold = "90";
                }
                else if (progress >= 75)
                {
                    statisticsString = agency.type + "_MarsPrep_75";
                    threshold = "75";
                }
                else if (progress >= 50)
                {
                    statisticsString = agency.type + "_MarsPrep_50";
                    threshold = "50";
                }
                else if (progress >= 25)
                {
                    statisticsString = agency.type + "_MarsPrep_25";
                    threshold = "25";
                }

                // The `GameStats` entry makes the event fire once per agency and threshold. When
                // no band is reached, the key is null and nothing is recorded.
                if (!string.IsNullOrEmpty(statisticsString) &&
                    !GameStats.HasEntry("MarsPreparation", statisticsString))
                {
                    GameStats.Set("MarsPreparation", statisticsString);
                    // An AI agency is logged under the AI event type with AI-specific text; any
                    // other agency gets the Mars readiness type.
                    EventLog.AddOccurred(new GameEventLog.GameEvent(agency,
                        agency.isAI ? GameEventLog.GameEvent.EType.AI : GameEventLog.GameEvent.EType.Mars_Readiness_Threshold,
                        agency.type + "_MarsPrepThresholdReached_" + threshold,
                        universe.turn, agency.isAI ? "EventLog_AI_MarsThresholdReached" : "EventLog_MarsThresholdReached", agency.isAI, false,
                        new[] { "agency", agency.NameLocalised, "threshold", threshold }));
                }
            }
        }

        /// <summary>
        /// No new requests are generated while history is being replayed. Otherwise a generated
        /// request is queued and `history.Step()` is called straight away to process it.
        /// </summary>
        private void GenerateAgencyRequestMissions(Agency agency)
        {
            if (Host.isReplayingHistory)
            {
                return;
            }
            if (AgencyTryGenerateMissionRequestMessage(agency, out MissionRequest message))
            {
                history.Enqueue(message);
                history.Step();
            }
        }

        /// <summary>
        /// Flags missions that need the player this turn, runs the expiry and upkeep of active
        /// installations, and for AI agencies writes schedule updates to the log.
        /// </summary>
        private void TickAgencyMissions(Agency agency)
        {
            Mission[] requiresAttention = GetAgencyCurrentTurnMissions(agency);
            if (requiresAttention.Length > 0)
            {
                foreach (Mission mission in requiresAttention)
                {
                    // A mission still at phase 0 raises a launch-day notification; any later phase
                    // raises a continue notification.
                    agency.notifications.Add(new Notification
                    {
                        id = "Notification_Mission_Attention",
                        type = mission.currentPhaseIndex == 0 ? Notification.EType.LaunchDay : Notification.EType.MissionContinue,
                        turn = universe.turn,
                        lookupString = mission.guid,
                        parameters = new[] { "mission", mission.LocalisationTag() }
                    });

                    mission.RequiresAttention = true;
                }
            }
            
            foreach (var mission in agency.missions)
            {

                // Installations whose end turn is 0 are skipped. A set end turn that has been
                // reached causes expiry and decommissioning; before that, the installation adds
                // its support reward every turn.
                if (mission.missionState == Mission.EState.InstallationActive &&
                    mission.template.IsInstallationMission && mission.InstallationEndTurn != 0)
                {
                    if (mission.InstallationEndTurn <= universe.turn)
                    {
                        
                        Installation install = Array.Find(gamedata.installations,
                            (i) => i.id == mission.template.installationId);
                        // The name falls back to an empty string when no installation matches the
                        // template's id.
                        string installName = install != null ? "Installation_" + install.LocalisationContext(agency.type) : string.Empty;
                        agency.notifications.Add(new Notification
                        {
                            id = "Notification_Installation_Expiry",
                            type = Notification.EType.InstallationExpiry,
                            turn = universe.turn,
                            parameters = new[] { "installation", installName }
                        });
                        AgencyDecommissionInstallation(agency, mission);
                    }
                    else
                    {
                        AgencyModifySupport(agency, GetInstallationRewards(mission.template.installationId).support);
                    }
                }
            }
            if (agency.isAI)
                foreach (Mission aiMission in agency.missions)
                {
                    if (!aiMission.IsRequestMission && IsMissionRelevantToPlayer(aiMission))
                    {
                        // Scheduled AI launches get a log update 14 turns out and another 8 turns
                        // out. Both entries are dated two turns ahead, and their turn counts are
                        // reduced by 2 to match that date.
                        if (aiMission.isScheduled && aiMission.launchTurn == universe.turn + 14)
                        {
                            int turns = GetTurnsTilMission(aiMission) - 2;
                            EventLog.AddOccurred(new GameEventLog.GameEvent(agency,
                                GameEventLog.GameEvent.EType.AI, "AI_MissionSchedule_Update12",
                                universe.turn + 2, "EventLog_AI_MissionSchedule_Update12", true, false,
                                new[] { "agency", agency.NameLocalised, "mission", aiMission.LocalisationTag(),
                                    "turns", turns.ToString() },
                                IsMissionRelevantToPlayer(aiMission)));
                        }
                        else if (aiMission.isScheduled && aiMission.launchTurn == universe.turn + 8)
                        {
                            int turns = GetTurnsTilMission(aiMission) - 2;
                            EventLog.AddOccurred(new GameEventLog.GameEvent(agency,
                                GameEventLog.GameEvent.EType.AI, "AI_MissionSchedule_Update6", universe.turn + 2,
                                "EventLog_AI_MissionSchedule_Update6", true, false,
                                new[] { "agency", agency.NameLocalised, "mission", aiMission.LocalisationTag(),
                                    "turns", turns.ToString() },
                                IsMissionRelevantToPlayer(aiMission)));
                        }

                        // This check is independent of the branches above, so a final update is
                        // logged the turn before launch without any date offset.
                        if (aiMission.isScheduled && aiMission.launchTurn == universe.turn + 1)
                        {
                            EventLog.AddOccurred(new GameEventLog.GameEvent(agency,
                                GameEventLog.GameEvent.EType.AI, "AI_MissionSchedule_Update1", universe.turn,
                                "EventLog_AI_MissionSchedule_Update1", true, false,
                                new[] { "agency", agency.NameLocalised, "mission", aiMission.LocalisationTag(),
                                    "turns", GetTurnsTilMission(aiMission).ToString() },
                                IsMissionRelevantToPlayer(aiMission)));
                        }
                    }
                }
        }

        /// <summary>
        /// Counts turns since the last review; when the counter reaches the rule interval, it
        /// reviews funding and resets to zero. For example, with an interval of 12 a review happens
        /// every 12th tick.
        /// </summary>
        private void TickAgencyFunding(Agency agency)
        {
            agency.turnsSinceLastFundingReview++;
            int fundingReviewInterval = Data.instance.rules.fundingReviewInterval;
            if (agency.turnsSinceLastFundingReview >= fundingReviewInterval)
            {
                AgencyReviewFunding(agency);
                agency.turnsSinceLastFundingReview = 0;
                // Only non-AI agencies get an upcoming log entry announcing the next review, one
                // interval after this turn.
                if (!agency.isAI)
                {
                    EventLog.AddUpcoming(agency, GameEventLog.GameEvent.EType.Funding_Review,
                        agency.type + "_FundingReview", universe.turn + fundingReviewInterval,
                        "EventLog_FundingReview", false, true);
                }
            }
        }

        /// <summary>
        /// Keeps the agency's milestone challenge running. It counts elapsed turns, replaces a
        /// challenge that is missing or no longer incomplete, clears the new-challenge flags,
        /// expires the research bonus, and fails a challenge that has timed out or become invalid,
        /// replacing it with a new one.
        /// </summary>
        private void TickAgencyMilestoneChallenge(Agency agency)
        {
            // The elapsed counter advances before the completion check, so it still ticks for an
            // agency that has finished every challenge.
            if (agency.activeMilestoneChallenge != null)
                agency.milestoneChallengeTurnsElapsed++;
            
            if (agency.allMilestoneChallengesComplete)
                return;
            
            if (agency.activeMilestoneChallenge == null ||
                agency.activeMilestoneChallenge.Status != MilestoneChallenge.EStatus.Incomplete)
            {
                GetNewMilestoneChallenge(agency);
                // `Random.Range(0, 4)` excludes 4, so the reward type is 0, 1, 2 or 3.
                int rewardType = Random.Range(0, 4);
                SetMilestoneChallengeReward(agency, rewardType, agency.activeMilestoneChallenge);
            }
            // Once any task of the challenge is done, the challenge no longer counts as new.
            if (agency.challengeTasksCompleted != 0)
            {
                agency.hasNewChallenge = false;
                if (agency.activeMilestoneChallenge != null)
                {
                    agency.activeMilestoneChallenge.ChallengeIsNew = false;
                }
            }

            // A bonus of type `None` means no bonus is active; otherwise its age grows each turn
            // and it is cleared when no turns remain.
            if (agency.milestoneChallengeResearchBonus.Type != TechTree.Type.None)
            {
                agency.milestoneChallengeResearchBonus.turnsElapsed++;
                if (agency.milestoneChallengeResearchBonus.TurnsRemaining <= 0)
                {
                    agency.ClearResearchBonus();
                }
            }

            // The deadline entry is removed and added again each turn within the last 24 turns, so
            // only one upcoming entry exists and its turn stays current.
            if (agency.ChallengeTurnsRemaining() <= 24 && !agency.isAI)
            {
                EventLog.RemoveUpcoming("MilestoneChallenge_Deadline");
                EventLog.AddUpcoming(agency, GameEventLog.GameEvent.EType.Milestone_Challenge,
                    "MilestoneChallenge_Deadline", universe.turn + agency.ChallengeTurnsRemaining(),
                    "EventLog_MilestoneChallenge_Deadline", false, false);
            }

            // A timeout fails the challenge unless it has already succeeded, and a new one is
            // assigned in the same tick.
            if (agency.ChallengeTurnsRemaining() <= 0 && agency.activeMilestoneChallenge.Status != MilestoneChallenge.EStatus.Succeeded)
            {
                // Failure
                agency.activeMilestoneChallenge.Status = MilestoneChallenge.EStatus.Failed;
                if (!agency.isAI)
                {
                    EventLog.AddOccurred(new GameEventLog.GameEvent(agency,
                        GameEventLog.GameEvent.EType.Milestone_Challenge, "MilestoneChallenge_Failed", universe.turn,
                        "EventLog_MilestoneChallenge_FailedTimeOut"));
                }

                GetNewMilestoneChallenge(agency);
                int rewardType = Random.Range(0, 4);
                SetMilestoneChallengeReward(agency, rewardType, agency.activeMilestoneChallenge);
            }
            else
            {
                //Check if they are still valid or not
                if (!RevalidateMilestoneChallenge(agency, agency.activeMilestoneChallenge))
                {
                    // Failure
                    agency.activeMilestoneChallenge.Status = MilestoneChallenge.EStatus.Failed;
                    if (!agency.isAI)
                    {
                        EventLog.AddOccurred(new GameEventLog.GameEvent(agency,
                            GameEventLog.GameEvent.EType.Milestone_Challenge, "MilestoneChallenge_Failed", universe.turn,
                            "EventLog_MilestoneChallenge_FailedInvalid"));
                    }

                    GetNewMilestoneChallenge(agency);
                    int rewardType = Random.Range(0, 4);
                    SetMilestoneChallengeReward(agency, rewardType, agency.activeMilestoneChallenge);
                }
            }
        }

        private void AgencyApplyStartingTraitEffects(Agency agency)
        {
            switch (agency.type)
            {
                case Agency.Type.USA:
                    break;
                case Agency.Type.Russia:
                    break;
                case Agency.Type.Europe:
                    break;
                case Agency.Type.China:
                    break;
                case Agency.Type.Japan:
                    break;
                default:
                    Debug.LogFormat("Agency trait cannot be applied, invalid Agency Type: {0}", agency.type);
                    break;
            }
        }

        /// <summary>
        /// Ages every building of every agency by one turn through the age setter, so completion
        /// side effects fire during the tick.
        /// </summary>
        private void AdvanceBuildingAge()
        {
            foreach (Agency agency in universe.agencies)
            {
                foreach (Building building in agency.buildings)
                {
                    AgencyModifyBuildingAge(agency, building, 1);
                }
            }
        }

        private void AgencyModifyBuildingAge(Agency agency, Building building, int change)
        {
            AgencySetBuildingAge(agency, building, building.age + change);
        }

        /// <summary>
        /// Completion is detected as a change from incomplete to complete.
        /// `OnAgencyCompletedBuilding` therefore runs once, on the turn a building finishes, and
        /// never again for later ages.
        /// </summary>
        private void AgencySetBuildingAge(Agency agency, Building building, int age)
        {
            bool wasComplete = building.IsComplete;
            building.age = age;
            
            if (building.IsComplete && !wasComplete)
            {
                OnAgencyCompletedBuilding(agency, building);
            }
        }

        /// <summary>
        /// Applies the side effects of a finished building. It refreshes the recruit pool when the
        /// building is the astronaut training building or has a recruit talent tier effect,
        /// rechecks the research tree matching a research boost effect, posts a notification, and
        /// raises `onBuildingComplete`.
        /// </summary>
        private void OnAgencyCompletedBuilding(Agency agency, Building building)
        {
            if (string.Equals(building.Blueprint.id, BuildingAstronautTraining,
                StringComparison.OrdinalIgnoreCase))
            {
                int max = GetAgencyRecruitPoolLimit(agency);
                // The training building refreshes the pool with no tier increase and -1 for the
                // tier. The talent-tier branch below passes the agency's current tier and tier
                // increase instead.
                AgencyRefreshAstronautPool(agency, GetAgencyStartingRecruits(agency), max, 0, -1);
            }
            else if (building.Blueprint.effect != null
                     && building.Blueprint.effect.type == Effect.Type.Recruit_Talent_Tier)
            {
                int max = GetAgencyRecruitPoolLimit(agency);
                int tier = GetAgencyRecruitTalentTier(agency);
                AgencyRefreshAstronautPool(agency, GetAgencyStartingRecruits(agency), max,
                    GetAgencyRecruitTierIncrease(agency), tier);
            }

            // A boost can let research that is now affordable complete, so the matching tree is
            // checked straight away.
            if (building.Blueprint?.effect != null)
            {
                switch (building.Blueprint.effect.type)
                {
                    case Effect.Type.Research_Boost_Buildings:
                        CheckTreeForCompletedResearches(agency, TechTree.Type.Base);
                        break;
                    case Effect.Type.Research_Boost_Missions:
                        CheckTreeForCompletedResearches(agency, TechTree.Type.Missions);
                        break;
                    case Effect.Type.Research_Boost_Vehicles:
                        CheckTreeForCompletedResearches(agency, TechTree.Type.Vehicles);
                        break;
                }
            }

            // The notification parameters include the effect strength only when the blueprint has
            // an effect.
            agency.notifications.Add(new Notification
            {
                id = "Notification_Building_Complete",
                parameters = building.Blueprint.effect != null
                    ? new[] {
                        "desc",
                        ScriptableObjectSingleton<Localisation>.instance.Localise(
                            "Base_Screen_Description_" + building.blueprintId),
                        "building",
                        building.blueprintId,
                        "value",
                        building.Blueprint.effect.strength.ToString()
                    }
                    : new[] {
                        "desc",
                        ScriptableObjectSingleton<Localisation>.instance.Localise(
                            "Base_Screen_Description_" + building.blueprintId),
                        "building",
                        building.blueprintId
                    },
                type = Notification.EType.BuildingComplete,
                turn = universe.turn
            });

            onBuildingComplete?.Invoke(agency, building);
        }


        /// <summary>
        /// Advances construction and refit by one turn for each vehicle. Construction takes
        /// precedence, so a vehicle flagged for both counts down construction only.
        /// </summary>
        private void AdvanceVehicleAge()
        {
            int agencyCount = universe.agencies.Count;
            int agencyIndex = 0;
            while (agencyIndex < agencyCount)
            {
                Agency agency = universe.agencies[agencyIndex];
                foreach (Vehicle vehicle in agency.vehicles)
                {
                    // The flags are captured before the countdown, so a notification fires on the
                    // tick where a vehicle that was under work reaches zero.
                    bool newCons = vehicle.isUnderConstruction;
                    bool newRefit = vehicle.isUnderRefit;

                    if (newCons)
                    {
                        // The countdown is clamped at zero so the remaining time never goes
                        // negative here.
                        vehicle.remainingConstructionTime = Mathf.Max(0, vehicle.remainingConstructionTime - 1);
                    }
                    else if (newRefit)
                    {
                        vehicle.remainingRefitTime = Mathf.Max(0, vehicle.remainingRefitTime - 1);
                    }

                    if (newCons && vehicle.remainingConstructionTime <= 0)
                    {
                        agency.notifications.Add(new Notification
                        {
                            id = "Notification_Vehicle_Complete",
                            parameters = new[] { "vehicle", vehicle.Name, "guid", vehicle.guid },
                            type = Notification.EType.VehicleComplete,
                            turn = universe.turn,
                            lookupString = vehicle.guid
                        });
                    }

                    if (newRefit && vehicle.remainingRefitTime <= 0)
                    {
                        agency.notifications.Add(new Notification
                        {
                            id = "Notification_Vehicle_Refit_Complete",
                            parameters = new[] { "vehicle", vehicle.Name },
                            type = Notification.EType.VehicleRefitComplete,
                            turn = universe.turn,
                            lookupString = vehicle.guid
                        });
                    }
                }

                agencyIndex++;
            }
        }

        /// <summary>
        /// Totals the recurring costs as salaries plus building upkeep; installation upkeep is
        /// counted separately by `GetAgencyInstallationUpkeep`.
        /// </summary>
        public int GetAgencyUpkeepCosts(Agency agency)
        {
            int total = 0;

            total += GetAgencyAstronautSalaries(agency);
            total += GetAgencyBuildingsUpkeep(agency);
            return total;
        }

        /// <summary>
        /// Uses the same filter as `GetAgencyActiveInstallations`: an active installation mission
        /// with a positive end turn contributes its reward's upkeep.
        /// </summary>
        public int GetAgencyInstallationUpkeep(Agency agency)
        {
            int total = 0;
            foreach (var install in agency.missions)
            {
                if (install.missionState == Mission.EState.InstallationActive
                    && install.template.IsInstallationMission &&
                    install.InstallationEndTurn > 0)
                {
                    total += GetInstallationRewards(install.template.installationId).upkeep;
                }
            }

            return total;
        }

        public List<Mission> GetAgencyActiveInstallations(Agency agency)
        {
            List<Mission> installs = new List<Mission>();
            foreach (var install in agency.missions)
            {
                if (install.missionState == Mission.EState.InstallationActive
                    && install.template.IsInstallationMission &&
                    install.InstallationEndTurn > 0)
                {
                    installs.Add(install);
                }
            }
            return installs;
        }
        /// <summary>
        /// Only crew marked employable are paid, so other astronauts add nothing to the total.
        /// </summary>
        public static int GetAgencyAstronautSalaries(Agency agency)
        {
            int total = 0;
            foreach (CrewMember crewMember in agency.astronauts)
            {
                if (crewMember.isEmployable)
                    total += crewMember.monthlySalary;
            }

            return total;
        }

        /// <summary>
        /// Each building is charged through its blueprint's upkeep for this agency, whether or not
        /// the building has finished.
        /// </summary>
        public int GetAgencyBuildingsUpkeep(Agency agency)
        {
            int total = 0;
            foreach (Building building in agency.buildings)
            {
                int upkeep = GetAgencyBuildingUpkeepCost(agency, building.Blueprint);
                total += upkeep;
            }

            return total;
        }
    }
}
