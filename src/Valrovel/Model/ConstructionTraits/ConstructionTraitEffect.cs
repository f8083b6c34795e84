/*
 * Defines one effect that a construction trait can carry: its kind, its polarity and an integer
 * value, plus text keys and a signed display string. Validate decides whether the effect can apply
 * to a given agency, simulation, mission, payload and vehicle. Depending on the type, it checks
 * research and buildings, the agency's usage counters, mission rewards and crew, or the levels of
 * the vehicle parts the simulation suggests for the mission. Three private helpers share that
 * parts query: one looks for supplementary parts, one for parts that can still level up, and one
 * for parts at or away from level zero.
 */
using System;
using Valrovel.Model.AstronautTraits;
using Valrovel.Model.Modifiers;
using Valrovel.View;
using static Valrovel.Data;
using Newtonsoft.Json;
using UnityEngine;

namespace Valrovel.Model.ConstructionTraits
{
    [Serializable]
    public class ConstructionTraitEffect
    {
        public enum EPolarity
        {
            None,
            Neutral,
            Positive,
            Negative
        }

        /// <summary>
        /// The minimum for the agency's contractor and vehicle-upgrade usage counters before the
        /// effects gated on them validate: a counter of 1 fails and 2 passes.
        /// </summary>
        private const int UsageCounterThreshold = 2;

        public ConstructionTraitEffect()
        {
        }

        public ConstructionTraitEffect(EType type, EPolarity polarity, int value)
        {
            Type = type;
            Polarity = polarity;
            Value = value;
        }

        public enum EType
        {
            NoEffect,

            PayloadReliability,
            VehicleReliability,
            VehicleBuildCost,
            VehicleBuildTime,
            ScienceReward,
            SupportReward,

            UpperBuildTime,
            BoosterBuildTime,
            UpperBuildCost,
            BoosterBuildCost,

            OnlyUpperReliability,
            OnlyBoosterReliability,
            SupplementaryReliability,
            SupplementaryUpgradePoints,
            SupplementaryCost,
            SupplementaryBuildTime,

            ContractorEffects,
            ContractorEffectsNeg,
            AllContractors,
            OtherAgencyContractor,

            BuildingInHouse,
            BoosterUpgradePoints,
            UpperUpgradePoints,
            UpgradesPointsCost,
            UpgradesCost,
            VehicleUpperXP,
            VehicleBoosterXP,
            VehicleXP,
            VehicleXPBonus,
            VehicleXPLevelCosts,
            VehicleXPLevelBuildTime,
            SubOptimalPenalty,
            SubOptimalToOptimal,
            ReverseWindows,
            SubOptimalTrainingBonus,
            MissionTrainingBonus,
            MissionTrainingMax,
            MissionTrainingScience,
            MissionTrainingSupport,
            MissionTrainingPayload,
            MissionTrainingVehicle,
            MissionTrainingTask,
            MissionTrainingPower,
            MissionTrainingDiplomacy,
            MissionTrainingFunds,

            LaunchFailureScience,
            LaunchFailureSupport,
            MissionFailureSupport,
            CrewRecuperation,
            CrewXSupport,
            CrewXScience,
            CrewXLaunchReliability,
            CrewXPayloadReliability,
            CrewTiersDifferent,
            CrewTiersSame,
            VehicleXPLevelReliability,
            SubOptimalFrequency,
            OptimalToSubOptimal,
            MissionTrainingRate,
        }

        [JsonProperty]
        public EType Type;

        [JsonProperty]
        public EPolarity Polarity;

        /// <summary>
        /// Maps this class's polarity onto the Modifiers polarity and folds None into Neutral; the
        /// closing Positive is reached only for a value outside the four declared members, such as
        /// one cast from an integer.
        /// </summary>
        public Modifiers.EPolarity ModifierPolarity
        {
            get
            {
                switch (Polarity)
                {
                    case EPolarity.None:
                    case EPolarity.Neutral:
                        return Modifiers.EPolarity.Neutral;
                    case EPolarity.Positive:
                        return Modifiers.EPolarity.Positive;
                    case EPolarity.Negative:
                        return Modifiers.EPolarity.Negative;
                }
                return Modifiers.EPolarity.Positive;
            }
        }

