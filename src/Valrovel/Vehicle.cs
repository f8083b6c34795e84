using Valrovel.Model.ConstructionTraits;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Valrovel
{
    /// <summary>
    /// A physical vehicle - in particludar as assembled by mission planning.
    /// </summary>
    [JsonObject]
    public class Vehicle
    {
        /// <exclude/>
        public string idLegacy;

        /// <summary>
        /// Actually specify the GUID
        /// </summary>
        public string guid;

        /// <summary>
        /// The blueprint of this vehicle design
        /// </summary>
        public string guidVehicleDesign;

        /// <summary>
        /// True if this vehicle applied a rush build to the existing build time.
        /// </summary>
        public bool isRushBuild;

        /// <summary>
        /// True if this vehicle is a build template.
        /// </summary>
        public bool isTemplate;

        /// <summary>
        /// The contractor that constructed this vehicle.
        /// </summary>
        public Data.Contractor contractor;

        /// <summary>
        /// The vehicle booster part.
        /// </summary>
        public Data.VehiclePart booster;

        /// <summary>
        /// The vehicle upper part.
        /// </summary>
        public Data.VehiclePart upper;

        /// <summary>
        /// The vehicle supplementary part.
        /// </summary>
        public Data.VehiclePart supplementary;

        /// <summary>
        /// The number of suplementary boosters attached.
        /// </summary>
        public int supplementaryCount;

        /// <summary>
        /// Upgrades taken on by the base vehicle.
        /// </summary>
        public Data.VehicleUpgrade vehicleUpgrade;

        public int buildCost;
        public int fittingCost;
        public int buildTime;
        public int fittingTime;
        public int startBuildTurn;
        public int startRefitTurn;

        public string localisedName;
        public string customName;

        /// <summary>
        /// Type of this vehicle
        /// </summary>
        [JsonProperty]
        public ConstructionTrait constructionTrait;

        /// <summary>
        /// Reports the trait only once the vehicle is ready; the serialized field holds it the rest
        /// of the time.
        /// </summary>
        [JsonIgnore]
        public ConstructionTrait ConstructionTrait
        {
            get
            {
                return isReady ? constructionTrait : null;
            }
            set
            {
                constructionTrait = value;
            }
        }

		/// <summary>
		/// Total build+fit time (in turns)
		/// </summary>
		[JsonIgnore]
		public int combinedBuildFitTime { get { return this.remainingConstructionTime + this.remainingRefitTime; } }

		/// <summary>
		/// The name of the vehicle - either custom or localised
		/// </summary>
		public string Name { get { return string.IsNullOrWhiteSpace(customName) ? (ScriptableObjectSingleton<Localisation>.instance != null ? ScriptableObjectSingleton<Localisation>.instance.Localise("Name_" + localisedName) : string.Empty) : customName; } }

        /// <summary>
        /// If the vehicle has no parts.
        /// </summary>
        [JsonIgnore]
        public bool blank { get { return this.booster == null;} }

        /// <summary>
        /// If the vehicle is a singular stage instead of a rocket.
        /// </summary>
        [JsonIgnore]
        public bool singular { get { return !this.blank && this.booster.type == Data.VehiclePart.Type.Rocket; } }

        /// <summary>
        /// If the vehicle is a temporary place holder.
        /// </summary>
        [JsonIgnore]
        public bool isTemp { get { return this.remainingConstructionTime < 0 && this.remainingRefitTime < 0; } }

        /// <summary>
        /// If the vehicle is ready for use.
        /// </summary>
        [JsonIgnore]
        public bool isReady { get { return this.isTemp ? false : this.remainingConstructionTime == 0 || this.remainingRefitTime == 0; } }

        /// <summary>
        /// If the vehicle is still under construction.
        /// </summary>
        [JsonIgnore]
        public bool isUnderConstruction { get { return this.remainingConstructionTime > 0; } }

        /// <summary>
        /// If the vehicle is still being refitted.
        /// </summary>
        [JsonIgnore]
        public bool isUnderRefit { get { return this.remainingRefitTime > 0; } }

        /// <summary>
        /// The number of turns until this vehicle can be deployed.
        /// </summary>
        public int remainingConstructionTime = -1;
        /// <summary>
        /// -1 on both timers marks a temporary placeholder (isTemp). 0 on either one marks the
        /// vehicle ready.
        /// </summary>
        public int remainingRefitTime = -1;

        /// <summary>
        /// If this vehicle is a shuttle.
        /// </summary>
        [JsonIgnore]
        public bool isShuttle
        {
            get
            {
                return booster != null && booster.type == Data.VehiclePart.Type.Rocket &&
                        (string.Equals(booster.id, "Rocket_Shuttle", System.StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(booster.id, "Rocket_Energia", System.StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(booster.id, "Rocket_Hermes", System.StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(booster.id, "Rocket_HopeX", System.StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(booster.id, "Rocket_DivineDragon", System.StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Create a new blank vehicle.
        /// </summary>
        public Vehicle()
        {
            // A blank vehicle gets a fresh guid, but copying another vehicle keeps that vehicle's
            // guid.
            guid = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Create a new vehicle with similar design to another.
        /// </summary>
        public Vehicle(Vehicle vehicle)
        {
            if (vehicle == null)
            {
                guid = System.Guid.NewGuid().ToString();
                return;
            }

            Copy(vehicle, this);
        }

        /// <summary>
        /// Copies field values only; part, contractor and trait references are shared, not cloned.
        /// guidVehicleDesign is not copied.
        /// </summary>
        public static void Copy(Vehicle source, Vehicle destination)
        {
            destination.idLegacy = source.idLegacy;
            destination.guid = source.guid;
            destination.isRushBuild = source.isRushBuild;
            destination.isTemplate = source.isTemplate;
            destination.contractor = source.contractor;
            destination.booster = source.booster;
            destination.upper = source.upper;
            destination.supplementary = source.supplementary;
            destination.supplementaryCount = source.supplementaryCount;
            destination.vehicleUpgrade = source.vehicleUpgrade;
            destination.localisedName = source.localisedName;
            destination.customName = source.customName;
            destination.remainingConstructionTime = source.remainingConstructionTime;
            destination.remainingRefitTime = source.remainingRefitTime;
            destination.buildCost = source.buildCost;
            destination.fittingCost = source.fittingCost;
            destination.buildTime = source.buildTime;
            destination.fittingTime = source.fittingTime;
            destination.startBuildTurn = source.startBuildTurn;
            destination.startRefitTurn = source.startRefitTurn;
            destination.constructionTrait = source.constructionTrait;
        }

        /// <summary>
        /// Return valid parts.
        /// </summary>
        public IEnumerable<Data.VehiclePart> GetParts()
        {
            if (booster != null)
            {
                yield return booster;
            }

            if (upper != null)
            {
                yield return upper;
            }

            if (supplementary != null)
            {
                yield return supplementary;
            }
        }

        /// <summary>
        /// Return true if the vehicles have the same parts.
        /// </summary>
        public bool HasSameParts(Vehicle vehicle)
        {
            if (vehicle == null)
            {
                return false;
            }

            // Parts and upgrades are compared by reference, so equal ids loaded as separate
            // objects do not match.
            return booster == vehicle.booster
                && upper == vehicle.upper
                && supplementary == vehicle.supplementary
                && supplementaryCount == vehicle.supplementaryCount
                && vehicleUpgrade == vehicle.vehicleUpgrade
                && (contractor == vehicle.contractor || AreContractorsStateOrNull(contractor, vehicle.contractor));
        }

        /// <summary>
        /// Different contractors still count as the same when both are state contractors, or when
        /// one is null and the other is a state contractor.
        /// </summary>
        private bool AreContractorsStateOrNull(Data.Contractor a, Data.Contractor b)
        {
            if (a == null && b == null)
            {
                return true;
            }

            if (a == null && b != null)
            {
                return b.isState;
            }

            if (b == null && a != null)
            {
                return a.isState;
            }

            return a.isState && b.isState;
        }

        /// <summary>
        /// True if the given supplementary object is valid for the booster.
        /// </summary>
        public bool IsSupplementaryValid(string supplementaryId)
        {
            if (booster == null || supplementaryId == null)
            {
                return false;
            }
            return booster.validSupplementaries.Contains(supplementaryId);
        }

        /// <summary>
        /// True if the vehicle is valid sans payloads and supplementary parts.
        /// </summary>
        public bool IsBaseValid()
        {
            // A part with id "None" counts as absent.
            return booster != null && booster.id != "None" && upper != null && upper.id != "None";
        }

        /// <summary>
        /// Return if the vehicle is ready to build.
        /// Important: this includes a lot more data than IsComplete.
        /// </summary>
        public bool IsReadyToBuild(View.Simulation simulation, Mission mission)
        {
            // It's not complete the base rocket design requirements.
            if (!(singular ? booster.id != "None" : IsBaseValid()))
            {
                return false;
            }

            foreach (var part in GetParts())
            {
                // Each part's id must also be a completed research id for the agency.
                if (!mission.agency.HasCompletedResearch(part.id))
                {
                    return false;
                }
            }

            // If the cost is more than associated with the agency, it isn't ready.
            return simulation.GetAgencyVehicleMissionCost(mission.agency, this, mission, contractor) <= mission.agency.funds;
        }

        public string GetStatsId()
        {
            if (booster == null)
            {
                return string.Empty;
            }

            return booster.id;
        }

        public bool IsEmpty()
        {
            // Supplementary parts count as absent when their count is zero, even if a part is set.
            return (booster == null || booster.id == "None") && (upper == null || upper.id == "None") && (supplementary == null || supplementary.id == "None" || supplementaryCount == 0);
        }

        /// <summary>
        /// Create a string representation of the vehicle.
        /// </summary>
        public override string ToString()
        {
            if (this.blank)
            {
                // Name is passed to the call but not used by the format string.
                return string.Format("UNUSED VEHICLE", Name);
            }
            else if (this.singular)
            {
                return string.Format("{0} ({1})", Name, booster);
            }
            else if (supplementary == null)
            {
                return string.Format("{0} ({1}, {2})", Name, booster, upper);
            }
            else
            {
                return string.Format("{0} ({1}, {2}, {3} x {4})", Name, booster, upper, supplementary, supplementaryCount);
            }
        }

    }
}
