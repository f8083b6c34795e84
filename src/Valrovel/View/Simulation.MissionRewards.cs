/*
 * Works out what an agency earns from a mission by starting from the mission's base rewards and
 * layering adjustments onto a ModifiedMissionRewards object. Base values are adjusted first:
 * lucrative request missions replace them, then a difficulty multiplier scales them and joint
 * missions halve them. After that, percentage modifiers are stacked from many sources: milestones,
 * launch events, planets, crew, payload construction traits, training, request type, contractor,
 * buildings and joint-mission bonuses. Each modifier is given the base value as it stands when the
 * modifier is created, so every base-value change has to come before the first AddModifier call.
 * The optional flags let callers leave out the milestone, contractor or bonus-objective parts.
 */
using Valrovel.Common;
using Valrovel.Common.Utilities;
using Valrovel.Control;
using static Valrovel.Data;
using Valrovel.Model;
using Valrovel.Model.AstronautTraits;
using Valrovel.Model.ConstructionTraits;
using Valrovel.Model.Modifiers;
using System;
using static Valrovel.Data.MissionTemplate;

namespace Valrovel.View
{
    public partial class Simulation
    {		
		/// <summary>
		/// Calculates the rewards of the mission.
		/// </summary>
		/// <param name="agency">Agency type.</param>
		/// <param name="mission">Mission (with passengers).</param>
		/// <param name="baseRewards">The base rewards of the mission.</param>
		/// <returns>The modified mission rewards.</returns>
		public ModifiedMissionRewards GetModifiedAgencyMissionRewards(Agency agency, Mission mission, MissionReward baseRewards, bool ignoreMilestone = false, bool getBasicRewards = false, bool ignoreContractor = false)
		{
			// The result begins as a copy of the base rewards, and every later step adjusts this
			// one object.
			ModifiedMissionRewards result = new ModifiedMissionRewards(baseRewards);
			RequestMissionType requestMissionType = mission.requestMissionType;
			if (requestMissionType != null)
			{
				// The lucrative funds figure is a separate field from the normal funds. Each
				// LucrativeRewards trait compounds on it. For example, 1000 with traits of 0.1 and
				// 0.2 gives 1000 × 1.1 × 1.2 = 1320.
				float value = baseRewards.lucrativeFunds;
				RequestMissionType.EType type = requestMissionType.type;
				if (type == RequestMissionType.EType.Lucrative)
				{
					foreach (AgencyTrait agencyTrait in agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.LucrativeRewards))
					{
						value *= 1f + agencyTrait.value;
					}
					// A lucrative mission pays its rounded funds in place of the normal funds and
					// drops science and support to zero. Diplomacy is left as it was. Because
					// later percentage modifiers take BaseScience and BaseSupport, those modifiers
					// then work from zero.
					result.SetBaseValue(ModifiedMissionRewards.EReward.Funds, MathUtility.RoundToInt(value));
					result.SetBaseValue(ModifiedMissionRewards.EReward.Science, 0);
					result.SetBaseValue(ModifiedMissionRewards.EReward.Support, 0);
				}
			}
			// AI agencies take their multiplier from the AI difficulty setting, while the player
			// takes it from the resource difficulty setting.
			float rewardMultiplier = (agency.isAI ? gamedata.rules.aiMissionRewardMultiplier.Get(universe.scenarioModification.aiDifficulty) : gamedata.rules.playerMissionRewardMultiplier.Get(universe.scenarioModification.resourceDifficulty));
			// Scaling happens before any modifier is added, so every modifier built below sees the
			// scaled base.
			result.ModifyAllBaseValues(rewardMultiplier);
			if (mission.IsJointMission)
			{
				// A joint mission halves all four base rewards after the difficulty multiplier.
				// For example, funds of 300 scaled by 1.2 become 360 and then 180.
				result.ModifyBaseValue(ModifiedMissionRewards.EReward.Funds, 0.5f);
				result.ModifyBaseValue(ModifiedMissionRewards.EReward.Science, 0.5f);
				result.ModifyBaseValue(ModifiedMissionRewards.EReward.Support, 0.5f);
				result.ModifyBaseValue(ModifiedMissionRewards.EReward.Diplomacy, 0.5f);
			}
			if (!ignoreMilestone)
			{
				// Milestone Rewards (percentage of base)
				float milestoneRewardBonus = GetAgencyMilestoneRewardBonus(agency, mission);
				// One milestone bonus figure is used for support on every mission. The same figure
				// is applied to science only when the agency has the MilestoneScienceBonus trait.
				result.AddModifier(ModifiedMissionRewards.EReward.Support, new ValueModifier(EModifierSource.MilestoneBonus, EModifierCalc.Percentage, result.BaseSupport, milestoneRewardBonus));
				if (agency.HasTrait(AgencyTrait.EAgencyTrait.MilestoneScienceBonus))
				{
					result.AddModifier(ModifiedMissionRewards.EReward.Science, new ValueModifier(EModifierSource.MilestoneBonus, EModifierCalc.Percentage, result.BaseScience, milestoneRewardBonus));
				}
			}