        [JsonProperty]
        public int Value;

        /// <summary>
        /// For Type ScienceReward this gives Effect_CT_ScienceReward; PolarityTag likewise gives
        /// Effect_Polarity_Positive for a positive polarity.
        /// </summary>
        public string LocalisationTag => string.Format("Effect_CT_{0}", Type);

        public string PolarityTag => string.Format("Effect_Polarity_{0}", Polarity);
        
        /// <summary>
        /// The listed types always show a sign: 5 becomes +5, -5 stays -5 and 0 becomes +0. Every
        /// other type uses plain ToString, so 5 shows as 5 with no plus.
        /// </summary>
        public string GetValueString()
        {
            switch (Type)
            {

            case EType.PayloadReliability:
            case EType.VehicleReliability:
            case EType.VehicleBuildCost:
            case EType.VehicleBuildTime:
            case EType.ScienceReward:
            case EType.SupportReward:
            case EType.UpperBuildTime:
            case EType.BoosterBuildTime:
            case EType.UpperBuildCost:
            case EType.BoosterBuildCost:
            case EType.SupplementaryCost:
            case EType.SupplementaryBuildTime:
            case EType.BoosterUpgradePoints:
            case EType.UpperUpgradePoints:
            case EType.UpgradesCost:
            case EType.VehicleXPLevelCosts:
            case EType.VehicleXPLevelBuildTime:
            case EType.VehicleXPLevelReliability:
            case EType.SubOptimalPenalty:
                string symbol = Value >= 0 ? "+" : "-";
                int valueAbs = Mathf.Abs(Value);
                return string.Format("{0}{1}", symbol, valueAbs);
            default:
                return Value.ToString();
            }
        }

