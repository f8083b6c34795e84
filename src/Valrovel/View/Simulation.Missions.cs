/*
 * Handles per-turn agency bookkeeping and the mission, research and contractor queries built on
 * it, reading the turn, agencies and scenario from universe and the static templates, parts,
 * contractors and tech trees from gamedata. The turn tick expires request-mission offers and
 * advances each crew member: it counts down their state, retires them when due and applies the
 * outcome of their last mission. When a countdown ends, OnAgencyCrewCompleteState decides the crew
 * member's next state, and AgencyKillAstronaut moves crew from the active roster to lostCrew.
 * Scenario victory is the count of satisfied win conditions compared with the number of
 * conditions. Mission timing comes from GetMissionPhaseTurns, which offsets cumulative phase
 * delays from the launch turn, and the current-turn, next-turn and calendar queries all use it.
 */
using Valrovel.Control;
using Valrovel.Model.Modifiers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Valrovel.Data;
using Valrovel.TechTrees.Runtime;
using System.Collections;
using Object = UnityEngine.Object;

namespace Valrovel.View
{
    public partial class Simulation
    {
        /// <summary>
        /// Drops request-mission offers whose lifespan has run out, unless the agency still has an
        /// unfinished mission matching that offer. Expiry is strict: with turnAdded 10 and lifespan
        /// 18, the offer survives through turn 28 and is removed from turn 29 on.
        /// </summary>
        private void TickRequestMissionLists ( Agency agency, List<RequestMissionData> list )
        {
            // Expired offers are gathered first and removed after the loop, because removing from
            // the list inside the foreach would invalidate the enumerator.
            var toRemove = new List<RequestMissionData> ( );

            foreach (var request in list)
            {
                // A negative lifespan is replaced by 18 on the template instance itself, so the
                // default persists for later ticks and for anything else reading that instance.
                if (request.templateInstance.lifespan < 0)
                    request.templateInstance.lifespan = 18;

                if (request.templateInstance.turnAdded + request.templateInstance.lifespan < universe.turn &&
                    !GetAgencyMissionInProgress ( agency, request.templateInstance, request.requestMissionType, request.requestMissionContext ))
                {
                    toRemove.Add ( request );
                    // The matching stats entry is cleared under the id the template instance
                    // derives for this particular request.
                    GameStats.RemoveEntry ( "MissionSelect", request.templateInstance.GetStatsId(request) );
                }
            }

            // Removal uses Matches rather than reference equality, so every list entry that
            // matches an expired request is dropped, duplicates included.
            list.RemoveAll ( r => toRemove.Any ( r2 => r.Matches ( r2 ) ) );
        }

