/*
 * Awards achievements by listening for game events and testing each event against fixed
 * conditions. Initialise stores the controller and subscribes the handlers to client-stream
 * network messages and to static simulation, mission-gameplay and tutorial events. Handlers
 * inspect the agency, mission, building or research involved and call AwardAchievement for each
 * condition met. AwardAchievement is the single gate: it checks the "achievementsCompleted" set in
 * PlayerStats so each achievement is granted once, forwards to AchievementManager, raises
 * onAchievementAwarded, and grants Elite_Expert once every other achievement is held. Helper
 * predicates such as HasCompletedMissions, Neighbourly and TourOfDuty scan an agency's mission
 * history for the multi-mission achievements.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Valrovel.Data;
using Ixrevio.Multiplatform;
using Valrovel.Tutorial.Objectives;
using Valrovel.Model.AstronautTraits;

namespace Valrovel.View
{
	public class ValrovelAchievements : MonoBehaviour
	{
		public delegate void OnAchievementAwarded(EAchievement achievement);

		/// <summary>
		/// Raised only for a newly recorded award, after it has been added to PlayerStats; static,
		/// so listeners need no instance.
		/// </summary>
		public static event OnAchievementAwarded onAchievementAwarded;

		private Controller controller;

		/// <summary>
		/// Reads through controller, so it can only be used after Initialise has set controller.
		/// </summary>
		private Simulation simulation { get { return controller.simulation; } }

		/// <summary>
		/// Must run before any event arrives, because the handlers read simulation through
		/// controller. Network messages come through the controller's client stream, while the
		/// simulation, mission-gameplay and tutorial events are static.
		/// </summary>
		public void Initialise(Controller controller)
		{
			this.controller = controller;

			this.controller.clientStream.Listen<NetMessages.MissionFinish>(OnMissionFinish);
			this.controller.clientStream.Listen<NetMessages.MissionSucceedLaunch>(OnMissionSucceedLaunch);
			this.controller.clientStream.Listen<NetMessages.MissionFailLaunch>(OnMissionFailLaunch);
			this.controller.clientStream.Listen<NetMessages.CrewHire>(OnCrewHire);
			this.controller.clientStream.Listen<NetMessages.BuildingCreate>(OnBuildingCreate);
			this.controller.clientStream.Listen<NetMessages.BlockerRemove>(OnBlockerRemove);
			this.controller.clientStream.Listen<NetMessages.DiplomacyModify>(OnDiplomacyModify);

			Simulation.onResearchComplete += OnResearchComplete;
			Simulation.onBuildingComplete += OnBuildingComplete;
			Simulation.onVehiclePartLevelIncrease += OnVehiclePartLevelIncrease;

			MissionGameplaySimulation.onTaskEnded += OnMissionTaskEnded;

			TutorialObjectiveCollection.OnObjectivesCompleted += OnTutorialObjectivesCompleted;
		}

		/// <summary>
		/// Clears both the platform achievements and the PlayerStats store from which this class
		/// reads its completed sets.
		/// </summary>
		public static void Reset()
		{
			AchievementManager.ResetAchievements();

			PlayerStats.Reset();
		}

		private void OnMissionFinish(NetMessages.MissionFinish missionFinish)
		{
			Agency agency = missionFinish.agency;
			Mission mission = agency.missions.Find(x => x.guid == missionFinish.missionGuid);
			// A mission not found by guid, or a finish that is not a success, awards nothing.
			if(mission == null || !missionFinish.success)
			{
				return;
			}

			Vehicle vehicle = mission.vehicle;
			Data.Payload payload = mission.Payload;

			int payloadReliability = this.simulation.GetAgencyPayloadReliability(agency, mission, null);
			// The bounds of 50 and 99 cannot both hold, so at most one of the two payload
			// reliability achievements is granted, and only when a payload exists.
			if(payload != null && payloadReliability <= 50)
			{
				this.AwardAchievement(EAchievement.Unavoidable_Setback);
			}
			if(payload != null && payloadReliability >= 99)
			{
				this.AwardAchievement(EAchievement.Trustworthy);
			}

			// Matched on the template id string; ids not listed here get no award from this
			// switch.
			switch(mission.template.id)
			{
				case "milestone_artificial_satellite":
					this.AwardAchievement(EAchievement.First_Satellite);

					// Compares the current turn with the turn of a calendar month, so finishing in
					// that month or earlier qualifies. For example, turn 40 against a limit of
					// turn 42 passes.
					if(this.simulation.universe.turn <= this.simulation.gamedata.GetTurn(1957, Month.October))
					{
						this.AwardAchievement(EAchievement.When_in_Rome);
					}
					break;

				case "milestone_animal_in_space":
					this.AwardAchievement(EAchievement.Its_a_Dogs_Life);
					break;
				
				case "milestone_human_in_space":
					this.AwardAchievement(EAchievement.Out_of_This_World);

					if(this.simulation.universe.turn <= this.simulation.gamedata.GetTurn(1961, Month.April))
					{
						this.AwardAchievement(EAchievement.Race_to_the_Stars);
					}
					break;

				case "milestone_human_moon":
					this.AwardAchievement(EAchievement.To_the_Moon);

					if(this.simulation.universe.turn <= this.simulation.gamedata.GetTurn(1969, Month.July))
					{
						this.AwardAchievement(EAchievement.Race_to_the_Moon);
					}

					// Needs rank 1 from MissionProgress.GetAgencyRank and a mission that is not a
					// request mission.
					if(MissionProgress.GetAgencyRank(agency, mission) == 1 && !mission.IsRequestMission)
					{
						this.AwardAchievement(EAchievement.One_Giant_Leap);
					}
					break;

				case "milestone_multicrew_eva":
					this.AwardAchievement(EAchievement.True_Spaceman);
					break;

				case "milestone_flyby_pluto":
					this.AwardAchievement(EAchievement.Grand_Tour_Initiate);
					break;

				case "milestone_space_telescope":
					this.AwardAchievement(EAchievement.Eyes_in_the_Starry_Sky);
					break;

				case "milestone_the_grand_tour":
					this.AwardAchievement(EAchievement.Grand_Tour);
					break;

				case "milestone_martian_prep_uncrewed_rover":
					this.AwardAchievement(EAchievement.Red_Planet);
					break;

				case "milestone_mars_final_mission":
					this.AwardAchievement(EAchievement.To_the_Mars);

					if(mission.IsJointMission)
					{
						this.AwardAchievement(EAchievement.United_Mars);
					}

					if(MissionProgress.GetAgencyRank(agency, mission) == 1 && !mission.IsRequestMission)
					{
						this.AwardAchievement(EAchievement.Ahead_of_the_Game);

						// The two difficulty checks are independent, so one finish can grant both
						// levels.
						if(MinDifficulty(agency, EDifficulty.Hard))
						{
							this.AwardAchievement(EAchievement.Insanity_Level_3);
						}

						if(MinDifficulty(agency, EDifficulty.VeryHard))
						{
							this.AwardAchievement(EAchievement.Insanity_Level_4);
						}

						// HasCompletedWithAllAgencies records this agency type before testing, so
						// the current finish counts toward the set.
						if(HasCompletedWithAllAgencies(agency))
						{
							this.AwardAchievement(EAchievement.Ready_for_Any_Challenge);
						}
					}
					break;
			}

			// Groups the template destination. Bodies not listed, such as the Moon or None, fall
			// to default with no award.
			switch(mission.template.planetaryBody)
			{
				case PlanetaryBody.Jupiter:
				case PlanetaryBody.Saturn:
				case PlanetaryBody.Uranus:
				case PlanetaryBody.Neptune:
					this.AwardAchievement(EAchievement.Outer_Travel);
					break;

				case PlanetaryBody.Mercury:
				case PlanetaryBody.Venus:
				case PlanetaryBody.Mars:
					this.AwardAchievement(EAchievement.Neighborhood_Travel);
					break;

				default:
					break;
			}

			// Publicised missions need at least one crew member with the celebrity trait. Any of
			// the three joint types qualifies at once. Other request types award nothing.
			if(mission.IsRequestMission)
			{
				switch(mission.requestMissionType.type)
				{
					case MissionTemplate.RequestMissionType.EType.Publicised:
					{
						if(mission.astronauts.Any(x => x.Trait.Id == AstronautTrait.TraitId.Trait_Celebrity))
						{
							this.AwardAchievement(EAchievement.Celebrity_Status);
						}
					}
					break;
					
					case MissionTemplate.RequestMissionType.EType.JointCrew:
					case MissionTemplate.RequestMissionType.EType.JointPayload:
					case MissionTemplate.RequestMissionType.EType.JointVehicle:
					{
						this.AwardAchievement(EAchievement.In_Good_Company);
					}
					break;
				}
			}

			if(mission.IsJointMission)
			{
				this.AwardAchievement(EAchievement.Team_Player);

				// Allies is granted only when a diplomacy record with the friendly agency exists
				// and is Allied; a null record skips it.
				Data.Diplomacy diplomacy = this.simulation.GetDiplomacy(agency, mission.templateInstance.jointMission.friendlyAgency);
				if(diplomacy != null && diplomacy.status == Data.Diplomacy.Status.Allied)
				{
					this.AwardAchievement(EAchievement.Allies);
				}
			}

			// Each crew member aged 70 or more triggers the same award; repeat calls stop at
			// AwardAchievement's Contains check.
			foreach(CrewMember crewMember in mission.astronauts)
			{
				if(this.simulation.GetCrewMemberAgeYears(crewMember) >= 70)
				{
					this.AwardAchievement(EAchievement.Aging_Man);
				}
			}

			// Checked on every successful finish, not only when a listed id has just finished, so
			// the award comes with whichever listed mission completes the set.
			if(HasCompletedMissions(agency, new string[]
			{ 
				"milestone_modular_space_station_01", 
				"milestone_modular_space_station_02", 
				"milestone_modular_space_station_03"
			}))
			{
				this.AwardAchievement(EAchievement.High_Orbit_Mastery);
			}

			if(HasCompletedMissions(agency, new string[]
			{ 
				"milestone_martian_prep_ground_hab",
				"milestone_martian_prep_uncrewed_rover",
				"milestone_martian_prep_sample_retrieval",
				"milestone_martian_prep_rover"
			}))
			{
				this.AwardAchievement(EAchievement.Martian_Oasis);
			}

			// Each milestone id in game data needs at least one successful mission.
			if(HasCompletedMissions(agency, simulation.gamedata.milestones.Select(x => x.id)))
			{
				this.AwardAchievement(EAchievement.True_Spaceflight_Legend);
			}

			if(MinDifficulty(agency, EDifficulty.Normal))
			{
				// Like the check above, but each milestone needs a successful mission in which the
				// agency ranked 1, and only when MinDifficulty passes for Normal.
				if(HasCompletedMissions(agency, simulation.gamedata.milestones.Select(x => x.id), m => MissionProgress.GetAgencyRank(agency, m) == 1))
				{
					this.AwardAchievement(EAchievement.Spaceflight_Mastery);
				}
			}

			if(Neighbourly(agency))
			{
				this.AwardAchievement(EAchievement.Nice_Neighbours);
			}

			if(TourOfDuty(agency))
			{
				this.AwardAchievement(EAchievement.Tours_of_Duty);
			}
		}

		private void OnMissionSucceedLaunch(NetMessages.MissionSucceedLaunch missionSucceedLaunch)
		{
			Agency agency = missionSucceedLaunch.agency;
			Mission launchingMission = agency.missions.Find(x => x.guid == missionSucceedLaunch.missionGuid);
			// A launch whose mission guid is not in the agency list awards nothing.
			if(launchingMission == null)
			{
				return;
			}

			Vehicle vehicle = launchingMission.vehicle;
			Data.Payload payload = launchingMission.Payload;

			float vehicleReliability = this.simulation.GetAgencyVehicleReliability(agency, launchingMission);

			if(missionSucceedLaunch.launchConditionsState == Model.LaunchConditions.LaunchConditions.State.Terrible)
			{
				this.AwardAchievement(EAchievement.Stormy_Success);
			}
	
			// Matched on the literal booster id of the launching vehicle.
			if(vehicle.booster.id == "Booster_N1")
			{
				this.AwardAchievement(EAchievement.Albatross);
			}

			if(vehicle.isShuttle)
			{
				this.AwardAchievement(EAchievement.SpacePlanes);
			}

			// Sounding-rocket missions are excluded from both launch reliability achievements.
			// Reliability here is a float compared against 99 and 50.
			if(!launchingMission.template.IsSoundingRocking)
			{
				if(vehicleReliability >= 99f)
				{
					this.AwardAchievement(EAchievement.Marvellous_Launch);
				}

				if(vehicleReliability <= 50f)
				{
					this.AwardAchievement(EAchievement.Precarious_Endeavour);
				}
			}

			// Needs both the Moon milestone template and the Saturn5 booster id on the same
			// launch.
			if(launchingMission.template.id == "milestone_human_moon" && vehicle.booster.id == "Booster_Saturn5")
			{
				this.AwardAchievement(EAchievement.The_Right_Stuff);
			}

			foreach(CrewMember crewMember in launchingMission.astronauts)
			{
				// Compares the retirement turn with the current turn. A retirement turn of 120 at
				// turn 119 gives 1 and qualifies, and a date already passed gives a negative value
				// and also qualifies.
				if(crewMember.retirementDate.turn - this.simulation.universe.turn <= 1)
				{
					this.AwardAchievement(EAchievement.Retiring_Soon);
				}
			}
		}

		private void OnMissionFailLaunch(NetMessages.MissionFailLaunch missionFailLaunch)
		{
			Agency agency = missionFailLaunch.agency;
			Mission launchingMission = agency.missions.Find(x => x.guid == missionFailLaunch.missionGuid);
			if(launchingMission == null)
			{
				return;
			}

			Vehicle vehicle = launchingMission.vehicle;
			Data.Payload payload = launchingMission.Payload;

			// Any failed launch of a sounding-rocket mission qualifies.
			if(launchingMission.template.IsSoundingRocking)
			{
				this.AwardAchievement(EAchievement.Forgettable);
			}

			// Rewards a failure despite vehicle reliability of 95 or more at launch.
			if(this.simulation.GetAgencyVehicleReliability(agency, launchingMission) >= 95)
			{
				this.AwardAchievement(EAchievement.Simply_This_Outstanding);
			}

			foreach(CrewMember crewMember in launchingMission.astronauts)
			{
				if(crewMember.retirementDate.turn - this.simulation.universe.turn <= 1)
				{
					this.AwardAchievement(EAchievement.Retiring_Soon);
				}
			}
		}

		/// <summary>
		/// Runs for every ended task of any mission and any agency; the agency is not checked here.
		/// </summary>
		private void OnMissionTaskEnded(Mission mission, MissionTemplate.Phase.Task task, MissionTemplate.Phase.Task.TaskReward[] rewards, bool success, bool isLastTask, bool isLastPhase, int taskIndex, int phaseIndex, int turnsRemaining, bool bonusObjectiveMet)
		{
			if(bonusObjectiveMet)
			{
				this.AwardAchievement(EAchievement.Commendation);
	
				// Counts tasks across every phase of the template. For example, two phases with 1
				// and 2 tasks give 3, which qualifies.
				int totalTasks = mission.template.phases.SelectMany(x => x.tasks).Count();
				if(totalTasks >= 3)
				{
					this.AwardAchievement(EAchievement.Natural_Mission_Control);
				}

				// Requires the bonus to be met on the final task of the final phase with 0 turns
				// left.
				if(isLastPhase && isLastTask && turnsRemaining == 0)
				{
					this.AwardAchievement(EAchievement.Risk_Taker);
				}
			}

			// Resource lookup keys are type names as strings; nameof gives "Data" and
			// "Communication", while "Thrust" and the names below are literals.
			if(mission.gameplayData.currentResourcesLookup.TryGetValue(nameof(MissionResource.EType.Data), out MissionResource dataResource))
			{
				if(dataResource.amount >= 50)
				{
					this.AwardAchievement(EAchievement.More_Science_Captain);
				}
			}

			if(mission.gameplayData.currentResourcesLookup.TryGetValue(nameof(MissionResource.EType.Communication), out MissionResource commsResource))
			{
				if(commsResource.amount >= 50)
				{
					this.AwardAchievement(EAchievement.Communications_Overload);
				}
			}

			if(mission.gameplayData.currentResourcesLookup.TryGetValue("Thrust", out MissionResource thrustResource))
			{
				if(thrustResource.amount >= 30)
				{
					this.AwardAchievement(EAchievement.More_Thrust);
				}
			}

			// Needs the bonus met on this task while any task in the whole template has a Heat
			// requirement, not necessarily this one.
			if(bonusObjectiveMet && MissionContainsResource(mission, "Heat"))
			{
				this.AwardAchievement(EAchievement.I_Am_Become_Heat);
			}

			// Needs this task to have Drift requirements whose amounts sum to 0; a task with no
			// Drift requirement returns false and does not qualify.
			if(GetTaskResource(task, "Drift", out MissionResource driftResource) && driftResource.amount == 0)
			{
				this.AwardAchievement(EAchievement.On_Target);
			}

			// Requires a payload reliability of exactly 1.
			if(this.simulation.GetAgencyPayloadReliability(mission.agency, mission) == 1)
			{
				AwardAchievement(EAchievement.A_Spark_of_Genius);
			}
		}

		/// <summary>
		/// Scans every task of every phase in the template and returns true at the first task that
		/// has a requirement with this name.
		/// </summary>
		private bool MissionContainsResource(Mission mission, string resourceName)
		{
			foreach(var phase in mission.template.phases)
			{
				foreach(var task in phase.tasks)
				{
					if(GetTaskResource(task, resourceName, out MissionResource outResource))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Adds the amounts of every requirement on the task with the given name. For example,
		/// Drift requirements of 3 and -3 give found true and amount 0.
		/// </summary>
		private bool GetTaskResource(MissionTemplate.Phase.Task task, string resourceName, out MissionResource missionResource)
		{
			// Assigned before the scan, so the out value is non-null with amount 0 even when
			// nothing matches.
			missionResource = new MissionResource(resourceName, 0);

			bool found = false;
			foreach(var reqs in task.requirements)
			{
				if(reqs.name == resourceName)
				{
					missionResource.amount += reqs.amount;
					found = true;
				}
			}

			return found;
		}

		private void OnCrewHire(NetMessages.CrewHire crewHire)
		{
			// Finds the hired member in the agency roster by guid and tests for trait level 3.
			CrewMember crewMember = crewHire.agency.astronauts.Find(x => x.guid == crewHire.guid);

			if(crewMember.Trait.Level == 3)
			{
				this.AwardAchievement(EAchievement.Hacker);
			}
		}

		/// <summary>
		/// Ignores the message contents and checks the active client's agency. If that agency has
		/// no diplomacy records, the flag stays true and the achievement is granted.
		/// </summary>
		private void OnDiplomacyModify(NetMessages.DiplomacyModify diplomacyModify)
		{
			bool allRelationshipsAllied = true;
			foreach(Data.Diplomacy diplomacy in this.simulation.GetAgencyDiplomacies(this.controller.activeClient.agency))
			{
				if(diplomacy.status != Data.Diplomacy.Status.Allied)
				{
					allRelationshipsAllied = false;
					break;
				}
			}

			if(allRelationshipsAllied)
			{
				this.AwardAchievement(EAchievement.Diplomatic_Mastery);
			}
		}

		private void OnBuildingCreate(NetMessages.BuildingCreate buildingCreate)
		{
			
		}

		private void OnBlockerRemove(NetMessages.BlockerRemove blockerRemove)
		{
			// All returns true for an empty blocker list, so a layout with no blockers also
			// qualifies.
			if(blockerRemove.agency.baseLayout.blockers.All(x => !x.isActive))
			{
				this.AwardAchievement(EAchievement.Unlimited_Potential);
			}
		}

		private void OnBuildingComplete(Agency agency, Building building)
		{
			// Only human agencies are considered here and in the research and part-level handlers.
			if(agency.isAI)
			{
				return;
			}

			// Needs exactly three buildings whose blueprint id contains the launch-pad substring.
			// A count of 4 does not match, but an award already made stays.
			if(agency.buildings.Count(x => x.Blueprint.id.Contains("Building_LaunchPad")) == 3)
			{
				this.AwardAchievement(EAchievement.Scalable_Launch);
			}

			// For each neighbour of the new building, counts every non-negative adjacency bonus on
			// the new building's blueprint that names the neighbour's blueprint. A neighbour
			// matching two bonus entries counts twice. Six neighbours with one matching positive
			// bonus each reach 6.
			if(agency.buildingAdjacencies.TryGetValue(building.guid, out HashSet<Building> adjacentBuildings))
			{
				int harmoniousBuildCount = 0;
				foreach(Building adjacentBuilding in adjacentBuildings)
				{
					foreach(Blueprint.AdjacencyBonus adjacencyBonus in building.Blueprint.adjacencyBonuses)
					{
						if(adjacencyBonus.buildingID == adjacentBuilding.Blueprint.id && !adjacencyBonus.effect.IsEffectNegative())
						{
							harmoniousBuildCount++;
							if(harmoniousBuildCount >= 6)
							{
								this.AwardAchievement(EAchievement.Harmonious_Architecture);
								break;
							}
						}
					}
				}
			}
		}

		private void OnResearchComplete(Agency agency, Data.Research research)
		{
			if(agency.isAI)
			{
				return;
			}

			TechTrees.Runtime.TechTreeData baseTree = this.simulation.GetTechTree(TechTrees.TechTree.Type.Base);
			TechTrees.Runtime.TechTreeData vehiclesTree = this.simulation.GetTechTree(TechTrees.TechTree.Type.Vehicles);
			TechTrees.Runtime.TechTreeData missionsTree = this.simulation.GetTechTree(TechTrees.TechTree.Type.Missions);

			// Granted when the completed research is one of the base tree's era rewards.
			if(baseTree.eraRewards.Any(x => x.id == research.id))
			{
				this.AwardAchievement(EAchievement.Root_of_Knowledge);
			}

			if(baseTree.TreeCompleted(agency, this.simulation))
			{
				this.AwardAchievement(EAchievement.Journeyman_Scientist);
			}

			if(vehiclesTree.TreeCompleted(agency, this.simulation))
			{
				this.AwardAchievement(EAchievement.Master_Technologist);
			}

			if(missionsTree.TreeCompleted(agency, this.simulation))
			{
				this.AwardAchievement(EAchievement.Intrepid_Explorer);
			}

			// Read after the three tree checks, so awards granted just above are already in the
			// stored set and Perfect_Education can follow in the same call.
			HashSet<EAchievement> achievementsCompleted = PlayerStats.Get("achievementsCompleted", new HashSet<EAchievement>());
			if(achievementsCompleted.Contains(EAchievement.Journeyman_Scientist) && achievementsCompleted.Contains(EAchievement.Master_Technologist) && achievementsCompleted.Contains(EAchievement.Intrepid_Explorer))
			{
				this.AwardAchievement(EAchievement.Perfect_Education);
			}
		}

		private void OnVehiclePartLevelIncrease(Agency agency, VehiclePart vehiclePart, int level)
		{
			if(agency.isAI)
			{
				return;
			}

			// Only the step to exactly level 5 qualifies.
			if(level == 5)
			{
				this.AwardAchievement(EAchievement.Five_Star_Approval);
			}
		}

		private void OnTutorialObjectivesCompleted(TutorialObjectiveSet[] objectiveSets)
		{
			// Any completion of tutorial objective sets grants the award, whatever sets were
			// passed.
			AwardAchievement(EAchievement.By_the_Book);
		}

		private bool MinDifficulty(Agency agency, EDifficulty difficulty)
		{
			// Passes when the enum's numeric value is at or below agency.minDifficulty. For
			// example, a value of 2 passes against 3 and fails against 1.
			return (int)difficulty <= agency.minDifficulty;
		}

		/// <summary>
		/// Used for the literal id lists; forwards with no predicate.
		/// </summary>
		private bool HasCompletedMissions(Agency agency, params string[] missionIds)
		{
			if(missionIds == null)
				return false;

			return HasCompletedMissions(agency, missionIds, null);
		}

		/// <summary>
		/// True only if each id has at least one successful mission with that template id that also
		/// satisfies predicate when one is given. The first id without one returns false, an empty
		/// id list returns true, and a null list returns false.
		/// </summary>
		private bool HasCompletedMissions(Agency agency, IEnumerable<string> missionIds, System.Func<Mission, bool> predicate = null)
		{
			if(missionIds == null)
				return false;

			foreach(string missionId in missionIds)
			{
				bool found = false;
				foreach(var mission in agency.missions)
				{
					if(mission.IsSuccess && mission.template.id == missionId)
					{
						if(predicate == null || predicate(mission))
						{
							found = true;
							break;
						}
					}
				}

				if(!found)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Collects the main destination and every phase's cinematic override from successful
		/// missions that are not sounding rockets. Every PlanetaryBody value except None must then
		/// appear.
		/// </summary>
		private bool Neighbourly(Agency agency)
		{
			HashSet<PlanetaryBody> travelledDestinations = new HashSet<PlanetaryBody>();
			foreach(Mission m in agency.missions)
			{
				if(!m.template.IsSoundingRocking && m.IsSuccess)
				{
					travelledDestinations.Add(m.template.planetaryBody);

					foreach(var phase in m.template.phases)
					{
						// A None override may be added, but it does no harm because None is
						// skipped in the check below.
						travelledDestinations.Add(phase.cinematicPlanetaryBodyOverride);
					}
				}
			}

			foreach(var planetaryBody in System.Enum.GetValues(typeof(PlanetaryBody)))
			{
				if((PlanetaryBody)planetaryBody != PlanetaryBody.None)
				{
					if(!travelledDestinations.Contains((PlanetaryBody)planetaryBody))
					{
						return false;
					}
				}
			}

			return true;
		}

		private bool TourOfDuty(Agency agency)
		{
			// A crew member qualifies only by flying on successful missions of all four of these
			// milestones.
			HashSet<string> milestonesIds = new HashSet<string>() 
			{ 
				"milestone_human_in_space", 
				"milestone_multicrew_orbit", 
				"milestone_multicrew_eva", 
				"milestone_human_moon" 
			};

			HashSet<CrewMember> currentCrew = new HashSet<CrewMember>();
			Dictionary<string, HashSet<CrewMember>> remainingMilestones = new Dictionary<string, HashSet<CrewMember>>();

			foreach(Mission m in agency.missions)
			{
				string milestoneId = m.template.id;
				if(milestonesIds.Contains(milestoneId) && m.IsSuccess)
				{
					// Accumulate the crew we've seen on these missions.
					if(!remainingMilestones.TryGetValue(milestoneId, out HashSet<CrewMember> crew))
					{
						crew = new HashSet<CrewMember>();
					}

					// Builds one crew set per milestone, merged across repeat missions, and a
					// union of all crew in currentCrew.
					crew.UnionWith(m.astronauts);
					remainingMilestones[milestoneId] = crew;
					currentCrew.UnionWith(m.astronauts);
				}
			}

			// A milestone with no successful mission leaves no entry, so no crew can qualify.
			if(milestonesIds.Count != remainingMilestones.Count)
			{
				return false;
			}

			// Now calculate the intersection between crew.
			foreach(HashSet<CrewMember> set in remainingMilestones.Values)
			{
				// Starts from everyone who flew any of the four and keeps only those in every
				// milestone's set. For example, crew A on all four and B missing the Moon leaves
				// {A}, so the result is true.
				currentCrew.IntersectWith(set);
			}

			return currentCrew.Count > 0;
		}

		private bool HasCompletedWithAllAgencies(Agency agency)
		{
			// Adds this agency type to the stored agenciesCompleted set before checking. Every
			// Agency.Type except None must then be present, so the set builds up across games.
			HashSet<Agency.Type> completedAgencies = PlayerStats.Get("agenciesCompleted", new HashSet<Agency.Type>());
			completedAgencies.Add(agency.type);

			PlayerStats.Set("agenciesCompleted", completedAgencies, true);

			foreach(Agency.Type agencyType in System.Enum.GetValues(typeof(Agency.Type)))
			{
				if(agencyType != Agency.Type.None)
				{
					if(!completedAgencies.Contains(agencyType))
					{
						return false;
					}
				}
			}

			return true;
		}

		private void AwardAchievement(EAchievement achievement)
		{
			// The stored set is what makes awards one-time; an achievement already in it returns
			// before any platform call or event.
			HashSet<EAchievement> achievementsCompleted = PlayerStats.Get("achievementsCompleted", new HashSet<EAchievement>());
			if(achievementsCompleted.Contains(achievement))
			{
				return;
			}

			// Sends the award to the platform, then records it in PlayerStats, then raises the
			// event.
			AchievementManager.AwardAchievement(achievement);
			achievementsCompleted.Add(achievement);
			PlayerStats.Set("achievementsCompleted", achievementsCompleted, true);

			onAchievementAwarded?.Invoke(achievement);

			Debug.LogFormat("ACHIEVEMENT: '{0}'", achievement);

			// Method of granting 'elite expert' at the end.
			foreach(EAchievement a in AchievementManager.GetAchievements())
			{
				// Don't need to check this specific acheivement.
				if(a == EAchievement.None || a == EAchievement.Elite_Expert)
				{
					continue;
				}

				// Returns at the first achievement other than None or Elite_Expert that is not yet
				// held.
				if(!achievementsCompleted.Contains(a))
				{
					return;
				}
			}

			// Reached only when all others are held. The recursive call grants Elite_Expert,
			// reaches this line again, and that call then returns at the Contains check.
			this.AwardAchievement(EAchievement.Elite_Expert);
		}
	}
}