        /// <summary>
        /// ConstructionTrait.IsValid calls this on each effect and rejects the trait at the first
        /// false. Types with no case of their own, such as VehicleReliability or VehicleBuildCost,
        /// fall to the default and always pass.
        /// </summary>
        public bool Validate(Agency agency, Simulation sim, Mission mission, Data.Payload payload,
            Vehicle vehicle)
        {
            switch (Type)
            {
                case EType.NoEffect:
                    return true;
                case EType.PayloadReliability:
                    return payload != null;
                case EType.ScienceReward:
                    // Both reward cases need a mission template and a positive total of that
                    // reward, read from GetTotalMissionRewards with the same three flag arguments
                    // used throughout this method.
                    return mission.template != null && mission.GetTotalMissionRewards(agency, sim,true, false, false).Science > 0;
                case EType.SupportReward:
                    return mission.template != null && mission.GetTotalMissionRewards(agency, sim,true, false, false).Support > 0;
                case EType.SupplementaryReliability:
                case EType.SupplementaryCost:
                case EType.SupplementaryBuildTime:
                    return ValidateSupplementaryTraits(agency, sim, mission.template, payload);
                case EType.SupplementaryUpgradePoints:
                    // Needs the agency to have used vehicle upgrades at least twice, and also
                    // needs a supplementary part to be on offer.
                    return agency.vehicleUpgradesUsageCounter >= UsageCounterThreshold &&
                           ValidateSupplementaryTraits(agency, sim, mission.template, payload);
                case EType.ContractorEffects:
                case EType.ContractorEffectsNeg:
                    // Both contractor cases need the Mechanic_Contractors research and a
                    // contractor usage counter of at least two; AllContractors below also needs
                    // the Building_PR building.
                    return sim.HasAgencyCompletedResearch(agency, "Mechanic_Contractors") &&
                           agency.contractorsUsageCounter >= UsageCounterThreshold;
                case EType.AllContractors:
                    return sim.HasAgencyCompletedResearch(agency, "Mechanic_Contractors") &&
                           sim.HasAgencyCompletedBuilding(agency, "Building_PR") &&
                           agency.contractorsUsageCounter >= UsageCounterThreshold;

                case EType.BoosterUpgradePoints:
                case EType.UpperUpgradePoints:
                case EType.UpgradesPointsCost:
                case EType.UpgradesCost:
                    return agency.vehicleUpgradesUsageCounter >= UsageCounterThreshold;
                case EType.VehicleUpperXP:
                    // The two single-part cases look only at upper or booster parts and pass
                    // allowResearchable as true; VehicleXP looks at both kinds with that argument
                    // false.
                    return ValidateVehicleSetupCanLevelUp(agency, sim, mission.template, payload, true,
                        VehiclePart.Type.Upper);
                case EType.VehicleBoosterXP:
                    return  ValidateVehicleSetupCanLevelUp(agency, sim, mission.template, payload, true,
                        VehiclePart.Type.Booster);
                case EType.VehicleXP:
                    return ValidateVehicleSetupCanLevelUp(agency, sim, mission.template, payload, false, VehiclePart.Type.Booster,
                        VehiclePart.Type.Upper);
                case EType.VehicleXPBonus:
                    // Passes when some suggested part already has a level other than zero; the
                    // three XP-level cases below pass instead when some suggested part is at level
                    // zero.
                    return ValidateVehicleSetupIsZero(agency, sim, mission.template, payload, false);

                case EType.VehicleXPLevelCosts:
                case EType.VehicleXPLevelBuildTime:
                case EType.VehicleXPLevelReliability:
                    return ValidateVehicleSetupIsZero(agency, sim, mission.template, payload, true);
                case EType.SubOptimalPenalty:
                case EType.SubOptimalToOptimal:
                case EType.ReverseWindows:
                case EType.SubOptimalFrequency:
                case EType.OptimalToSubOptimal:
                    // These cases need a vehicle, and that vehicle must have either no upgrade or
                    // an upgrade whose effect is not SuboptimalToOptimal.
                    return vehicle != null && (vehicle.vehicleUpgrade == null || 
                                               vehicle.vehicleUpgrade.effect.type !=
                                               VehicleUpgrade.Effect.EType.SuboptimalToOptimal);
                case EType.SubOptimalTrainingBonus:
                    // Uses the same vehicle test as above and also needs mission training to be
                    // available for the mission.
                    return sim.IsMissionTrainingAvailable(mission) &&
                           vehicle != null && (vehicle.vehicleUpgrade == null || 
                                               vehicle.vehicleUpgrade.effect.type !=
                                               VehicleUpgrade.Effect.EType.SuboptimalToOptimal);
                case EType.MissionTrainingBonus:
                case EType.MissionTrainingMax:
                case EType.MissionTrainingRate:
                    return sim.IsMissionTrainingAvailable(mission);
                case EType.MissionTrainingScience:
                    return  sim.GetAgencyHasBuildingEffect(agency, Effect.Type.Unlock_Training_Science) &&
                            mission.GetTotalMissionRewards(agency, sim,true, false, false).Science > 0;
                case EType.MissionTrainingSupport:
                    return sim.GetAgencyHasBuildingEffect(agency, Effect.Type.Unlock_Training_Support) &&
                           mission.GetTotalMissionRewards(agency, sim,true, false, false).Support > 0;
                case EType.MissionTrainingPayload:
                    return sim.GetAgencyHasBuildingEffect(agency, Effect.Type.Unlock_Training_PayloadReliability) &&
                            payload != null;
                case EType.MissionTrainingVehicle:
                    return sim.GetAgencyHasBuildingEffect(agency, Effect.Type.Unlock_Training_LaunchReliability) &&
                           vehicle != null;
                case EType.MissionTrainingDiplomacy:
                    // The diplomacy case also needs a joint mission, while the funds case only
                    // needs a positive funds reward.
                    return mission.GetTotalMissionRewards(agency, sim,true, false, false).Diplomacy > 0 && mission.IsJointMission;
                case EType.MissionTrainingFunds:
                    return mission.GetTotalMissionRewards(agency, sim,true, false, false).Funds > 0;
                case EType.CrewRecuperation:
                case EType.CrewXLaunchReliability:
                case EType.CrewXPayloadReliability:
                    // Crew cases need at least one astronaut in the agency and a mission template
                    // with a minimum crew above zero; the Support and Science variants also need a
                    // positive reward of that kind.
                    return agency.astronauts.Count > 0 && mission.template != null && mission.template.minCrew > 0;
                case EType.CrewXSupport:
                    return agency.astronauts.Count > 0 && mission.template != null && mission.template.minCrew > 0 && mission.GetTotalMissionRewards(agency, sim,true, false, false).Support > 0;
                case EType.CrewXScience:
                    return agency.astronauts.Count > 0 && mission.template != null && mission.template.minCrew > 0 && mission.GetTotalMissionRewards(agency, sim,true, false, false).Science > 0;
                case EType.CrewTiersDifferent:
                case EType.CrewTiersSame:
                    // Needs a template with a minimum crew of two or more and an agency recruit
                    // talent tier of at least 2.
                    return agency.astronauts.Count > 0 && mission.template != null && mission.template.minCrew >= 2 && sim.GetAgencyRecruitTalentTier(agency) >= 2;
                case EType.OtherAgencyContractor:
                case EType.BuildingInHouse:
                case EType.MissionTrainingTask:
                case EType.MissionTrainingPower:
                case EType.LaunchFailureScience:
                case EType.LaunchFailureSupport:
                case EType.MissionFailureSupport:
                    // These types never pass, so any trait that includes one of them fails
                    // IsValid.
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// True when the simulation suggests at least one supplementary part for this mission
        /// template and payload.
        /// </summary>
        private bool ValidateSupplementaryTraits(Agency agency, Simulation sim, MissionTemplate mission, Payload payload)
        {
            var b = sim.GetSuggestedVehicleParts(agency, mission, payload, true, true, int.MaxValue, VehiclePart.Type.Supplementary);
            return b.Count > 0;
        }
        
        /// <summary>
        /// Scans the suggested parts of the given types and returns true at the first one whose
        /// agency part level is below 5; with no suggested parts, or with every part at 5 or above,
        /// it returns false.
        /// </summary>
        private bool ValidateVehicleSetupCanLevelUp(Agency agency, Simulation sim, MissionTemplate mission, Payload payload, bool allowResearchable, params VehiclePart.Type[] types)
        {
          var b = sim.GetSuggestedVehicleParts(agency, mission, payload, true, allowResearchable , int.MaxValue, types);
          bool isPossible = false;
          foreach (VehiclePart part in b)
          {
              if (sim.GetAgencyPartLevel(agency, part) < 5)
              {
                  isPossible = true;
                  break;
              }
          }
          return isPossible;
        }

        private bool ValidateVehicleSetupIsZero(Agency agency, Simulation sim, MissionTemplate mission, Payload payload,
            bool isZero)
        {
            // Called with no part types, unlike the other two helpers.
            var b = sim.GetSuggestedVehicleParts(agency, mission, payload, true, true, int.MaxValue);
            bool isPossible = false;
            foreach (VehiclePart part in b)
            {
                // With isZero true, a part at level 0 satisfies the check; with isZero false, a
                // part at any other level does. For parts at levels 0 and 3 both settings pass,
                // and for an empty list neither does.
                bool isXpLevelZero = sim.GetAgencyPartLevel(agency, part) == 0;
                if (isXpLevelZero == isZero)
                {
                    isPossible = true;
                    break;
                }
            }
            return isPossible;
        }
    }
}
