/*
 * Works out whether a vehicle design can fly a mission, and turns the results into per-slot
 * warning states for the designer UI. The constructor and ReEvaluate store the agency, simulation,
 * mission and vehicle, then call Evaluate, which fills the public requirement properties from
 * simulation queries. The other public methods read those stored properties, so their answers
 * reflect the last evaluation until ReEvaluate runs again. Evaluate may also write a default
 * contractor onto the vehicle. The ValidWith methods score a candidate part against the minimums
 * from the last evaluation, so part choices can be judged before they are fitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrovel.View.VehicleDesigner
{
    public class VehicleDesignerChecklist
    {
        /// <summary>
        /// True when the capacity the simulation reports for this vehicle at the mission distance
        /// is at least the payload weight; for example, capacity 500 against weight 600 makes it
        /// false.
        /// </summary>
        public bool UpperCapacityReq { get; private set; }
        public int UpperCapacityMin { get; private set; }
        public int UpperCapacity { get; private set; }

        /// <summary>
        /// Compares the vehicle's maximum distance with the mission template's distance, using the
        /// &gt;= operator of Data.Distance.
        /// </summary>
        public bool UpperDistanceReq { get; private set; }
        public Data.Distance UpperDistanceMin { get; private set; }
        public Data.Distance UpperDistance { get; private set; }

        /// <summary>
        /// Both the capacity check and the distance check must pass.
        /// </summary>
        public bool UpperReq => UpperCapacityReq && UpperDistanceReq;

        /// <summary>
        /// True when a booster is fitted and either no upper stage is fitted (null or the "None"
        /// id) or BoosterCapacity reaches BoosterCapacityMin.
        /// </summary>
        public bool BoosterCapacityReq { get; private set; }
        /// <summary>
        /// Equals the upper stage's mass; with no upper stage it is the booster's own mass on a
        /// shuttle, and 0 otherwise.
        /// </summary>
        public int BoosterCapacityMin { get; private set; }
        public int BoosterCapacity { get; private set; }

        /// <summary>
        /// BoosterLaunchpad is the pad size derived from the vehicle's size; this flag is true only
        /// when a booster is fitted and the simulation reports a matching launchpad for the agency.
        /// </summary>
        public bool BoosterLaunchpadReq { get; private set; }
        public Data.Effect.Type BoosterLaunchpad { get; private set; }

        public bool BoosterReq => BoosterCapacityReq && BoosterLaunchpadReq;

        /// <summary>
        /// Result of GetBoosterState cached by the last Evaluate; ValidWithSupplementary reads it.
        /// </summary>
        public BoosterState BoosterCapacityState { get; private set; }

        public bool UpgradeEligible { get; private set; }

        public bool ContractorAvailable { get; private set; }

        /// <summary>
        /// Id of the empty placeholder part. Comparisons against it in this class are
        /// case-sensitive, while the Get...WarningState methods take their own emptyId and ignore
        /// case.
        /// </summary>
        private const string EmptyId = "None";

        /// <summary>
        /// These references are kept between calls because the warning and ValidWith methods query
        /// research and launchpads through them.
        /// </summary>
        private Agency agency;

        private Simulation sim;

        private Mission mission;

        private Vehicle vehicle;

        /// <summary>
        /// Evaluates at once, so the properties are filled as soon as the object exists, unless the
        /// mission template or vehicle is missing.
        /// </summary>
        public VehicleDesignerChecklist(Agency agency, Simulation sim, Mission mission, Vehicle vehicle)
        {
            this.agency = agency;
            this.sim = sim;
            this.vehicle = vehicle;
            this.mission = mission;
            Evaluate();
        }

        /// <summary>
        /// Replaces all four references before evaluating, so one checklist can be reused when the
        /// design or mission changes.
        /// </summary>
        public void ReEvaluate(Agency agency, Simulation sim, Mission mission, Vehicle vehicle)
        {
            this.agency = agency;
            this.sim = sim;
            this.vehicle = vehicle;
            this.mission = mission;
            Evaluate();
        }

        private void Evaluate()
        {
            // With no mission template or no vehicle, nothing is recomputed and every property
            // keeps its previous value, or its default after construction.
            if (mission?.template == null || vehicle == null)
            {
                return;
            }

            Data.MissionTemplate dataMission = mission.template;
            Data.Payload payload = mission.Payload;
            UpperCapacity = sim.GetAgencyVehicleCapacity(agency, vehicle, dataMission.distance);
            // A mission with no payload needs no capacity, so the check passes whenever the
            // reported capacity is not negative.
            UpperCapacityMin = (payload != null) ? payload.weight : 0;
            UpperCapacityReq = UpperCapacity >= UpperCapacityMin;

            UpperDistance = sim.GetAgencyVehicleMaxDistance(agency, vehicle);
            UpperDistanceMin = dataMission.distance;
            UpperDistanceReq = UpperDistance >= UpperDistanceMin;

            BoosterCapacity = sim.GetAgencyVehicleBoosterCapacity(agency, vehicle, true);
            // Example: an upper stage of mass 1200 with a booster capacity of 1000 makes
            // BoosterCapacityReq false. Removing the upper stage (null or "None") makes it true
            // whatever the capacity.
            BoosterCapacityMin = vehicle.upper?.mass ?? (vehicle.isShuttle ? vehicle.booster.mass : 0);
            BoosterCapacityReq = vehicle.booster != null && (vehicle.upper == null || string.Equals(vehicle.upper.id, EmptyId) || BoosterCapacity >= BoosterCapacityMin);

            BoosterLaunchpad = Simulation.GetLaunchpadSize(Simulation.GetVehicleSize(vehicle));
            BoosterLaunchpadReq = vehicle.booster != null && sim.AgencyHasVehicleLaunchpad(agency, vehicle, false);

            // Must come after BoosterCapacityMin is set, because GetBoosterState compares against
            // it.
            BoosterCapacityState = GetBoosterState();

            // With no upgrade selected the cost is 0, so eligibility holds unless the points value
            // is negative; a cost of 3 against 2 points makes it false.
            int upgradePtsCost = vehicle.vehicleUpgrade != null ? sim.GetVehicleUpgradePointsCost(vehicle.vehicleUpgrade, payload) : 0;
            int upgradePts = sim.GetVehicleUpgradePoints(vehicle, payload);
            UpgradeEligible = upgradePtsCost <= upgradePts;

            Data.Contractor govtContractor = sim.GetAgencyStateContractor(agency);
            // Side effect: a vehicle with no contractor is given the agency's state contractor, so
            // the id check below has a contractor to compare.
            if (vehicle.contractor == null)
            {
                vehicle.contractor = govtContractor;
            }
            // The state contractor is listed first and the private contractors are appended; a
            // vehicle counts as available when its contractor's id matches any entry.
            List<Data.Contractor> allContractors = new List<Data.Contractor>() { govtContractor };
            allContractors.AddRange(sim.GetAgencyPrivateContractors(agency, vehicle, payload));

            ContractorAvailable = allContractors.Any(c => c.id == vehicle.contractor.id);
        }

        /// <summary>
        /// Combines capacity, distance, booster capacity, upgrade affordability and contractor
        /// availability. The launchpad flag is not part of it and only affects the booster
        /// warnings. Passing true drops the contractor requirement.
        /// </summary>
        public bool ValidRocketSetup(bool bypassContractorCheck = false) => UpperReq && BoosterCapacityReq && UpgradeEligible && (ContractorAvailable || bypassContractorCheck);

        /// <summary>
        /// Checks in priority order: an empty upper slot gives None, a failed capacity or distance
        /// check gives Critical, and a part that passes but is unresearched gives ResearchRequired.
        /// </summary>
        public WarningState GetUpperWarningState(string emptyId = "None")
        {
            if (vehicle.upper == null || string.Equals(vehicle.upper.id, emptyId, StringComparison.OrdinalIgnoreCase))
            {
                return WarningState.None;
            }
            if (UpperReq)
            {
                if (!agency.HasCompletedResearch(vehicle.upper.id))
                {
                    return WarningState.ResearchRequired;
                }
                return WarningState.None;
            }
            return WarningState.Critical;
        }

        /// <summary>
        /// Priority order: empty slot, then Critical when no booster state is reachable, then
        /// research on the booster and then on any fitted supplementary (combined with building
        /// when the launchpad is also missing), and finally BuildingRequired for a missing
        /// launchpad alone.
        /// </summary>
        public WarningState GetBoosterWarningState(string emptyId = "None")
        {
            if (vehicle.booster == null || string.Equals(vehicle.booster.id, emptyId, StringComparison.OrdinalIgnoreCase))
            {
                return WarningState.None;
            }
            // GetBoosterState is recomputed here from the current parts instead of being read from
            // BoosterCapacityState, but it still uses the stored BoosterCapacityMin.
            if (GetBoosterState() == BoosterState.Impossible)
            {
                return WarningState.Critical;
            }
            if (!agency.HasCompletedResearch(vehicle.booster.id))
            {
                return !BoosterLaunchpadReq ? WarningState.BuildingAndResearchRequired : WarningState.ResearchRequired;
            }
            if (vehicle.supplementary != null && !string.Equals(vehicle.supplementary.id, emptyId, StringComparison.OrdinalIgnoreCase) && !agency.HasCompletedResearch(vehicle.supplementary.id))
            {
                return !BoosterLaunchpadReq ? WarningState.BuildingAndResearchRequired : WarningState.ResearchRequired;
            }
            if (BoosterLaunchpadReq)
            {
                return WarningState.None;
            }
            return WarningState.BuildingRequired;
        }

        public WarningState GetUpgradeWarningState() => UpgradeEligible ? WarningState.None : WarningState.Critical;

        /// <summary>
        /// stateOverride plays the same role as the bypass flag of ValidRocketSetup.
        /// </summary>
        public WarningState GetContractorWarningState(bool stateOverride = false) => (ContractorAvailable || stateOverride) ? WarningState.None : WarningState.Critical;

        /// <summary>
        /// A shuttle's booster counts its mass instead of its capacity. Example: capacity 1000
        /// against a minimum of 1200 is too little on its own, but a valid supplementary of
        /// capacity 300 reaches 1300 and gives PossibleWithSupplementaries.
        /// </summary>
        private BoosterState GetBoosterState()
        {
            Data.VehiclePart booster = vehicle.booster;
            if (booster == null || booster.id == EmptyId)
            {
                return BoosterState.Impossible;
            }
            int boosterCap = vehicle.isShuttle ? booster.mass : booster.capacity;
            // With no upper stage there is nothing to lift, so any fitted booster is Possible.
            if (boosterCap >= BoosterCapacityMin || vehicle.upper == null || vehicle.upper.id == EmptyId)
            {
                return BoosterState.Possible;
            }
            else if (sim.gamedata.vehicleParts.Where(x => booster.validSupplementaries.Contains(x.id)).Any(x => boosterCap + x.capacity >= BoosterCapacityMin))
            {
                return BoosterState.PossibleWithSupplementaries;
            }
            return BoosterState.Impossible;
        }

        /// <summary>
        /// Scores a candidate upper part by its listed capacity and maxDistance, not by the
        /// simulation figures Evaluate used, against the minimums from the last evaluation.
        /// </summary>
        public WarningState ValidWithUpper(Data.VehiclePart upper)
        {
            if (upper == null || upper.id == EmptyId)
            {
                return WarningState.None;
            }
            int capacity = upper.capacity;
            Data.Distance maxDistance = upper.maxDistance;
            if (capacity < UpperCapacityMin || maxDistance < UpperDistanceMin)
            {
                return WarningState.Critical;
            }
            if (!agency.HasCompletedResearch(upper.id))
            {
                return WarningState.ResearchRequired;
            }
            return WarningState.None;
        }

        /// <summary>
        /// Applies the GetBoosterState capacity test to a candidate booster and reports the state
        /// through the out parameter; the launchpad check uses the candidate's own size.
        /// </summary>
        public WarningState ValidWithBooster(Data.VehiclePart booster, out BoosterState state)
        {
            // Impossible is the default, and it stays when neither the booster alone nor any
            // supplementary reaches the minimum.
            state = BoosterState.Impossible;
            if (booster == null || booster.id == EmptyId)
            {
                state = BoosterState.Possible;
                return WarningState.None;
            }
            else
            {
                WarningState boosterCapState = WarningState.Critical;
                int boosterCap = vehicle.isShuttle ? booster.mass : booster.capacity;
                if (boosterCap >= BoosterCapacityMin || vehicle.upper == null || vehicle.upper.id == EmptyId)
                {
                    state = BoosterState.Possible;
                    boosterCapState = WarningState.None;
                }
                else
                {
                    // Stops at the first valid supplementary that closes the gap; only one
                    // supplementary is ever added to the booster's figure.
                    foreach (Data.VehiclePart supplementary2 in sim.gamedata.vehicleParts.Where(x => booster.validSupplementaries.Contains(x.id)))
                    {
                        if (boosterCap + supplementary2.capacity >= BoosterCapacityMin)
                        {
                            state = BoosterState.PossibleWithSupplementaries;
                            boosterCapState = WarningState.None;
                            break;
                        }
                    }
                }
                // A capacity failure outranks research and building needs.
                if (boosterCapState == WarningState.Critical)
                {
                    return boosterCapState;
                }
                Data.VehiclePart.Size boosterSize = Simulation.GetVehicleSize(booster);
                bool missingBoosterLaunchpad = !sim.AgencyHasVehicleLaunchpad(agency, boosterSize);
                if (!agency.HasCompletedResearch(booster.id))
                {
                    return missingBoosterLaunchpad ? WarningState.BuildingAndResearchRequired : WarningState.ResearchRequired;
                }
                return missingBoosterLaunchpad ? WarningState.BuildingRequired : WarningState.None;
            }
        }

        /// <summary>
        /// An empty choice is acceptable only when the booster alone suffices;
        /// PossibleWithSupplementaries or Impossible gives Critical. Otherwise the fitted booster
        /// plus the candidate must reach the minimum, e.g. 1000 + 300 against 1200 passes.
        /// </summary>
        public WarningState ValidWithSupplementary(Data.VehiclePart supplementary)
        {
            if (supplementary == null || supplementary.id == EmptyId)
            {
                return BoosterCapacityState == BoosterState.Possible ? WarningState.None : WarningState.Critical;
            }
            Data.VehiclePart booster = vehicle.booster;
            int boosterCap = vehicle.isShuttle ? booster.mass : booster.capacity;
            if (boosterCap + supplementary.capacity < BoosterCapacityMin)
            {
                return WarningState.Critical;
            }
            Data.VehiclePart.Size boosterSize = Simulation.GetVehicleSize(booster);
            bool missingBoosterLaunchpad = !sim.AgencyHasVehicleLaunchpad(agency, boosterSize);
            if (!agency.HasCompletedResearch(supplementary.id))
            {
                return missingBoosterLaunchpad ? WarningState.BuildingAndResearchRequired : WarningState.ResearchRequired;
            }
            return missingBoosterLaunchpad ? WarningState.BuildingRequired : WarningState.None;
        }

        /// <summary>
        /// Outcome of the capacity test: enough alone, enough only with one valid supplementary, or
        /// not enough either way; GetBoosterState also returns Impossible for an empty booster
        /// slot.
        /// </summary>
        public enum BoosterState
        {
            Impossible,
            Possible,
            PossibleWithSupplementaries
        }

        /// <summary>
        /// Severity of a slot's problem: Critical marks a failed requirement, and the other
        /// non-None values name what the agency still has to research or build.
        /// </summary>
        public enum WarningState
        {
            None,
            Critical,
            ResearchRequired,
            BuildingRequired,
            BuildingAndResearchRequired
        }
    }
}
