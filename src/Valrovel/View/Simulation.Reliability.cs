/*
 * Computes a vehicle's launch reliability, along with the capacity, distance and launch grade
 * lookups used around launches. The private GetAgencyVehicleReliability collects each bonus or
 * penalty into a list of ValueModifier, averages the booster and upper stage reliabilities, adds
 * the modifier sum and clamps the result to 1..99. The public overload wraps it and appends the
 * suboptimal date penalty from GetLaunchRecommendationModifiedValue. AgencyGetLaunchRecommendation
 * checks construction time, then hands the mission's launch window and traits to
 * GetAgencyLaunchRecommendation.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Valrovel.Model.Modifiers;
using Valrovel.Model.LaunchConditions;

namespace Valrovel.View
{
    public partial class Simulation
    {
        /// <summary>
        /// Returns 0 with an empty list for a null vehicle. Otherwise the date penalty is added
        /// after the stage-and-modifier total is clamped to 0..99, so the clamp does not absorb it.
        /// The penalty is also appended to the same modifiers list the inner call filled.
        /// </summary>
        public float GetAgencyVehicleReliability(Agency agency, Vehicle vehicle, out List<ValueModifier> modifiers, Data.LaunchRecommendation launchRecommendation, Data.Contractor contractor = null, Data.MissionTemplate.RequestMissionType requestMissionType = null, CrewMember[] crewMembers = null, List<Data.Effect> missionMutators = null, Data.Payload payload = null, Data.MissionTraining missionTraining = default)
        {
            modifiers = new List<ValueModifier>();

            if (vehicle == null)
                return 0;

            // The argument after out modifiers is a Contractor, which selects the private
            // overload; that call replaces the list created above with its own.
            var result = GetAgencyVehicleReliability(agency, vehicle, out modifiers, contractor, requestMissionType, crewMembers, missionMutators, payload, missionTraining, launchRecommendation);
            var launchRecommendationValue = GetLaunchRecommendationModifiedValue(launchRecommendation, vehicle);
            // The recommendation value is nonzero only for SubOptimal launches, so other grades
            // add no extra modifier.
            if (!Mathf.Approximately(launchRecommendationValue, 0))
            {
                var valueModifier = new ValueModifier(EModifierSource.SuboptimalDate, launchRecommendationValue);
                modifiers.Add(valueModifier);
                return Mathf.Clamp(result, 0, 99) + valueModifier.ModifiedValue;
            }
            else
                return Mathf.Clamp(result, 0, 99);
        }

        /// <summary>
        /// Returns 1..99 for any non-null vehicle: the average of the stage reliabilities plus the
        /// sum of all modifiers. Several sources can each add entries, including both construction
        /// traits, every matching agency trait, each crew member and each mutator. Upgrade, agency
        /// trait and request mission values are multiplied by 100 before being added. Crew,
        /// mutator, research, training, contractor, building and construction trait values are
        /// added as they stand.
        /// </summary>
        private float GetAgencyVehicleReliability(Agency agency, Vehicle vehicle, out List<ValueModifier> modifiers, Data.Contractor contractor = null, Data.MissionTemplate.RequestMissionType requestMissionType = null, CrewMember[] crewMembers = null, List<Data.Effect> missionMutators = null, Data.Payload payload = null, Data.MissionTraining missionTraining = default, Data.LaunchRecommendation launchRecommendation = Data.LaunchRecommendation.Optimal)
        {
            modifiers = new List<ValueModifier>();

            List<float> partReliabilities = new List<float>();

            if (vehicle == null)
            {
                Debug.LogError("Tried to get reliability for a null vehicle!");
                return 0;
            }

            //Agency Building Effects
            var agencyBuildingReliabilityBonus = GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Launch_Reliability);
            // A zero building bonus adds no entry to the list.
            if (agencyBuildingReliabilityBonus != 0)
                modifiers.Add(new ValueModifier(EModifierSource.BuildingEffect, agencyBuildingReliabilityBonus));

            // RequestMission bonuses
            if (requestMissionType != null && requestMissionType.type == Data.MissionTemplate.RequestMissionType.EType.ExperimentalFuel)
                modifiers.Add(new ValueModifier(EModifierSource.RequestMission, requestMissionType.GetValue(false, out _) * 100, requestMissionType.type.ToString()));

            //Vehicle Upgrades
            if (vehicle.vehicleUpgrade != null && vehicle.vehicleUpgrade.effect.type == Data.VehicleUpgrade.Effect.EType.LaunchReliability)
                modifiers.Add(new ValueModifier(
                    EModifierSource.VehicleUpgrade,
                    vehicle.vehicleUpgrade.effect.value * 100,
                    vehicle.vehicleUpgrade.id
                ));

            // Construction Traits
            if (payload?.ConstructionTrait != null && payload.ConstructionTrait.HasEffect(Model.ConstructionTraits.ConstructionTraitEffect.EType.VehicleReliability, out var constructionTraitEffect))
                modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait, constructionTraitEffect.Value, null, constructionTraitEffect.ModifierPolarity));
            // Vehicle and payload construction traits are checked separately, so both can
            // contribute an entry.
            if (vehicle.ConstructionTrait != null && vehicle.ConstructionTrait.HasEffect(Model.ConstructionTraits.ConstructionTraitEffect.EType.VehicleReliability, out constructionTraitEffect))
                modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait, constructionTraitEffect.Value, null, constructionTraitEffect.ModifierPolarity));

            // Launch Mission Training
            if (missionTraining.type == Data.MissionTraining.EType.LaunchReliability)
            {
                // A missing crew array is passed on as an empty list.
                var modifiedMissionTraining = missionTraining.GetModifiedTraining(vehicle, launchRecommendation, (crewMembers ?? Array.Empty<CrewMember>()).ToList());
                modifiers.Add(new ValueModifier(EModifierSource.MissionTraining, modifiedMissionTraining.Value, modifiedMissionTraining.type.ToString()));
            }

            //Contractor Launch Vehicle Reliability
            if (contractor != null)
            {
                // Only the contractor's first LaunchRating effect is used.
                var relEffect = Array.Find(contractor.effects, e => e.effectType == Data.Contractor.EffectType.LaunchRating);
                if (relEffect != null)
                {
                    var agencyVehicleLaunchRating = GetAgencyContractorEffectValue(agency, relEffect, vehicle.ConstructionTrait, payload?.ConstructionTrait);
                    modifiers.Add(new ValueModifier(EModifierSource.Contractor, agencyVehicleLaunchRating, contractor.id));
                }
            }

            // Agency Traits
            foreach (var agencyTrait in agency.GetAgencyTraits(Data.AgencyTrait.EAgencyTrait.VehicleLaunchRating))
                modifiers.Add(new ValueModifier(EModifierSource.AgencyTrait, agencyTrait.value * 100, agencyTrait.id, polarity: agencyTrait.ModifierPolarity));

            // Astronaut Traits
            if (crewMembers != null)
            {
                foreach (var member in crewMembers)
                    if (member.Trait.Type == Model.AstronautTraits.AstronautTrait.EffectType.LaunchRating)
                        modifiers.Add(new ValueModifier(EModifierSource.Crew, member.Trait.Value, member.Trait.LocalisationTag()));
            }

            // Mutators
            if (missionMutators != null)
            {
                foreach (var mutator in missionMutators)
                {
                    if (mutator.type == Data.Effect.Type.Vehicle_Reliability)
                    {
                        // A zero-strength mutator counts as positive.
                        Model.Modifiers.EPolarity polarity = mutator.strength >= 0 ? EPolarity.Positive : EPolarity.Negative;
                        modifiers.Add(new ValueModifier(EModifierSource.NarrativeEvent, mutator.strength, polarity: polarity));
                    }
                }
            }

            //Research Unlocks
            if (HasAgencyCompletedResearch(agency, "Vehicles_Era1_VehicleBoost"))
            {
                // Each completed research boost adds its own value as a separate modifier.
                Data.Research research = GetResearch("Vehicles_Era1_VehicleBoost");
                modifiers.Add(new ValueModifier(EModifierSource.ResearchBoost, research.value, "Vehicles_Era1_VehicleBoost"));
            }

            if (HasAgencyCompletedResearch(agency, "Vehicles_Era4_VehicleBoost"))
            {
                Data.Research research = GetResearch("Vehicles_Era4_VehicleBoost");
                modifiers.Add(new ValueModifier(EModifierSource.ResearchBoost, research.value, "Vehicles_Era4_VehicleBoost"));
            }

            if (vehicle != null)
            {
                // The booster stage counts unless the payload trait restricts reliability to the
                // upper stage; shuttles always count their booster.
                if (payload == null || payload.ConstructionTrait == null || !payload.ConstructionTrait.HasEffect(Model.ConstructionTraits.ConstructionTraitEffect.EType.OnlyUpperReliability) || vehicle.isShuttle)
                {
                    //Part Reliability based on agency tech level
                    float combinedBoosterReliability = GetAgencyPartLevelReliability(agency, vehicle.booster, payload, true);
                    if (vehicle.supplementary != null && vehicle.supplementaryCount > 0)
                    {
                        // Supplementary boosters are folded into the booster's entry rather than
                        // averaged as a stage of their own, and they use base rather than level
                        // reliability. A payload SupplementaryReliability trait of 20 on a
                        // supplementary reliability of 10 adds 10*20/100 = 2.
                        float supplementaryReliability = GetAgencyPartBaseReliability(agency, vehicle.supplementary);
                        combinedBoosterReliability += supplementaryReliability;
                        // Add in any extra supplementary rel
                        if (payload?.ConstructionTrait != null && payload.ConstructionTrait.HasEffect(Model.ConstructionTraits.ConstructionTraitEffect.EType.SupplementaryReliability, out constructionTraitEffect))
                            combinedBoosterReliability += (supplementaryReliability * constructionTraitEffect.Value) / 100;
                    }
                    partReliabilities.Add(combinedBoosterReliability);
                }
            }

            // Singular vehicles have no separate upper stage, and an OnlyBoosterReliability
            // payload trait also leaves the upper stage out.
            if (!vehicle.singular && vehicle.upper != null)
            {
                if (payload?.ConstructionTrait == null || !payload.ConstructionTrait.HasEffect(Model.ConstructionTraits.ConstructionTraitEffect.EType.OnlyBoosterReliability))
                {
                    var upperReliability = GetAgencyPartLevelReliability(agency, vehicle.upper, payload, true);
                    partReliabilities.Add(upperReliability);
                }
            }

            // Example: booster 40 with supplementary 10, plus upper 50, gives entries 50 and 50
            // with an average of 50; with modifiers summing to 5 the result is 55. With no stage
            // entries the base is 0, and the clamp still raises the result to at least 1.
            return Mathf.Clamp((partReliabilities.Count > 0 ? partReliabilities.Average() : 0) + GetModifiersSum(modifiers), 1, 99);
        }

        public float GetLaunchRecommendationModifiedValue(Data.LaunchRecommendation launchRecommendation, Vehicle vehicle)
            => GetLaunchRecommendationModifiedValue(launchRecommendation, vehicle, out var _);

        /// <summary>
        /// Only SubOptimal yields a value: the rules' multiplier becomes a percentage change, so
        /// 0.8 gives -20. A vehicle SubOptimalPenalty trait of 50 then builds a -10 modifier entry,
        /// and GetModifiersSum adds that entry to the base.
        /// </summary>
        public float GetLaunchRecommendationModifiedValue(Data.LaunchRecommendation launchRecommendation, Vehicle vehicle, out List<ValueModifier> modifiers)
        {
            modifiers = new List<ValueModifier>();

            if (launchRecommendation == Data.LaunchRecommendation.SubOptimal)
            {
                var value = (gamedata.rules.launch.subOptimalReliabilityMultipier * 100f) - 100;
                if (vehicle?.ConstructionTrait != null && vehicle.ConstructionTrait.HasEffect(Model.ConstructionTraits.ConstructionTraitEffect.EType.SubOptimalPenalty, out var constructionTraitEffect))
                    modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait, value * constructionTraitEffect.Value / 100, polarity: constructionTraitEffect.ModifierPolarity));
                return value + GetModifiersSum(modifiers);
            }
            return 0;
        }

        /// <summary>
        /// Shuttles report their booster's mass instead of a capacity. For other vehicles, the
        /// supplementary capacity is counted once when any supplementaries are fitted and the
        /// vehicle is not singular. Passing useSupplementaries as false leaves it out.
        /// </summary>
        public int GetAgencyVehicleBoosterCapacity(Agency agency, Vehicle vehicle, bool useSupplementaries = true)
        {
            if (vehicle.isShuttle)
            {
                if (vehicle.booster == null)
                    return 0;
                return vehicle.booster.mass;
            }

            int capacity = 0;

            if (vehicle.booster != null)
                capacity += vehicle.booster.capacity;

            if (useSupplementaries && !vehicle.singular && vehicle.supplementary != null && vehicle.supplementaryCount > 0)
                capacity += vehicle.supplementary.capacity;
            return capacity;
        }

        /// <summary>
        /// Singular vehicles take capacity from the booster and others from the upper stage; a
        /// missing stage gives 0.
        /// </summary>
        public int GetAgencyVehicleCapacity(Agency agency, Vehicle vehicle, Data.Distance distance)
        {
            if (vehicle.singular)
            {
                if (vehicle.booster == null)
                    return 0;
                return vehicle.booster.capacity;
            }
            else
            {
                if (vehicle.upper == null)
                    return 0;
                return vehicle.upper.capacity;
            }
        }

        /// <summary>
        /// Uses the same stage choice as GetAgencyVehicleCapacity, returning Distance.None for a
        /// missing stage.
        /// </summary>
        public Data.Distance GetAgencyVehicleMaxDistance(Agency agency, Vehicle vehicle)
        {
            if (vehicle.singular)
            {
                if (vehicle.booster == null)
                    return Data.Distance.None;
                return vehicle.booster.maxDistance;
            }
            else
            {
                if (vehicle.upper == null)
                    return Data.Distance.None;
                return vehicle.upper.maxDistance;
            }
        }

        /// <summary>
        /// Returns None without an agency or mission, and Invalid for any turn before the vehicle's
        /// remaining construction time has passed. mission.vehicle must not be null for that check.
        /// </summary>
        public Data.LaunchRecommendation AgencyGetLaunchRecommendation(Agency agency, Mission mission, int launchTurn)
        {
            if (agency == null || mission == null)
                return Data.LaunchRecommendation.None;

            if (launchTurn < universe.turn + mission.vehicle.remainingConstructionTime)
                return Data.LaunchRecommendation.Invalid;

            Data.MissionTemplate.LaunchWindow launchWindow = GetAgencyLaunchWindow(agency, mission.template.planetaryBody);
            // Both construction traits go into the params array, and the trait checks skip any
            // null entries.
            var launchRecommendation = GetAgencyLaunchRecommendation(agency, launchWindow, launchTurn, mission.vehicle?.vehicleUpgrade, mission.vehicle?.ConstructionTrait, mission.Payload?.ConstructionTrait);
            return launchRecommendation;
        }
    }
}