			// Launch Event Rewards
			if (mission.launchResult?.launchEvent != null && mission.launchResult.launchEvent.type == Mission.LaunchResult.LaunchEvent.Type.RewardModification)
			{
				// Only launch events of the RewardModification type reach this point. Each event
				// data entry adds one percentage modifier, tagged with the event id.
				Mission.LaunchResult.LaunchEvent launchEvent = mission.launchResult.launchEvent;
				foreach (Mission.LaunchResult.LaunchEvent.EventData eventData in launchEvent.eventDatas)
				{
					float eventValue = eventData.value;
					string target = eventData.target;
					// The target string picks the reward to change. Science, Funds and Support are
					// matched by exact string comparison, and any other target adds nothing.
					if (!(target == "Science"))
					{
						if (!(target == "Funds"))
						{
							if (target == "Support")
							{
								result.AddModifier(ModifiedMissionRewards.EReward.Support, new ValueModifier(EModifierSource.LaunchEvent, EModifierCalc.Percentage, result.BaseSupport, eventValue, launchEvent.id));
							}
						}
						else
						{
							result.AddModifier(ModifiedMissionRewards.EReward.Funds, new ValueModifier(EModifierSource.LaunchEvent, EModifierCalc.Percentage, result.BaseFunds, eventValue, launchEvent.id));
						}
					}
					else
					{
						result.AddModifier(ModifiedMissionRewards.EReward.Science, new ValueModifier(EModifierSource.LaunchEvent, EModifierCalc.Percentage, result.BaseScience, eventValue, launchEvent.id));
					}
				}
			}

