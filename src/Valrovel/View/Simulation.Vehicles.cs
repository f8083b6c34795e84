/*
 * Answers vehicle questions for an agency: which mission colour to use, whether a design suits a
 * mission, whether a launch pad exists, which upgrades are unlocked or can be won, and how many
 * upgrade points, how much money and how much time a vehicle needs. Most figures are built the
 * same way: a raw value, plus a list of ValueModifier entries whose GetModifiersSum is added once
 * at the end. Nearly every calculation has a short overload that throws the modifier list away
 * with out _, and a full overload that hands the list back so callers can show a breakdown.
 * Mission cost calls vehicle mission cost, which picks either the fitting cost of a reused shuttle
 * or the full build cost. Fitting cost and fitting time are themselves scaled from build cost and
 * build time. All of this reads the shared gamedata rules and universe state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Common;
using Valrovel.Model.ConstructionTraits;
using Valrovel.Model.Modifiers;
using static Valrovel.Data;
using Valrovel.Common.Utilities;

namespace Valrovel.View
{
    public partial class Simulation
    {
        /// <summary>
        /// Picks a random colour for a new mission from the ViewData palette, leaving out colours
        /// that the agency's unfinished missions already use, so missions running at the same time
        /// look different.
        /// </summary>
        public UnityEngine.Color GenerateAgencyMissionColour(Agency agency)
        {
            // Copies the palette into a new list, so the removals below only change this local
            // list and not the shared ViewData asset.
            var colours = new List<UnityEngine.Color>(ScriptableObjectSingleton<ViewData>.instance.missionColours);
            for (var i = 0; i < agency.missions.Count; i++)
            {
                var m = agency.missions[i];
                if (!m.IsComplete)
                {
                    // Only unfinished missions hold on to their colour, so colours from completed
                    // missions can be picked again.
                    colours.Remove(m.displayColour);
                }
            }

            return colours[UnityEngine.Random.Range(0, colours.Count)];
        }

        /// <summary>
        /// All four checks must pass. Max distance and mission distance are both cast to int before
        /// comparing, so fractional parts are dropped. A non-singular vehicle's booster capacity
        /// (third argument true) must lift the upper stage's mass. Capacity at the mission distance
        /// must cover the payload mass. The launch pad is only checked when considerLaunchpad is
        /// set.
        /// </summary>
        public bool IsAgencyVehicleDesignSuitableForMission(Agency agency, MissionTemplate missionTemplate, Data.Payload payload,
            Vehicle vehicle, bool considerLaunchpad = false)
        {
            return (int) GetAgencyVehicleMaxDistance(agency, vehicle) >= (int) missionTemplate.distance
                   && (vehicle.singular || GetAgencyVehicleBoosterCapacity(agency, vehicle, true) >= vehicle.upper.mass)
                   && GetAgencyVehicleCapacity(agency, vehicle, missionTemplate.distance) >= GetPayloadMass(payload, missionTemplate)
                   && (!considerLaunchpad || AgencyHasVehicleLaunchpad(agency, vehicle));
        }

        /// <summary>
        /// Reduces the vehicle to its size, which comes from the booster alone, and asks the
        /// size-based overload below.
        /// </summary>
        public bool AgencyHasVehicleLaunchpad(Agency agency, Vehicle vehicle, bool includeUnderConstruction = true)
        {
            return AgencyHasVehicleLaunchpad(agency, GetVehicleSize(vehicle), includeUnderConstruction);
        }

        /// <summary>
        /// Matches the vehicle by guid rather than by reference, and counts only unfinished
        /// missions, so a vehicle from a completed mission counts as free.
        /// </summary>
        public bool AgencyVehicleIsAssignedForMission(Agency agency, Vehicle vehicle)
        {
            return agency.missions.Any(m => !m.IsComplete && m.vehicle != null && m.vehicle.guid == vehicle.guid);
        }
        
        /// <summary>
        /// Uses the same filter as the overload above but also returns the first matching mission;
        /// mission is null and the result false when nothing matches.
        /// </summary>
        public bool AgencyVehicleIsAssignedForMission(Agency agency, Vehicle vehicle, out Mission mission)
        {
            mission = agency.missions.FirstOrDefault(m => !m.IsComplete && m.vehicle != null && m.vehicle.guid == vehicle.guid);
            return mission != null;
        }

        /// <summary>
        /// Each known size needs its own launch building effect. Size.None, and any other value,
        /// falls to the default branch and reports no launch pad.
        /// </summary>
        public bool AgencyHasVehicleLaunchpad(Agency agency, VehiclePart.Size vehiclePartSize, bool includeUnderConstruction = true)
        {
            switch (vehiclePartSize)
            {
                case VehiclePart.Size.Small:
                    return GetAgencyHasBuildingEffect(agency, Effect.Type.Launch_Small);
                case VehiclePart.Size.Medium:
                    return GetAgencyHasBuildingEffect(agency, Effect.Type.Launch_Medium);
                case VehiclePart.Size.Heavy:
                    return GetAgencyHasBuildingEffect(agency, Effect.Type.Launch_Large);
                default:
                    return false;
            }
        }

        /// <summary>
        /// The size comes only from the booster; the upper and supplementary parts play no part. A
        /// vehicle with no booster gets the enum's zero value.
        /// </summary>
        public static VehiclePart.Size GetVehicleSize(Vehicle vehicle)
        {
            var maxSize = 0;
            if (vehicle.booster != null)
            {
                maxSize = UnityEngine.Mathf.Max(maxSize, (int) vehicle.booster.size);
            }

            return (VehiclePart.Size) maxSize;
        }
        
        /// <summary>
        /// Same rule as the Vehicle overload, applied to a single part that may be null.
        /// </summary>
        public static VehiclePart.Size GetVehicleSize(VehiclePart booster)
        {
            var maxSize = 0;
            if (booster != null)
            {
                maxSize = UnityEngine.Mathf.Max(maxSize, (int) booster.size);
            }

            return (VehiclePart.Size) maxSize;
        }
        
        /// <summary>
        /// Maps a vehicle size to the launch effect it needs. Unlike AgencyHasVehicleLaunchpad,
        /// None and unknown sizes fall back to the small launch effect instead of failing.
        /// </summary>
        public static Effect.Type GetLaunchpadSize(VehiclePart.Size vehicleSize)
        {
            switch (vehicleSize)
            {
                case VehiclePart.Size.None:
                case VehiclePart.Size.Small:
                    return Effect.Type.Launch_Small;
                case VehiclePart.Size.Medium:
                    return Effect.Type.Launch_Medium;
                case VehiclePart.Size.Heavy:
                    return Effect.Type.Launch_Large;
                default:
                    return Effect.Type.Launch_Small;
            }
        }

        /// <summary>
        /// Compares funds against the build cost with no contractor. The null upgrade is replaced
        /// with vehicle.vehicleUpgrade inside GetAgencyVehicleBuildCost, so the vehicle's own
        /// upgrade is still costed.
        /// </summary>
        public bool GetAgencyIsVehicleBuildAffordable(Agency agency, Vehicle vehicle, Data.Payload payload)
        {
            return agency.funds >= GetAgencyVehicleBuildCost(agency, vehicle, payload, null, null);
        }

        /// <summary>
        /// Runs lazily as an iterator, so the trait check and the unlock checks happen each time
        /// the result is enumerated, not when this method is called.
        /// </summary>
        public IEnumerable<VehicleUpgrade> GetAgencyVehicleUpgrades(Agency agency)
        {
            var hasRestartTrait = agency.HasTrait(AgencyTrait.EAgencyTrait.RestartMissionTask);
            foreach (var upgrade in gamedata.vehicleUpgrades)
            {
                // Agencies with the RestartMissionTask trait never see RestartTask upgrades,
                // because the trait already gives that effect.
                if ((!hasRestartTrait || upgrade.effect.type != VehicleUpgrade.Effect.EType.RestartTask) 
                    && IsAgencyVehicleUpgradeUnlocked(agency, upgrade))
                {
                    yield return upgrade;
                }
            }
        }

        /// <summary>
        /// Passes no partner agency. With that, DiplomacyGain upgrades can never become candidates,
        /// because their condition needs a non-null otherAgency.
        /// </summary>
        public bool TryGetVehicleUpgradeReward(Agency agency, int era, out string vehicleUpgradeRewardId)
        {
            return TryGetVehicleUpgradeReward(agency, null, era,  out vehicleUpgradeRewardId);
        }

        /// <summary>
        /// Rolls once against the reward chance. It then collects upgrades not yet held or already
        /// promised, from the given era or earlier, that don't repeat an agency trait, and picks
        /// one at random.
        /// </summary>
        public bool TryGetVehicleUpgradeReward(Agency agency, Agency otherAgency, int era, out string vehicleUpgradeRewardId)
        {
            // Set before the roll so that every false result leaves an empty string, never an
            // unassigned value.
            vehicleUpgradeRewardId = string.Empty;
            // The roll passes when Random.value is at or below the chance; for example, a chance
            // of 0.25 passes about a quarter of the time.
            if (UnityEngine.Random.value <= gamedata.rules.vehicleUpgradeRewardChance)
            {
                var candidateIds = new HashSet<string>();
                foreach (var vehicleUpgrade in gamedata.vehicleUpgrades)
                {
                    // includePotential is true here, so upgrades already pending as rewards of
                    // open missions or requests are treated as unlocked and are not offered twice.
                    if (!IsAgencyVehicleUpgradeUnlocked(agency, vehicleUpgrade, true) && vehicleUpgrade.era <= era)
                    {
                        // SuboptimalToOptimal and RestartTask are skipped when the agency's traits
                        // already give the same effect. DiplomacyGain needs a partner agency whose
                        // type matches the upgrade's otherAgency.
                        if ((vehicleUpgrade.effect.type != VehicleUpgrade.Effect.EType.SuboptimalToOptimal || !agency.HasTrait(AgencyTrait.EAgencyTrait.LaunchInvalidToSubOptimal)) 
                            && (vehicleUpgrade.effect.type != VehicleUpgrade.Effect.EType.RestartTask || !agency.HasTrait(AgencyTrait.EAgencyTrait.RestartMissionTask))
                            && (vehicleUpgrade.effect.type != VehicleUpgrade.Effect.EType.DiplomacyGain || (otherAgency != null  &&  otherAgency.type == vehicleUpgrade.effect.otherAgency)))
                        {
                            candidateIds.Add(vehicleUpgrade.id);
                        }
                    }
                }

                // The set holds each id once. When no candidate qualifies, the result is empty or
                // null, and the check below reports failure.
                vehicleUpgradeRewardId = candidateIds.RandomElementOrDefault();
                return !string.IsNullOrEmpty(vehicleUpgradeRewardId);
            }

            return false;
        }

        /// <summary>
        /// An upgrade counts as unlocked along three paths, checked in order: it was already
        /// rewarded or the cheat is on; its research and partner conditions are met; or, with
        /// includePotential, an open mission or request would grant it.
        /// </summary>
        private bool IsAgencyVehicleUpgradeUnlocked(Agency agency, VehicleUpgrade vehicleUpgrade,
            bool includePotential = false)
        {
            if (agency.vehicleUpgradeRewardIds.Contains(vehicleUpgrade.id) || agency.HasCheat(Cheat.UnlockVehicleUpgrades))
            {
                return true;
            }
            
            // otherAgency None means no partner is needed. Otherwise the partner type must differ
            // from this agency's own type and must exist in the universe. NoSupportPenalty is
            // never unlocked by research for Russia.
            if (HasAgencyCompletedResearch(agency, vehicleUpgrade.researchDependencies)
                && (vehicleUpgrade.effect.otherAgency == Agency.Type.None || ((vehicleUpgrade.effect.otherAgency != agency.type) &&
                                                                              universe.agencies.Any(a => a.type == vehicleUpgrade.effect.otherAgency)))
                && !(vehicleUpgrade.effect.type == VehicleUpgrade.Effect.EType.NoSupportPenalty && agency.type == Agency.Type.Russia))
            {
                return true;
            }

            // Pending rewards are looked for in unfinished missions and in all solo and joint
            // mission requests; the first match wins.
            if (includePotential)
            {
                foreach (var mission in agency.missions)
                {
                    if (!mission.IsComplete && mission.templateInstance.vehicleUpgradeRewardId == vehicleUpgrade.id)
                    {
                        return true;
                    }
                }
                foreach (var missionRequest in agency.missionRequests)
                {
                    if (missionRequest.templateInstance.vehicleUpgradeRewardId == vehicleUpgrade.id)
                    {
                        return true;
                    }
                }
                foreach (var missionRequest in agency.jointMissionRequests)
                {
                    if (missionRequest.templateInstance.vehicleUpgradeRewardId == vehicleUpgrade.id)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        public int GetVehicleUpgradePointsCost(VehicleUpgrade upgrade, Data.Payload payload)
        {
            return GetVehicleUpgradePointsCost(upgrade, payload, out _);
        }
        
        /// <summary>
        /// A null upgrade costs nothing and returns an empty modifier list.
        /// </summary>
        public int GetVehicleUpgradePointsCost(VehicleUpgrade upgrade, Data.Payload payload, out List<ValueModifier> modifiers)
        {
            modifiers = new List<ValueModifier>();
            if (upgrade == null)
            {
                return 0;
            }

            ConstructionTraitEffect constructionTraitEffect;
            if (payload?.ConstructionTrait != null 
                && payload.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.UpgradesPointsCost, out constructionTraitEffect))
            {
                // The trait value is a percentage of the base points; for example, 10 points with
                // Value 20 gives a modifier of 10 × 0.2 = 2, passed along with the effect's
                // polarity.
                modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait, upgrade.points * (constructionTraitEffect.Value/100f), null, constructionTraitEffect.ModifierPolarity));
            }

            return upgrade.points + GetModifiersSum(modifiers);
        }
        
        /// <summary>
        /// Adds up the upgrade points of booster, upper and supplementary parts. The supplementary
        /// part counts once, and only when supplementaryCount is above zero. A null vehicle scores
        /// 0.
        /// </summary>
        public int GetVehicleUpgradePoints(Vehicle vehicle, Data.Payload payload)
        {
            var pointsSum = 0;
            if (vehicle == null)
            {
                return pointsSum;
            }

            // The per-part modifier lists are thrown away; each returned part value already
            // includes its modifiers.
            List<ValueModifier> _ = null;
            if (vehicle.booster != null)
            {
                pointsSum += GetPartUpgradePoints(vehicle.booster, payload, out _);
            }

            if (vehicle.upper != null)
            {
                pointsSum += GetPartUpgradePoints(vehicle.upper, payload, out _);
            }

            if (vehicle.supplementary != null && vehicle.supplementaryCount > 0)
            {
                pointsSum += GetPartUpgradePoints(vehicle.supplementary, payload, out _);
            }

            return pointsSum;
        }
        
        /// <summary>
        /// Each part type reads its own construction-trait effect from the payload. Booster and
        /// upper parts get a rounded percentage of their points; supplementary parts get a flat
        /// value.
        /// </summary>
        public int GetPartUpgradePoints(VehiclePart part, Data.Payload payload, out List<ValueModifier> modifiers)
        {
            modifiers = new List<ValueModifier>();
            var pointsSum = 0;
            if (part == null)
            {
                return pointsSum;
            }

            ConstructionTraitEffect constructionTraitEffect;
            switch (part.type)
            {
                case VehiclePart.Type.Booster:
                    var boosterUpgradePoints  = part.upgradePoints;
                    if (payload?.ConstructionTrait != null 
                        && payload.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.BoosterUpgradePoints, out constructionTraitEffect))
                    {
                        // Rounded percentage of the booster's points; for example, 12 points with
                        // Value 25 gives RoundToInt(3.0) = 3.
                        modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait, MathUtility.RoundToInt(boosterUpgradePoints * constructionTraitEffect.Value/100f), null, constructionTraitEffect.ModifierPolarity));
                    }
                    pointsSum += boosterUpgradePoints;
                    break;
                case VehiclePart.Type.Upper:
                    var upperUpgradePoints  =part.upgradePoints;
                    if (payload?.ConstructionTrait != null 
                        && payload.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.UpperUpgradePoints, out constructionTraitEffect))
                    {
                        modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait, MathUtility.RoundToInt(upperUpgradePoints * constructionTraitEffect.Value/100f), null, constructionTraitEffect.ModifierPolarity));
                    }
                    pointsSum += upperUpgradePoints;
                    break;
                case VehiclePart.Type.Supplementary:
                    if (payload?.ConstructionTrait != null 
                        && payload.ConstructionTrait.HasEffect(ConstructionTraitEffect.EType.SupplementaryUpgradePoints, out constructionTraitEffect))
                    {
                        // A flat modifier that takes the place of the part's points: the break
                        // skips the addition below, so the result is only the modifier sum.
                        modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait, constructionTraitEffect.Value, null, constructionTraitEffect.ModifierPolarity));
                        break;
                    }
                    pointsSum += part.upgradePoints;
                    break;
                default:
                    pointsSum += part.upgradePoints;
                    break;
            }

            // The base points and the modifier sum are added once here; for the
            // supplementary-trait case the base is 0.
            return pointsSum + GetModifiersSum(modifiers);
        }

        /// <summary>
        /// Returns the share this agency still pays, baseCost × (1 − otherAgencyContribution),
        /// rounded; for example, 1000 with 0.3 gives 700.
        /// </summary>
        public int GetJointMissionModifiedAmount(int baseCost, float otherAgencyContribution)
        {
            var contributionMult = 1 - otherAgencyContribution;
            var contribution = MathUtility.RoundToInt(baseCost * contributionMult);
            return contribution;
        }

        public int GetAgencyMissionCost(Agency agency, Mission mission)
        {
            return GetAgencyMissionCost(agency, mission, out _);
        }
        
        /// <summary>
        /// A null agency or mission costs 0. Otherwise the result is vehicle cost plus payload
        /// cost, with both modifier lists merged into one for display.
        /// </summary>
        public int GetAgencyMissionCost(Agency agency, Mission mission, out List<ValueModifier> modifiers)
        {
            modifiers = new List<ValueModifier>();
            if (agency == null || mission == null)
            {
                return 0;
            }

            var missionCost = 0;
            Contractor contractor = null;
            if (mission.vehicle != null)
            {
                contractor = mission.vehicle.contractor;
            }
            // Runs even when the mission has no vehicle; the vehicle part is then 0, but
            // joint-mission modifiers are still added.
            missionCost += GetAgencyVehicleMissionCost(agency, mission.vehicle, mission, contractor, out var vehicleModifiers);
            modifiers.AddRange(vehicleModifiers);
            List<ValueModifier> payloadModifiers = null;
            missionCost += mission.Payload != null ? GetMissionPayloadCost(agency, mission.Payload, mission, out payloadModifiers) : 0;
            // payloadModifiers stays null when there is no payload, so an empty list is used in
            // its place.
            modifiers.AddRange(payloadModifiers ?? new List<ValueModifier>());
            
            return missionCost;
        }

        public int GetAgencyVehicleMissionCost(Agency agency, Vehicle vehicle, Mission mission, Contractor contractor)
        {
            return GetAgencyVehicleMissionCost(agency, vehicle, mission, contractor, out _);
        }
        
        /// <summary>
        /// A shuttle that can be reused pays only the fitting cost. Any other vehicle pays the full
        /// build cost, unless it is already built (isReady), in which case it costs 0.
        /// </summary>
        public int GetAgencyVehicleMissionCost(Agency agency, Vehicle vehicle, Mission mission, Contractor contractor, out List<ValueModifier> modifiers)
        {
            modifiers = new List<ValueModifier>();
            var baseCost = 0;
            var fittingCost = 0;
            if (vehicle != null)
            {
                if (IsAgencyVehicleReuseable(agency, mission, vehicle))
                {
                    fittingCost = GetAgencyVehicleFittingCost(agency, vehicle, mission.Payload, contractor, vehicle.vehicleUpgrade);
                }
                else
                {
                    baseCost = vehicle.isReady ? 0 : GetAgencyVehicleBuildCost(agency, vehicle, mission.Payload, contractor , vehicle.vehicleUpgrade);
                }
            }
            // Subtracts the partner's share. For example, with baseCost 1000 and contribution 0.3,
            // the agency's amount is 700, the partner's share is 300, and a −300 modifier brings
            // the total to 700. A modifier is added for the fitting cost as well, even when it is
            // 0.
            if (mission.IsJointMission)
            {
                var jointMission = mission.templateInstance.jointMission;
                var baseCostContribution = baseCost - GetJointMissionModifiedAmount(baseCost, jointMission.otherAgencyContribution);
                var fittingCostContribution = fittingCost - GetJointMissionModifiedAmount(fittingCost, jointMission.otherAgencyContribution);
                modifiers.Add(new ValueModifier(EModifierSource.JointMission, -baseCostContribution, null, EPolarity.Positive, jointMission.friendlyAgency.type));
                modifiers.Add(new ValueModifier(EModifierSource.JointMission, -fittingCostContribution, null, EPolarity.Positive, jointMission.friendlyAgency.type));
            }
            
            return baseCost + fittingCost + GetModifiersSum(modifiers);
        }

        public int GetAgencyVehicleFittingCost(Agency agency, Vehicle vehicle, Data.Payload payload, Contractor contractor, VehicleUpgrade vehicleUpgrade)
        {
            return GetAgencyVehicleFittingCost(agency, vehicle, payload, contractor, vehicleUpgrade, out _);
        }
            
        /// <summary>
        /// Non-shuttles cost nothing to fit. For shuttles, the build cost is scaled by the rules'
        /// fitting multiplier and rounded up; for example, 1000 × 0.15 gives 150.
        /// </summary>
        public int GetAgencyVehicleFittingCost(Agency agency, Vehicle vehicle, Data.Payload payload, Contractor contractor, VehicleUpgrade vehicleUpgrade, out List<ValueModifier> modifiers)
        {
            modifiers = new List<ValueModifier>();
            if (!vehicle.isShuttle)
            {
                return 0;
            }

            var fittingCostMult = vehicle.isShuttle ? gamedata.rules.shuttleFittingCost : gamedata.rules.vehicleFittingCost;
            var rawCost = UnityEngine.Mathf.CeilToInt(GetAgencyVehicleBuildCost(agency, vehicle, payload, contractor, vehicleUpgrade) * fittingCostMult);
            
            if (vehicle.isShuttle)
            {
                // The Shuttle_Cost_Time building effect strength is stored as a whole percentage,
                // so it is divided by 100 before it becomes a percentage modifier on the fitting
                // cost.
                modifiers.Add(new ValueModifier(
                    EModifierSource.BuildingEffect,
                    EModifierCalc.Percentage,
                    rawCost,
                    GetAgencyBuildingEffectStrength(agency, Effect.Type.Shuttle_Cost_Time) / 100f));
            }

            return rawCost + GetModifiersSum(modifiers);
        }

        public int GetAgencyVehicleBuildCost(Agency agency, Vehicle vehicle, Data.Payload payload, Contractor contractor, VehicleUpgrade vehicleUpgrade)
        {
            return GetAgencyVehicleBuildCost(agency, vehicle, payload, contractor, vehicleUpgrade, out _);
        }
        
        /// <summary>
        ///  This calculates a total for construction cost for the vehicle and a given payload, given the agency and its effects on cost.
        /// </summary>
        /// <param name="agency">The agency to evaluate modifying factors</param>
        /// <param name="vehicle">The Vehicle to build. Note: Payload is specified seperately in the next argument.</param>
        /// <param name="payload">Payload to build. Should be NULL if only costing or building a Vehicle, and not including and actual payload</param>
        /// <returns>int value for the build cost of this vehicle and the supplied payload</returns>
        public int GetAgencyVehicleBuildCost(Agency agency, Vehicle vehicle, Data.Payload payload, Contractor contractor, VehicleUpgrade vehicleUpgrade, out List<ValueModifier> modifiers)
        {
            modifiers = new List<ValueModifier>();
            // The booster is costed for every vehicle, singular or not.
            var rawCost = GetAgencyPartBuildCost(agency, vehicle.booster, vehicle, payload);
            // An upgrade passed in explicitly replaces the vehicle's own upgrade; null falls back
            // to vehicle.vehicleUpgrade.
            vehicleUpgrade = vehicleUpgrade ?? vehicle.vehicleUpgrade;
            ConstructionTraitEffect constructionTraitEffect;
            // Singular vehicles are only their booster, so upper and supplementary parts are
            // costed only for multi-part vehicles.
            if (!vehicle.singular)
            {
                if (vehicle.upper != null)
                {
                    rawCost += GetAgencyPartBuildCost(agency, vehicle.upper, vehicle, payload);
                }

                if (vehicle.supplementary != null && vehicle.supplementaryCount > 0)
                {
                    var supplementaryCost = GetAgencyPartBuildCost(agency, vehicle.supplementary, vehicle, payload);
                    // This upgrade's percentage applies to the supplementary cost alone, not to
                    // the whole vehicle.
                    if (vehicleUpgrade != null && vehicleUpgrade.effect.type == VehicleUpgrade.Effect.EType.SupplmentaryBuildCost)
                    {
                        modifiers.Add(new ValueModifier(EModifierSource.VehicleUpgrade,
                            EModifierCalc.Percentage,
                            supplementaryCost,
                            vehicleUpgrade.effect.value,
                            vehicleUpgrade.id));
                    }
                    rawCost += supplementaryCost;

                }
            }

            if (vehicleUpgrade != null)
            {
                // The upgrade's own build cost is added to rawCost before the percentage modifiers
                // below, so they scale it too.
                rawCost += GetAgencyUpgradeBuildCost(agency, vehicleUpgrade, vehicle, payload);
            }
            // Every percentage modifier below gets the same rawCost as its base, not a running
            // total, and their sum is added once at the end.
            if (contractor != null)
            {
                foreach (var effect in contractor.effects)
                {
                    if (effect.effectType == Contractor.EffectType.Cost)
                    {
                        // The contractor's effect value can depend on the construction traits of
                        // both vehicle and payload; vehicle is null-checked here even though it
                        // was used above.
                        var contractorEffectValue = GetAgencyContractorEffectValue(agency, effect, vehicle?.ConstructionTrait, payload?.ConstructionTrait);
                        modifiers.Add(new ValueModifier(EModifierSource.Contractor,
                            EModifierCalc.Percentage,
                            rawCost,
                            contractorEffectValue,
                            contractor.id));
                    }
                }
            }
            foreach (var agencyBuildTimeTrait in agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.VehicleBuildCost))
            {
                modifiers.Add(new ValueModifier(EModifierSource.AgencyTrait,
                    EModifierCalc.Percentage,
                    rawCost,
                    agencyBuildTimeTrait.value,
                    agencyBuildTimeTrait.id, agencyBuildTimeTrait.ModifierPolarity));
            }
            if (vehicleUpgrade != null && vehicleUpgrade.effect.type == VehicleUpgrade.Effect.EType.VehicleBuildCost)
            {
                modifiers.Add(new ValueModifier(EModifierSource.VehicleUpgrade,
                    EModifierCalc.Percentage,
                    rawCost,
                    vehicleUpgrade.effect.value,
                    vehicleUpgrade.id));
            }

            if (payload?.ConstructionTrait != null
                && (constructionTraitEffect = payload.ConstructionTrait[ConstructionTraitEffect.EType.VehicleBuildCost]) != null)
            {
                modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait, EModifierCalc.Percentage, rawCost, constructionTraitEffect.Value, null, constructionTraitEffect.ModifierPolarity));
            }
            
            if (vehicle.ConstructionTrait != null
                && (constructionTraitEffect = vehicle.ConstructionTrait[ConstructionTraitEffect.EType.VehicleBuildCost]) != null)
            {
                modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait, EModifierCalc.Percentage, rawCost, constructionTraitEffect.Value, null, constructionTraitEffect.ModifierPolarity));
            }
            // Clamped so that large negative modifiers never give a negative build cost.
            return UnityEngine.Mathf.Max(0, rawCost + GetModifiersSum(modifiers));
        }

        public int GetAgencyVehicleFittingTime(Agency agency, Vehicle vehicle, Data.Payload payload, Contractor contractor)
        {
            return GetAgencyVehicleFittingTime(agency, vehicle, payload, contractor, out _);
        }
            
        /// <summary>
        /// No vehicle, or a non-shuttle, takes no time to fit. For shuttles, the build time with
        /// the vehicle's own upgrade is scaled by the fitting-time rule and rounded up.
        /// </summary>
        public int GetAgencyVehicleFittingTime(Agency agency, Vehicle vehicle, Data.Payload payload, Contractor contractor, out List<ValueModifier> modifiers)
        {
            modifiers = new List<ValueModifier>();
            if (vehicle == null || !vehicle.isShuttle)
            {
                return 0;
            }

            var fittingTimeMult = vehicle.isShuttle ? gamedata.rules.shuttleFittingTime : gamedata.rules.vehicleFittingTime;
            var rawTime = UnityEngine.Mathf.CeilToInt(GetAgencyVehicleBuildTime(agency, vehicle, payload, contractor, vehicle.vehicleUpgrade) * fittingTimeMult);
            
            if (vehicle.isShuttle)
            {
                modifiers.Add(new ValueModifier(
                    EModifierSource.BuildingEffect,
                    EModifierCalc.Percentage,
                    rawTime,
                    GetAgencyBuildingEffectStrength(agency, Effect.Type.Shuttle_Cost_Time) / 100f));
            }

            // Fitting a shuttle always takes at least 1, even when modifiers cancel it out.
            return UnityEngine.Mathf.Max(rawTime + GetModifiersSum(modifiers), 1);
        }

        public int GetAgencyVehicleBuildTime(Agency agency, Vehicle vehicle, Data.Payload payload, Contractor contractor = null,  VehicleUpgrade vehicleUpgrade = null)
        {
            return GetAgencyVehicleBuildTime(agency, vehicle, payload, out _, contractor, vehicleUpgrade);
        }

        /// <summary>
        /// Mirrors the build-cost calculation: part times are added up, then modifiers are
        /// collected against a single rawTime base and applied once.
        /// </summary>
        public int GetAgencyVehicleBuildTime(Agency agency, Vehicle vehicle, Data.Payload payload, out List<ValueModifier> modifiers, Contractor contractor = null,  VehicleUpgrade vehicleUpgrade = null)
        {
            modifiers = new List<ValueModifier>();
            // isShuttle is passed to each part-time call, so shuttle vehicles can be timed
            // differently per part.
            var rawTime = GetAgencyPartBuildTime(agency, vehicle.booster, payload,vehicle.isShuttle);
            ConstructionTraitEffect constructionTraitEffect;
            if (!vehicle.singular)
            {
                if (vehicle.upper != null)
                {
                    rawTime += GetAgencyPartBuildTime(agency, vehicle.upper, payload,vehicle.isShuttle);
                }

                if (vehicle.supplementary != null && vehicle.supplementaryCount > 0)
                {
                    var supplementaryTime = GetAgencyPartBuildTime(agency, vehicle.supplementary, payload,vehicle.isShuttle);
                    if (vehicleUpgrade != null && vehicleUpgrade.effect.type == VehicleUpgrade.Effect.EType.SupplmentaryBuildTime)
                    {
                        modifiers.Add(new ValueModifier(EModifierSource.VehicleUpgrade,
                            EModifierCalc.Percentage,
                            supplementaryTime,
                            vehicleUpgrade.effect.value,
                            vehicleUpgrade.id));
                    }
                    rawTime += supplementaryTime;
                }
            }
            // Unlike the cost version, a VehicleBuildTime upgrade is a flat amount: its value is
            // rounded and added as is, not used as a percentage.
            if (vehicleUpgrade != null && vehicleUpgrade.effect.type == VehicleUpgrade.Effect.EType.VehicleBuildTime)
            {
                modifiers.Add(new ValueModifier(EModifierSource.VehicleUpgrade, MathUtility.RoundToInt(vehicleUpgrade.effect.value), vehicleUpgrade.id));
            }
            foreach (var agencyBuildTimeTrait in agency.GetAgencyTraits(AgencyTrait.EAgencyTrait.VehicleBuildTime))
            {
                modifiers.Add(new ValueModifier(EModifierSource.AgencyTrait,
                    EModifierCalc.Percentage,
                    rawTime,
                    agencyBuildTimeTrait.value,
                    agencyBuildTimeTrait.id, agencyBuildTimeTrait.ModifierPolarity));
            }
            if (contractor != null)
            {
                foreach (var effect in contractor.effects)
                {
                    if (effect.effectType == Contractor.EffectType.BuildTime)
                    {
                        var contractorEffectValue = GetAgencyContractorEffectValue(agency, effect, vehicle.ConstructionTrait, payload?.ConstructionTrait);
                        modifiers.Add(new ValueModifier(EModifierSource.Contractor,
                            EModifierCalc.Percentage,
                            rawTime,
                            contractorEffectValue,
                            contractor.id));
                    }
                }
            }
            if (payload?.ConstructionTrait != null
                && (constructionTraitEffect = payload.ConstructionTrait[ConstructionTraitEffect.EType.VehicleBuildTime]) != null)
            {
                modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait, EModifierCalc.Percentage, rawTime, constructionTraitEffect.Value, null, constructionTraitEffect.ModifierPolarity));
            }
            
            if (vehicle.ConstructionTrait != null
                && (constructionTraitEffect = vehicle.ConstructionTrait[ConstructionTraitEffect.EType.VehicleBuildTime]) != null)
            {
                modifiers.Add(new ValueModifier(EModifierSource.ConstructionTrait, EModifierCalc.Percentage, rawTime, constructionTraitEffect.Value, null, constructionTraitEffect.ModifierPolarity));
            }

            // The Build_Time building effect is a whole-number percentage, divided by 100, and is
            // only added when it is nonzero.
            var buildingEffectStrength = GetAgencyBuildingEffectStrength(agency, Effect.Type.Build_Time);
            if (buildingEffectStrength != 0)
            {
                modifiers.Add(new ValueModifier(
                    EModifierSource.BuildingEffect,
                    EModifierCalc.Percentage,
                    rawTime,
                    buildingEffectStrength / 100f));
            }
            rawTime += GetModifiersSum(modifiers);
            // Build time never drops below 1, whatever the modifiers add up to.
            return UnityEngine.Mathf.Max(1, rawTime);
        }

        /// <summary>
        /// Only shuttles can be reused, and only when the same vehicle (by guid) has flown a
        /// different mission successfully; the mission being costed is left out by its guid.
        /// </summary>
        public bool IsAgencyVehicleReuseable(Agency agency, Mission mission, Vehicle vehicle)
        {
            if (vehicle == null || !vehicle.isShuttle)
            {
                return false;
            }
            return agency.missions.Any(x => x.guid != mission.guid && x.IsSuccess && x.vehicle.guid == vehicle.guid);
        }

        public float GetAgencyVehicleReliability(Agency agency, Mission mission)
        {
            return GetAgencyVehicleReliability(agency, mission, out _);
        }
        
        /// <summary>
        /// Takes the vehicle, contractor, crew, mutators, payload and training from the mission,
        /// and passes them to the full overload; the astronaut list is copied into an array.
        /// </summary>
        public float GetAgencyVehicleReliability(Agency agency, Mission mission, out List<ValueModifier> modifiers)
        {
            return GetAgencyVehicleReliability(agency, mission.vehicle, out modifiers, mission.launchRecommendation,
                mission.vehicle?.contractor, mission.requestMissionType, mission.astronauts.ToArray(), mission.mutatorEffects, mission.Payload, mission.ModifiedMissionTraining);
        }
        
        /// <summary>
        /// Short form for callers that need only the reliability value; the modifier breakdown is
        /// thrown away.
        /// </summary>
        public float GetAgencyVehicleReliability(Agency agency, Vehicle vehicle, Data.LaunchRecommendation launchRecommendation, Contractor contractor = null, MissionTemplate.RequestMissionType requestMissionType = null, CrewMember[] crewMembers = null, List<Effect> missionMutators = null, Data.Payload payload = null, MissionTraining missionTraining = default)
        {
            return GetAgencyVehicleReliability(agency, vehicle, out _, launchRecommendation, contractor, requestMissionType, crewMembers, missionMutators, payload, missionTraining);
        }
    }
}
