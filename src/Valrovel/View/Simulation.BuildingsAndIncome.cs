/*
 * Works out per-agency building, research, income and recruit figures for the simulation, and
 * queues recruit messages. Most getters come in pairs: a short overload that discards the
 * modifiers, and a full one. The full one fills a List<ValueModifier> from blueprint data, agency
 * traits, completed research and diplomacy, then adds GetModifiersSum to a base value. Summed
 * building effect strengths, from complete buildings and their complete neighbours, feed funds and
 * science income, recruit talent tier and the sustainability check. Recruit add and remove do
 * nothing during history replay; otherwise they enqueue a net message and step history at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Common.Utilities;
using Valrovel.Model.AstronautTraits;
using Valrovel.Model.Modifiers;
using DG.Tweening;
using UnityEngine;

namespace Valrovel.View
{
	public partial class Simulation
	{
		/// <summary>
		/// Counts every blueprint with a Mission_Slots effect as if all its possible copies
		/// existed. The count ignores what the agency has built or researched. Each blueprint gives
		/// strength * (initialBuildLimit + sum of all limitDependencies bonuses). Example: strength
		/// 2, initial limit 1, bonuses 1 and 2 give 2 * (1 + 3) = 8. Agency traits are then added,
		/// and the total sits on top of the rules' base maximum.
		/// </summary>
		public int GetAgencyMaxMissionSlotsTotal(Agency agency, out List<ValueModifier> modifiers)
		{
			modifiers = new List<ValueModifier>();
			
			for (int i = 0; i < gamedata.blueprints.Length; i++)
			{
				Data.Blueprint blueprint = gamedata.blueprints[i];

				if (blueprint.effect == null) continue;
				if (blueprint.effect.type != Data.Effect.Type.Mission_Slots) continue;
				int strengthAdjustment = blueprint.effect.strength * (blueprint.initialBuildLimit + blueprint.limitDependencies.Sum(x => x.Value));
				// Blueprints that contribute nothing are skipped so the modifier list holds no
				// zero entries.
				if (strengthAdjustment == 0) continue;
				modifiers.Add(new ValueModifier(EModifierSource.BuildingEffect, strengthAdjustment, null, EPolarity.Positive, Agency.Type.None));
			}

			foreach (Data.AgencyTrait trait in agency.GetAgencyTraits(Data.AgencyTrait.EAgencyTrait.MissionSlots))
			{
				modifiers.Add(new ValueModifier(EModifierSource.AgencyTrait, trait.value, trait.id, trait.ModifierPolarity, Agency.Type.None));
			}

			return gamedata.rules.maximumMissionSlots + GetModifiersSum(modifiers);
		}

		public bool GetAgencyResearchCompleted(Agency agency, Data.Research research)
		{
			return agency.HasCompletedResearch(research.id);
		}

		public bool GetAgencyResearchCompleted(Agency agency, string researchID)
		{
			return agency.HasCompletedResearch(researchID);
		}

		public int GetAgencyCurrentResearchProgress(Agency agency)
		{
			// With no active research the result is 0. Unlike GetAgencyResearchProgress, no key
			// check is made before indexing researchProgress.
			if (agency.activeResearch == null) return 0;
			
			return agency.researchProgress[agency.activeResearch.id];
		}

		public int GetAgencyResearchProgress(Agency agency, Data.Research research)
		{
			// A null agency quietly yields 0, while a missing research key is logged as an error
			// and also yields 0.
			if (agency == null) return 0;
			if (agency.researchProgress.ContainsKey(research.id))
				return agency.researchProgress[research.id];

			Debug.LogError($"Cannot find key {research.id}");
			return 0;
		}

		public bool TryGetAgencyDestroyBuildingWarning(Agency agency, Data.Building building, out string warningTag)
		{
			return TryGetAgencyDestroyBuildingWarning(agency, building.Blueprint, out warningTag);
		}

		/// <summary>
		/// Only the two astronaut-training blueprint ids produce a warning tag and true. Every
		/// other blueprint gets an empty tag and false.
		/// </summary>
		public bool TryGetAgencyDestroyBuildingWarning(Agency agency, Data.Blueprint blueprint, out string warningTag)
		{
			warningTag = string.Empty;
			
			switch (blueprint.id)
			{
				case "Building_AstronautTraining_Buoyancy":
					warningTag = "Building_Remove_AstronautTraining_Buoyancy_Desc";
					return true;
				case "Building_AstronautTraining_Centrifuge":
					warningTag = "Building_Remove_AstronautTraining_Centrifuge_Desc";
					return true;
			}
			
			return false;
		}
		
		public bool CanAgencyDestroyBuilding(Agency agency, Data.Building building)
		{
			return CanAgencyDestroyBuilding(agency, building.Blueprint);
		}
		
		public bool CanAgencyDestroyBuilding(Agency agency, Data.Blueprint blueprint)
		{
			return CanAgencyDestroyBuilding(agency, blueprint, out _, out _);
		}
		
		/// <summary>
		/// The checks run in a fixed order: dependent buildings, then mission-slot usage, then the
		/// critical flag. The first failure decides the tag. A critical blueprint returns false
		/// with an empty tag.
		/// </summary>
		public bool CanAgencyDestroyBuilding(Agency agency, Data.Blueprint blueprint, out string invalidTag, out Dictionary<string, string> invalidVariables)
		{
			invalidTag = string.Empty;
			invalidVariables = new Dictionary<string, string>();
			
			// Check for buildings that depend on it
			string errors = string.Empty;
			// All of the agency's buildings are scanned, complete or not. Each one whose blueprint
			// lists this blueprint as a dependency adds its localised name, so two copies of a
			// dependent appear twice.
			foreach (Data.Building building in agency.buildings)
			{
				foreach (string dependency in building.Blueprint.dependencies)
				{
					if (blueprint.id == dependency)
					{
						if (errors.Length > 0)
							errors += ", ";
						errors += ScriptableObjectSingleton<Localisation>.instance.Localise($"Name_{building.Blueprint.id}", null);
					}
				}
			}

			if (errors.Length > 0)
			{
				invalidTag = "Building_CannotRemoveBuilding_Dependencies";
				// The comma-separated names are passed as the "values" variable for the localised
				// error tag.
				invalidVariables.Add("values", errors);
				
				return false;
			}

			switch (blueprint.id)
			{
				case "Building_MissionControl":
				case "Building_MissionControl_Expand":
					// maxMissionSlots is only used in the log message below.
					int maxMissionSlots = GetAgencyMaxMissionSlots(agency);
					int availableMissionSlots = GetAgencyAvailableMissionSlots(agency);
					// Removing this building takes away effect.strength slots, so removal is
					// refused when that exceeds the free slots. Example: strength 2 with 1 slot
					// available is refused. These blueprints are expected to have a non-null
					// effect.
					if (blueprint.effect.strength > availableMissionSlots)
					{
						Debug.Log($"{blueprint.id.ToUpperInvariant()} Max Slots: {maxMissionSlots} Available Slots: {availableMissionSlots} Strength: {blueprint.effect.strength}");
						invalidTag = "Building_CannotRemoveBuilding_MissionSlots";
						return false;
					}
					break;
			}

			return !blueprint.isCritical;
		}
		
		public bool HasAgencyCompletedBuildings(Agency agency, string[] ids)
		{
			bool returnValue = true;
			// Every id must have a completed building. The loop stops at the first miss, and an
			// empty array yields true.
			foreach (string id in ids)
			{
				returnValue &= HasAgencyCompletedBuilding(agency, id);

				if (!returnValue) break;
			}

			return returnValue;
		}
		
		public bool HasAgencyCompletedBuilding(Agency agency, string id)
		{
			// Ids match case-insensitively, and a single complete building of that id is enough;
			// incomplete copies are ignored.
			for (int i = 0, c = agency.buildings.Count; i < c; i++)
			{
				Data.Building building = agency.buildings[i];
				
				if (!string.Equals(building.Blueprint.id, id, StringComparison.OrdinalIgnoreCase)) continue;
				if (!building.IsComplete) continue;
				
				return true;
			}
			
			return false;
		}

		public bool GetAgencyTypeDependencyMet(Agency agency, HashSet<Agency.Type> dependencies)
		{
			// An empty dependency set means no restriction, so any agency type passes.
			return dependencies.Contains(agency.type) || dependencies.Count == 0;
		}

		/// <summary>
		/// Checks agency type restrictions (agencyTypeDependencies).
		/// Note: Doesn't perform cost or completion checks.
		/// </summary>
		public bool GetAgencyIsBlueprintValid(Agency agency, Data.Blueprint building)
		{
			// Agency.Type.None in the list works as a wildcard that admits every agency type.
			return building.agencyTypeDependencies.Count == 0 || building.agencyTypeDependencies.Contains(Agency.Type.None) || building.agencyTypeDependencies.Contains(agency.type);
		}
		
		public bool GetAgencyIsBuildingAffordable(Agency agency, Data.Blueprint blueprint, bool isRebuild = false)
		{
			return agency.funds >= GetAgencyBuildingCost(agency, blueprint, isRebuild);
		}

		public bool GetAgencyIsBuildingSustainable(Agency agency, Data.Blueprint blueprint)
		{
			// GetAgencyIncomeFunds is already net of existing upkeep, so this asks whether the
			// remaining income covers the new building's upkeep. Example: net 50 against upkeep 60
			// fails.
			return GetAgencyIncomeFunds(agency) >= GetAgencyBuildingUpkeepCost(agency, blueprint);
		}
        
		public int GetAgencyBuildingCost(Agency agency, Data.Blueprint blueprint, bool isRebuild = false)
		{
			return GetAgencyBuildingCost(agency, blueprint, out _, isRebuild);
		}
        
		public int GetAgencyBuildingCost(Agency agency, Data.Blueprint blueprint, out List<ValueModifier> modifiers, bool isRebuild = false)
		{
			modifiers = new List<ValueModifier>();
            
			// The base cost is fixed before any modifier is created, so every percentage modifier
			// uses the same base rather than compounding.
			float cost = blueprint.buildCost;

			// For a rebuild, the completed research makes the base free; otherwise the rules'
			// multiplier applies. Example: buildCost 100 with multiplier 0.5 gives 50. Move-cost
			// traits then use this adjusted base.
			if (isRebuild)
			{
				if (HasAgencyCompletedResearch(agency, new string[] { "Base_Era3_BaseMovingBoost" }))
				{
					cost = 0f;
				}
				else
				{
					cost *= gamedata.rules.building.rebuildCostMultiplier;
				}

				foreach (Data.AgencyTrait agencyTrait in agency.GetAgencyTraits(Data.AgencyTrait.EAgencyTrait.BuildingMoveCost))
				{
					modifiers.Add(new ValueModifier(EModifierSource.AgencyTrait, agencyTrait.isPercentageMultiplier ? EModifierCalc.Percentage : EModifierCalc.Add, cost, agencyTrait.value, agencyTrait.id, agencyTrait.ModifierPolarity, Agency.Type.None));
				}
			}

			// Construction-cost traits apply to both new builds and rebuilds. Each trait's flag
			// picks a percentage or a flat add.
			foreach (Data.AgencyTrait modifier in agency.GetAgencyTraits(Data.AgencyTrait.EAgencyTrait.BuildingConstructionCostAndUpkeep))
			{
				modifiers.Add(new ValueModifier(EModifierSource.AgencyTrait, modifier.isPercentageMultiplier ? EModifierCalc.Percentage : EModifierCalc.Add, cost, modifier.value, modifier.id, modifier.ModifierPolarity, Agency.Type.None));
			}
			
			// The sum is rounded and then clamped, so modifiers can never make a building pay out
			// funds.
			return Mathf.Max(0, MathUtility.RoundToInt(cost + GetModifiersSum(modifiers)));
		}
        
		public int GetAgencyBuildingUpkeepCost(Agency agency, Data.Blueprint blueprint)
		{
			return GetAgencyBuildingUpkeepCost(agency, blueprint, out _);
		}
        
		public int GetAgencyBuildingUpkeepCost(Agency agency, Data.Blueprint blueprint, out List<ValueModifier> modifiers)
		{
			modifiers = new List<ValueModifier>();
			
			float cost = blueprint.upkeepCost;
         
			// Unlike construction cost, upkeep traits are always treated as percentages of the
			// blueprint upkeep. The result is not clamped at zero.
			foreach (Data.AgencyTrait modifier in agency.GetAgencyTraits(Data.AgencyTrait.EAgencyTrait.BuildingConstructionCostAndUpkeep))
			{
				modifiers.Add(new ValueModifier(EModifierSource.AgencyTrait, EModifierCalc.Percentage, cost, modifier.value, modifier.id, modifier.ModifierPolarity, Agency.Type.None));
			}

			if (HasAgencyCompletedResearch(agency, new [] { "Base_Era4_BuildingUpkeepBoost" }))
			{
				// The research's value is applied as a positive-polarity percentage of the base
				// upkeep.
				Data.Research research = GetResearch("Base_Era4_BuildingUpkeepBoost", false);
				modifiers.Add(new ValueModifier(EModifierSource.ResearchBoost, EModifierCalc.Percentage, cost, research.value, "Base_Era4_BuildingUpkeepBoost", EPolarity.Positive, Agency.Type.None));
			}
			
			return MathUtility.RoundToInt(cost + GetModifiersSum(modifiers));
		}

		public int GetAgencyBuildingBuildTime(Agency agency, Data.Blueprint blueprint)
		{
			return GetAgencyBuildingBuildTime(agency, blueprint, out _);
		}
        
		public int GetAgencyBuildingBuildTime(Agency agency, Data.Blueprint blueprint, out List<ValueModifier> modifiers)
		{
			modifiers = new List<ValueModifier>();
			
			// The variable named cost holds the blueprint's build time; traits scale it by
			// percentage.
			float cost = blueprint.buildTime;

			foreach (Data.AgencyTrait modifier in agency.GetAgencyTraits(Data.AgencyTrait.EAgencyTrait.BuildingConstructionTime))
			{
				modifiers.Add(new ValueModifier(EModifierSource.AgencyTrait, EModifierCalc.Percentage, cost, modifier.value, modifier.id, modifier.ModifierPolarity, Agency.Type.None));
			}
			
			return MathUtility.RoundToInt(cost + GetModifiersSum(modifiers));
		}

		public int GetAgencyBuildingCount(Agency agency, Data.Blueprint blueprint)
		{
			int count = 0;
			// Every building counts here, complete or not, and ids match exactly, unlike the
			// case-insensitive match in HasAgencyCompletedBuilding.
			for (int i = 0, c = agency.buildings.Count; i < c; i++)
				if (agency.buildings[i].Blueprint.id == blueprint.id)
					count++;
			return count;
		}
		
		public bool GetAgencyIsBuildingLimitReached(Agency agency, Data.Blueprint blueprint)
		{
			return GetAgencyBuildingCount(agency, blueprint) >= GetAgencyBuildingLimit(agency, blueprint);
		}
		
		public int GetAgencyBuildingLimit(Agency agency, Data.Blueprint blueprint)
		{
			return GetAgencyBuildingLimit(agency, blueprint, out _);
		}
		
		public int GetAgencyBuildingLimit(Agency agency, Data.Blueprint blueprint, out List<ValueModifier> modifiers)
		{
			modifiers = new List<ValueModifier>();
			
			int limit = blueprint.initialBuildLimit;
			foreach (string researchID in agency.researchCompleted)
			{
				// Research ids are lowercased before lookup, so limitDependencies keys must be
				// lowercase to match. Example: initial limit 1 plus two researched entries worth 1
				// each gives 3.
				if (blueprint.limitDependencies.TryGetValue(researchID.ToLowerInvariant(), out int bonus))
				{
					limit += bonus;
				}
			}

			// Only the research-lab expansion blueprint takes trait bonuses, each added as a flat
			// amount.
			if (blueprint.id == "Building_ResearchLab_Expand")
			{
				foreach (Data.AgencyTrait agencyTrait in agency.GetAgencyTraits(Data.AgencyTrait.EAgencyTrait.BuildingResearchLabExpansions))
				{
					modifiers.Add(new ValueModifier(EModifierSource.AgencyTrait, agencyTrait.value, agencyTrait.id, agencyTrait.ModifierPolarity, Agency.Type.None));
				}
			}
			
			return limit + GetModifiersSum(modifiers);
		}
		
		public bool GetAgencyIsBlueprintUnlocked(Agency agency, Data.Blueprint blueprint)
		{
			if (!GetAgencyIsBlueprintValid(agency, blueprint)) return false;

			// A blueprint is unlocked by completed research whose id equals the blueprint's own
			// id, plus completed dependency buildings.
			return HasAgencyCompletedBuildings(agency, blueprint.dependencies) && HasAgencyCompletedResearch(agency, new [] { blueprint.id });
		}
		
		public bool GetAgencyIsBlueprintAvailable(Agency agency, Data.Blueprint blueprint)
		{
			if (!GetAgencyIsBlueprintValid(agency, blueprint)) return false;
			
			// All four conditions must hold. They short-circuit in this order, so the cheaper
			// funds checks run before the unlock and limit scans.
			return GetAgencyIsBuildingAffordable(agency, blueprint) && GetAgencyIsBuildingSustainable(agency, blueprint) && GetAgencyIsBlueprintUnlocked(agency, blueprint) && !GetAgencyIsBuildingLimitReached(agency, blueprint);
		}

		// Doesn't invoke on incomplete buildings, unless we are potential-checking.
		public void WithAgencyBuildingEffects(Agency agency, Data.Building building, Action<Data.Effect> action, bool potential = false, bool ignoreAdjacencies = false)
		{
			// The action gets the building's own effect first. It then gets one effect per
			// matching adjacency bonus per connected neighbour. In potential mode incomplete
			// neighbours count as well.
			if (!potential && !building.IsComplete) return;
			
			if (building.Blueprint.effect != null)
			{
				action.Invoke(building.Blueprint.effect);
			}

			if (ignoreAdjacencies) return;
			
			// The adjacency set is copied to a list, so the loop runs over a snapshot taken at
			// this point.
			List<Data.Building> connectedBuildings = agency.buildingAdjacencies[building.guid].ToList();
			for (int j = 0; j < connectedBuildings.Count; j++)
			{
				Data.Building connectedBuilding = connectedBuildings[j];
				if (!(potential || connectedBuilding.IsComplete)) continue;
				for (int k = 0; k < building.Blueprint.adjacencyBonuses.Length; k++)
				{
					Data.Blueprint.AdjacencyBonus adjacencyBonus = building.Blueprint.adjacencyBonuses[k];
					if (adjacencyBonus.buildingID != connectedBuilding.Blueprint.id) continue;
					action.Invoke(adjacencyBonus.effect);
				}
			}
		}
		
		public bool HasAgencyUnlockedPayload(Agency agency, Data.Payload payload)
		{
			// Payloads use the same type rule as blueprints: an empty list or a None entry admits
			// everyone. Otherwise they are gated by research named by ResearchId.
			if (payload.agencyTypeDependencies.Length > 0 && !payload.agencyTypeDependencies.Contains(Agency.Type.None) && !payload.agencyTypeDependencies.Contains(agency.type))
				return false;
			return HasAgencyCompletedResearch(agency, new []{payload.ResearchId});
		}

		public bool GetAgencyHasBuildingEffect(Agency agency, Data.Effect.Type type)
		{
			for (int i = 0; i < agency.buildings.Count; i++)
			{
				Data.Building building = agency.buildings[i];
				if (building.IsComplete && building.Blueprint.effect != null && building.Blueprint.effect.type == type)
					return true;
			}

			return false;
		}

		public int GetAgencyBuildingEffectStrength(Agency agency, Data.Effect.Type type, bool ignoreAdjacencyBonuses = false)
		{
			int output = 0;
			
			if (agency == null)
				return output;
			
			for (int i = 0; i < agency.buildings.Count; i++)
			{
				Data.Building building = agency.buildings[i];
				// A building's own effect adds its raw strength. Adjacency bonuses instead go
				// through GetAgencyAdjacencyLinkBonus, which can scale them.
				if (building.Blueprint.effect != null && building.Blueprint.effect.type == type && building.IsComplete)
				{
					output += building.Blueprint.effect.strength;
				}

				// AI agencies and callers that ask to ignore them get no adjacency bonuses.
				// Example: a complete building of strength 3 next to a complete neighbour matching
				// a bonus of 2 gives 5 for a player agency and 3 for an AI one.
				if (agency.isAI || ignoreAdjacencyBonuses || !building.IsComplete) continue;
				// Adjacency bonuses are added only when both the building and the neighbour are
				// complete.
				List<Data.Building> connectedBuildings = agency.buildingAdjacencies[building.guid].ToList();
				for (int j = 0; j < connectedBuildings.Count; j++)
				{
					Data.Building connectedBuilding = connectedBuildings[j];
					if (!connectedBuilding.IsComplete) continue;
					for (int k = 0; k < building.Blueprint.adjacencyBonuses.Length; k++)
					{
						Data.Blueprint.AdjacencyBonus adjacencyBonus = building.Blueprint.adjacencyBonuses[k];
						if (adjacencyBonus.buildingID != connectedBuilding.Blueprint.id || adjacencyBonus.effect.type != type) continue;
						output += GetAgencyAdjacencyLinkBonus(agency, adjacencyBonus);
					}
				}
			}
            
			return output;
		}

		public int GetAgencyAdjacencyLinkBonus(Agency agency, Data.Blueprint.AdjacencyBonus adjacencyBonus)
		{
			// A missing bonus or effect contributes nothing.
			if (adjacencyBonus?.effect == null)
				return 0;
			
			int bonus = adjacencyBonus.effect.strength;
			
			if (adjacencyBonus.effect.type == Data.Effect.Type.Mission_Science || adjacencyBonus.effect.type == Data.Effect.Type.Income_Science)
			{
				// Only positive science bonuses are scaled. Each trait multiplies by (1 + value)
				// and rounds in turn. Example: bonus 4 with two 0.25 traits becomes 5, then 6.25
				// rounded to 6.
				if (bonus > 0)
				{
					foreach (Data.AgencyTrait agencyTrait in agency.GetAgencyTraits(Data.AgencyTrait.EAgencyTrait.BuildingScienceAdjacencyBonus))
					{
						bonus = MathUtility.RoundToInt(bonus * (1f + agencyTrait.value));
					}
				}
			}
			
			return bonus;
		}

		public int GetAgencyIncomeFunds(Agency agency)
		{
			return GetAgencyIncomeFunds(agency, out _);
		}
		
		public int GetAgencyIncomeFunds(Agency agency, out List<ValueModifier> modifiers)
		{
			// Net funds are building funds effects, plus each funds income scaled and ceiled
			// separately, plus government income, minus total upkeep. The modifiers output only
			// holds the government diplomacy entries.
			int income = GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Income_Funds);
			int fundsIncome = 0;
			
			for (int i = 0, e = agency.fundsIncomes.Count; i < e; i++)
			{
				fundsIncome += Mathf.CeilToInt(agency.fundsIncomes[i].value * agency.fundsIncomeMultiplier);
			}
			
			fundsIncome += GetAgencyGovernmentIncome(agency, out modifiers);
			income += fundsIncome;
			
			int upkeep = GetAgencyUpkeepCosts(agency);
			return income - upkeep;
		}
		
		public int GetAgencyGovernmentIncome(Agency agency)
		{
			return GetAgencyGovernmentIncome(agency, out _);
		}
		
		public int GetAgencyGovernmentIncome(Agency agency, out List<ValueModifier> modifiers)
		{
			modifiers = new List<ValueModifier>();
			
			// Government funding is scaled by the agency's income multiplier first. Every
			// diplomacy percentage below takes this scaled figure as its base, so the modifiers
			// add up rather than compound.
			int fundsIncome = (agency.governmentFunding * agency.fundsIncomeMultiplier).RoundToInt();

			foreach (Agency agency2 in universe.agencies)
			{
				// Each other agency adds one modifier, even when its percentage is zero, tagged
				// with the diplomatic status.
				if (agency == agency2) continue;
				Data.Diplomacy diplomacy = GetDiplomacy(agency, agency2);

				float modifier = GetDiplomacyEffectPercentage(agency, agency2, diplomacy.status, Data.Rules.DiplomaticEffects.EffectType.IncreasedFunding);

				modifiers.Add(new ValueModifier(EModifierSource.DiplomacyModifier, EModifierCalc.Percentage, fundsIncome, modifier, $"Diplomacy_Agency_Status_{diplomacy.status}", EPolarity.Positive, agency2.type));
			}
			
			return fundsIncome + GetModifiersSum(modifiers);
		}

		public int GetAgencyGovernmentIncome(Agency agency, int income)
		{
			return GetAgencyGovernmentIncome(agency, income, out _);
		}
		
		public int GetAgencyGovernmentIncome(Agency agency, int income, out List<ValueModifier> modifiers)
		{
			modifiers = new List<ValueModifier>();
			
			// Same calculation as the overload above, but the base amount comes from the caller
			// instead of the agency's governmentFunding.
			int fundsIncome = (income * agency.fundsIncomeMultiplier).RoundToInt();

			foreach (Agency agency2 in universe.agencies)
			{
				if (agency == agency2) continue;
				Data.Diplomacy diplomacy = GetDiplomacy(agency, agency2);

				float modifier = GetDiplomacyEffectPercentage(agency, agency2, diplomacy.status, Data.Rules.DiplomaticEffects.EffectType.IncreasedFunding);

				modifiers.Add(new ValueModifier(EModifierSource.DiplomacyModifier, EModifierCalc.Percentage, fundsIncome, modifier, $"Diplomacy_Agency_Status_{diplomacy.status}", EPolarity.Positive, agency2.type));
			}
			
			return fundsIncome + GetModifiersSum(modifiers);
		}

		public int GetAgencyIncomeScience(Agency agency)
		{
			return GetAgencyIncomeScience(agency, out _);
		}
		
		public int GetAgencyIncomeScience(Agency agency, out List<ValueModifier> modifiers)
		{
			modifiers = new List<ValueModifier>();
			
			int income = GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Income_Science);
			// Building science is scaled and ceiled as one figure. Each science income entry is
			// ceiled separately, so two entries of 1 at multiplier 1.5 give 2 + 2 = 4, not 3.
			income = Mathf.CeilToInt(income * agency.scienceIncomeMultiplier);
			int scienceIncome = 0;
			
			for (int i = 0, e = agency.scienceIncomes.Count; i < e; i++)
			{
				int value = Mathf.CeilToInt(agency.scienceIncomes[i].value * agency.scienceIncomeMultiplier);
				scienceIncome += value;
				
			}
			
			income += scienceIncome;
			
			// Research diplomacy percentages use the combined science income as their base.
			foreach (Agency agency2 in universe.agencies)
			{
				if (agency == agency2) continue;
				Data.Diplomacy diplomacy = GetDiplomacy(agency, agency2);

				float modifier = GetDiplomacyEffectPercentage(agency, agency2, diplomacy.status, Data.Rules.DiplomaticEffects.EffectType.Research);

				modifiers.Add(new ValueModifier(EModifierSource.DiplomacyModifier, EModifierCalc.Percentage, income, modifier, $"Diplomacy_Agency_Status_{diplomacy.status}", EPolarity.Positive, agency2.type));
			}
			
			return income + GetModifiersSum(modifiers);
		}

		public int GetAgencyCostToBuyPlot(Agency agency, Data.Plot plot)
		{
			return 0;
		}
        
		public bool GetAgencyIsBlockerAffordable(Agency agency, Data.Blocker blocker)
		{
			return agency.funds >= GetAgencyCostToBuyBlocker(agency, blocker);
		}
        
		public int GetAgencyCostToBuyBlocker(Agency agency, Data.Blocker blocker)
		{
			return GetAgencyCostToBuyBlocker(agency, blocker, out _);
		}
        
		public int GetAgencyCostToBuyBlocker(Agency agency, Data.Blocker blocker, out List<ValueModifier> modifiers)
		{
			modifiers = new List<ValueModifier>();
			
			bool isResearch = false;
			float researchValue = 0f;
			// The obstruction research adds a percentage modifier on whichever base cost applies.
			// That base is either the blocker's custom cost or the rules' cost for its category.
			if (HasAgencyCompletedResearch(agency, new [] { "Base_Era1_BaseObstructionBoost" }))
			{
				researchValue = GetResearch("Base_Era1_BaseObstructionBoost", false).value;
				isResearch = true;
			}
			
			if (blocker.useCustomCost)
			{
				if (isResearch)
					modifiers.Add(new ValueModifier(EModifierSource.ResearchBoost, EModifierCalc.Percentage, blocker.customCost, researchValue, "Base_Era1_BaseObstructionBoost", EPolarity.Positive, Agency.Type.None));
				
				// Custom-cost blockers return here and never look up the category cost. Neither
				// path clamps the result.
				return blocker.customCost + GetModifiersSum(modifiers);
			}

			if (isResearch)
				modifiers.Add(new ValueModifier(EModifierSource.ResearchBoost, EModifierCalc.Percentage, gamedata.rules.blocker.GetCost(blocker.costCategory), researchValue, "Base_Era1_BaseObstructionBoost", EPolarity.Positive, Agency.Type.None));
			
			return gamedata.rules.blocker.GetCost(blocker.costCategory) + GetModifiersSum(modifiers);
		}
        
		public void AgencyGenerateRecruit(Agency agency, int traitTier = -1)
		{
			// During replay the method returns before drawing any random numbers or enqueuing
			// anything.
			if (Host.isReplayingHistory)
				return;
            
			Data.Rules.RecruitGeneration recruitRules = gamedata.rules.astronautRecruitGeneration;

			// Generate random astronaut
			NetMessages.CrewAddRecruit message = new NetMessages.CrewAddRecruit
			{
				guid = Guid.NewGuid().ToString(),
				agency = agency,
				type = CrewMember.Type.Astronaut,
				gender = (CrewMember.Gender)UnityEngine.Random.Range(0, Enum.GetValues(typeof(CrewMember.Gender)).Length)
			};

			(string firstName, string lastName) = ScriptableObjectSingleton<ViewData>.instance.GenerateCrewMemberName(agency, message.gender);
			message.firstName = firstName;
			message.lastName = lastName;
			message.customName = null;
            
			message.trait = GenerateRandomAstronautTrait(agency, traitTier);
			// The trait lookup never yields null; Trait_None or an unknown id gives a default
			// AstronautTrait.
			AstronautTrait trait = GetAstronautTrait(message.trait);
			
			// Generate portrait
			message.portraitAssetId = MonoBehaviourSingleton<Bundles>.instance.GeneratePortraitID(message.gender);
            
			// Work out birthdate
			int minMonths = recruitRules.minAge;
			int maxMonths = recruitRules.maxAge;
			// Despite their names, minMonths and maxMonths hold ages in years. The +1 makes maxAge
			// reachable with Unity's exclusive integer Range, and 0 to 11 extra months are added.
			// Example: ages 25 to 30 give offsets of 300 to 371 turns, one turn per month.
			var monthOffset = UnityEngine.Random.Range(minMonths, maxMonths + 1) * 12 + UnityEngine.Random.Range(0, 12);
			message.birthDate = gamedata.GetDate(universe.turn - monthOffset);
            
			// Work out retirementDate
			int retirementYears = UnityEngine.Random.Range(recruitRules.minRetirementAge, recruitRules.maxRetirementAge);

			if (trait.Id == AstronautTrait.TraitId.Trait_Longevity)
			{
				retirementYears += trait.Value;
			}
			
			message.retirementDate = gamedata.GetDate(message.birthDate.turn + (retirementYears*12));
            
			
			// Work out monthlySalary
			var baseSalary = recruitRules.baseSalary * trait.SalaryMultiplier;
			// The fluctuation multiplies the trait-scaled base salary. Example: base 10, trait
			// multiplier 1.5 and fluctuation 1.2 give a salary of 18 and a hire cost of 180.
			var salaryFluctuation = UnityEngine.Random.Range(recruitRules.minFluctuation, recruitRules.maxFluctuation);
			message.monthlySalary = (salaryFluctuation * baseSalary).RoundToInt();
			
			//Work out Hire Cost
			message.hireCost = (message.monthlySalary) * 10;

			// Enqueue the message
			history.Enqueue(message, true);
			history.Step(); //force active simulation update
		}

		public void AgencyRemoveRecruit(Agency agency, CrewMember crewMember)
		{
			if (Host.isReplayingHistory)
				return;

			// Enqueue the message
			var message = new NetMessages.CrewRemoveRecruit
			{
				agency = agency,
				guid = crewMember.guid,
			};
			history.Enqueue(message, true);
			history.Step(); //force active simulation update
		}
		
		//Generate a Random AstronautTrait and return the AstronautTraitID
		public AstronautTrait.TraitId GenerateRandomAstronautTrait(Agency agency, int traitTier = -1)
		{
			// The trait pool comes from the agency's recruit talent tier. If any trait has the
			// requested level, the pool is narrowed to that level; otherwise the whole pool is
			// kept, which covers the default of -1.
			var recruitTalentTier = GetAgencyRecruitTalentTier(agency);
			var talentsToChooseFrom = gamedata.GetValidAstronautTraits(recruitTalentTier);

			if (talentsToChooseFrom.Any(trait => trait.Level == traitTier))
			{
				talentsToChooseFrom.RemoveAll(trait => !(trait.Level == traitTier));
			}

			if (talentsToChooseFrom.Count > 0)
			{
				AstronautTrait.TraitId randomTrait = AstronautTrait.TraitId.Trait_None;
				List<AstronautTrait.TraitId> validTraits = new List<AstronautTrait.TraitId>();

				foreach (var astronautTrait in talentsToChooseFrom)
				{
					// A unique trait is offered only if no current astronaut and no recruit in the
					// pool already has it.
					if (!astronautTrait.IsUnique ||
					    (agency.astronauts.All(a => a.Trait.Id != astronautTrait.Id) &&
					     agency.astronautRecruitPool.All(a => a.Trait.Id != astronautTrait.Id))
					   )
					{
						validTraits.Add(astronautTrait.Id);
					}
				}

				if (validTraits.Count > 0)
				{
					randomTrait = validTraits[UnityEngine.Random.Range(0, validTraits.Count)];
				}

				// When no trait passes, the result is Trait_None.
				return randomTrait;
			}

			return AstronautTrait.TraitId.Trait_None;
		}
		
		public AstronautTrait GetAstronautTrait(AstronautTrait.TraitId id)
		{
			if (id == AstronautTrait.TraitId.Trait_None)
			{
				return new AstronautTrait();
			}
			
			AstronautTrait trait = Array.Find(gamedata.astronautTraits, astronautTrait => astronautTrait.Id == id) ?? new AstronautTrait();

			return trait;
			
		}

		public int GetAgencyRecruitTalentTier(Agency agency)
		{
			// The talent tier is the summed strength of complete Recruit_Talent_Tier buildings,
			// including any adjacency bonuses.
			return GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Recruit_Talent_Tier);
		}
		
		public int GetCrewMemberAgeYears(CrewMember crewMember)
		{
			// Turns are months, so the age is the turn difference divided by 12 and floored.
			// Example: 371 turns gives 30 years.
			return Mathf.FloorToInt((universe.turn - crewMember.birthDate.turn) / 12f);
		}
		
		public int GetCrewMemberRetirementAgeYears(CrewMember crewMember)
		{
			return Mathf.FloorToInt((crewMember.retirementDate.turn - crewMember.birthDate.turn) / 12f);
		}
	}
}
