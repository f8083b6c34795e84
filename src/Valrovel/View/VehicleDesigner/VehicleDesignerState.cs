/*
 * The state is built from an agency, a simulation, a mission and an optional vehicle, and it
 * caches the agency's designs, shuttles, upgrades and contractors. Every edit method writes into
 * TempVehicle and then calls Changed, which raises the per-part events, OnVehicleUpdated and
 * OnStateChanged unless the edit is silent. ConfirmVehicle carries TempVehicle over to
 * CurrentVehicle and to the mission, and design slots hold saved vehicles for RestoreDesign. The
 * figure methods pass TempVehicle, the payload and, usually, the chosen or fallback contractor to
 * Simulation queries, so they follow the edits as they happen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Model.Modifiers;
using UnityEngine;

namespace Valrovel.View.VehicleDesigner
{
    /// <summary>
    /// The working design of one mission's vehicle designer: CurrentVehicle is the committed
    /// vehicle, TempVehicle the copy being edited, and every figure the screen shows is read from
    /// TempVehicle. Two slots hold copies of a design so that an edit can be undone.
    /// </summary>
    public class VehicleDesignerState
    {
        /// <summary>
        /// The id of the part that UseSoundingRocket looks up through DataUtility and places as the
        /// booster.
        /// </summary>
        public const string SoundingRocketId = "Rocket_SoundingRocket";

        public Agency Agency { get; private set; }
        public Simulation Sim { get; private set; }
        public Mission Mission { get; private set; }
        /// <summary>
        /// Read through Mission each time and may be null; IsSoundingRocket and
        /// GetPayloadReliability treat null as having no payload.
        /// </summary>
        public Data.Payload Payload => Mission.Payload;

        public Vehicle CurrentVehicle { get; private set; }
        public Vehicle TempVehicle { get; private set; }

        /// <summary>
        /// CacheAvailableVehiclesAndDesigns replaces these lists instead of filling them, so a
        /// reference taken before a refresh still holds the old list.
        /// </summary>
        public List<Data.VehicleDesign> Designs { get; private set; } = new List<Data.VehicleDesign>();
        public List<Vehicle> Shuttles { get; private set; } = new List<Vehicle>();
        public List<Data.VehicleUpgrade> Upgrades { get; private set; } = new List<Data.VehicleUpgrade>();
        public List<Data.Contractor> Contractors { get; private set; } = new List<Data.Contractor>();

        /// <summary>
        /// Saved vehicles by slot number; SaveChanges and RestoreDesign use slot 1, and callers may
        /// use any other number through the slot methods.
        /// </summary>
        private readonly Dictionary<int, Vehicle> designSlots = new Dictionary<int, Vehicle>();

        public delegate void StateChange(VehicleDesignerState state);
        public delegate void VehicleChange(Vehicle vehicle);
        public delegate void PartChange(Data.VehiclePart part);
        public delegate void ContractorChange(Data.Contractor contractor);
        public delegate void UpgradeChange(Data.VehicleUpgrade upgrade);

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised with no subscribers and
        /// without a null check.
        /// </summary>
        public event StateChange OnStateChanged = a => { };
        public event VehicleChange OnVehicleUpdated = a => { };
        public event PartChange OnBoosterUpdated = a => { };
        public event PartChange OnUpperUpdated = a => { };
        public event ContractorChange OnContractorUpdated = a => { };
        public event UpgradeChange OnUpgradeUpdated = a => { };

        public VehicleDesignerState(Agency agency, Simulation sim, Mission mission, Vehicle vehicle)
        {
            Agency = agency;
            Sim = sim;
            Mission = mission;
            // A null vehicle starts from a new Vehicle; TempVehicle is then built from
            // CurrentVehicle, so editing begins from the committed design.
            CurrentVehicle = vehicle != null ? new Vehicle(vehicle) : new Vehicle();
            TempVehicle = new Vehicle(CurrentVehicle);

            // Runs after TempVehicle is set, because the contractor query takes TempVehicle.
            CacheAvailableVehiclesAndDesigns();
        }

        /// <summary>
        /// A mission without a payload flies the sounding rocket.
        /// </summary>
        public bool IsSoundingRocket => Payload == null || Mission.template.IsSoundingRocking;
        public bool IsManned => Mission.template.minCrew > 0;

        public bool UnlockedUpgrades => Upgrades.Count > 0;
        /// <summary>
        /// The list must hold more than one contractor; a single entry does not count as unlocked.
        /// </summary>
        public bool UnlockedContractors => Contractors.Count > 1;
        /// <summary>
        /// Shuttles count as unlocked through either an available shuttle booster part or an owned
        /// shuttle.
        /// </summary>
        public bool UnlockedShuttles => GetShuttleParts().Any() || Shuttles.Count > 0;
        /// <summary>
        /// Counts owned shuttles that no other incomplete mission is using.
        /// </summary>
        public int AvailableShuttles => Shuttles.Count(s => !IsShuttleOnMission(s, out _));

        public bool HasDesigns => Designs.Count > 0;
        public bool TempVehicleExists => TempVehicle != null && !TempVehicle.blank;
        public bool IsTempVehicleEmpty => TempVehicle == null || TempVehicle.IsEmpty();
        /// <summary>
        /// Compares parts through HasSameParts, and contractor and upgrade by reference.
        /// </summary>
        public bool DesignHasChanged => !TempVehicle.HasSameParts(CurrentVehicle) || TempVehicle.contractor != CurrentVehicle.contractor || TempVehicle.vehicleUpgrade != CurrentVehicle.vehicleUpgrade;

        public void CacheAvailableVehiclesAndDesigns()
        {
            Designs = new List<Data.VehicleDesign>(Agency.vehicleDesigns);
            Shuttles = new List<Vehicle>(Agency.availableShuttles);
            Upgrades = new List<Data.VehicleUpgrade>(Sim.GetAgencyVehicleUpgrades(Agency));
            // Unlike the other lists, this is the list the simulation returns, and it depends on
            // the current TempVehicle and Payload.
            Contractors = Sim.GetAgencyPrivateContractors(Agency, TempVehicle, Payload);
        }

        public VehicleDesignerChecklist GetChecklist()
        {
            // A new checklist on each call, evaluated on TempVehicle as it is at that moment.
            return new VehicleDesignerChecklist(Agency, Sim, Mission, TempVehicle);
        }

        public IEnumerable<Data.VehiclePart> GetPartList(Data.VehiclePart.Type type)
        {
            return Sim.GetAgencyParts(Agency, type);
        }

        public List<Data.VehiclePart> GetSupplementaryList()
        {
            return Sim.GetAgencyParts(Agency, Data.VehiclePart.Type.Supplementary).ToList();
        }

        private IEnumerable<Data.VehiclePart> GetShuttleParts()
        {
            // Each Rocket part is tested by setting it as the booster of a throwaway Vehicle and
            // reading isShuttle.
            return Sim.GetAgencyParts(Agency, Data.VehiclePart.Type.Rocket).Where(p => new Vehicle { booster = p }.isShuttle);
        }

        public Data.Contractor GetContractor()
        {
            // With no contractor chosen, the agency's state contractor is used, so the figure
            // methods receive a contractor whenever includeContractor is true.
            return TempVehicle.contractor ?? Sim.GetAgencyStateContractor(Agency);
        }

        #region Editing

        public void UpdateBooster(Data.VehiclePart part, bool silent = false)
        {
            TempVehicle.booster = part;
            // Checked after the booster is set: choosing a shuttle booster drops the upper stage,
            // and choosing a non-shuttle booster afterwards does not bring it back.
            if (TempVehicle.isShuttle)
            {
                // A shuttle carries its payload itself, without an upper stage.
                TempVehicle.upper = null;
            }
            // When silent, Changed returns before raising any event, the per-part one included.
            Changed(silent, () => OnBoosterUpdated(part));
        }

        public void UpdateUpper(Data.VehiclePart part, bool silent = false)
        {
            TempVehicle.upper = part;
            Changed(silent, () => OnUpperUpdated(part));
        }

        public void UpdateSupplementary(Data.VehiclePart part, bool silent = false)
        {
            // "None" is the list entry for no supplementary. It is stored on the vehicle as null.
            if (part?.id == "None")
            {
                part = null;
            }
            TempVehicle.supplementary = part;
            // A part keeps the current count if it is already 1 or more, so 0 becomes 1 and 3
            // stays 3; no part sets the count to 0.
            TempVehicle.supplementaryCount = part != null ? Mathf.Max(TempVehicle.supplementaryCount, 1) : 0;
            Changed(silent, null);
        }

        public void UpdateContractor(Data.Contractor contractor, bool silent = false)
        {
            TempVehicle.contractor = contractor;
            Changed(silent, () => OnContractorUpdated(contractor));
        }

        public void UpdateUpgrade(Data.VehicleUpgrade upgrade, bool silent = false)
        {
            TempVehicle.vehicleUpgrade = upgrade;
            Changed(silent, () => OnUpgradeUpdated(upgrade));
        }

        public void UpdateName(string name)
        {
            TempVehicle.customName = name;
            // The name is written to both vehicles, so a rename holds without ConfirmVehicle; no
            // per-part event is raised.
            CurrentVehicle.customName = name;
            Changed(false, null);
        }

        /// <summary>
        /// Makes the design the one being edited; the design itself is not changed.
        /// </summary>
        public void ApplyDesign(Vehicle design)
        {
            // TempVehicle is passed to Copy as the target rather than being replaced, so it
            // remains the same object for anyone holding it.
            Vehicle.Copy(design, TempVehicle);
            // All four per-part events fire, even for fields that did not change, followed by the
            // vehicle and state events.
            Changed(false, () =>
            {
                OnBoosterUpdated(TempVehicle.booster);
                OnUpperUpdated(TempVehicle.upper);
                OnContractorUpdated(TempVehicle.contractor);
                OnUpgradeUpdated(TempVehicle.vehicleUpgrade);
            });
        }

        public void LoadDesign(Vehicle design)
        {
            ApplyDesign(design);
            // Saving after applying puts the loaded design in slot 1, so RestoreDesign returns to
            // it.
            SaveChanges();
        }

        public void NewDesign()
        {
            // Only the name and the state contractor are set; every other field keeps its Vehicle
            // default.
            ApplyDesign(new Vehicle { localisedName = ScriptableObjectSingleton<ViewData>.instance.GenerateRandomVehicleName(Agency), contractor = Sim.GetAgencyStateContractor(Agency) });
        }

        public void UseSoundingRocket()
        {
            ApplyDesign(new Vehicle { booster = DataUtility.GetVehiclePart(SoundingRocketId), contractor = Sim.GetAgencyStateContractor(Agency) });
        }

        public void UseShuttle()
        {
            // Prefers an owned shuttle that no other incomplete mission uses; otherwise a new
            // vehicle is built on the first shuttle part, and its booster is null if there is
            // none.
            Vehicle shuttle = Shuttles.FirstOrDefault(s => !IsShuttleOnMission(s, out _));
            if (shuttle == null)
            {
                shuttle = new Vehicle { booster = GetShuttleParts().FirstOrDefault(), contractor = Sim.GetAgencyStateContractor(Agency) };
            }
            ApplyDesign(shuttle);
        }

        /// <summary>
        /// Puts the committed vehicle back as the design being edited.
        /// </summary>
        public void ResetDesign()
        {
            // The slots are left untouched.
            ApplyDesign(CurrentVehicle);
        }

        /// <summary>
        /// Undoes the edits since the last SaveChanges (kept in slot 1).
        /// </summary>
        public void RestoreDesign()
        {
            RestoreDesignInSlot(1);
        }

        public void SaveChanges()
        {
            SaveDesignInSlot(1, TempVehicle);
        }

        public void SaveDesignInSlot(int slot, Vehicle vehicle)
        {
            // Saving null clears the slot, and RestoreDesignInSlot then does nothing.
            designSlots[slot] = vehicle != null ? new Vehicle(vehicle) : null;
        }

        public void RestoreDesignInSlot(int slot)
        {
            // An unknown or cleared slot leaves TempVehicle as it is and raises no events.
            if (designSlots.TryGetValue(slot, out Vehicle saved) && saved != null)
            {
                ApplyDesign(saved);
            }
        }

        /// <summary>
        /// Commits the edited vehicle to the mission.
        /// </summary>
        public void ConfirmVehicle()
        {
            Vehicle.Copy(TempVehicle, CurrentVehicle);
            // The mission gets its own Vehicle object built from CurrentVehicle, not
            // CurrentVehicle itself.
            Mission.vehicle = new Vehicle(CurrentVehicle);
            Changed(false, null);
        }

        public bool IsShuttleOnMission(Vehicle vehicle, out Mission mission)
        {
            // Matches by guid, leaving out the mission being designed and missions that are
            // complete; mission is null when nothing matches.
            mission = Agency.missions.Find(m => m != Mission && m.vehicle != null && m.vehicle.guid == vehicle.guid && !m.IsComplete);
            return mission != null;
        }

        private void Changed(bool silent, Action partEvents)
        {
            // A silent edit still changes TempVehicle; listeners only learn of it on the next
            // non-silent change.
            if (silent)
            {
                return;
            }

            // Per-part events come first, then the vehicle event, then the state event.
            partEvents?.Invoke();
            OnVehicleUpdated(TempVehicle);
            OnStateChanged(this);
        }

        #endregion

        #region Figures

        public int GetPartLevel(Data.VehiclePart part)
        {
            // Each per-part figure gives 0 for a null part.
            return part != null ? Sim.GetAgencyPartLevel(Agency, part) : 0;
        }

        public int GetPartReliability(Data.VehiclePart part)
        {
            return part != null ? Sim.GetAgencyPartLevelReliability(Agency, part, Payload) : 0;
        }

        public int GetPartBaseReliability(Data.VehiclePart part)
        {
            return part != null ? Sim.GetAgencyPartBaseReliability(Agency, part) : 0;
        }

        public int GetPartBuildCost(Data.VehiclePart part)
        {
            // The cost also depends on TempVehicle, so the same part can cost differently as the
            // design changes.
            return part != null ? Sim.GetAgencyPartBuildCost(Agency, part, TempVehicle, Payload) : 0;
        }

        public int GetPartBuildTime(Data.VehiclePart part)
        {
            return part != null ? Sim.GetAgencyPartBuildTime(Agency, part, Payload, TempVehicle.isShuttle) : 0;
        }

        public int GetPartUpgradePoints(Data.VehiclePart part)
        {
            return part != null ? Sim.GetPartUpgradePoints(part, Payload, out _) : 0;
        }

        public int GetVehicleUpgradePoints()
        {
            return Sim.GetVehicleUpgradePoints(TempVehicle, Payload);
        }

        public int GetVehicleUpgradePointsCost(Data.VehicleUpgrade upgrade = null)
        {
            upgrade = upgrade ?? TempVehicle.vehicleUpgrade;
            // Defaults to the upgrade on TempVehicle; with none, the cost is 0.
            return upgrade != null ? Sim.GetVehicleUpgradePointsCost(upgrade, Payload) : 0;
        }

        /// <summary>
        /// What the chosen upgrade adds to the vehicle's cost.
        /// </summary>
        public int GetVehicleUpgradeCost()
        {
            if (TempVehicle.vehicleUpgrade == null)
            {
                return 0;
            }
            // Builds the cost with and without the upgrade and subtracts: 1200 and 1000 give 200.
            return Sim.GetAgencyVehicleBuildCost(Agency, TempVehicle, Payload, GetContractor(), TempVehicle.vehicleUpgrade)
                - Sim.GetAgencyVehicleBuildCost(Agency, TempVehicle, Payload, GetContractor(), null);
        }

        public int GetVehicleCost(out List<ValueModifier> modifiers, bool includeContractor = true)
        {
            return Sim.GetAgencyVehicleMissionCost(Agency, TempVehicle, Mission, includeContractor ? GetContractor() : null, out modifiers);
        }

        /// <summary>
        /// A vehicle already built is refitted for the mission; otherwise it is built.
        /// </summary>
        public int GetVehicleBuildOrRefitTime(out List<ValueModifier> modifiers, bool includeContractor = true)
        {
            Data.Contractor contractor = includeContractor ? GetContractor() : null;
            // Refit time is used only when the committed vehicle is ready and TempVehicle still
            // has its parts; any change of parts leads to the full build time.
            if (CurrentVehicle.isReady && TempVehicle.HasSameParts(CurrentVehicle))
            {
                return Sim.GetAgencyVehicleFittingTime(Agency, TempVehicle, Payload, contractor, out modifiers);
            }
            return Sim.GetAgencyVehicleBuildTime(Agency, TempVehicle, Payload, out modifiers, contractor, TempVehicle.vehicleUpgrade);
        }

        public List<ValueModifier> GetLaunchModifiers()
        {
            // The reliability value is discarded; only the modifier list is used.
            Sim.GetAgencyVehicleReliability(Agency, TempVehicle, out List<ValueModifier> modifiers, Mission.launchRecommendation, GetContractor(), Mission.requestMissionType, Mission.astronauts.ToArray(), Mission.mutatorEffects, Payload, Mission.ModifiedMissionTraining);
            return modifiers;
        }

        /// <summary>
        /// 0..1 from the simulation's percent.
        /// </summary>
        public float GetLaunchReliability(bool includeRequest, bool includeContractor)
        {
            // The percent is scaled and clamped: 85 gives 0.85 and 120 gives 1. Excluded items are
            // passed as null.
            return Mathf.Clamp01(Sim.GetAgencyVehicleReliability(Agency, TempVehicle, Mission.launchRecommendation, includeContractor ? GetContractor() : null, includeRequest ? Mission.requestMissionType : null, Mission.astronauts.ToArray(), Mission.mutatorEffects, Payload, Mission.ModifiedMissionTraining) / 100f);
        }

        public List<ValueModifier> GetPayloadModifiers()
        {
            Sim.GetAgencyPayloadReliability(Agency, Payload, out List<ValueModifier> modifiers, TempVehicle, Mission.ModifiedMissionTraining, Mission.requestMissionType, Mission.marsReadiness, Mission.astronauts.ToArray(), Mission.mutatorEffects, TempVehicle.vehicleUpgrade, GetContractor(), Mission.launchRecommendation);
            return modifiers;
        }

        public float GetPayloadReliability(bool includeRequest, bool includeContractor)
        {
            if (Payload == null)
            {
                // Without a payload there is no payload reliability, so the result is 0.
                return 0f;
            }
            return Mathf.Clamp01(Sim.GetAgencyPayloadReliability(Agency, Payload, TempVehicle, Mission.ModifiedMissionTraining, includeRequest ? Mission.requestMissionType : null, Mission.marsReadiness, Mission.astronauts.ToArray(), Mission.mutatorEffects, TempVehicle.vehicleUpgrade, includeContractor ? GetContractor() : null, Mission.launchRecommendation) / 100f);
        }

        public int GetMissionTotalScienceReward(bool includeContractor)
        {
            // Each call works out the full mission rewards and keeps only one field;
            // ignoreContractor is the inverse of includeContractor.
            return Mission.GetTotalMissionRewards(Agency, Sim, ignoreContractor: !includeContractor).Science;
        }

        public int GetMissionTotalSupportReward(bool includeContractor)
        {
            return Mission.GetTotalMissionRewards(Agency, Sim, ignoreContractor: !includeContractor).Support;
        }

        /// <summary>
        /// The effect's value as a fraction, e.g. 10 gives 0.1.
        /// </summary>
        public float GetContractorEffectValue(Data.Contractor.Effect effect)
        {
            // A null effect gives 0.
            return effect != null ? effect.value / 100f : 0f;
        }

        #endregion
    }
}
