/*
 * Computes payload-related values for an agency: which payloads are unlocked and usable on a
 * mission, and their build time, cost, reliability and auto-resolve chance, plus mission slot
 * counts. Most calculations start from a base value and collect ValueModifier entries from
 * research, agency traits, building effects and other sources into a list that is also handed back
 * through an out parameter. The result is the base plus the sum of each entry's ModifiedValue.
 * Overloads without the out parameter run the same calculation and discard the list. Reliability
 * and auto-resolve results are clamped to 1..99, and AdvancePayloadAge advances construction of
 * every agency's payloads and posts a notification when one finishes.
 */
namespace Valrovel.View
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Valrovel.Common.Utilities;
	using static Valrovel.Data;
	using View.Payload;
	using Model.Modifiers;
	using UnityEngine;
	using Model.ConstructionTraits;
	using Model.AstronautTraits;


	using GameplayData = MissionGameplaySimulation.GameplayData;

	public partial class Simulation
	{
		/// <summary>
		/// Gives a result only when launchTurn is at least minTurn. A SubOptimal launch gives
		/// Penalty. An Optimal launch counts the Optimal turns from minTurn up to launchTurn - 1.
		/// For example, with minTurn 3, launchTurn 6 and turns 3, 4 and 5 all Optimal, the count is
		/// 3. Every other case returns Invalid.
		/// </summary>
		[Obsolete]
		public Data.LaunchReliabilityBonus GetAgencyLaunchReliabilityBonus(Agency agency, Data.MissionTemplate.LaunchWindow launchWindow, int launchTurn, int minTurn, Data.VehicleUpgrade vehicleUpgrade = null)
		{
			Data.LaunchRecommendation launchRecommendation = GetAgencyLaunchRecommendation(agency, launchWindow, launchTurn, vehicleUpgrade, null, null);
			if (launchTurn >= minTurn)
			{
				if (launchRecommendation == Data.LaunchRecommendation.Optimal)
				{
					int optimalCounter = minTurn;
					int numOptimal = 0;
					// The loop stops once five Optimal turns are found, so the count never exceeds
					// five however far launchTurn lies past minTurn.
					int maxAllowedOptimal = 6 - 1;

					while (optimalCounter < launchTurn && numOptimal < maxAllowedOptimal)
					{
						if (GetAgencyLaunchRecommendation(agency, launchWindow, optimalCounter, vehicleUpgrade) == Data.LaunchRecommendation.Optimal)
						{
							++numOptimal;
						}
						++optimalCounter;
					}

					// The count is cast straight to the enum, so the bonus's numeric value equals
					// the number of Optimal turns found.
					return (Data.LaunchReliabilityBonus)numOptimal;
				}
				else if (launchRecommendation == Data.LaunchRecommendation.SubOptimal)
					return Data.LaunchReliabilityBonus.Penalty;
			}

			return Data.LaunchReliabilityBonus.Invalid;
		}

		/// <summary>
		/// With a body given, the filtered sequence is lazy and is evaluated each time it is
		/// enumerated. PlanetaryBody.None returns every template.
		/// </summary>
		public IEnumerable<Data.MissionTemplate> GetMissionTemplates(Data.PlanetaryBody planetaryBody = Data.PlanetaryBody.None)
		{
			if (planetaryBody != Data.PlanetaryBody.None)
				return gamedata.missionTemplates.Where((m) => m.planetaryBody == planetaryBody);
			else
				return gamedata.missionTemplates;
		}

		/// <summary>
		/// Copies the incomplete missions into a new list, so later changes to agency.missions do
		/// not alter the returned sequence.
		/// </summary>
		public static IEnumerable<Mission> GetActiveMissions(Agency agency)
		{
			List<Mission> actives = new List<Mission>();
			foreach(Mission mission in agency.missions)
			{
				if (!mission.IsComplete)
					actives.Add(mission);
			}
			return actives;
		}

		public IEnumerable<Data.Payload> GetAgencyAvailablePayloads(Agency agency)
		{
			// Where is lazy, so unlock state is checked when the caller enumerates, not when this
			// method returns.
			return gamedata.payloads.Where((payload) =>
			{
				return GetAgencyPayloadIsUnlocked(agency, payload);
			});
		}

		/// <summary>
		/// Convenience overload that discards the modifier breakdown. The cost, reliability and
		/// slot overloads below follow the same pattern.
		/// </summary>
		public int GetAgencyPayloadBuildTime(Agency agency, Data.Payload payload)
		{
			List<ValueModifier> modifiers = null;
			return GetAgencyPayloadBuildTime(agency, payload, out modifiers);
		}

		/// <summary>
		/// Both the research boost and the traits are built against the unmodified
		/// DefaultBuildTime, so percentage modifiers do not compound on each other. Each trait is
		/// Percentage or Constant according to its isPercentageMultiplier flag.
		/// </summary>
		public int GetAgencyPayloadBuildTime(Agency agency, Data.Payload payload, out List<ValueModifier> modifiers)
		{
			int buildTime = payload.DefaultBuildTime;
			modifiers = new List<ValueModifier>();

			if (HasAgencyCompletedResearch(agency, new string[] { "Missions_Era2_PayloadBuildBoost" }))
			{
				Data.Research research = GetResearch("Missions_Era2_PayloadBuildBoost", false);
				modifiers.Add(new ValueModifier(EModifierSource.ResearchBoost, EModifierCalc.Percentage, buildTime, research.value, "Missions_Era2_PayloadBuildBoost", EPolarity.Positive));
			}

			IEnumerable<AgencyTrait> buildBoostTraits = agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.PayloadBuildTime);
			foreach (AgencyTrait trait in buildBoostTraits)
			{
				modifiers.Add(new ValueModifier(EModifierSource.AgencyTrait, trait.isPercentageMultiplier ? EModifierCalc.Percentage : EModifierCalc.Constant, buildTime, trait.value, trait.id, trait.ModifierPolarity));
			}

			// Unlike the cost calculation, no floor is applied to this sum.
			return buildTime + GetModifiersSum(modifiers);
		}

		/// <summary>
		/// Adds each modifier's ModifiedValue. An empty list yields 0.
		/// </summary>
		private int GetModifiersSum(List<ValueModifier> modifiers)
		{
			int sum = 0;
			foreach (ValueModifier vm in modifiers)
			{
				sum += vm.ModifiedValue;
			}
			return sum;
		}

		public bool GetAgencyPayloadIsUnlocked(Agency agency, Data.Payload payload)
		{
			// A payload counts as unlocked exactly when the research named by its ResearchId is
			// completed.
			return HasAgencyCompletedResearch(agency, new string[] { payload.ResearchId });
		}

		/// <summary>
		/// The checks run in order and the first failure returns false. A template with no phases
		/// accepts any payload before the agency-type, module, crew and unlock checks are reached.
		/// </summary>
		public bool GetAgencyMissionSupportsPayload(Agency agency, MissionTemplate missionTemplate, Data.Payload payload)
		{
			if (missionTemplate.phases.Length == 0)
				return true;

			// An empty dependency list, or one that contains Agency.Type.None, lets any agency use
			// the payload.
			if (payload.agencyTypeDependencies.Length > 0 && !payload.agencyTypeDependencies.Contains(Agency.Type.None) && !payload.agencyTypeDependencies.Contains(agency.type))
				return false;


			if (payload.Modules == null || payload.Modules.Length == 0)
				return false;

			// Maximum crew depends on the agency's current Mars readiness, so the same payload can
			// pass or fail as readiness changes.
			if (payload.GetMaxCrew(agency.marsReadinessCurrent) < missionTemplate.minCrew)
				return false;

			if (!GetAgencyPayloadIsUnlocked(agency, payload))
				return false;

			return true;
		}

		/// <summary>
		/// Returns the payload's weight. The template argument is not used, and a null payload has
		/// mass 0.
		/// </summary>
		public int GetPayloadMass(Data.Payload payload, MissionTemplate missionTemplate = null)
		{
			if (payload == null)
				return 0;
			return payload.weight;
		}

		public int GetAgencyPayloadCost(Agency agency, Data.Payload payload)
		{
			List<ValueModifier> modifiers = null;
			return GetAgencyPayloadCost(agency, payload, out modifiers);
		}

		public int GetAgencyPayloadCost(Agency agency, Data.Payload payload, out List<ValueModifier> modifiers)
		{
			// The list is created before the null check, so callers get an empty breakdown, never
			// null, when the payload is null.
			modifiers = new List<ValueModifier>();

			if (payload == null)
				return 0;

			int cost = payload.Cost;

			int buildingCosteffect = GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Payload_Cost);
			if (buildingCosteffect != 0)
			{
				// Building strength is divided by 100, so a strength of -10 is passed on as -0.1.
				modifiers.Add(new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, cost, buildingCosteffect / 100f, null, EPolarity.Positive, Agency.Type.None));
			}

			IEnumerable<AgencyTrait> costTraits = agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.PayloadBuildCost);
			foreach(AgencyTrait trait in costTraits)
			{
				modifiers.Add(new ValueModifier(EModifierSource.AgencyTrait, trait.isPercentageMultiplier ? EModifierCalc.Percentage : EModifierCalc.Constant, cost, trait.value, trait.id, trait.ModifierPolarity));
			}

			// The total is floored at 0, so large discounts cannot produce a negative cost.
			return Mathf.Max(0, cost + GetModifiersSum(modifiers));
		}

		public int GetMissionPayloadCost(Agency agency, Data.Payload payload, Mission mission)
		{
			List<ValueModifier> modifiers = null;
			return GetMissionPayloadCost(agency, payload, mission, out modifiers);
		}

		/// <summary>
		/// The cost already includes the agency modifiers, so only the joint-mission modifier is
		/// added here. The out list still reports both groups for display. The mission argument
		/// must not be null.
		/// </summary>
		public int GetMissionPayloadCost(Agency agency, Data.Payload payload, Mission mission, out List<ValueModifier> modifiers)
		{
			int cost = GetAgencyPayloadCost(agency, payload, out List<ValueModifier> agencyModifiers);

			List<ValueModifier> missionModifiers = new List<ValueModifier>();
			if (mission.IsJointMission)
			{
				MissionTemplate.JointMission jm = mission.templateInstance.jointMission;
				// The partner's share is the cost minus the modified amount. For example, a cost
				// of 100 with a modified amount of 60 gives a share of 40, which is added as a
				// modifier of -40.
				int otherAgencyContribution = cost - GetJointMissionModifiedAmount(cost, jm.otherAgencyContribution);
				missionModifiers.Add(new ValueModifier(EModifierSource.JointMission, -otherAgencyContribution, null, EPolarity.Positive, jm.friendlyAgency.type));
			}

			modifiers = new List<ValueModifier>();
			modifiers.AddRange(agencyModifiers);
			modifiers.AddRange(missionModifiers);

			return cost + GetModifiersSum(missionModifiers);
		}

		public bool GetAgencyIsPayloadAffordable(Agency agency, Data.Payload payload, Mission mission)
		{
			int cost = GetMissionPayloadCost(agency, payload, mission);
			// A cost exactly equal to the agency's funds still counts as affordable.
			return cost <= agency.funds;
		}

		public Data.Payload[] GetAgencyMissionPayloads(Agency agency, Mission mission, Func<Data.Payload, bool> predicate = null)
		{
			return GetAgencyMissionPayloads(agency, mission.template, predicate);
		}

		/// <summary>
		/// For each default payload id for the agency's type and readiness, scans every payload in
		/// gamedata. Matches pass the agency-type and predicate filters, and each one is added as a
		/// Copy, so changes made by callers do not touch gamedata. An id that appears twice
		/// produces two copies.
		/// </summary>
		public Data.Payload[] GetAgencyMissionPayloads(Agency agency, MissionTemplate missionTemplate, Func<Data.Payload, bool> predicate = null)
		{
			List<Data.Payload> payloads = new List<Data.Payload>();

			string[] payloadIds = missionTemplate.GetDefaultPayloadsIds(agency.type, agency.marsReadinessCurrent);
			foreach (string id in payloadIds)
			{
				foreach (Data.Payload p in gamedata.payloads)
				{
					if (id == p.id)
					{
						if (agency == null || p.agencyTypeDependencies.Length == 0 || p.agencyTypeDependencies.Contains(agency.type))
						{
							if (predicate == null || predicate(p))
								payloads.Add(p.Copy());
						}
					}
				}
			}

			return payloads.ToArray();
		}

		/// <summary>
		/// Maps each module type required by any task in a phase to the payload module of that
		/// type, together with the list of phase indices that need it. For example, if phases 0 and
		/// 2 both need a Lander-type module, one entry holds that module with phases [0, 2]. A null
		/// payload gives an empty list.
		/// </summary>
		public static List<PayloadSelectState.ModuleData> GetValidPayloadModules(Mission mission, Data.Payload payload)
		{
			List<Data.Payload.Module> inputModules = new List<Data.Payload.Module>();
			List<PayloadSelectState.ModuleData> validModules = new List<PayloadSelectState.ModuleData>();

			if (payload != null)
			{
				inputModules.AddRange(payload.Modules);

				for (int i = 0; i < mission.template.phases.Length; ++i)
				{
					// Types are de-duplicated per phase, so a phase index is added at most once to
					// a module's phase list even when several tasks need the same type.
					List<string> phaseModuleTypes = new List<string>();
					foreach (MissionTemplate.Phase.Task task in mission.template.phases[i].tasks)
					{
						foreach(Data.Payload.Module.EType type in task.validModuleTypes)
						{
							if (!phaseModuleTypes.Contains(type.ToString()))
							{
								phaseModuleTypes.Add(type.ToString());
							}
						}
					}

					foreach (string phaseModuleType in phaseModuleTypes)
					{
						// Types are compared by their string names. A required type the payload
						// lacks is logged as an error and skipped, so that phase simply has no
						// entry for it.
						if (inputModules.All(m => m.type.ToString() != phaseModuleType))
						{
							Debug.LogErrorFormat("[Payload Select] Error: Payload {0} has no module of type {1} required by mission {2}", payload.id, phaseModuleType, mission.template.id);
							continue;
						}

						// Find takes the first module of the type, so any later modules of the
						// same type are never offered.
						Data.Payload.Module payloadModule = inputModules.Find(m => m.type.ToString() == phaseModuleType);

						// The first phase that needs a module type creates its entry. Later phases
						// append their index to that same entry.
						if (validModules.All(m => m.module.type != payloadModule.type))
						{
							validModules.Add(new PayloadSelectState.ModuleData { module = payloadModule, phases = new List<int> { i } });
						}
						else
						{
							validModules.Find(m => m.module.type == payloadModule.type).phases.Add(i);
						}
					}
				}
			}

			return validModules;
		}

		public int GetAgencyPayloadReliability(Agency agency, Mission mission, Vehicle vehicle = null)
		{
			List<ValueModifier> modifiers;
			return GetAgencyPayloadReliability(agency, mission, out modifiers, vehicle);
		}

		/// <summary>
		/// Falls back to the mission's own vehicle when none is passed, then unpacks the mission's
		/// training, request type, readiness, crew, mutators, launch data and gameplay data into
		/// the full overload. The mission's fields are read directly, so a non-null mission is
		/// expected.
		/// </summary>
		public int GetAgencyPayloadReliability(Agency agency, Mission mission, out List<ValueModifier> modifiers, Vehicle vehicle = null)
		{
			if (vehicle == null && mission?.vehicle != null)
				vehicle = mission.vehicle;

			return GetAgencyPayloadReliability(agency, mission?.Payload, out modifiers, vehicle, mission.ModifiedMissionTraining, mission.requestMissionType, mission.marsReadiness, mission.astronauts.ToArray(), mission.mutatorEffects, vehicle?.vehicleUpgrade, vehicle?.contractor, mission.launchRecommendation, mission.launchResult, mission.gameplayData);
		}

		public int GetAgencyPayloadReliability(Agency agency, Data.Payload payload, Vehicle vehicle = null, MissionTraining missionTraining = default, MissionTemplate.RequestMissionType requestMissionType = null, MarsReadiness marsReadiness = null, CrewMember[] crewMembers = null, List<Effect> missionMutators = null, VehicleUpgrade vehicleUpgrade = null, Contractor contractor = null, LaunchRecommendation launchRecommendation = LaunchRecommendation.Optimal, Mission.LaunchResult launchResult = null, GameplayData missionGameplayData = null)
		{
			List<ValueModifier> modifiers;
			return GetAgencyPayloadReliability(agency, payload, out modifiers, vehicle, missionTraining, requestMissionType, marsReadiness, crewMembers, missionMutators, vehicleUpgrade, contractor, launchRecommendation, launchResult, missionGameplayData);
		}

		/// <summary>
		/// The base reliability comes from the payload at the given Mars readiness, or at the
		/// agency's current readiness when none is given. Every other source is appended as a
		/// modifier, and the clamped sum is returned. For example, a base of 70 plus 5 for
		/// difficulty plus modifiers summing to 30 gives 105, which is clamped to 99.
		/// </summary>
		public int GetAgencyPayloadReliability(Agency agency, Data.Payload payload, out List<ValueModifier> modifiers, Vehicle vehicle = null, MissionTraining missionTraining = default, MissionTemplate.RequestMissionType requestMissionType = null, MarsReadiness marsReadiness = null, CrewMember[] crewMembers = null, List<Effect> missionMutators = null, VehicleUpgrade vehicleUpgrade = null, Contractor contractor = null, LaunchRecommendation launchRecommendation = LaunchRecommendation.Optimal, Mission.LaunchResult launchResult = null, GameplayData missionGameplayData = null)
		{
			modifiers = new List<ValueModifier> { };
			if (payload == null)
				return 0;

			float reliability = payload.GetReliability(marsReadiness ?? agency?.marsReadinessCurrent);
			// The difficulty adjustment is added to the base rather than to the list, so it never
			// appears in the returned breakdown.
			reliability += agency.isAI ? gamedata.rules.aiPayloadReliabilityModifier.Get(universe.scenarioModification.aiDifficulty) : gamedata.rules.playerPayloadReliabilityModifier.Get(universe.scenarioModification.missionDifficulty);

			if((requestMissionType?.type == MissionTemplate.RequestMissionType.EType.ExperimentalPayload))
			{
				// The request value is a fraction and is scaled by 100 into percentage points, so
				// 0.05 becomes 5. Trait and vehicle upgrade values are scaled the same way.
				modifiers.Add(new ValueModifier(EModifierSource.RequestMission, requestMissionType.GetValue(false) * 100f, requestMissionType.type.ToString()));
			}

			IEnumerable<AgencyTrait> reliabilityTraits = agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.PayloadReliability);
			foreach (Data.AgencyTrait trait in reliabilityTraits)
			{
				modifiers.Add(new ValueModifier(EModifierSource.AgencyTrait, trait.value * 100f, trait.id, trait.ModifierPolarity));
			}

			if (crewMembers != null)
			{
				foreach(CrewMember member in crewMembers)
				{
					if(member.Trait.Type == AstronautTrait.EffectType.ModuleReliability)
					{
						modifiers.Add(new ValueModifier(EModifierSource.Crew, member.Trait.Value, member.Trait.LocalisationTag()));
					}
				}
			}

			if(missionMutators != null)
			{
				foreach(Effect e in missionMutators)
				{
					if(e.type == Effect.Type.Payload_Reliability)
					{
						// A strength of zero is tagged Positive.
						EPolarity polarity = e.strength >= 0 ? EPolarity.Positive : EPolarity.Negative;
						modifiers.Add(new ValueModifier(EModifierSource.NarrativeEvent, e.strength, null, polarity));
					}
				}
			}

			if(payload?.ConstructionTrait != null)
			{
				// The pattern match adds a modifier only when the indexer yields a
				// ConstructionTraitEffect, so a null entry is skipped.
				if(payload.ConstructionTrait[ConstructionTraitEffect.EType.PayloadReliability] is ConstructionTraitEffect constructionTraitEffect)
				{
					modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait, constructionTraitEffect.Value, null, constructionTraitEffect.ModifierPolarity));
				}
			}

			if(vehicle?.ConstructionTrait != null)
			{
				if(vehicle.ConstructionTrait[ConstructionTraitEffect.EType.PayloadReliability] is ConstructionTraitEffect constructionTraitEffect)
				{
					modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait, constructionTraitEffect.Value, null, constructionTraitEffect.ModifierPolarity));
				}
			}

			if (payload != null && missionTraining.type == MissionTraining.EType.PayloadReliability)
			{
				// crewMembers is converted with ToList here, so a non-null crew array is needed
				// whenever the training type is PayloadReliability.
				MissionTraining modifiedTraining = missionTraining.GetModifiedTraining(vehicle, launchRecommendation, crewMembers.ToList());
				modifiers.Add(new ValueModifier(EModifierSource.MissionTraining, modifiedTraining.Value, modifiedTraining.type.ToString()));
			}

			if(vehicleUpgrade != null)
			{
				if(vehicleUpgrade.effect.type == VehicleUpgrade.Effect.EType.PayloadReliability)
				{
					modifiers.Add(new ValueModifier(EModifierSource.VehicleUpgrade, vehicleUpgrade.effect.value * 100f, vehicleUpgrade.id));
				}
			}

			if (contractor != null)
            {
				foreach(Contractor.Effect effect in contractor.effects)
                {
					if(effect.effectType == Contractor.EffectType.PayloadReliability)
                    {
						// Each matching contractor effect is valued separately, taking both the
						// vehicle's and the payload's construction traits into account, and each
						// adds its own modifier.
						float value = GetAgencyContractorEffectValue(agency, effect, vehicle?.ConstructionTrait, payload?.ConstructionTrait);
						modifiers.Add(new ValueModifier(EModifierSource.Contractor, value, contractor.id));
                    }
                }
            }

			int buildingReliabilityEffect = GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Payload_Reliability);
			if (buildingReliabilityEffect != 0)
			{
				modifiers.Add(new ValueModifier(EModifierSource.BuildingEffect, buildingReliabilityEffect));
			}

			// The two research boosts are checked independently, so an agency that has completed
			// both gets both.
			if (HasAgencyCompletedResearch(agency, new string[] { "Missions_Era1_PayloadReliabilityBoost" }))
			{
				Data.Research research = GetResearch("Missions_Era1_PayloadReliabilityBoost", false);
				modifiers.Add(new ValueModifier(EModifierSource.ResearchBoost, research.value, "Missions_Era1_PayloadReliabilityBoost"));
			}

			if (HasAgencyCompletedResearch(agency, new string[] { "Missions_Era4_PayloadReliabilityBoost" }))
			{
				Data.Research research = GetResearch("Missions_Era4_PayloadReliabilityBoost", false);
				modifiers.Add(new ValueModifier(EModifierSource.ResearchBoost, research.value, "Missions_Era4_PayloadReliabilityBoost"));
			}

			// Only the first event data entry is used, and the count check ensures that entry
			// exists.
			if((launchResult?.launchEvent?.type == Mission.LaunchResult.LaunchEvent.Type.ModuleReliabilityModification) && launchResult.launchEvent.eventDatas != null && launchResult.launchEvent.eventDatas.Count > 0)
			{
				modifiers.Add(new ValueModifier(EModifierSource.LaunchEvent, launchResult.launchEvent.eventDatas[0].value, launchResult.launchEvent.id));
			}

			if(missionGameplayData != null)
			{
				// Values that are approximately zero are skipped, so the breakdown does not list
				// an entry that changes nothing.
				if(!Mathf.Approximately(missionGameplayData.reliabiltyModifier, 0.0f))
				{
					modifiers.Add(new ValueModifier(EModifierSource.MissionGameplay, missionGameplayData.reliabiltyModifier));
				}
			}

			// The clamp to 1..99 is applied before rounding.
			return MathUtility.RoundToInt(Mathf.Clamp(reliability + GetModifiersSum(modifiers), 1, 99));
		}

		/// <summary>
		/// The base is the Mars readiness percentage for a final Mars mission that has readiness
		/// data, and otherwise the payload reliability, which is already clamped. Bonuses are then
		/// added for challenging request types, for past successes of the same template and for the
		/// launch event's rating. The total is clamped again to 1..99.
		/// </summary>
		public int GetAgencyAutoResolveChance(Agency agency, Mission mission, Mission.LaunchResult.LaunchEvent launchEvent, out List<ValueModifier> modifiers)
		{
			modifiers = new List<ValueModifier>();
			int baseReliability;

			if (mission != null && mission.template.IsFinalMarsMission && mission.marsReadiness != null)
			{
				baseReliability = mission.marsReadiness.GetPercentage();
			}
			else
			{
				// A null vehicle makes the reliability overload use the mission's own vehicle.
				baseReliability = GetAgencyPayloadReliability(agency, mission, null);
			}

			switch (mission?.requestMissionType?.type)
			{
				case MissionTemplate.RequestMissionType.EType.Challenging_1:
				case MissionTemplate.RequestMissionType.EType.Challenging_2:
				case MissionTemplate.RequestMissionType.EType.Challenging_3:
					modifiers.Add(new ValueModifier(EModifierSource.RequestMission, gamedata.rules.autoresolveChallengingModifier, mission.requestMissionType.type.ToString(), EPolarity.Positive));
					break;
			}


			if (mission != null)
			{
				// Counts this agency's successful missions whose template id matches the current
				// one, ignoring case.
				int successCount = agency.missions.Count(m => m.IsSuccess && string.Equals(m.template.id, mission.template.id, StringComparison.OrdinalIgnoreCase));
				// The capped count is multiplied by the per-mission increase. For example, 3
				// successes with a cap of 2 and an increase of 5 gives +10.
				successCount = Mathf.Min(successCount, gamedata.rules.autoresolvePerMissionMax);
				modifiers.Add(new ValueModifier(EModifierSource.AutoresolveMissionCompletion, successCount * gamedata.rules.autoresolvePerMissionIncrease, mission.template.id, EPolarity.Positive));
			}

			if (launchEvent != null)
			{
				// Ratings other than Negative and Positive add no modifier.
				switch (launchEvent.rating)
				{
					case Mission.LaunchResult.LaunchEvent.Rating.Negative:
						modifiers.Add(new ValueModifier(EModifierSource.LaunchEvent, gamedata.rules.autoresolveNegativeLaunchModifier, launchEvent.id, EPolarity.Positive));
						break;

					case Mission.LaunchResult.LaunchEvent.Rating.Positive:
						modifiers.Add(new ValueModifier(EModifierSource.LaunchEvent, gamedata.rules.autoresolvePositiveLaunchModifier, launchEvent.id, EPolarity.Positive));
						break;
				}
			}

			return Mathf.Clamp(baseReliability + GetModifiersSum(modifiers), 1, 99);
		}

		public bool CanAgencyAutoResolveMission(Mission mission)
		{
			// Under RequestMissions, a null mission or one without a request type cannot be
			// auto-resolved.
			return universe.scenarioModification.autoResolve == EAutoResolve.AllMissions || (universe.scenarioModification.autoResolve == EAutoResolve.RequestMissions && mission?.requestMissionType != null);
		}

		private void AdvancePayloadAge()
		{
			foreach (Agency agency in universe.agencies)
			{
				foreach (Data.Payload payload in agency.payloads)
				{
					// isComplete holds IsUnderConstruction, so only payloads still under
					// construction are ticked.
					bool isComplete = payload.IsUnderConstruction;

					if (isComplete)
						payload.TickRemainingConstructionTime();

					// The notification fires once the remaining time, read after the tick, reaches
					// zero or less.
					if (isComplete && payload.RemainingConstructionTime <= 0)
					{
						agency.notifications.Add(new Notification
						{
							id = "Notification_Vehicle_Complete",
							parameters = new string[] { "payload", ScriptableObjectSingleton<Localisation>.instance.Localise("Name_"+payload.id), "guid", payload.guid },
							type = Data.Notification.EType.PayloadComplete,
							turn = universe.turn,
							lookupString = payload.guid,
						});
					}
				}
			}
		}

		public bool GetAgencyMissionSupportsVehicle(Agency agency, Mission mission, Vehicle vehicle)
		{
			// A sounding rocket mission with no payload accepts only the booster whose id is
			// Rocket_Viking, compared ignoring case.
			if (mission.Payload == null && mission.template.IsSoundingRocking)
			{
				if (string.Equals(vehicle.booster.id, "Rocket_Viking", StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			if (mission.Payload == null)
				return false;

			// The vehicle is rejected if another of the agency's missions already holds it. Only
			// the first mission found with that guid is checked.
			Mission otherMission = agency.missions.FirstOrDefault(m => m.vehicle != null && m.vehicle.guid == vehicle.guid);
			if (otherMission != null && otherMission != mission)
			{
				return false;
			}

			// A capacity exactly equal to the payload mass is accepted.
			if (GetAgencyVehicleCapacity(agency, vehicle, mission.template.distance) < GetPayloadMass(mission.Payload, mission.template))
			{
				return false;
			}

			return true;
		}

		public int GetAgencyAvailableMissionSlots(Agency agency)
		{
			// Maximum slots minus the number of incomplete missions, floored at 0 when the agency
			// has more active missions than slots.
			return Mathf.Max(0, GetAgencyMaxMissionSlots(agency) - agency.missions.Count((m) => !m.IsComplete));
		}

		public int GetAgencyMaxMissionSlots(Agency agency)
		{
			List<ValueModifier> modifiers;
			return GetAgencyMaxMissionSlots(agency, out modifiers);
		}

		/// <summary>
		/// Starts from the rules' maximumMissionSlots and adds the building effect and each
		/// MissionSlots trait value.
		/// </summary>
		public int GetAgencyMaxMissionSlots(Agency agency, out List<ValueModifier> modifiers)
		{
			modifiers = new List<ValueModifier>();

			int missionSlotEffect = GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Mission_Slots);
			if (missionSlotEffect != 0)
			{
				modifiers.Add(new ValueModifier(EModifierSource.BuildingEffect, missionSlotEffect));
			}

			IEnumerable<AgencyTrait> missionSlotTraits = agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.MissionSlots);
			foreach (Data.AgencyTrait trait in missionSlotTraits)
			{
				modifiers.Add(new ValueModifier(EModifierSource.AgencyTrait, trait.value, trait.id, trait.ModifierPolarity));
			}

			return gamedata.rules.maximumMissionSlots + GetModifiersSum(modifiers);
		}

		/// <summary>
		/// Discards the modifier breakdown from the out overload.
		/// </summary>
		public int GetAgencyMaxMissionSlotsTotal(Agency agency)
		{
			List<ValueModifier> modifiers;
			return GetAgencyMaxMissionSlotsTotal(agency, out modifiers);
		}
	}
}