        /// <summary>
        /// Advances one crew member by a turn: counts employment, runs the state countdown, checks
        /// retirement and resolves the crew member's most recent mission. Crew who can no longer be
        /// employed only accumulate post-employment turns.
        /// </summary>
        private void AgencyTickDownCrewMemberStateDuration ( Agency agency, CrewMember crew )
        {
            if(!crew.isEmployable)
            {
                // The early return means non-employable crew skip the countdown, retirement and
                // mission resolution entirely.
                crew.postEmploymentLength++;
                return;
            }
            crew.employmentLength++;

            //Reduce state duration
            if (crew.stateDuration > 0)
            {
                // Completion fires only on the tick that takes the duration from 1 to 0. For
                // example, 2 becomes 1 and then 0 plus the completion call, while a duration
                // already at 0 never fires. The completion can set the state to Available, and the
                // retirement check below then sees that new state in the same tick.
                crew.stateDuration--;
                if (crew.stateDuration == 0)
                {
                    OnAgencyCrewCompleteState ( agency, crew, crew.state );
                }
            }

            //Check for retirement
            if (crew.state == CrewMember.State.Available || crew.state == CrewMember.State.Rehab)
            {
                // Only Available or Rehab crew are retired, so crew whose date passes while
                // training, assigned, on station or on Mars are held until they return to one of
                // those states.
                if(crew.retirementDate.turn <= universe.turn)
                {
                    AgencyRetireCrew ( agency, crew.guid );

					// The notification is recorded for AI and player agencies alike. Only the
					// event log entry below is limited to players.
					agency.notifications.Add(new Notification()
					{
						id = "Notification_Astronaut_Retired",
						type = Notification.EType.AstronautRetired,
						parameters = new string[] { "astronaut", crew.Name},
						turn = universe.turn
					});

					if (!agency.isAI)
                    {
						EventLog.AddOccurred(new GameEventLog.GameEvent(
							agency,
							GameEventLog.GameEvent.EType.Astronaut,
							"CrewRetire_" + crew.guid,
							universe.turn,
							"EventLog_CrewRetire",
							false,
							false,
							new string[] { "crew", crew.Name }
							));
                    }
                }
            }

            //Check to see if crew were assigned to a previous mission
            Mission lastMission = agency.missions.LastOrDefault(x => x.astronauts.Contains(crew));
			// The most recent mission in list order that includes this crew member is resolved
			// only while the crew member is still in Training or Assigned and that mission has
			// completed.
			if (crew.state == CrewMember.State.Training || crew.state == CrewMember.State.Assigned)
            {
                if(lastMission != null && lastMission.IsComplete)
                {
                    if (lastMission.IsSuccess)
                    {
                        // On success the crew member's post-mission state receives the template's
                        // remain-on-station and final-Mars flags along with the vehicle.
                        crew.SetPostMissionState(lastMission.template.crewRemainOnStation, lastMission.vehicle, lastMission.template.IsFinalMarsMission);
                    }
                    else
                    {
                        VehicleUpgrade upgrade = lastMission.vehicle.vehicleUpgrade;
                        // A fatal current task kills the crew unless the vehicle carries an
                        // upgrade with the CrewSurviveMission effect. Any other failure sends the
                        // crew through the non-station post-mission path instead.
                        if(lastMission.currentTask.isFatal && 
                            (upgrade == null || upgrade.effect.type != VehicleUpgrade.Effect.EType.CrewSurviveMission))
                        {
                            // Every astronaut on the failed mission is killed here, not only the
                            // crew member being ticked. Those already removed from the roster are
                            // ignored by AgencyKillAstronaut's lookup.
                            foreach (var astronaut in lastMission.astronauts)
                                AgencyKillAstronaut ( agency, astronaut.guid );
                        }
                        else
                        {
                            // This also applies to every astronaut on the mission, with both
                            // station and final-Mars flags set to false.
                            foreach (var astronaut in lastMission.astronauts)
                                astronaut.SetPostMissionState(false, lastMission.vehicle, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides the state that follows an expired countdown. MarsStay moves to MarsReturn with a
        /// fresh duration, so the full Mars sequence takes two completions before the crew member
        /// is Available. Rehab, Station and MarsReturn go to Available, and any other state is left
        /// unchanged.
        /// </summary>
        public void OnAgencyCrewCompleteState ( Agency agency, CrewMember crew, CrewMember.State state )
        {
            if(state == CrewMember.State.MarsStay)
            {
                crew.state = CrewMember.State.MarsReturn;
                // The return time comes from Data each time, so a new countdown starts that the
                // next ticks decrement.
                crew.stateDuration = Data.GetCrewMarsReturnTime ();
                return;
            }

            if (state == CrewMember.State.Rehab ||
                state == CrewMember.State.Station ||
                state == CrewMember.State.MarsReturn)
            {
                crew.state = CrewMember.State.Available;

				if (!agency.isAI)
				{
					EventLog.AddOccurred(new GameEventLog.GameEvent(
						agency,
						GameEventLog.GameEvent.EType.Astronaut,
						"CrewRehab_" + crew.guid,
						universe.turn,
						"EventLog_CrewRehab",
						false,
						false,
						new string[] { "crew", crew.Name }
						));
				}
			}
        }

        /// <summary>
        /// Looks up the crew member by guid in the active roster only, so an unknown or already
        /// removed guid does nothing.
        /// </summary>
        private void AgencyKillAstronaut (Agency agency, string guid)
        {
            CrewMember crewMember = agency.astronauts.Find(( CrewMember c ) => c.guid == guid);
            if (crewMember == null)
                return;

            crewMember.state = CrewMember.State.Dead;
            // The duration is zeroed so no pending countdown can later trigger a state completion
            // for a dead crew member.
            crewMember.stateDuration = 0;
            agency.astronauts.Remove ( crewMember );
            // The duplicate check keeps lostCrew free of repeated entries even if the same
            // astronaut is killed twice.
            if(!agency.lostCrew.Contains ( crewMember ))
                agency.lostCrew.Add ( crewMember );
        }

        /// <summary>
        /// Marks the universe Finished once any agency is victorious. It does nothing without a
        /// scenario or after the player has chosen to continue.
        /// </summary>
        private void CheckScenarioFinish ( )
        {
            if (universe.scenario == null || 
                universe.state == Universe.EState.Continued)
                return;

            for(int i = 0; i < universe.agencies.Count; i++)
            {
                var agency = universe.agencies [ i ];
                // Victory is sticky: once an agency is victorious, its conditions are not
                // evaluated again.
                if (!agency.victorious)
                    agency.victorious = IsAgencyVictorious ( agency );
                // The loop does not stop at the first winner, so every agency's victorious flag is
                // updated in the same call.
                if (agency.victorious)
                    universe.state = Universe.EState.Finished;
            }
        }

        /// <summary>
        /// Counts how many supported condition kinds hold and requires that count to reach the
        /// total number of win conditions. Each kind is looked up with Find and adds at most one,
        /// so the total is reached only when every listed condition is a distinct one of these five
        /// kinds and all of them hold. For example, with First_Reach_Support and First_Reach_Money
        /// listed and only support met, the count is 1 of 2 and the agency has not won. An empty
        /// list gives 0 &gt;= 0, which is true.
        /// </summary>
        public bool IsAgencyVictorious ( Agency agency )
        {
            List<Data.Scenario.WinCondition> conditions = universe.scenario.winConditions;
            int hasConditionsCount = conditions.Count;

            int hasConditions = 0;

            //First Checks
            var comebackSupportCondition = conditions.Find ( s => s.condition == Data.Scenario.WinCondition.Condition.Comeback_Highest_Support);
            if (comebackSupportCondition != null && AgencyWinConditionHighestSupport ( agency, comebackSupportCondition ))
                hasConditions++;

            var comebackMoneyCondition = conditions.Find ( s => s.condition == Data.Scenario.WinCondition.Condition.Comeback_Highest_Money );
            if (comebackMoneyCondition != null && AgencyWinConditionHighestMoney ( agency, comebackMoneyCondition ))
                hasConditions++;

            var firstSupportCondition = conditions.Find ( s => s.condition == Data.Scenario.WinCondition.Condition.First_Reach_Support );
            if (firstSupportCondition != null && AgencyWinConditionFirstSupport ( agency, firstSupportCondition ))
                hasConditions++;

            var firstMoneyCondition = conditions.Find ( s => s.condition == Data.Scenario.WinCondition.Condition.First_Reach_Money );
            if (firstMoneyCondition != null && AgencyWinConditionFirstMoney ( agency, firstMoneyCondition ))
                hasConditions++;

            // Only the first First_Reach_Milestone entry's targets are used. A null or empty
            // target list never counts as met.
            var firstMilestoneCondition = AgencyWinConditionFirstMilestones ( );
            if (firstMilestoneCondition != null && firstMilestoneCondition.Length > 0 && HasAgencyCompletedMilestones ( agency, firstMilestoneCondition ))
                hasConditions++;

            return hasConditions >= hasConditionsCount;
        }

        /// <summary>
        /// AI agencies can never satisfy this. OrderByDescending is a stable sort, so on tied
        /// support the agency listed earlier in universe.agencies is the one compared, by type,
        /// with this agency.
        /// </summary>
        public bool AgencyWinConditionHighestSupport ( Agency agency, Data.Scenario.WinCondition condition )
        {
            if (agency.isAI)
                return false;

            return universe.agencies.OrderByDescending(s => s.support).First().type == agency.type;
        }

        /// <summary>
        /// Uses the same rule as the support condition but ranks by funds. AI agencies always fail.
        /// </summary>
        public bool AgencyWinConditionHighestMoney ( Agency agency, Data.Scenario.WinCondition condition )
        {
            if (agency.isAI)
                return false;

            return universe.agencies.OrderByDescending ( s => s.funds ).First().type == agency.type;
        }

        /// <summary>
        /// True whenever the agency's current support is at least the requirement; for example,
        /// support 60 against a requirement of 50 passes. A condition of any other kind is logged
        /// as an error and fails.
        /// </summary>
        public bool AgencyWinConditionFirstSupport(Agency agency, Data.Scenario.WinCondition condition)
        {
            if(condition.condition == Data.Scenario.WinCondition.Condition.First_Reach_Support)
            {
                if (agency.support >= condition.requirement)
                    return true;
                return false;
            }

            Debug.LogError ( "First Support win condition received an invalid condition: " + condition.condition.ToString() );
            return false;
        }

        /// <summary>
        /// Applies the same threshold rule to funds, so funds equal to the requirement pass.
        /// </summary>
        public bool AgencyWinConditionFirstMoney ( Agency agency, Data.Scenario.WinCondition condition )
        {
            if (condition.condition == Data.Scenario.WinCondition.Condition.First_Reach_Money)
            {
                if (agency.funds >= condition.requirement)
                    return true;
                return false;
            }

            Debug.LogError ( "First Money win condition received an invalid condition: " + condition.condition.ToString ( ) );
            return false;
        }

        /// <summary>
        /// Returns the target milestones of the first milestone win condition, or null when the
        /// scenario has none.
        /// </summary>
        public string[] AgencyWinConditionFirstMilestones()
        {
            for(int i = 0; i < universe.scenario.winConditions.Count; i++)
            {
                if(universe.scenario.winConditions[i].condition == Data.Scenario.WinCondition.Condition.First_Reach_Milestone)
                {
                    return universe.scenario.winConditions[i].targetMilestones;
                }
            }

            return null;
        }

        /// <summary>
        /// Earth is always unlocked. Any other body unlocks once the agency has completed the
        /// primary milestone of any template on that body, so a body with no templates stays
        /// locked.
        /// </summary>
        public bool HasAgencyUnlockedRequestMissions ( Agency agency, PlanetaryBody body )
        {
            if (body == PlanetaryBody.Earth)
                return true;

            for ( int i = 0; i < gamedata.missionTemplates.Length; i++ )
            {
                if( gamedata.missionTemplates[i].planetaryBody == body)
                {
                    MissionTemplate template = gamedata.missionTemplates [ i ];
                    if (agency.HasCompletedMilestone ( template.primaryMilestone ))
                        return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Lists incomplete, launched missions that have an event this turn: either the launch turn
		/// itself or one of the phase turns counted from it. For example, a launch on turn 5 with
		/// phase delays 2 and 3 has events on turns 5, 7 and 10. With requiresAttentionOnly set,
		/// only missions flagged RequiresAttention are kept.
		/// </summary>
		public Mission[] GetAgencyCurrentTurnMissions ( Agency agency, bool requiresAttentionOnly = false )
		{
			List<Mission> currentMissions = new List<Mission> ( );

			//Get this turns missions
			foreach (Mission mission in agency.missions)
			{
				//Already complete
				if (mission.IsComplete)
					continue;

				//Not launched
				if (mission.initialScheduleTurn < 0 || mission.launchTurn < 0)
					continue;

				int initialLaunchTurn = mission.launchTurn;
				int[] phaseTurns = GetMissionPhaseTurns ( mission, initialLaunchTurn ).ToArray ( );
				if (universe.turn == initialLaunchTurn || phaseTurns.Contains ( universe.turn ))
				{
					if (mission.RequiresAttention || !requiresAttentionOnly)
					{
						//Mission is found!
						currentMissions.Add ( mission );
					}
				}
			}
			return currentMissions.ToArray ( );
		}

        /// <summary>
        /// Returns the next turn on which the mission has an event, or -1. The guid lookup in the
        /// agency's list only checks that the mission exists, is scheduled and is incomplete.
        /// Timing then uses the passed mission's launch turn and template.
        /// </summary>
        public int GetAgencyNextMissionTurn(Agency agency, Mission mission)
        {
            var agencyMission = agency.missions.Find(x => x.guid == mission.guid);
            if (agencyMission == null || !agencyMission.isScheduled || agencyMission.IsComplete)
                return -1;

            // On or before launch the answer is the launch turn. After it, the first phase turn
            // not yet passed is returned. With launch 5 and phases on 7 and 10, turn 8 gives 10
            // and turn 11 gives -1.
            if (universe.turn <= mission.launchTurn)
                return mission.launchTurn;

            var missionTurns = GetMissionPhaseTurns(mission.template, mission.launchTurn);
            foreach(int turn in missionTurns)
            {
                if (universe.turn > turn)
                    continue;
                return turn;
            }

            return -1;
        }

        /// <summary>
        /// Templates are compared by reference. With ignoreFailed true, only a successful
        /// completion counts; with it false, any completed mission does.
        /// </summary>
        public bool GetAgencyMissionCompleted(Agency agency, MissionTemplate template, bool ignoreFailed = true)
		{
			for (int i = 0; i < agency.missions.Count; i++)
			{
				Mission mission = agency.missions[i];
				if (mission.template == template && mission.IsComplete)
				{
					if (ignoreFailed && !mission.IsSuccess)
						continue;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Finds an incomplete mission matching the request type, the request context and the
		/// template instance under IsTemplateMatch. Unlike the out overload, this one does not
		/// require the mission to be scheduled.
		/// </summary>
		public bool GetAgencyMissionInProgress (Agency agency, MissionTemplateInstance templateInstance, MissionTemplate.RequestMissionType requestMissionType = null, MissionTemplate.RequestMissionContext requestMissionContext = null )
		{
			for (int i = 0; i < agency.missions.Count; i++)
			{
				Mission mission = agency.missions [ i ];

                if (!MissionTemplate.RequestMissionType.Match(requestMissionType, mission.requestMissionType))
                    continue;
                if (!MissionTemplate.RequestMissionContext.Match (requestMissionContext, mission.requestMissionContext))
                    continue;
                if (!IsTemplateMatch ( mission.templateInstance, templateInstance ))
                    continue;
                if (mission.IsComplete)
                    continue;
                
                return true;
			}
            return false;
		}

        public bool GetAgencyMissionInProgress ( Agency agency, MissionTemplateInstance templateInstance, out Mission.EState state, MissionTemplate.RequestMissionType requestMissionType = null, MissionTemplate.RequestMissionContext requestMissionContext = null )
        {
            // Successful is only the value reported when nothing matches, so it carries meaning
            // only when the method returns true.
            state = Mission.EState.Successful;

            for ( int i = 0; i < agency.missions.Count; i++ )
            {
                // Only scheduled missions are considered here, and the reported state is that of
                // the first match in list order.
                if (!agency.missions [ i ].isScheduled)
                    continue;

                Mission mission = agency.missions [ i ];

                if (!MissionTemplate.RequestMissionType.Match ( requestMissionType, mission.requestMissionType ))
                    continue;
                if (!MissionTemplate.RequestMissionContext.Match ( requestMissionContext, mission.requestMissionContext ))
                    continue;
                if (!IsTemplateMatch ( mission.templateInstance, templateInstance ))
                    continue;
                if (mission.IsComplete)
                    continue;

                state = mission.missionState;
                return true;
            }
            return false;
        }

		/// <summary>
		/// Requires the given template to be a final Mars template. It then reports any scheduled,
		/// incomplete final Mars mission, which need not use this same template.
		/// </summary>
		public bool GetAgencyFinalMarsMissionInProgress ( Agency agency, MissionTemplate template )
		{
            if (!template.IsFinalMarsMission)
                return false;

			for (int i = 0; i < agency.missions.Count; i++)
			{
				if (!agency.missions[i].isScheduled)
					continue;

				Mission mission = agency.missions [ i ];

                if (!mission.template.IsFinalMarsMission)
                    continue;
                if (mission.IsComplete)
                    continue;
                
                return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the first scheduled, incomplete final Mars mission in list order, or null with
		/// false.
		/// </summary>
		public bool GetAgencyFinalMarsMissionInProgress ( Agency agency, out Mission mission )
		{
            mission = null;

            for (int i = 0; i < agency.missions.Count; i++)
			{
				if (!agency.missions[i].isScheduled)
					continue;

				Mission foundMission = agency.missions [ i ];

                if (!foundMission.template.IsFinalMarsMission)
                    continue;
                if (foundMission.IsComplete)
                    continue;

                mission = foundMission;
                return true;
			}
			return false;
		}

        /// <summary>
        /// Picks the first final Mars mission that is neither a request mission nor aborted or
        /// failed. Scheduling and completion are not checked, so a completed successful mission
        /// also qualifies.
        /// </summary>
        public bool GetAgencyFinalMarsActiveMission ( Agency agency, out Mission activeMission)
        {
            activeMission = null;
			int missionCount = agency.missions.Count;
			for (int i = 0; i < missionCount; i++)
            {
				Mission mission = agency.missions [ i ];
				if (!mission.template.IsFinalMarsMission)
					continue;
				if (mission.IsRequestMission)
					continue;
				if (mission.missionState == Mission.EState.Aborted || mission.missionState == Mission.EState.Failed)
					continue;

				activeMission = mission;
                return true;
			}

            return false;
        }

		/// <summary>
		/// Any completed final Mars mission counts, whether or not it succeeded.
		/// </summary>
		public bool GetAgencyFinalMarsMissionCompleted(Agency agency)
        {
			int missionCount = agency.missions.Count;
			for (int i = 0; i < missionCount; i++)
            {
				Mission mission = agency.missions [ i ];
				if (!mission.template.IsFinalMarsMission)
					continue;
				if (!mission.IsComplete)
					continue;

				return true;
			}

            return false;
        }

		/// <summary>
		/// Unlike the other in-progress overloads, this one also counts final Mars missions that
		/// are not yet scheduled.
		/// </summary>
		public bool GetAgencyFinalMarsMissionInProgress ( Agency agency)
		{
			for (int i = 0; i < agency.missions.Count; i++)
			{
				Mission mission = agency.missions [ i ];

				if (!mission.template.IsFinalMarsMission)
					continue;
				if (mission.IsComplete)
					continue;

				return true;
			}
			return false;
		}

        /// <summary>
        /// Two template instances match when they share the template id, the request flag, the
        /// joint flag and the joint partner. The null-conditional reads make two instances without
        /// joint data compare equal on the partner.
        /// </summary>
        public bool IsTemplateMatch(MissionTemplateInstance templateInstance, MissionTemplateInstance otherInstance)
        {
            if (templateInstance.template.id != otherInstance.template.id)
                return false;
            if (templateInstance.isRequestMission != otherInstance.isRequestMission)
                return false;
            if (templateInstance.isJointMission != otherInstance.isJointMission)
                return false;
            if (templateInstance.jointMission?.friendlyAgency != otherInstance.jointMission?.friendlyAgency)
                return false;

            return true;
        }

		/// <summary>
		/// The results are filtered lazily from gamedata, so research is re-checked on every
		/// enumeration.
		/// </summary>
		public IEnumerable<VehiclePart> GetAgencyResearchedParts(Agency agency)
        {
            return gamedata.vehicleParts.Where(m => HasAgencyResearchedPart(agency, m));
        }

        public IEnumerable<VehiclePart> GetAgencyResearchedParts(Agency agency, VehiclePart.Type type)
        {
            return gamedata.vehicleParts.Where(m => m.type == type && HasAgencyResearchedPart(agency, m));
        }

		/// <summary>
		/// Filters only on part type and agency restriction, with no research check. An empty
		/// dependency list or one containing None means the part is open to every agency.
		/// </summary>
		public IEnumerable<VehiclePart> GetAgencyParts(Agency agency, VehiclePart.Type type)
		{
            return gamedata.vehicleParts.Where(p => p.type == type && (p.agencyTypeDependencies.Count == 0 || p.agencyTypeDependencies.Contains(Agency.Type.None) || p.agencyTypeDependencies.Contains(agency.type)));
		}

        /// <summary>
        /// Returns the supplementaries with a proper dependency
        /// </summary>
        public List<VehiclePart> GetBoosterSupplementaries(VehiclePart booster)
        {
            // A null booster, or one with no valid supplementaries, yields an empty list. Results
            // follow gamedata order, not the order of validSupplementaries.
            List<VehiclePart> supplementaries = new List<VehiclePart>();

            if (booster != null &&
                booster.validSupplementaries.Length > 0)
                supplementaries.AddRange(gamedata.vehicleParts.Where(p => booster.validSupplementaries.Contains(p.id)));

            return supplementaries;
        }

        /// <summary>
        /// A vehicle counts as researched only if every part passes HasAgencyResearchedPart, so a
        /// vehicle with no parts is always researched.
        /// </summary>
        public bool HasAgencyResearchedVehicle ( Agency agency, Vehicle vehicle )
        {
            foreach (var part in vehicle.GetParts())
            {
                if (!HasAgencyResearchedPart(agency, part))
                    return false;
            }
            return true;
        }

        public bool HasAgencyResearchedPart(Agency agency, VehiclePart part)
        {
            // A part restricted to other agency types is unavailable regardless of research.
            if (part.agencyTypeDependencies.Count > 0 && !part.agencyTypeDependencies.Contains(Agency.Type.None) && !part.agencyTypeDependencies.Contains(agency.type))
                return false;

            // The part's own id serves as its research id.
            return HasAgencyCompletedResearch ( agency, part.id );
        }

		/// <summary>
		/// Needs every listed research to be completed. A null or empty array, or one holding only
		/// null or empty ids, imposes no requirement and returns true.
		/// </summary>
		public bool HasAgencyCompletedResearch(Agency agency, params string[] researchDependencies)
		{
			if (researchDependencies == null || researchDependencies.Length == 0)
				return true;
			if(!researchDependencies.Any(researchDependency => !String.IsNullOrEmpty( researchDependency)))
				return true;
            if (!researchDependencies.All(researchDependency => agency.HasCompletedResearch(researchDependency)))
                return false;
            return true;
        }

        /// <summary>
        /// Uses the same empty-input shortcuts as HasAgencyCompletedResearch, but any single
        /// completed research is enough.
        /// </summary>
        public bool HasAgencyCompletedAnyResearch(Agency agency, params string[] researchDependencies)
        {
            if (researchDependencies == null || researchDependencies.Length == 0)
                return true;
            if (!researchDependencies.Any(researchDependency => !String.IsNullOrEmpty(researchDependency)))
                return true;
            if (researchDependencies.Any(researchDependency => agency.HasCompletedResearch(researchDependency)))
                return true;
            return false;
        }

		/// <summary>
		/// True when at least one training type would be valid for the mission, using the same
		/// tests as IsAgencyMissionTrainingValid evaluated for the mission's own agency. A null
		/// mission or agency returns false, and the rewards are computed once and shared by all the
		/// tests.
		/// </summary>
		public bool IsMissionTrainingAvailable (Mission mission)
        {
            if (mission?.agency == null)
                return false;

            UnifiedMissionRewards totalRewards = mission.GetTotalMissionRewards(mission.agency, this);

            if (GetAgencyHasBuildingEffect(mission.agency, Effect.Type.Unlock_Training_LaunchReliability) && mission.vehicle != null ||
                GetAgencyHasBuildingEffect(mission.agency, Effect.Type.Unlock_Training_PayloadReliability) && mission.Payload != null ||
                GetAgencyHasBuildingEffect(mission.agency, Effect.Type.Unlock_Training_Science) && totalRewards.Science > 0 ||
                GetAgencyHasBuildingEffect(mission.agency, Effect.Type.Unlock_Training_Support) && totalRewards.Support > 0)
                return true;

            if(mission.vehicle?.ConstructionTrait != null)
            {
                // Funds and diplomacy training come from the vehicle's construction trait rather
                // than a building. Diplomacy also needs a joint mission that pays diplomacy.
                if (mission.vehicle.ConstructionTrait.HasEffect(Model.ConstructionTraits.ConstructionTraitEffect.EType.MissionTrainingFunds) && totalRewards.Funds > 0)
                    return true;
                if (mission.vehicle.ConstructionTrait.HasEffect(Model.ConstructionTraits.ConstructionTraitEffect.EType.MissionTrainingDiplomacy) && totalRewards.Diplomacy > 0 && mission.IsJointMission)
                    return true;
            }

            return false;
        }

		/// <summary>
		/// Checks a single training choice. Building-unlocked types need the building effect and
		/// something to train on, trait-unlocked types need the vehicle trait and a positive
		/// reward, and any type not listed is accepted.
		/// </summary>
		public bool IsAgencyMissionTrainingValid (Agency agency, Mission mission, MissionTraining missionTraining)
        {
            UnifiedMissionRewards totalRewards = mission.GetTotalMissionRewards(agency, this);

            var type = missionTraining.type;
            switch (type)
            {
                case MissionTraining.EType.Science:
                    return GetAgencyHasBuildingEffect(agency, Effect.Type.Unlock_Training_Science) && totalRewards.Science > 0;
                case MissionTraining.EType.Support:
                    return GetAgencyHasBuildingEffect(agency, Effect.Type.Unlock_Training_Support) && totalRewards.Support > 0;
                case MissionTraining.EType.Funds:
                    return totalRewards.Funds > 0 && mission.vehicle?.ConstructionTrait != null && mission.vehicle.ConstructionTrait.HasEffect(Model.ConstructionTraits.ConstructionTraitEffect.EType.MissionTrainingFunds);
                case MissionTraining.EType.Diplomacy:
                    return mission.IsJointMission && totalRewards.Diplomacy > 0 && mission.vehicle?.ConstructionTrait != null && mission.vehicle.ConstructionTrait.HasEffect(Model.ConstructionTraits.ConstructionTraitEffect.EType.MissionTrainingDiplomacy);
                case MissionTraining.EType.LaunchReliability:
                    return GetAgencyHasBuildingEffect(agency, Effect.Type.Unlock_Training_LaunchReliability) && mission.vehicle != null;
                case MissionTraining.EType.PayloadReliability:
                    return GetAgencyHasBuildingEffect(agency, Effect.Type.Unlock_Training_PayloadReliability) && mission.Payload != null;
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Uses the first tech tree containing the node. A node that belongs to no tree can never
        /// be researched.
        /// </summary>
        public bool GetAgencyCanResearch ( Agency agency, TechNodeData node )
        {
            TechTreeData tree = null;
            foreach (var t in gamedata.techTrees)
            {
                if (t.Contains ( node ))
                {
                    tree = t;
                    break;
                }
            }

            return tree != null && tree.IsNodeUnlockable ( agency, this, node );
        }

		/// <summary>
		/// The remaining cost is the cost minus progress, floored at zero: cost 100 with progress
		/// 30 leaves 70, and progress 120 leaves 0. A missing progress entry is logged and the full
		/// cost returned, while null inputs return 0.
		/// </summary>
		public int GetAgencyResearchScienceRemaining(Agency agency, Data.Research research)
        {
            if (agency == null || research == null)
                return 0;

            int cost = research.GetCost(agency, this, true);

            if(agency.researchProgress.TryGetValue(research.id, out int progress))
            {
                return Mathf.Max(cost - progress, 0);
            }

            Debug.LogErrorFormat("Research progress '{0}' not found for '{1}'", research.id, agency.type);
            return Mathf.Max(cost, 0);
        }

        /// <summary>
        /// The iterator is lazy and yields agencies in universe order each time it is enumerated.
        /// </summary>
        public IEnumerable<Agency> GetAgenciesCompletedMilestone ( string milestoneID )
        {
            for(int i = 0; i < universe.agencies.Count; i++)
            {
                if (universe.agencies [ i ].HasCompletedMilestone ( milestoneID ))
                    yield return universe.agencies [ i ];
            }
        }

        public Contractor GetAgencyContractor ( Agency agency, string id, Vehicle vehicle, Data.Payload payload )
        {
            List<Contractor> availableContractors = GetAgencyPrivateContractors(agency, vehicle, payload);
            // The id is matched case-insensitively among the private contractors. If it is not
            // found, the agency's state contractor is used, which is null when gamedata defines
            // none.
            return availableContractors.Find(x => string.Equals(x.id, id, StringComparison.OrdinalIgnoreCase)) ?? GetAgencyStateContractor(agency);
        }

        public Contractor GetAgencyStateContractor(Agency agency )
        {
            return Array.Find(gamedata.contractors, (Contractor c) => c.agency == agency.type && c.isState);
        }

        public List<Contractor> GetAgencyAlliedContractors(Agency agency, Agency other)
        {
            // Selects the other agency's non-state contractors. The method applies no diplomacy
            // check itself.
            return gamedata.contractors.Where(contractor => contractor.agency == other.type && !contractor.isState).ToList();
        }

        /// <summary>
        /// Collects the non-state contractors the agency may hire. It includes its own, neutral
        /// ones once research "Mechanic_Contractors_Era" is done, ones unlocked by the
        /// MoreContractors trait, and those of other agencies present in the universe. Foreign
        /// contractors also require Allied diplomacy unless the vehicle's or payload's construction
        /// trait grants AllContractors, with the vehicle checked first.
        /// </summary>
        public List <Contractor> GetAgencyPrivateContractors ( Agency agency, Vehicle vehicle, Data.Payload payload )
        {
            // Without the trait, the enum value 0 is passed to IsTraitUnlocked instead of
            // MoreContractors.
            AgencyTrait.EAgencyTrait traitUnlocked = agency.HasTrait(AgencyTrait.EAgencyTrait.MoreContractors) ? AgencyTrait.EAgencyTrait.MoreContractors : 0;

            bool allContractors = false;
            if(vehicle?.ConstructionTrait != null && vehicle.ConstructionTrait.HasEffect(Model.ConstructionTraits.ConstructionTraitEffect.EType.AllContractors))
            {
                allContractors = true;
            }
            else if(payload?.ConstructionTrait != null && payload.ConstructionTrait.HasEffect(Model.ConstructionTraits.ConstructionTraitEffect.EType.AllContractors))
            {
                allContractors = true;
            }

            List<Contractor> availableContractors = new List<Contractor> ( );
            foreach (var contractor in gamedata.contractors)
            {
                if(contractor.agency == agency.type || 
                    ((contractor.agency == Agency.Type.None && !contractor.isUnlockedByTrait && agency.HasCompletedResearch("Mechanic_Contractors_Era")) || contractor.IsTraitUnlocked(traitUnlocked)))
                {
                    // State contractors are skipped even when they belong to the agency itself or
                    // are unlocked by the trait.
                    if (contractor.isState)
                        continue;

                    availableContractors.Add(contractor);
                    continue;
                }
                else if(contractor.agency != agency.type && contractor.agency != Agency.Type.None && !contractor.isState && 
                    !universe.agencies.All(a => a.type != contractor.agency))
                {
                    if(!allContractors)
                    {
                        Data.Diplomacy diplo = GetDiplomacy(agency.type, contractor.agency);

                        if (diplo.status != Data.Diplomacy.Status.Allied)
                            continue;
                    }
                    availableContractors.Add(contractor);
                }
            }
            return availableContractors;
        }

		/// <summary>
		/// Same calculation as the overload below, with the modifier breakdown discarded.
		/// </summary>
		public int GetAgencyContractorEffectValue ( Agency agency, Contractor.Effect effect, params Model.ConstructionTraits.ConstructionTrait [ ] traits )
		{
			List<ValueModifier> modifiers;
			return GetAgencyContractorEffectValue ( agency, effect, out modifiers, traits );
		}

		/// <summary>
		/// Returns the base effect value plus the sum of its modifiers. Each modifier is a
		/// percentage of the base value, not of a running total, so modifiers do not compound.
		/// </summary>
		public int GetAgencyContractorEffectValue ( Agency agency, Contractor.Effect effect, out List<ValueModifier> modifiers, params Model.ConstructionTraits.ConstructionTrait [ ] traits )
		{
            modifiers = new List<ValueModifier>();
			int val = effect.value;

			bool effectIsNegative = effect.IsEffectNegative ( );

            //Favorite Contractor
            if (!effectIsNegative)
            {
                // The building boost applies only to effects that are not negative. A base of 10
                // with strength 20 adds 10 × 0.2 = 2.
                var favoriteMod = GetAgencyBuildingEffectStrength(agency, Effect.Type.Contractor_Effect_Boost, false);
				// Casting to float before dividing keeps 20/100 at 0.2 rather than integer 0.
				modifiers.Add(new ValueModifier(EModifierSource.BuildingEffect, effect.value * ((float)favoriteMod / 100), null, EPolarity.Positive));
            }

			//Construction Traits
			foreach (var trait in traits)
			{
				// Null trait slots are skipped, so callers can pass the vehicle and payload traits
				// without checking them.
				if (trait == null)
					continue;

				Model.ConstructionTraits.ConstructionTraitEffect ctEffect = null;

				// A trait with both the positive and the negative contractor effect contributes
				// two modifiers, each a percentage of the base value with the trait's own
				// polarity.
				if(trait.HasEffect(Model.ConstructionTraits.ConstructionTraitEffect.EType.ContractorEffects, out ctEffect))
                {
					modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait, effect.value * (ctEffect.Value / 100f), null, ctEffect.ModifierPolarity));
                }
				if (trait.HasEffect(Model.ConstructionTraits.ConstructionTraitEffect.EType.ContractorEffectsNeg, out ctEffect))
				{
					modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait, effect.value * (ctEffect.Value / 100f), null, ctEffect.ModifierPolarity));
				}
			}
            
            return val + GetModifiersSum(modifiers);
		}

		/// <summary>
		/// Maps each turn to a mission, with no filter on scheduling or completion. When two
		/// missions share a turn, the later one in agency.missions overwrites the earlier, so each
		/// turn shows only one mission.
		/// </summary>
		public Dictionary<int, Mission> GetAgencyLaunchCalendar ( Agency agency, bool followups = true )
		{
			Dictionary<int, Mission> s = new Dictionary<int, Mission> ( );

			foreach (var mission in agency.missions)
			{
				s [ mission.launchTurn ] = mission;
				if (followups)
				{
					foreach (var turn in GetMissionPhaseTurns ( mission, mission.launchTurn ))
					{
                        s[turn] = mission;
					}
				}

			}

			return s;
		}

		public IEnumerable<int> GetMissionPhaseTurns ( Mission mission, int initialTurn = 0 )
		{
			return GetMissionPhaseTurns ( mission.template, initialTurn );
        }

        /// <summary>
        /// Phase turns accumulate: delays 2, 3 and 0 from initial turn 5 give 7, 10 and 10. A zero
        /// delay therefore repeats the previous turn, and the sequence is recomputed lazily on each
        /// enumeration.
        /// </summary>
        public IEnumerable<int> GetMissionPhaseTurns(MissionTemplate missionTemplate, int initialTurn = 0)
        {
            int turnDelay = 0;
            foreach (var phase in missionTemplate.phases)
            {
                turnDelay += phase.turnDelay;
                yield return initialTurn + turnDelay;
            }
        }

        public int GetMissionDuration(Mission mission)
        {
            return GetMissionDuration ( mission.template );
        }

        /// <summary>
        /// The duration counts the launch turn plus all phase delays, so delays 2 and 3 give 1 + 5
        /// = 6 turns.
        /// </summary>
        public int GetMissionDuration(MissionTemplate missionTemplate)
        {
            int turns = 1;
            foreach (var phase in missionTemplate.phases)
            {
                turns += phase.turnDelay;
            }
            return turns;
        }

		public bool AgencyMeetMissionResearchRequirements(Agency agency, MissionTemplate missionTemplate)
        {
			// The default payload depends on the agency's current Mars readiness, so the payload
			// research required can change as readiness changes.
			Data.Payload payload = missionTemplate.GetDefaultPayload(agency, agency.marsReadinessCurrent, null);
			if (payload != null)
			{
                // With a default payload, both the template's own research and the payload's
                // research must be completed.
                return HasAgencyCompletedResearch(agency, missionTemplate.id) && HasAgencyCompletedResearch(agency, payload.ResearchId);
            }
            return HasAgencyCompletedResearch(agency, missionTemplate.id);
        }
	}
}
