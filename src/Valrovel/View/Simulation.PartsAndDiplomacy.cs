/*
 * Answers the simulation's vehicle-building and diplomacy queries. It draws random construction
 * traits, suggests upper, booster, supplementary and crewed rocket parts for a mission, and tracks
 * a per-agency level for each part. It also derives part build cost, build time and reliability
 * from base values plus ValueModifier lists built from construction-trait and building effects. A
 * part's level adds to its reliability and switches the level-zero trait effects in cost and time
 * on or off, so AgencyLevelUpVehicleParts changes later results of all three. The remaining
 * methods look up moon parents, find agencies and their pairwise diplomacy records, rebuild those
 * records from scenario setups, and combine diplomatic effects across all of an agency's
 * relationships.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Valrovel.Common.Utilities;
using Valrovel.Model;
using Valrovel.Model.ConstructionTraits;
using Valrovel.Model.Modifiers;
using Valrovel.TechTrees.Runtime;
using Valrovel.TechTrees;
using DG.Tweening;
using static Valrovel.Data;

namespace Valrovel.View
{
    public partial class Simulation
    {
        /// <summary>
        /// Picks one construction trait of the requested type at random, weighted by each trait's
        /// Weighting, and binds it to the agency, the joint partner and, for crew effects, one
        /// astronaut. AI agencies get null, so callers must accept a missing trait.
        /// </summary>
        public ConstructionTrait GetConstructionTrait(ConstructionTrait.EType type, Agency agency, Mission mission, Data.Payload payload, Vehicle vehicle)
        {
            if (agency.isAI)
            {
                return null;
            }
            var weightedRandom = new WeightedRandom<ConstructionTrait>();
            foreach (var trait in gamedata.constructionTraits)
            {
                // A trait qualifies only if the agency's era and the universe turn have reached
                // it, its weight is positive and its own IsValid check accepts this mission,
                // payload and vehicle. A zero or negative weight excludes it outright rather than
                // just making it rare.
                if (trait.Type == type && trait.Era <= agency.era && trait.Turn <= universe.turn && trait.Weighting > 0 && trait.IsValid(agency, this, mission, payload, vehicle))
                {
                    weightedRandom.Add(trait, trait.Weighting);
                }
            }
            // The agency, joint-agency and crew setters below are applied to the object returned
            // by Copy, not to the entry in gamedata.constructionTraits.
            var constructionTrait = weightedRandom.GetRandom().Copy();
            constructionTrait.SetAgency(agency);

            if (mission.IsJointMission)
            {
                constructionTrait.SetJointAgency(mission.templateInstance.jointMission.friendlyAgency);
            }

            // Only the four crew-based effects need a crew member attached. With an empty
            // astronaut roster the trait is returned without one.
            if (constructionTrait.HasEffect(ConstructionTraitEffect.EType.CrewXLaunchReliability) ||
                constructionTrait.HasEffect(ConstructionTraitEffect.EType.CrewXPayloadReliability) ||
                constructionTrait.HasEffect(ConstructionTraitEffect.EType.CrewXScience) ||
                constructionTrait.HasEffect(ConstructionTraitEffect.EType.CrewXSupport))
            {
                if (agency.astronauts.Count > 0)
                {
                    constructionTrait.SetCrewMember(agency.astronauts.RandomElement());
                }
            }

            return constructionTrait;
        }

        /// <summary>
        /// Builds the list of parts to suggest for a mission in three passes over all parts sorted
        /// by maxDistance, shortest range first: upper stages, then boosters able to lift an
        /// already chosen upper stage (optionally with a supplementary), then rocket parts for
        /// crewed missions. maxItems caps each part type separately through suggestedCount, and
        /// outputTypes filters the result at the end.
        /// </summary>
        public List<Data.VehiclePart> GetSuggestedVehicleParts(Agency agency, MissionTemplate mission, Data.Payload payload, bool checkResearch, bool allowResearchable, int maxItems = int.MaxValue, params Data.VehiclePart.Type[] outputTypes)
        {
            // Without a payload, the only suggestion is the part whose id is
            // "Rocket_SoundingRocket", looked up in gamedata.vehicleParts.
            if (payload == null)
            {
                var rocket = Array.Find(gamedata.vehicleParts, p => p.id == "Rocket_SoundingRocket");
                return new List<Data.VehiclePart>() { rocket };
            }

            // Sorting by maxDistance ascending means each pass meets shorter-range parts first.
            // Those fill the maxItems quota before longer-range parts are reached.
            var orderedParts = gamedata.vehicleParts.OrderBy(p => p.maxDistance).ToList();
            var suggestedCount = new Dictionary<Data.VehiclePart.Type, int>();
            var parts = new List<Data.VehiclePart>();

            int upperCapacityTolerance = mission.suggestedUpperCapacityTolerance;
            int boosterCapacityTolerance = mission.suggestedBoosterCapacityTolerance;

            // Reports whether another part of this type may still be added, and creates the type's
            // counter at zero on first use so the increments below never hit a missing key.
            bool ValidPart(Data.VehiclePart.Type type)
            {
                if (!suggestedCount.ContainsKey(type))
                {
                    suggestedCount[type] = 0;
                }

                return suggestedCount[type] < maxItems;
            }

            foreach (var part in orderedParts)
            {
                // Once maxItems upper parts are taken the pass stops, because later parts in
                // sorted order could only push the count further.
                if (!ValidPart(Data.VehiclePart.Type.Upper))
                {
                    break;
                }

                // An upper stage must carry at least the payload weight and be usable by this
                // agency type.
                if (part.type != Data.VehiclePart.Type.Upper || part.capacity < payload.weight || !part.CanAgencyUsePart(agency.type))
                {
                    continue;
                }

                if (checkResearch && !CheckPartResearchRequirements(agency, part, allowResearchable))
                {
                    continue;
                }

                // Both distances are compared as integers, so the order of their underlying values
                // decides reach. A part whose maxDistance value is below the mission's distance
                // value cannot reach the target.
                if ((int)part.maxDistance < (int)mission.distance)
                {
                    continue;
                }

                // When the mission restricts suggestions to certain eras, a part with a research
                // node is kept only if that node's era is in the list. Parts with no node, or
                // missions with a null or empty era list, skip this check.
                var node = GetNodeFromResearch(part.id);
                if (node != null && mission.suggestedPartEras != null && mission.suggestedPartEras.Length > 0)
                {
                    if (Array.IndexOf(mission.suggestedPartEras, node.era) < 0)
                    {
                        continue;
                    }
                }

                // suggestedUpperCapacityTolerance is an upper bound on capacity: a stage with
                // capacity 500 passes a tolerance of 600, while one with 700 is left out as
                // oversized.
                if (part.capacity <= upperCapacityTolerance)
                {
                    suggestedCount[Data.VehiclePart.Type.Upper]++;
                    parts.Add(part);
                }
            }

            // Booster pass. It runs after the upper pass because every booster is matched against
            // the upper stages already in parts.
            foreach (var part in orderedParts)
            {
                if (!ValidPart(Data.VehiclePart.Type.Booster))
                {
                    break;
                }

                if (part.type != Data.VehiclePart.Type.Booster || !part.CanAgencyUsePart(agency.type))
                {
                    continue;
                }

                if (checkResearch && !CheckPartResearchRequirements(agency, part, allowResearchable))
                {
                    continue;
                }

                var node = GetNodeFromResearch(part.id);
                if (node != null && mission.suggestedPartEras != null && mission.suggestedPartEras.Length > 0)
                {
                    if (Array.IndexOf(mission.suggestedPartEras, node.era) < 0)
                    {
                        continue;
                    }
                }

                // Iterates a HashSet snapshot because parts is appended to inside this loop.
                // Enumerating the List itself while adding to it would throw.
                var hashSet = new HashSet<Data.VehiclePart>(parts);
                foreach (var upperPart in hashSet)
                {
                    // Skips boosters and supplementaries already in the snapshot, and skips a
                    // booster above suggestedBoosterCapacityTolerance no matter which upper it
                    // would lift.
                    if (upperPart.type != Data.VehiclePart.Type.Upper || part.capacity > boosterCapacityTolerance)
                    {
                        continue;
                    }

                    //Booster with no supplementaries
                    if (part.capacity - upperPart.mass >= 0)
                    {
                        suggestedCount[Data.VehiclePart.Type.Booster]++;
                        parts.Add(part);
                    }

                    //Booster with supplementaries
                    var supplementaries = GetBoosterSupplementaries(part);
                    foreach (var supplementary in supplementaries)
                    {
                        // The supplementary quota stops only this inner loop. The booster quota is
                        // checked only at the top of the outer booster loop.
                        if (!ValidPart(Data.VehiclePart.Type.Supplementary))
                        {
                            break;
                        }

                        if (supplementary.type != Data.VehiclePart.Type.Supplementary || !supplementary.CanAgencyUsePart(agency.type))
                        {
                            continue;
                        }

                        if (checkResearch && !CheckPartResearchRequirements(agency, supplementary, allowResearchable))
                        {
                            continue;
                        }

                        var supplementaryNode = GetNodeFromResearch(supplementary.id);
                        if (supplementaryNode != null && mission.suggestedPartEras != null && mission.suggestedPartEras.Length > 0)
                        {
                            if (Array.IndexOf(mission.suggestedPartEras, supplementaryNode.era) < 0)
                            {
                                continue;
                            }
                        }

                        // Takes the pair when booster plus supplementary cover the upper's mass
                        // but the booster alone does not. For example, booster 800, supplementary
                        // 300 and upper mass 1000 gives 800 + 300 - 1000 = 100, and 800 < 1000, so
                        // both parts are added.
                        if (part.capacity + supplementary.capacity - upperPart.mass >= 0 && part.capacity < upperPart.mass)
                        {
                            suggestedCount[Data.VehiclePart.Type.Booster]++;
                            suggestedCount[Data.VehiclePart.Type.Supplementary]++;
                            parts.Add(part);
                            parts.Add(supplementary);
                        }
                    }
                }
            }

            // Rocket pass. These parts are suggested only for missions whose minCrew is at least
            // one.
            foreach (var part in orderedParts)
            {
                if (!ValidPart(Data.VehiclePart.Type.Rocket))
                {
                    break;
                }

                if (part.type != Data.VehiclePart.Type.Rocket || mission.minCrew < 1 || !part.CanAgencyUsePart(agency.type))
                {
                    continue;
                }

                if (checkResearch && !CheckPartResearchRequirements(agency, part, allowResearchable))
                {
                    continue;
                }

                // Like the upper pass, the rocket must carry the payload. Unlike it, the cap here
                // is the booster tolerance rather than the upper tolerance.
                if (part.capacity < payload.weight || part.capacity > boosterCapacityTolerance)
                {
                    continue;
                }

                var node = GetNodeFromResearch(part.id);
                if (node != null && mission.suggestedPartEras != null && mission.suggestedPartEras.Length > 0)
                {
                    if (Array.IndexOf(mission.suggestedPartEras, node.era) < 0)
                    {
                        continue;
                    }
                }

                suggestedCount[Data.VehiclePart.Type.Rocket]++;
                parts.Add(part);
            }

            // An empty outputTypes (no params given) returns every suggested type. Otherwise the
            // parts of other types are removed only after all three passes, so hidden uppers still
            // decided which boosters were chosen.
            if (outputTypes.Length != 0)
            {
                parts.RemoveAll(p => !outputTypes.Contains(p.type));
            }
            return parts;
        }

        /// <summary>
        /// With allowUnresearched false, a part passes only when the agency has completed research
        /// for its id. With true, a part the agency could research also passes.
        /// </summary>
        private bool CheckPartResearchRequirements(Agency agency, Data.VehiclePart part, bool allowUnresearched)
        {
            bool researched = HasAgencyCompletedResearch(agency, new string[] { part.id });
            if (allowUnresearched)
            {
                //We also want to check if they can research it. The mission byline will display a reseearch warning
                var node = GetNodeFromResearch(part.id, false);
                return (researched || GetAgencyCanResearch(agency, node));
            }
            else
            {
                return researched;
            }
        }

        /// <summary>
        /// Raises the agency's level for the vehicle's booster and upper parts, by one each unless
        /// a construction trait on the vehicle or payload says otherwise. Supplementary and rocket
        /// parts are not levelled here.
        /// </summary>
        public void AgencyLevelUpVehicleParts(Agency agency, Vehicle vehicle, Data.Payload payload)
        {
            if (agency == null || vehicle == null)
            {
                return;
            }

            int boosterIncrease = 1;
            int upperIncrease = 1;
            // The vehicle trait is read first and the payload trait second, so where both carry an
            // effect the payload's value wins. Within one trait, VehicleXP sets both amounts and
            // the specific booster or upper effect then overrides its own. For example, VehicleXP
            // 2 with VehicleBoosterXP 3 gives booster 3 and upper 2.
            foreach (var trait in new[] { vehicle.ConstructionTrait, payload?.ConstructionTrait })
            {
                if (trait == null)
                {
                    continue;
                }

                if (trait.HasEffect(ConstructionTraitEffect.EType.VehicleXP, out var xp))
                {
                    boosterIncrease = xp.Value;
                    upperIncrease = xp.Value;
                }

                if (trait.HasEffect(ConstructionTraitEffect.EType.VehicleBoosterXP, out xp))
                {
                    boosterIncrease = xp.Value;
                }

                if (trait.HasEffect(ConstructionTraitEffect.EType.VehicleUpperXP, out xp))
                {
                    upperIncrease = xp.Value;
                }
            }

            AddAgencyPartLevel(agency, vehicle.booster, boosterIncrease);
            AddAgencyPartLevel(agency, vehicle.upper, upperIncrease);
        }

        /// <summary>
        /// Returns the agency's level for a part in the range 0 to 5. A part with a stored level
        /// uses it. A part not yet stored gets the rounded sum of the agency's VehiclePartLevel
        /// trait values, which matches the starting level AddAgencyPartLevel would store.
        /// </summary>
        public int GetAgencyPartLevel(Agency agency, Data.VehiclePart part)
        {
            if (part == null || string.IsNullOrEmpty(part.id))
            {
                return 0;
            }

            int level = 0;
            //We could create pre-populated dictionaries based on trait type from the gamedata to avoid querying every trait to get the one we're looking for but there's not much point unless we start having more traits
            var vehiclePartLevels = agency.vehiclePartLevels;
            if (vehiclePartLevels.ContainsKey(part.id))
            {
                level = vehiclePartLevels[part.id];
            }
            else
            {
                var traits = agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.VehiclePartLevel);
                foreach (var trait in traits)
                {
                    level += MathUtility.RoundToInt(trait.value);
                }
            }

            return Mathf.Clamp(level, 0, 5);
        }

        /// <summary>
        /// Adds to the stored level of a part, clamped to 0 to 5, and raises
        /// onVehiclePartLevelIncrease with the new level. This runs even when the level was already
        /// 5 and did not change.
        /// </summary>
        private void AddAgencyPartLevel(Agency agency, Data.VehiclePart part, int increase)
        {
            if (part == null || string.IsNullOrEmpty(part.id))
            {
                return;
            }

            // Negative increases become zero, so this method never lowers a level.
            increase = Mathf.Max(0, increase);

            var vehiclePartLevels = agency.vehiclePartLevels;
            if (vehiclePartLevels.ContainsKey(part.id))
            {
                int level = vehiclePartLevels[part.id];
                vehiclePartLevels[part.id] = Mathf.Clamp(level + increase, 0, 5);
            }
            else
            {
                // The first time a part is levelled, the trait bonus is folded into the starting
                // value. For example, an increase of 1 with one trait of value 1.0 stores level 2.
                var traits = agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.VehiclePartLevel);
                foreach (var trait in traits)
                {
                    increase += MathUtility.RoundToInt(trait.value);
                }
                vehiclePartLevels.Add(part.id, Mathf.Clamp(increase, 0, 5));
            }

            onVehiclePartLevelIncrease?.Invoke(agency, part, vehiclePartLevels[part.id]);
        }

        /// <summary>
        /// Convenience overload that discards the modifier breakdown.
        /// </summary>
        public int GetAgencyPartBuildCost(Agency agency, Data.VehiclePart part, Vehicle vehicle, Data.Payload payload)
        {
            return GetAgencyPartBuildCost(agency, part, vehicle, payload, out _);
        }

        /// <summary>
        /// Computes a part's build cost as its base buildCost plus the sum of percentage modifiers.
        /// The modifiers come from the agency's Rocket_Discount building effect and from the
        /// payload's construction trait, and are returned so callers can show each contribution.
        /// Only the payload's trait is read here; the vehicle matters only for its shuttle flag.
        /// </summary>
        public int GetAgencyPartBuildCost(Agency agency, Data.VehiclePart part, Vehicle vehicle, Data.Payload payload, out List<ValueModifier> modifiers)
        {
            modifiers = new List<ValueModifier>();
            if (part == null)
            {
                return 0;
            }

            bool isShuttle = vehicle != null && vehicle.isShuttle;
            int baseCost = part.buildCost;
            int discount = GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Rocket_Discount);

            // The building effect strength is a whole percentage, so it is divided by 100 before
            // becoming a modifier rate.
            if (discount != 0)
            {
                modifiers.Add(new ValueModifier(EModifierSource.BuildingEffect,
                    EModifierCalc.Percentage, baseCost, discount / 100f));
            }

            if (payload?.ConstructionTrait != null)
            {
                var trait = payload.ConstructionTrait;
                // Shuttles skip the per-type cost effects. They can still receive the level-zero
                // cost effect below.
                if (!isShuttle)
                {
                    switch (part.type)
                    {
                        case Data.VehiclePart.Type.Upper:
                            {
                                if (trait.HasEffect(ConstructionTraitEffect.EType.UpperBuildCost, out var effect))
                                {
                                    modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait,
                                      EModifierCalc.Percentage, baseCost, effect.Value, null, effect.ModifierPolarity));
                                }

                                break;
                            }
                        case Data.VehiclePart.Type.Booster:
                            {
                                if (trait.HasEffect(ConstructionTraitEffect.EType.BoosterBuildCost, out var effect))
                                {
                                    modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait,
                                      EModifierCalc.Percentage, baseCost, effect.Value, null, effect.ModifierPolarity));
                                }

                                break;
                            }
                        case Data.VehiclePart.Type.Supplementary:
                            {
                                if (trait.HasEffect(ConstructionTraitEffect.EType.SupplementaryCost, out var effect))
                                {
                                    modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait,
                                                      EModifierCalc.Percentage, baseCost, effect.Value, null, effect.ModifierPolarity));
                                }

                                break;
                            }
                    }
                }

                // Upper and booster parts the agency has not levelled yet (level 0) may take an
                // extra VehicleXPLevelCosts modifier from the payload's trait.
                if (part.type == Data.VehiclePart.Type.Upper || part.type == Data.VehiclePart.Type.Booster)
                {
                    int level = GetAgencyPartLevel(agency, part);
                    if (level == 0)
                    {
                        if (trait.HasEffect(ConstructionTraitEffect.EType.VehicleXPLevelCosts, out var costIncrease))
                        {
                            modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait,
                                        EModifierCalc.Percentage, baseCost, costIncrease.Value, null, costIncrease.ModifierPolarity));
                        }
                    }
                }
            }

            return baseCost + GetModifiersSum(modifiers);
        }

        public int GetAgencyUpgradeBuildCost(Agency agency, Data.VehicleUpgrade upgrade, Vehicle vehicle, Data.Payload payload)
        {
            return GetAgencyUpgradeBuildCost(agency, upgrade, vehicle, payload, out _);
        }

        /// <summary>
        /// Computes an upgrade's cost as its base cost plus flat modifiers, each worked out in
        /// advance as a share of the cost. For example, cost 200 with an UpgradesCost effect of 25
        /// gives a modifier of 50. Payload and vehicle traits are both read, so two such effects
        /// stack.
        /// </summary>
        public int GetAgencyUpgradeBuildCost(Agency agency, Data.VehicleUpgrade upgrade, Vehicle vehicle, Data.Payload payload, out List<ValueModifier> modifiers)
        {
            modifiers = new List<ValueModifier>();
            if (upgrade == null)
            {
                return 0;
            }

            int baseCost = upgrade.cost;
            if (payload?.ConstructionTrait != null && payload.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.UpgradesCost, out var effect))
            {
                modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait,
                      MathUtility.RoundToInt(upgrade.cost * (effect.Value / 100f)), null, effect.ModifierPolarity));
            }

            if (vehicle?.ConstructionTrait != null && vehicle.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.UpgradesCost, out effect))
            {
                modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait,
                      MathUtility.RoundToInt(upgrade.cost * (effect.Value / 100f)), null, effect.ModifierPolarity));
            }

            return baseCost + GetModifiersSum(modifiers);
        }

        /// <summary>
        /// Convenience overload that discards the modifier breakdown.
        /// </summary>
        public int GetAgencyPartBuildTime(Agency agency, Data.VehiclePart part, Data.Payload payload, bool isShuttle)
        {
            return GetAgencyPartBuildTime(agency, part, payload, isShuttle, out _);
        }

        /// <summary>
        /// Computes build time the same way as GetAgencyPartBuildCost, but without any building
        /// discount. Per-type time effects apply only to non-shuttles, and the
        /// VehicleXPLevelBuildTime effect applies to level-zero upper and booster parts.
        /// </summary>
        public int GetAgencyPartBuildTime(Agency agency, Data.VehiclePart part, Data.Payload payload, bool isShuttle, out List<ValueModifier> modifiers)
        {
            modifiers = new List<ValueModifier>();
            if (part == null)
            {
                return 0;
            }

            int baseTime = part.buildTime;
            if (payload?.ConstructionTrait != null)
            {
                var trait = payload.ConstructionTrait;

                if (!isShuttle)
                {
                    switch (part.type)
                    {
                        case Data.VehiclePart.Type.Upper:
                            {
                                if (trait.HasEffect(ConstructionTraitEffect.EType.UpperBuildTime, out var timeIncrease))
                                {
                                    modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait,
                                          EModifierCalc.Percentage, baseTime, timeIncrease.Value, null, timeIncrease.ModifierPolarity));
                                }

                                break;
                            }
                        case Data.VehiclePart.Type.Booster:
                            {
                                if (trait.HasEffect(ConstructionTraitEffect.EType.BoosterBuildTime, out var timeIncrease))
                                {
                                    modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait,
                                          EModifierCalc.Percentage, baseTime, timeIncrease.Value, null, timeIncrease.ModifierPolarity));
                                }

                                break;
                            }
                        case Data.VehiclePart.Type.Supplementary:
                            {
                                if (trait.HasEffect(ConstructionTraitEffect.EType.SupplementaryBuildTime, out var timeIncrease))
                                {
                                    modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait,
                                          EModifierCalc.Percentage, baseTime, timeIncrease.Value, null, timeIncrease.ModifierPolarity));
                                }

                                break;
                            }
                    }
                }

                if (part.type == Data.VehiclePart.Type.Upper || part.type == Data.VehiclePart.Type.Booster)
                {
                    int level = GetAgencyPartLevel(agency, part);
                    if (level == 0)
                    {
                        if (trait.HasEffect(ConstructionTraitEffect.EType.VehicleXPLevelBuildTime, out var timeIncrease))
                        {
                            modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait,
                                        EModifierCalc.Percentage, baseTime, timeIncrease.Value, null, timeIncrease.ModifierPolarity));
                        }
                    }
                }
            }

            return baseTime + GetModifiersSum(modifiers);
        }

        /// <summary>
        /// Convenience overload that discards the modifier breakdown.
        /// </summary>
        public int GetAgencyPartLevelReliability(Agency agency, Data.VehiclePart part, Data.Payload payload, bool useConstructionTraits = true)
        {
            return GetAgencyPartLevelReliability(agency, part, payload, out _, useConstructionTraits);
        }

        /// <summary>
        /// Reliability is the base reliability, plus ratingIncrease times the agency's part level,
        /// plus trait modifiers, clamped to 1 to 99. A null part returns 0, which is outside that
        /// range.
        /// </summary>
        public int GetAgencyPartLevelReliability(Agency agency, Data.VehiclePart part, Data.Payload payload, out List<ValueModifier> modifiers, bool useConstructionTraits = true)
        {
            modifiers = new List<ValueModifier>();

            if (part == null)
            {
                return 0;
            }

            int level = GetAgencyPartLevel(agency, part);
            // For example, ratingIncrease 4 at level 3 gives a bonus of 12. A VehicleXPBonus of 50
            // would then add a flat modifier of 6.
            int levelBonus = part.ratingIncrease * level;

            // Passing false returns the reliability the part would have without the payload's
            // construction trait.
            if (useConstructionTraits)
            {
                if (payload?.ConstructionTrait != null)
                {
                    var trait = payload.ConstructionTrait;

                    if (trait.HasEffect(ConstructionTraitEffect.EType.VehicleXPBonus, out var effect))
                    {
                        modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait,
                          MathUtility.RoundToInt(levelBonus * (effect.Value / 100f)), null, effect.ModifierPolarity));
                    }

                    if (part.type == Data.VehiclePart.Type.Upper || part.type == Data.VehiclePart.Type.Booster)
                    {
                        // The VehicleXPLevelReliability effect is a flat amount, used only while
                        // an upper or booster part is still at level 0.
                        if (level == 0)
                        {
                            if (trait.HasEffect(ConstructionTraitEffect.EType.VehicleXPLevelReliability, out var reliabilityIncrease))
                            {
                                modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait,
                                    reliabilityIncrease.Value, null, reliabilityIncrease.ModifierPolarity));
                            }
                        }
                    }
                }
            }

            return Mathf.Clamp(GetAgencyPartBaseReliability(agency, part) + levelBonus + GetModifiersSum(modifiers), 1, 99);
        }

        /// <summary>
        /// Reliability at an explicit level, with no trait effects, for example to preview the
        /// value at a higher level.
        /// </summary>
        public int GetAgencyPartLevelReliability(Agency agency, Data.VehiclePart part, int level)
        {
            if (part == null)
            {
                return 0;
            }

            return Mathf.Clamp(GetAgencyPartBaseReliability(agency, part) + part.ratingIncrease * level, 1, 99);
        }

        /// <summary>
        /// Base reliability adds a difficulty-based modifier to the part's own rating. AI agencies
        /// use the rule for the scenario's aiDifficulty, and players use the rule for its
        /// missionDifficulty. The result is clamped to 1 to 99 before any level bonus is added.
        /// </summary>
        public int GetAgencyPartBaseReliability(Agency agency, Data.VehiclePart part)
        {
            if (part == null)
            {
                return 0;
            }

            return Mathf.Clamp(part.reliability + (agency.isAI ? gamedata.rules.aiVehicleReliablityModifier.Get(universe.scenarioModification.aiDifficulty)
                        : gamedata.rules.playerVehicleReliablityModifier.Get(universe.scenarioModification.missionDifficulty)), 1, 99);
        }

        /// <summary>
        /// planetaryBodyMoons is keyed by the parent body, so this is a direct lookup.
        /// </summary>
        public bool TryGetMoons(PlanetaryBody planet, out List<PlanetaryBody> moons)
        {
            return planetaryBodyMoons.TryGetValue(planet, out moons);
        }

        /// <summary>
        /// Finding a parent requires a scan of every moon list. When no list contains the body,
        /// parent is set to PlanetaryBody.None.
        /// </summary>
        public bool TryGetMoonParent(PlanetaryBody moon, out PlanetaryBody parent)
        {
            foreach (var keyValuePair in planetaryBodyMoons)
            {
                if (keyValuePair.Value.Contains(moon))
                {
                    parent = keyValuePair.Key;
                    return true;
                }
            }
            parent = PlanetaryBody.None;
            return false;
        }

        /// <summary>
        /// A body that is itself a key, meaning it has moons, is treated as having no parent and
        /// returns None without any scan. Any other body returns its first containing key, or None.
        /// </summary>
        public PlanetaryBody GetPlanetaryBodyParent(PlanetaryBody moon)
        {
            if(!planetaryBodyMoons.ContainsKey(moon))
            {
                foreach (var keyValuePair in planetaryBodyMoons)
                {
                    if (keyValuePair.Value.Contains(moon))
                    {
                        return keyValuePair.Key;
                    }
                }
            }

            return PlanetaryBody.None;
        }

        /// <summary>
        /// Returns the first agency of the given type, or null if the universe has none.
        /// </summary>
        public Agency GetAgency(Agency.Type type)
        {
            for (int i = 0; i < universe.agencies.Count; i++)
            {
                if (universe.agencies[i].type == type)
                {
                    return universe.agencies[i];
                }
            }
            return null;
        }

        public Data.Diplomacy GetDiplomacy(Data.Event.Context context)
        {
            return GetDiplomacy(context.agency1, context.agency2);
        }

        /// <summary>
        /// Matches a record in either order, so (A, B) and (B, A) find the same diplomacy. Returns
        /// null when the pair has no record.
        /// </summary>
        public Data.Diplomacy GetDiplomacy(Agency agency1, Agency agency2)
        {
            for (int i = 0; i < universe.diplomacies.Count; i++)
            {
                var diplomacy = universe.diplomacies[i];
                if ((diplomacy.agencyA == agency1 || diplomacy.agencyA == agency2) &&
                    (diplomacy.agencyB == agency1 || diplomacy.agencyB == agency2))
                {
                    return diplomacy;
                }
            }
            return null;
        }

        /// <summary>
        /// Same order-independent match, but by agency type instead of by instance.
        /// </summary>
        public Data.Diplomacy GetDiplomacy(Agency.Type agency1, Agency.Type agency2)
        {
            for (int i = 0; i < universe.diplomacies.Count; i++)
            {
                var diplomacy = universe.diplomacies[i];
                if ((diplomacy.agencyA.type == agency1 || diplomacy.agencyA.type == agency2) &&
                    (diplomacy.agencyB.type == agency1 || diplomacy.agencyB.type == agency2))
                {
                    return diplomacy;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces the diplomacy records linked to the given agency with records built from the
        /// setups. An empty setup sequence leaves every existing record in place.
        /// </summary>
        public void SetDiplomacies(IEnumerable<Data.Scenario.DiplomacySetup> diplomacySetups, Agency agency = null)
        {
            if (diplomacySetups.Any())
            {
                //First clear all diplomacies linked to this agency
                for(int i = universe.diplomacies.Count - 1; i >=0; i--)
                {
                    var diplomacy = universe.diplomacies[i];
                    if (diplomacy.agencyA == agency || diplomacy.agencyB == agency)
                    {
                        universe.diplomacies.RemoveAt(i);
                    }
                }

                foreach (var diplomacySetup in diplomacySetups)
                {
                    var agency1 = GetAgency(diplomacySetup.agency1);
                    var agency2 = GetAgency(diplomacySetup.agency2);

                    // Skips setups whose agency types are missing from the universe, and setups
                    // that pair an agency with itself.
                    if (agency1 != null && agency2 != null && agency1 != agency2)
                    {
                        var value = diplomacySetup.rating;
                        //Scenario diplomacies are used to override historical relationships, so we should set it to 0 in this case
                        if (agency1.HasTrait(AgencyTrait.EAgencyTrait.DiplomaticStartingValues) ||
                                      agency2.HasTrait(AgencyTrait.EAgencyTrait.DiplomaticStartingValues))
                        {
                            value = 0;
                        }
                        Data.Diplomacy diplomacy = new Data.Diplomacy()
                        {
                            agencyA = agency1,
                            agencyB = agency2,
                            statusPoints = value
                        };
                        universe.diplomacies.Add(diplomacy);
                    }
                }
            }
        }

        /// <summary>
        /// Lazy iterator: records are read from universe.diplomacies only as the caller enumerates.
        /// </summary>
        public IEnumerable<Data.Diplomacy> GetAgencyDiplomacies(Agency agency)
        {
            for (int i = 0; i < universe.diplomacies.Count; i++)
            {
                var diplomacy = universe.diplomacies[i];
                if (diplomacy.agencyA == agency || diplomacy.agencyB == agency)
                {
                    yield return diplomacy;
                }
            }
        }

        /// <summary>
        /// Convenience overload that discards the per-effect diplomacy lookup.
        /// </summary>
        public IEnumerable<Data.Rules.DiplomaticEffects.AppliedEffect> GetAgencyDiplomaticEffects(Agency agency)
        {
            return GetAgencyDiplomaticEffects(agency, out _);
        }

        /// <summary>
        /// Collects every diplomatic effect the agency receives from all of its relationships and
        /// groups them by effect type. It returns one entry per type whose percentage is the sum,
        /// clamped to -1 to 1. diplomacyLookup records, per type, which diplomacies contributed,
        /// with one entry per contributing effect.
        /// </summary>
        public IEnumerable<Data.Rules.DiplomaticEffects.AppliedEffect> GetAgencyDiplomaticEffects(Agency agency, out Dictionary<Data.Rules.DiplomaticEffects.EffectType, List<Data.Diplomacy>> diplomacyLookup)
        {
            var dictionary = new Dictionary<Data.Rules.DiplomaticEffects.EffectType, List<Data.Rules.DiplomaticEffects.AppliedEffect>>();
            diplomacyLookup = new Dictionary<Data.Rules.DiplomaticEffects.EffectType, List<Data.Diplomacy>>();
            foreach (var diplomacy in GetAgencyDiplomacies(agency))
            {
                //Get the other agency
                var other = (agency == diplomacy.agencyA ? diplomacy.agencyB : diplomacy.agencyA);

                //Get all the effects from the specific diplomacy status (Allies etc)
                foreach (var appliedEffect in GetAgencyDiplomacyEffects(agency, diplomacy.status).effects)
                {
                    // The road-to-Mars funding effect is kept only when both agencies have
                    // unlocked Mars preparation and the other agency is ahead in Mars readiness.
                    if (appliedEffect.effect == Data.Rules.DiplomaticEffects.EffectType.IncreasedFundingRoadToMars &&
                        (!HasAgencyUnlockedMarsPreparation(agency) || !HasAgencyUnlockedMarsPreparation(other) || !IsAgencyAheadInMarsReadiness(other, agency)))
                    {
                        //Don't apply the road to mars effect unless both agencies have that mission unlocked and the enemy is ahead in readiness
                        continue;
                    }

                    List<Data.Rules.DiplomaticEffects.AppliedEffect> list;
                    if (!dictionary.TryGetValue(appliedEffect.effect, out list))
                    {
                        list = new List<Data.Rules.DiplomaticEffects.AppliedEffect>();
                    }
                    list.Add(appliedEffect);
                    dictionary[appliedEffect.effect] = list;

                    List<Data.Diplomacy> diplomacyList;
                    if (!diplomacyLookup.TryGetValue(appliedEffect.effect, out diplomacyList))
                    {
                        diplomacyList = new List<Data.Diplomacy>();
                    }
                    diplomacyList.Add(diplomacy);
                    diplomacyLookup[appliedEffect.effect] = diplomacyList;
                }
            }
            //We need to go through all the effects and check the combined value of the multiple relationships
            var stackedEffects = new List<Data.Rules.DiplomaticEffects.AppliedEffect>();

            // Summing lets relationships reinforce one another up to the clamp. For example, 0.6
            // and 0.7 for the same effect give 1.3, which is returned as 1.0.
            foreach (var keyValuePair in dictionary)
            {
                stackedEffects.Add(new Data.Rules.DiplomaticEffects.AppliedEffect()
                {
                    effect = keyValuePair.Key,
                    appliedPercentage = Mathf.Clamp(keyValuePair.Value.Sum(x => x.appliedPercentage), -1.0f, 1.0f)
                });
            }

            return stackedEffects;
        }

        /// <summary>
        /// Returns the effects for a diplomacy status with Research entries scaled by each of the
        /// agency's DiplomaticScienceBonus traits. Several traits compound: two traits of 0.5 scale
        /// an entry by 1.5 × 1.5 = 2.25.
        /// </summary>
        public Data.Rules.DiplomaticEffects GetAgencyDiplomacyEffects(Agency agency, Data.Diplomacy.Status status)
        {
            Data.Rules.DiplomaticEffects effects = gamedata.GetDiplomacyEffects(status);
            //If the agency has diplomatic bonuses for science, then apply it to the research effect
            var bonus = agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.DiplomaticScienceBonus);
            foreach (var trait in bonus)
            {
                for (int i = 0; i < effects.effects.Length; i++)
                {
                    if (effects.effects[i].effect == Data.Rules.DiplomaticEffects.EffectType.Research)
                    {
                        // This multiplies the entry on a copy of the gamedata effects, so the
                        // shared entry keeps its value and each call scales it once. With a 0.5
                        // trait value, 10% becomes 15%.
                        effects.effects[i].appliedPercentage *= (1 + trait.value);
                    }
                }
            }
            return effects;
        }

        /// <summary>
        /// A null effects array is replaced with an empty one, so StackDiplomacyEffects always
        /// receives an array.
        /// </summary>
        public List<Data.Rules.DiplomaticEffects.AppliedEffect> GetStackedDiplomacyEffects(Agency agency, Agency other, Data.Diplomacy.Status status)
        {
            Data.Rules.DiplomaticEffects effects = GetAgencyDiplomacyEffects(agency, status);
            return StackDiplomacyEffects(agency, other, effects.effects ?? new Data.Rules.DiplomaticEffects.AppliedEffect[0]);
        }

        /// <summary>
        /// Returns the stacked percentage for one effect type, or 0 when stacking yields no effects
        /// at all.
        /// </summary>
        public float GetDiplomacyEffectPercentage(Agency agency, Agency other, Data.Diplomacy.Status status, Data.Rules.DiplomaticEffects.EffectType type)
        {
            Data.Rules.DiplomaticEffects effects = GetAgencyDiplomacyEffects(agency, status);

            var diplomacyEffects = StackDiplomacyEffects(agency, other, effects.effects ?? new Data.Rules.DiplomaticEffects.AppliedEffect[0]);
            if (diplomacyEffects.Count == 0)
            {
                return 0;
            }

            return diplomacyEffects.Find(e => e.effect == type).appliedPercentage;
        }
    }
}
