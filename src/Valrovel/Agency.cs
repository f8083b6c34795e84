/*
 * Holds the saved state of one space agency: resources, income and cost multipliers, crew, vehicle
 * designs, missions, research, milestones, event memory and cheats, serialised with
 * Newtonsoft.Json, while fields marked JsonIgnore are left out of the save. Members such as
 * payloads, vehicles and availableShuttles are computed from the missions list again on every
 * enumeration. Name, icon, sprite, decal and trait lookups use the custom agency settings first
 * and fall back to the agency type, and Russia is shown as the Soviet Union until
 * Simulation.HasSovietUnionFallen returns true. HasDifficultyChanged compares the universe's
 * scenario difficulties with the snapshot taken by SetInitialDifficulty, so that snapshot must be
 * taken first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Model.MilestoneChallenge;
using Valrovel.TechTrees;
using Valrovel.TechTrees.Runtime;
using Valrovel.View;
using static Valrovel.View.NetMessages;
using static Valrovel.Data;
using static Valrovel.Data.Event;
using Newtonsoft.Json;
using UnityEngine;
using Condition_Type = Valrovel.Data.Event.Condition.Type;

namespace Valrovel
{
	[JsonObject]
	public class Agency
	{
		/// <summary>
		/// None is the first member, so a new Agency's type is None until it is set. Member names
		/// are built into localisation keys and sprite names, so renaming one changes those
		/// strings.
		/// </summary>
		public enum Type
		{
			None,

			USA,
			Russia,
			Europe,
			China,
			Japan
		}

		public Universe universe;

		public Type type;

		public bool assigned;
		public bool isAI;
		public int? aiMilestoneTargetsPathIndex;
		public AIStrategy aiStrategy;
		public bool victorious;
		public bool failed;
		public bool committedTurn;

		public int fundingTier;
		public int science;
		public int funds;
		public int support;
		public int turnsUntilNextMissionRequest;
		public float scienceIncomeMultiplier = 1f;
		public float fundsIncomeMultiplier = 1f;
		public float monthlyIncomeMultiplier = 1f;
		public float researchCostMultiplier = 1f;
		public float taskRequirementMultiplier = 1f;
		public int previousJointPromptTurn = int.MinValue;

		public MilestoneChallenge activeMilestoneChallenge;
		public MilestoneChallenge previousMilestoneChallenge;
		public bool allMilestoneChallengesComplete;
		public int challengeTasksCompleted;
		public int milestoneChallengeTurnsElapsed;
		public MilestoneChallengeResearchBonus milestoneChallengeResearchBonus;
		public bool hasNewChallenge;

		public int vehicleUpgradesUsageCounter;
		public int contractorsUsageCounter;
		public int turnsSinceLastFundingReview;

		/// <summary>
		/// TryCompletePreparationMission adds to preparation.value on this object.
		/// </summary>
		public MarsReadiness marsReadinessCurrent = new MarsReadiness();
		public BaseLayout baseLayout = new BaseLayout();

		public int governmentFunding;
		public string customAgencyName;
		public string customSpriteName;
		public string customBaseName;
		public AgencyTrait[] customAgencyTraits;
		public Scenario.DiplomacySetup[] customDiplomacySetups;
		public int era;

		public int missionResearchEra;
		public int missionResearchCompletedCount;
		public int vehicleResearchEra;
		public int vehicleResearchCompletedCount;
		public int baseResearchEra;
		public int baseResearchCompletedCount;
		public int otherResearchCompletedCount;

		public List<CrewMember> astronauts = new List<CrewMember>();
		public List<CrewMember> lostCrew = new List<CrewMember>();
		public List<CrewMember> astronautRecruitPool = new List<CrewMember>();

		public List<VehicleDesign> vehicleDesigns = new List<VehicleDesign>();
		public List<VehicleDesign> templateVehicleDesigns = new List<VehicleDesign>();
		[JsonIgnore]
		public List<Vehicle> vehicleDesignsLegacy = new List<Vehicle>();
		[JsonIgnore]
		public List<Vehicle> templateVehicleDesignsLegacy = new List<Vehicle>();
		[JsonIgnore]
		public List<Vehicle> vehiclesLegacy = new List<Vehicle>();
		public List<Mission> missions = new List<Mission>();
		public List<RequestMissionData> missionRequests = new List<RequestMissionData>();
		public List<RequestMissionData> jointMissionRequests = new List<RequestMissionData>();

		[JsonIgnore]
		public List<Plot> plotsLegacy = new List<Plot>();
		[JsonIgnore]
		public List<Building> buildingsLegacy = new List<Building>();
		/// <summary>
		/// Not saved on its own. The list lives in baseLayout, which is serialised as a public
		/// field.
		/// </summary>
		[JsonIgnore] public List<Building> buildings
		{
			get
			{
				return baseLayout.buildings;
			}
		}
		/// <summary>
		/// Deferred iterator: missions are filtered again on each enumeration. Missions with no
		/// payload, or in the Aborted or Failed state, are skipped, so payloads of missions still
		/// in progress are included.
		/// </summary>
		[JsonIgnore] public IEnumerable<Payload> payloads
		{
			get
			{
				foreach (Mission mission in missions)
				{
					if (mission.Payload != null && mission.missionState != Mission.EState.Aborted && mission.missionState != Mission.EState.Failed)
					{
						yield return mission.Payload;
					}
				}
			}
		}
		[JsonIgnore] public IEnumerable<Vehicle> vehicles
		{
			get
			{
				foreach (Mission mission in missions)
				{
					if (mission.vehicle != null && mission.missionState != Mission.EState.Aborted && mission.missionState != Mission.EState.Failed)
					{
						yield return mission.vehicle;
					}
				}
			}
		}
		/// <summary>
		/// Stricter than vehicles: the mission must be complete and successful, not merely not
		/// aborted or failed.
		/// </summary>
		[JsonIgnore] public IEnumerable<Vehicle> availableShuttles
		{
			get
			{
				foreach (Mission mission in missions)
				{
					if (mission.vehicle != null && mission.vehicle.isShuttle && mission.IsComplete && mission.IsSuccess)
					{
						yield return mission.vehicle;
					}
				}
			}
		}
		/// <summary>
		/// Lookups ignore case, so "abc" and "ABC" name the same milestone.
		/// </summary>
		public HashSet<string> milestonesCompleted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		public List<Notification> notifications = new List<Notification>();
		public Dictionary<string, int> milestoneTurnCompletion = new Dictionary<string, int>();
		public Dictionary<string, int> vehiclePartLevels = new Dictionary<string, int>();
		public Dictionary<int, SupportHistory> supportHistory = new Dictionary<int, SupportHistory>();

		public Dictionary<string, int> researchProgress = new Dictionary<string, int>();
		public HashSet<string> researchCompleted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, int> researchTurnCompleted = new Dictionary<string, int>();
		public Research activeResearch;
		public int cachedScience;
		/// <summary>
		/// Private cache behind ActiveResearchNode. It is not saved, because only public members
		/// are serialised here.
		/// </summary>
		TechNodeData activeResearchNode;

		public HashSet<Condition_Type> recentEventTags = new HashSet<Condition_Type>();
		public HashSet<string> memorySwitches = new HashSet<string>();
		public Dictionary<string, float> memoryValues = new Dictionary<string, float>();

		public List<EventIncome> fundsIncomes = new List<EventIncome>();
		public List<EventIncome> scienceIncomes = new List<EventIncome>();


		/// <summary>
		/// Both fields are cleared together so that ActiveResearchNode cannot return a node left
		/// over from the previous research.
		/// </summary>
		public void ClearActiveResearch()
		{
			activeResearch = null;
			activeResearchNode = null;
		}

		public List<CreateMissionPath> missionPaths = new List<CreateMissionPath>();

		[JsonIgnore]
		public HashSet<IntVector2> availableLandLegacy = new HashSet<IntVector2>();

		public HashSet<string> vehicleUpgradeRewardIds = new HashSet<string>();

		public Dictionary<string, HashSet<Building>> buildingAdjacencies = new Dictionary<string, HashSet<Building>>();

		public HashSet<Simulation.Cheat> agencyCheats = new HashSet<Simulation.Cheat>();

		/// <summary>
		/// The getter resolves the node from activeResearch through the simulation only when the
		/// cache is empty. If Controller or its simulation is missing, it returns null without
		/// caching, and a later call tries again. The setter stores the value without any lookup.
		/// </summary>
		[JsonIgnore]
		public TechNodeData ActiveResearchNode
		{
			get
			{
				if (activeResearchNode == null && activeResearch != null && Controller.Instance != null && Controller.Instance.simulation != null)
				{
					var sim = Controller.Instance.simulation;
					activeResearchNode = sim.GetNodeFromResearch(activeResearch, false);
				}
				return activeResearchNode;
			}
			set
			{
				activeResearchNode = value;
			}
		}

		[HideInInspector]
		public EDifficulty initialAIDifficulty;
		[HideInInspector]
		public EDifficulty initialMissionDifficulty;
		[HideInInspector]
		public EDifficulty initialResourceDifficulty;
		/// <summary>
		/// Starts at 5. SetMinDifficulty only ever lowers it.
		/// </summary>
		[HideInInspector]
		public int minDifficulty = 5;
		/// <summary>
		/// Maps a mission template id to the turn it was completed. The presence of the key alone
		/// is what marks completion.
		/// </summary>
		public Dictionary<string, int> preparationMissionsCompleted = new Dictionary<string, int>();

		/// <summary>
		/// Uses the custom name first, then the Soviet Union key while that has not fallen, then
		/// "Agency_Default_Name_{type}". For example, Japan looks up "Agency_Default_Name_Japan".
		/// </summary>
		[JsonIgnore] public string NameLocalised
		{
			get
			{
				if(!string.IsNullOrEmpty(customAgencyName))
					return customAgencyName;

				if(type == Type.Russia && !Simulation.HasSovietUnionFallen())
					return Localisation.instance.Localise("Agency_Default_Name_Soviet_Union");

				return Localisation.instance.Localise($"Agency_Default_Name_{type}");
			}
		}

		[JsonIgnore]
		public string IconName
		{
			get
			{
				//if is a custom agency, return the name of the custom sprite
				if(!string.IsNullOrEmpty(customSpriteName))
					return customSpriteName;

				if(type == Type.Russia && !Simulation.HasSovietUnionFallen())
					return "AgencySovietUnion";

				// For example, China gives "AgencyChina".
				return "Agency" + type;
			}
		}

		public string IconNameSmall
		{
			get
			{
				//if is a custom agency, return the name of the custom sprite
				if(!string.IsNullOrEmpty(customSpriteName))
					return customSpriteName + "_Small";

				//For some reason, the "sovietunion_small" sprite is listed as "AgencySovietUnion_Small"
				if(type == Type.Russia && !Simulation.HasSovietUnionFallen())
					return "AgencySovietUnion_Small";

				// For example, USA gives "AgencyUSA_Small".
				return "Agency" + type + "_Small";
			}
		}

		[JsonIgnore] public int RequestMissionCount
		{
			get
			{
				return jointMissionRequests.Count + missionRequests.Count;
			}
		}

		public override string ToString()
		{
			return $"{type.ToString()} ({NameLocalised})";
		}

		public bool IsPreparationMissionComplete(MissionTemplate missionTemplate)
		{
			return preparationMissionsCompleted.ContainsKey(missionTemplate.id);
		}

		/// <summary>
		/// Acts only for a Mars preparation template that is not yet recorded, so valueIncrease is
		/// applied at most once per template id. The check also keeps Add from seeing a duplicate
		/// key. In any other case nothing changes and it returns false.
		/// </summary>
		public bool TryCompletePreparationMission(MissionTemplate missionTemplate, int turnCompleted, float valueIncrease)
		{
			if (missionTemplate.isMarsPreparationMission && !IsPreparationMissionComplete(missionTemplate))
			{
				marsReadinessCurrent.preparation.value += valueIncrease;
				preparationMissionsCompleted.Add(missionTemplate.id, turnCompleted);
				return true;
			}
			return false;
		}

		public bool HasCompletedMilestone(MissionTemplate mission)
		{
			return HasCompletedMilestone(mission.id);
		}

		/// <summary>
		/// A null or empty id returns false without a lookup.
		/// </summary>
		public bool HasCompletedMilestone(string id)
		{
			if(string.IsNullOrEmpty(id))
				return false;

			return milestonesCompleted.Contains(id);
		}

		public bool HasCompletedResearch(Research research)
		{
			if(research == null)
				return false;

			return HasCompletedResearch(research.id);
		}

		/// <summary>
		/// The id is lowercased, and the set's comparer also ignores case, so any casing matches.
		/// </summary>
		public bool HasCompletedResearch(string id)
		{
			if(string.IsNullOrEmpty(id))
				return false;

			return researchCompleted.Contains(id.ToLowerInvariant());
		}

		/// <summary>
		/// Compares only the counts, not the keys. For example, 3 progress entries and 3 completed
		/// ids returns true.
		/// </summary>
		public bool HasCompletedAllResearch()
		{
			return researchProgress.Count == researchCompleted.Count;
		}

		/// <summary>
		/// True when GetAgencyTraits finds at least one trait of this kind.
		/// </summary>
		public bool HasTrait(AgencyTrait.EAgencyTrait traitType)
		{
			return GetAgencyTraits(traitType).Count > 0;
		}

		/// <summary>
		/// Custom traits are copied into a new list, so changing the returned list leaves
		/// customAgencyTraits as it was.
		/// </summary>
		public bool TryGetTraits(out List<AgencyTrait> agencyTraits)
		{
			if(customAgencyTraits != null)
			{
				agencyTraits = new List<AgencyTrait>(customAgencyTraits);
				return true;
			}

			return Data.TryGetDefaultAgencyTraits(type, out agencyTraits);
		}

		/// <summary>
		/// A non-null custom array replaces the defaults entirely, even when it is empty, and an
		/// empty array yields an empty list. The default path adds at most one trait.
		/// </summary>
		public List<AgencyTrait> GetAgencyTraits(AgencyTrait.EAgencyTrait traitType)
		{
			List<AgencyTrait> traits = new List<AgencyTrait>();
			if(customAgencyTraits != null)
			{
				foreach(var trait in customAgencyTraits)
				{
					if (trait.trait == traitType)
						traits.Add(trait);
				}
				return traits;
			}

			AgencyTrait defaultTrait;
			if(Data.TryGetDefaultAgencyTrait(type, traitType, out defaultTrait))
				traits.Add(defaultTrait);

			return traits;
		}

		/// <summary>
		/// The lookup's success flag is ignored, so the result is whatever the lookup wrote to the
		/// out parameter.
		/// </summary>
		public Color GetColor()
		{
			Color agencyColour = new Color();
			ViewData.TryGetAgencyTypeColor(type, out agencyColour);
			return agencyColour;
		}

		/// <summary>
		/// The return value is Unity's implicit Object-to-bool conversion of sprite, true when a
		/// live sprite was found. The lookup's own return value is ignored.
		/// </summary>
		public bool TryGetSprite(out Sprite sprite, bool getFlag = false, bool small = false)
		{
			if(!string.IsNullOrEmpty(customSpriteName))
			{
				ViewData.TryGetCustomAgencySprite(customSpriteName, out sprite, getFlag, small);
			}
			else
			{
				ViewData.TryGetAgencyTypeSprite(type, Simulation.HasSovietUnionFallen(), out sprite, getFlag, small);
			}

			return sprite;
		}

		/// <summary>
		/// Returns the texture through Unity's Object-to-bool conversion, as TryGetSprite does.
		/// </summary>
		public bool TryGetDecal(out Texture2D texture)
		{
			if(!string.IsNullOrEmpty(customSpriteName))
			{
				ViewData.TryGetCustomAgencyDecalFlag(customSpriteName, out texture);
			}
			else
			{
				ViewData.TryGetAgencyTypeDecalFlag(type, Simulation.HasSovietUnionFallen(), out texture);
			}

			return texture;
		}

		public bool HasCheat(Simulation.Cheat cheat)
		{
			return agencyCheats.Contains(cheat);
		}

		public void AddCheat(Simulation.Cheat cheat)
		{
			agencyCheats.Add(cheat);
		}

		public bool RemoveCheat(Simulation.Cheat cheat)
		{
			return agencyCheats.Remove(cheat);
		}

		[Serializable]
		public struct SupportHistory
		{
			public int support;
			public int tier;

			public SupportHistory(int support, int tier)
			{
				this.support = support;
				this.tier = tier;
			}
		}

		// AOT cannot handle all C# code
		public void AOTCompilationOnly()
		{
			var types = new List<Type>();

			Debug.Log("Len: " + types.Count);
		}

		[Serializable]
		public class EventIncome
		{
			public Agency agency;
			public int value;
			public int endTurn;
			public string context;
			public string missionGuid;
		}

		/// <summary>
		/// Requires activeMilestoneChallenge to be non-null. For example, TurnLimit 10 with 4 turns
		/// elapsed gives 6. The result goes negative once elapsed turns pass the limit.
		/// </summary>
		public int ChallengeTurnsRemaining()
		{
			return activeMilestoneChallenge.TurnLimit - milestoneChallengeTurnsElapsed;
		}

		/// <summary>
		/// Puts the bonus back to neutral: multiplier 1, no tree type, no turns elapsed.
		/// </summary>
		public void ClearResearchBonus()
		{
			milestoneChallengeResearchBonus.costMultiplier = 1.0f;
			milestoneChallengeResearchBonus.Type = TechTree.Type.None;
			milestoneChallengeResearchBonus.turnsElapsed = 0;
		}

		/// <summary>
		/// Keeps the lowest of the three scenario difficulties and the stored value. For example,
		/// mission 3, AI 2 and resource 4 with a stored 5 gives 2. A later call with higher
		/// difficulties still returns 2.
		/// </summary>
		public int SetMinDifficulty()
		{
			List<int> difficulties = new List<int>();
			difficulties.Clear();
			difficulties.Add((int)universe.scenarioModification.missionDifficulty);
			difficulties.Add((int)universe.scenarioModification.aiDifficulty);
			difficulties.Add((int)universe.scenarioModification.resourceDifficulty);

			foreach (int i in difficulties)
			{
				if (i < minDifficulty)
				{
					minDifficulty = i;
				}
			}
			return minDifficulty;
		}

		/// <summary>
		/// Snapshot that HasDifficultyChanged compares against.
		/// </summary>
		public void SetInitialDifficulty()
		{
			initialAIDifficulty = universe.scenarioModification.aiDifficulty;
			initialMissionDifficulty = universe.scenarioModification.missionDifficulty;
			initialResourceDifficulty = universe.scenarioModification.resourceDifficulty;
		}

		/// <summary>
		/// True if any one of the three current difficulties differs from the snapshot.
		/// </summary>
		public bool HasDifficultyChanged()
		{
			if (universe.scenarioModification.missionDifficulty != initialMissionDifficulty
				|| universe.scenarioModification.aiDifficulty != initialAIDifficulty
				|| universe.scenarioModification.resourceDifficulty != initialResourceDifficulty)
			{
				return true;
			}
			return false;
		}
	}
}