			// Planet Bonuses
			switch (mission.template.planetaryBody)
			{
				// Mercury, Venus and Mars draw on the inner-planet science traits. A body that
				// appears in neither group gets no planet bonus.
				case PlanetaryBody.Mercury:
				case PlanetaryBody.Venus:
				case PlanetaryBody.Mars:
					foreach (AgencyTrait agencyTrait in agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.InnerPlanetScienceBonus))
					{
						// Traits flagged as percentage multipliers use the Percentage calculation,
						// and the rest use Zero. The trait's own polarity is passed through with
						// it.
						result.AddModifier(ModifiedMissionRewards.EReward.Science, new ValueModifier(EModifierSource.AgencyTrait, agencyTrait.isPercentageMultiplier ? EModifierCalc.Percentage : EModifierCalc.Zero, result.BaseScience, agencyTrait.value, agencyTrait.id, agencyTrait.ModifierPolarity));
					}
					break;
				case PlanetaryBody.Jupiter:
				case PlanetaryBody.Saturn:
				case PlanetaryBody.Uranus:
				case PlanetaryBody.Neptune:
				case PlanetaryBody.Pluto:
					// The outer bodies listed here, including Pluto, draw on a separate trait list
					// from the inner planets.
					foreach (AgencyTrait agencyTrait in agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.OuterPlanetScienceBonus))
					{
						result.AddModifier(ModifiedMissionRewards.EReward.Science, new ValueModifier(EModifierSource.AgencyTrait, agencyTrait.isPercentageMultiplier ? EModifierCalc.Percentage : EModifierCalc.Zero, result.BaseScience, agencyTrait.value, agencyTrait.id, agencyTrait.ModifierPolarity));
					}
					break;
			}

			// Crewed Mission Bonuses
			if (mission.template.minCrew > 0)
			{
				// These traits apply only when the mission template needs at least one crew
				// member.
				foreach (AgencyTrait agencyTrait in agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.CrewedMissionScienceBonus))
				{
					result.AddModifier(ModifiedMissionRewards.EReward.Science, new ValueModifier(EModifierSource.AgencyTrait, agencyTrait.isPercentageMultiplier ? EModifierCalc.Percentage : EModifierCalc.Zero, result.BaseScience, agencyTrait.value, agencyTrait.id, agencyTrait.ModifierPolarity));
				}
			}

			// Crew Bonuses
			foreach (CrewMember crewMember in mission.astronauts)
			{
				// Only crew whose trait has the RewardModification effect and is a
				// RewardModifierTrait count here. Diplomacy targets are skipped in this loop and
				// handled only in the joint-mission block further down.
				if (crewMember.Trait.Type == AstronautTrait.EffectType.RewardModification)
				{
					RewardModifierTrait rewardModifierTrait;
					if ((rewardModifierTrait = (crewMember.Trait as RewardModifierTrait)) != null)
					{
						switch (rewardModifierTrait.Target)
						{
							case RewardModifierTrait.TargetType.Support:
								result.AddModifier(ModifiedMissionRewards.EReward.Support, new ValueModifier(EModifierSource.Crew, EModifierCalc.Percentage, result.BaseSupport, rewardModifierTrait.Value, crewMember.Trait.LocalisationTag()));
								break;
							case RewardModifierTrait.TargetType.Science:
								result.AddModifier(ModifiedMissionRewards.EReward.Science, new ValueModifier(EModifierSource.Crew, EModifierCalc.Percentage, result.BaseScience, rewardModifierTrait.Value, crewMember.Trait.LocalisationTag()));
								break;
							case RewardModifierTrait.TargetType.Funds:
								result.AddModifier(ModifiedMissionRewards.EReward.Funds, new ValueModifier(EModifierSource.Crew, EModifierCalc.Percentage, result.BaseFunds, rewardModifierTrait.Value, crewMember.Trait.LocalisationTag()));
								break;
						}
					}
				}
			}

			// Special Construction Traits
			if (mission.Payload?.ConstructionTrait != null)
			{
				// Only ScienceReward and SupportReward effects change rewards, and other effect
				// types are ignored. These modifiers carry no id.
				foreach (ConstructionTraitEffect constructionTraitEffect in mission.Payload.ConstructionTrait.Effects)
				{
					switch (constructionTraitEffect.Type)
					{
						case ConstructionTraitEffect.EType.ScienceReward:
							result.AddModifier(ModifiedMissionRewards.EReward.Science, new ValueModifier(EModifierSource.ConstructionTrait, EModifierCalc.Percentage, result.BaseScience, constructionTraitEffect.Value, null, constructionTraitEffect.ModifierPolarity));
							break;
						case ConstructionTraitEffect.EType.SupportReward:
							result.AddModifier(ModifiedMissionRewards.EReward.Support, new ValueModifier(EModifierSource.ConstructionTrait, EModifierCalc.Percentage, result.BaseSupport, constructionTraitEffect.Value, null, constructionTraitEffect.ModifierPolarity));
							break;
					}
				}
			}

			// The training type picks a single reward to boost by the training value. Diplomacy
			// training is applied only for joint missions, further down.
			switch (mission.ModifiedMissionTraining.type)
			{
				case MissionTraining.EType.Science:
					result.AddModifier(ModifiedMissionRewards.EReward.Science, new ValueModifier(EModifierSource.MissionTraining, EModifierCalc.Percentage, result.BaseScience, mission.ModifiedMissionTraining.Value, mission.ModifiedMissionTraining.type.ToString()));
					break;
				case MissionTraining.EType.Support:
					result.AddModifier(ModifiedMissionRewards.EReward.Support, new ValueModifier(EModifierSource.MissionTraining, EModifierCalc.Percentage, result.BaseSupport, mission.ModifiedMissionTraining.Value, mission.ModifiedMissionTraining.type.ToString()));
					break;
				case MissionTraining.EType.Funds:
					result.AddModifier(ModifiedMissionRewards.EReward.Funds, new ValueModifier(EModifierSource.MissionTraining, EModifierCalc.Percentage, result.BaseFunds, mission.ModifiedMissionTraining.Value, mission.ModifiedMissionTraining.type.ToString()));
					break;
			}

			// RequestMission Bonuses
			if (requestMissionType != null)
			{
				// One bonus value is shared by every modifier that this request type adds.
				// Lucrative has no case here, because its effect was already written into the base
				// values.
				float requestBonus = requestMissionType.GetValue(true);
				switch (requestMissionType.type)
				{
					case RequestMissionType.EType.Publicised:
						result.AddModifier(ModifiedMissionRewards.EReward.Support, new ValueModifier(EModifierSource.RequestMission, EModifierCalc.Percentage, result.BaseSupport, requestBonus, requestMissionType.type.ToString()));
						break;
					case RequestMissionType.EType.ExperimentalPayload:
					case RequestMissionType.EType.ExperimentalFuel:
						result.AddModifier(ModifiedMissionRewards.EReward.Science, new ValueModifier(EModifierSource.RequestMission, EModifierCalc.Percentage, result.BaseScience, requestBonus, requestMissionType.type.ToString()));
						break;
					// Every challenging tier adds the same percentage to all four rewards, with
					// the tier number carried by requestBonus.
					case RequestMissionType.EType.Challenging_1:
					case RequestMissionType.EType.Challenging_2:
					case RequestMissionType.EType.Challenging_3:
						result.AddModifier(ModifiedMissionRewards.EReward.Funds, new ValueModifier(EModifierSource.RequestMission, EModifierCalc.Percentage, result.BaseFunds, requestBonus, requestMissionType.type.ToString()));
						result.AddModifier(ModifiedMissionRewards.EReward.Science, new ValueModifier(EModifierSource.RequestMission, EModifierCalc.Percentage, result.BaseScience, requestBonus, requestMissionType.type.ToString()));
						result.AddModifier(ModifiedMissionRewards.EReward.Support, new ValueModifier(EModifierSource.RequestMission, EModifierCalc.Percentage, result.BaseSupport, requestBonus, requestMissionType.type.ToString()));
						result.AddModifier(ModifiedMissionRewards.EReward.Diplomacy, new ValueModifier(EModifierSource.RequestMission, EModifierCalc.Percentage, result.BaseDiplomacy, requestBonus, requestMissionType.type.ToString()));
						break;
				}
			}

			// Launch Vehicle Contractor Reward Bonuses
			if (!ignoreContractor && mission.vehicle?.contractor != null)
			{
				// Special Contractor Effects
				foreach (Data.Contractor.Effect effect in mission.vehicle.contractor.effects)
				{
					// When ignoreContractor is set, this block is skipped. Only Science and
					// Support effects add modifiers. Their strength comes from
					// GetAgencyContractorEffectValue, which also receives the vehicle and payload
					// construction traits, either of which may be null.
					switch (effect.effectType)
					{
						case Data.Contractor.EffectType.Science:
							float scienceEffectValue = GetAgencyContractorEffectValue(agency, effect, mission.vehicle?.ConstructionTrait, mission.Payload?.ConstructionTrait);
							result.AddModifier(ModifiedMissionRewards.EReward.Science, new ValueModifier(EModifierSource.Contractor, EModifierCalc.Percentage, result.BaseScience, scienceEffectValue));
							break;
						case Data.Contractor.EffectType.Support:
							float supportEffectValue = GetAgencyContractorEffectValue(agency, effect, mission.vehicle?.ConstructionTrait, mission.Payload?.ConstructionTrait);
							result.AddModifier(ModifiedMissionRewards.EReward.Support, new ValueModifier(EModifierSource.Contractor, EModifierCalc.Percentage, result.BaseSupport, supportEffectValue));
							break;
						default:
							break;
					}
				}
			}

			// General Building Effects
			int supportBonus = GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Mission_Support);
			// Building effect strengths are whole-number percentages that are converted to
			// fractions, so 15 becomes 0.15. A strength of zero adds no modifier at all.
			if (supportBonus != 0)
				result.AddModifier(ModifiedMissionRewards.EReward.Support, new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, result.BaseSupport, supportBonus / 100f));

			int scienceBonus = GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Mission_Science);
			if (scienceBonus != 0)
				result.AddModifier(ModifiedMissionRewards.EReward.Science, new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, result.BaseScience, scienceBonus / 100f));

			// Request Mission Rewards Bonus
			if (mission.IsRequestMission)
			{
				// The request mission boost applies the same percentage to funds, science, support
				// and diplomacy.
				int requestMissionBoost = GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Request_Mission_Boost);
				if (requestMissionBoost != 0)
				{
					result.AddModifier(ModifiedMissionRewards.EReward.Funds, new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, result.BaseFunds, requestMissionBoost / 100f));
					result.AddModifier(ModifiedMissionRewards.EReward.Science, new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, result.BaseScience, requestMissionBoost / 100f));
					result.AddModifier(ModifiedMissionRewards.EReward.Support, new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, result.BaseSupport, requestMissionBoost / 100f));
					result.AddModifier(ModifiedMissionRewards.EReward.Diplomacy, new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, result.BaseDiplomacy, requestMissionBoost / 100f));
				}
			}

			// Joint Mission Rewards Bonus
			if (mission.IsJointMission)
			{

				// This is the joint-mission counterpart of the request boost, likewise applied to
				// all four rewards.
				int jointMissionBoost = GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Joint_Mission_Boost);
				if (jointMissionBoost != 0)
				{
					result.AddModifier(ModifiedMissionRewards.EReward.Funds, new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, result.BaseFunds, jointMissionBoost / 100f));
					result.AddModifier(ModifiedMissionRewards.EReward.Science, new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, result.BaseScience, jointMissionBoost / 100f));
					result.AddModifier(ModifiedMissionRewards.EReward.Support, new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, result.BaseSupport, jointMissionBoost / 100f));
					result.AddModifier(ModifiedMissionRewards.EReward.Diplomacy, new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, result.BaseDiplomacy, jointMissionBoost / 100f));
				}
				// Each RewardsForJointMissions trait adds its value to all four rewards, so two
				// such traits add two modifiers per reward.
				foreach (AgencyTrait agencyTrait in agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.RewardsForJointMissions))
				{
					float traitValue = agencyTrait.value;
					result.AddModifier(ModifiedMissionRewards.EReward.Funds, new ValueModifier(EModifierSource.AgencyTrait, EModifierCalc.Percentage, result.BaseFunds, traitValue, agencyTrait.id, agencyTrait.ModifierPolarity));
					result.AddModifier(ModifiedMissionRewards.EReward.Science, new ValueModifier(EModifierSource.AgencyTrait, EModifierCalc.Percentage, result.BaseScience, traitValue, agencyTrait.id, agencyTrait.ModifierPolarity));
					result.AddModifier(ModifiedMissionRewards.EReward.Support, new ValueModifier(EModifierSource.AgencyTrait, EModifierCalc.Percentage, result.BaseSupport, traitValue, agencyTrait.id, agencyTrait.ModifierPolarity));
					result.AddModifier(ModifiedMissionRewards.EReward.Diplomacy, new ValueModifier(EModifierSource.AgencyTrait, EModifierCalc.Percentage, result.BaseDiplomacy, traitValue, agencyTrait.id, agencyTrait.ModifierPolarity));
				}

				// Joint Diplomacy Bonus
				int diplomacyBonus = GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Joint_Mission_Diplomacy);
				// The diplomacy-only building bonus is added on top of the general joint boost
				// above.
				if (diplomacyBonus != 0)
					result.AddModifier(ModifiedMissionRewards.EReward.Diplomacy, new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, result.BaseDiplomacy, diplomacyBonus / 100f));
				// Diplomacy training counts only here, so on a non-joint mission it raises
				// nothing.
				if (mission.ModifiedMissionTraining.type == MissionTraining.EType.Diplomacy)
				{
					result.AddModifier(ModifiedMissionRewards.EReward.Diplomacy, new ValueModifier(EModifierSource.MissionTraining, EModifierCalc.Percentage, result.BaseDiplomacy, mission.ModifiedMissionTraining.Value, mission.ModifiedMissionTraining.type.ToString()));
				}


				// This second pass over the crew picks up only Diplomacy-targeted traits, which
				// the first crew loop skipped.
				foreach (CrewMember crewMember in mission.astronauts)
				{
					if (crewMember.Trait.Type == AstronautTrait.EffectType.RewardModification)
					{
						RewardModifierTrait rewardModifierTrait;
						if ((rewardModifierTrait = (crewMember.Trait as RewardModifierTrait)) != null)
						{
							RewardModifierTrait.TargetType target = rewardModifierTrait.Target;
							if (target == RewardModifierTrait.TargetType.Diplomacy)
							{
								result.AddModifier(ModifiedMissionRewards.EReward.Diplomacy, new ValueModifier(EModifierSource.Crew, EModifierCalc.Percentage, result.BaseDiplomacy, rewardModifierTrait.Value, rewardModifierTrait.LocalisationTag()));
							}
						}
					}
				}

			}

			// Bonus objective reached
			if (mission.bonusObjectiveMet && !getBasicRewards)
			{
				// The number of completed tasks is the current phase's task count minus the missed
				// bonuses. For example, 5 tasks with 2 missed gives 3. When getBasicRewards is
				// set, this whole section is skipped.
				int amountOfTasksCompleted = (mission.currentPhase.tasks.Length - mission.missedBonuses);
				float tieredBonusModifier = GetTieredMissionBonusModifier(mission, amountOfTasksCompleted);
				// BonusModifier is set only for a positive tier value. Zero or a negative value
				// leaves it as the constructor set it.
				if (tieredBonusModifier > 0f)
				{
					result.BonusModifier = tieredBonusModifier;
				}
			}
			// The returned object still holds its base values and modifiers separately, along with
			// any bonus modifier.
			return result;
		}
	}
}
