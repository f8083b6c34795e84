/*
 * An abstract Unity component base for cinematic effects that decides whether an effect applies to
 * a given CinematicData and CinematicBinding. The serialized eventReference string is picked in
 * the inspector from the values a subclass supplies. It turns on one of nine nested context
 * objects, which the ShowIf attributes reveal and IsContextValid queries. Every context derives
 * from Context, whose shared helper treats a null or empty list of allowed values as accepting
 * anything. Subclasses supply the tag, the valid references, reset and execute behaviour, and a
 * loading flag; the scene controller is found lazily on first use.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valrovel.View.Cinematics
{
    public abstract class CinematicEffect : MonoBehaviour
    {
        public const string NoneTag = "None";
        /// <summary>
        /// Value of eventReference that selects the binding-type context rather than one of the
        /// CinematicValidator.ETag names.
        /// </summary>
        public const string CinematicBindingTag = "CinematicBinding";
        public const string Start = "Start";
        public const string End = "End";

        /// <summary>
        /// Holds one of the strings produced by GetEventReferences; ordinal string equality against
        /// it decides which context is shown and checked.
        /// </summary>
        [Popup("GetEventReferences")]
        [SerializeField]
        private string eventReference;

        [ShowIf("ShowCinematicBindingContext")]
        [SerializeField]
        private CinematicBindingContext cinematicBindingContext;

        [ShowIf("ShowPlanetContext")]
        [SerializeField]
        private PlanetaryContext planetContext;

        [ShowIf("ShowPayloadContext")]
        [SerializeField]
        private PayloadContext payloadContext;

        [ShowIf("ShowVehicleContext")]
        [SerializeField]
        private VehicleContext vehicleContext;

        [ShowIf("ShowCinematicAssetContext")]
        [SerializeField]
        private CinematicAssetContext cinematicAssetContext;

        [ShowIf("ShowMilestoneContext")]
        [SerializeField]
        private MilestoneContext milestoneContext;

        [ShowIf("ShowBuildingContext")]
        [SerializeField]
        private BuildingContext buildingContext;

        [ShowIf("ShowAgencyContext")]
        [SerializeField]
        private AgencyContext agencyContext;

        [ShowIf("ShowJointAgencyContext")]
        [SerializeField]
        private JointAgencyContext jointAgencyContext;

        private CinematicSceneController controller;

        /// <summary>
        /// Each Show property compares against a different string (CinematicBindingTag or a
        /// distinct enum member name), so at most one is true at a time. The same flags drive
        /// inspector visibility and the dispatch in IsContextValid.
        /// </summary>
        private bool ShowCinematicBindingContext => EventReference == CinematicBindingTag;
        private bool ShowPlanetContext => EventReference == CinematicValidator.ETag.Planet.ToString();
        private bool ShowPayloadContext => EventReference == CinematicValidator.ETag.Payload.ToString();
        private bool ShowVehicleContext => EventReference == CinematicValidator.ETag.Vehicle.ToString();
        private bool ShowCinematicAssetContext => EventReference == CinematicValidator.ETag.CinematicAsset.ToString();
        private bool ShowMilestoneContext => EventReference == CinematicValidator.ETag.Milestone.ToString();
        private bool ShowBuildingContext => EventReference == CinematicValidator.ETag.Building.ToString();
        private bool ShowAgencyContext => EventReference == CinematicValidator.ETag.Agency.ToString();
        private bool ShowJointAgencyContext => EventReference == CinematicValidator.ETag.JointAgency.ToString();

        /// <summary>
        /// Searches the scene only while the cached reference reads as null. Unity's overloaded
        /// null check also treats a destroyed controller as null, so a later access searches again;
        /// if no controller exists, every access repeats the search and returns null.
        /// </summary>
        public CinematicSceneController Controller
        {
            get
            {
                if (controller == null)
                {
                    controller = FindObjectOfType<CinematicSceneController>();
                }

                return controller;
            }
        }

        public string EventReference => eventReference;

        /// <summary>
        /// Converts the subclass's objects with ToString, so enum values become their member names,
        /// the same form the Show properties compare against.
        /// </summary>
        private IEnumerable<string> GetEventReferences()
        {
            foreach (var s in GetValidEventReferences())
            {
                yield return s.ToString();
            }
        }

        /// <summary>
        /// Supplies the choices for the eventReference popup; the values returned here limit which
        /// contexts can ever be selected for a subclass.
        /// </summary>
        protected abstract IEnumerable<object> GetValidEventReferences();
        public abstract ETag Tag { get; }
        public abstract void Reset();
        public abstract void Execute(CinematicData data, CinematicBinding cinematicBinding, bool forceDeployPayloads = false);
        public abstract bool IsLoading { get; protected set; }

        /// <summary>
        /// Checks only the single context selected by eventReference, in the order below, and
        /// returns that context's answer. A reference matching none of them, such as an empty one,
        /// places no condition and yields true. For example, "Payload" routes to payloadContext and
        /// ignores every other context field.
        /// </summary>
        public bool IsContextValid(CinematicData data, CinematicBinding cinematicBinding)
        {
            if (ShowCinematicBindingContext)
            {
                return cinematicBindingContext.IsValid(data, cinematicBinding);
            }

            if (ShowPlanetContext)
            {
                return planetContext.IsValid(data, cinematicBinding);
            }

            if (ShowPayloadContext)
            {
                return payloadContext.IsValid(data, cinematicBinding);
            }

            if (ShowVehicleContext)
            {
                return vehicleContext.IsValid(data, cinematicBinding);
            }

            if (ShowCinematicAssetContext)
            {
                return cinematicAssetContext.IsValid(data, cinematicBinding);
            }

            if (ShowMilestoneContext)
            {
                return milestoneContext.IsValid(data, cinematicBinding);
            }

            if (ShowBuildingContext)
            {
                return buildingContext.IsValid(data, cinematicBinding);
            }

            if (ShowAgencyContext)
            {
                return agencyContext.IsValid(data, cinematicBinding);
            }

            if (ShowJointAgencyContext)
            {
                return jointAgencyContext.IsValid(data, cinematicBinding);
            }

            return true;
        }

        /// <summary>
        /// Displays the effect by its tag name, for example "SetActive".
        /// </summary>
        public override string ToString()
        {
            return Tag.ToString();
        }

        /// <summary>
        /// Fails when no binding is given; otherwise the binding's type must be in
        /// validBindingTypes, and an empty list accepts any type.
        /// </summary>
        [System.Serializable]
        protected class CinematicBindingContext : Context
        {
            [SerializeField]
            CinematicBinding.Type[] validBindingTypes;

            public override bool IsValid(CinematicData cinematicData, CinematicBinding cinematicBinding)
            {
                if (cinematicBinding == null)
                {
                    return false;
                }

                return IsValid(cinematicBinding.type, validBindingTypes);
            }
        }

        /// <summary>
        /// The context field chooses whether the current or the next planetary body is tested. A
        /// body of None always fails. Any EContext value other than Current or Next falls through
        /// to false.
        /// </summary>
        [System.Serializable]
        protected class PlanetaryContext : Context
        {
            [SerializeField]
            Data.PlanetaryBody[] validPlanetaryBodies;

            [SerializeField]
            PlanetValidator.EContext context;

            public override bool IsValid(CinematicData cinematicData, CinematicBinding cinematicBinding)
            {
                switch (context)
                {
                    case PlanetValidator.EContext.Current:
                        return cinematicData.currentPlanetaryBody != Data.PlanetaryBody.None && IsValid(cinematicData.currentPlanetaryBody, validPlanetaryBodies);
                    case PlanetValidator.EContext.Next:
                        return cinematicData.nextPlanetaryBody != Data.PlanetaryBody.None && IsValid(cinematicData.nextPlanetaryBody, validPlanetaryBodies);
                }

                return false;
            }
        }

        /// <summary>
        /// Requires a payload to be present, then matches its id against validPayloadIds; an empty
        /// list accepts any payload.
        /// </summary>
        [System.Serializable]
        protected class PayloadContext : Context
        {
            [Popup("GetPayloadIds")]
            [SerializeField]
            string[] validPayloadIds;

            private IEnumerable<string> GetPayloadIds()
            {
                return DataUtility.GetPayloadIds();
            }

            public override bool IsValid(CinematicData cinematicData, CinematicBinding cinematicBinding)
            {
                if (cinematicData.payload == null)
                {
                    return false;
                }

                return IsValid(cinematicData.payload.id, validPayloadIds);
            }
        }

        /// <summary>
        /// Runs the agency check first, which guarantees cinematicData.agency is non-null before
        /// its buildings are read below. It then adds the building condition.
        /// </summary>
        [System.Serializable]
        protected class BuildingContext : AgencyContext
        {
            [Popup("GetBuildingIds")]
            [SerializeField]
            string validBuildingId;

            private IEnumerable<string> GetBuildingIds()
            {
                return DataUtility.GetBuildingIds();
            }

            public override bool IsValid(CinematicData cinematicData, CinematicBinding cinematicBinding)
            {
                if (base.IsValid(cinematicData, cinematicBinding))
                {
                    // An unset building id puts no limit; otherwise the agency must own a
                    // building with that id.
                    return string.IsNullOrEmpty(validBuildingId) || cinematicData.agency.buildings.Any(x => x.Blueprint.id == validBuildingId);
                }

                return false;
            }
        }

        /// <summary>
        /// Has two modes. In simple mode, type picks shuttle, non-shuttle, or, for any other value,
        /// any vehicle. In advanced mode, validParts restricts part ids. A missing vehicle fails in
        /// both modes.
        /// </summary>
        [System.Serializable]
        protected class VehicleContext : Context
        {
            [SerializeField]
            bool advanced;

            [HideIf("advanced")]
            [SerializeField]
            VehicleValidator.EType type;

            [ShowIf("advanced")]
            [SerializeField]
            VehiclePart validParts;

            public override bool IsValid(CinematicData cinematicData, CinematicBinding cinematicBinding)
            {
                if (cinematicData.vehicle == null)
                {
                    return false;
                }

                if (!advanced)
                {
                    switch (type)
                    {
                        case VehicleValidator.EType.Shuttle:
                            return cinematicData.vehicle.isShuttle;
                        case VehicleValidator.EType.NonShuttle:
                            return !cinematicData.vehicle.isShuttle;
                    }

                    return true;
                }

                // In singular mode only the booster slot is examined, and its id is matched
                // against validSingulars.
                if (validParts.isSingular)
                {
                    return cinematicData.vehicle.booster != null && IsValid(cinematicData.vehicle.booster.id, validParts.validSingulars);
                }

                // Booster and upper must both exist and match their lists, while the supplementary
                // part is optional: it is checked only when present. With all lists empty, any
                // vehicle having a booster and an upper passes.
                return cinematicData.vehicle.booster != null && IsValid(cinematicData.vehicle.booster.id, validParts.validBoosters) &&
                    cinematicData.vehicle.upper != null && IsValid(cinematicData.vehicle.upper.id, validParts.validUppers) &&
                    (cinematicData.vehicle.supplementary == null || IsValid(cinematicData.vehicle.supplementary.id, validParts.validSupplementaries));
            }

            /// <summary>
            /// The allowed id lists for advanced vehicle matching. Each popup source lists the part
            /// ids of one part type.
            /// </summary>
            [System.Serializable]
            struct VehiclePart
            {
                [SerializeField]
                public bool isSingular;

                [Popup("GetSingular", order = 0)]
                [SerializeField]
                public string[] validSingulars;

                [Popup("GetUppers", order = 0)]
                [SerializeField]
                public string[] validUppers;

                [Popup("GetBoosters", order = 0)]
                [SerializeField]
                public string[] validBoosters;

                [Popup("GetSupplementary", null, true, order = 0)]
                [SerializeField]
                public string[] validSupplementaries;

                private IEnumerable<string> GetSingular()
                {
                    return DataUtility.GetVehiclePartIds(Data.VehiclePart.Type.Rocket);
                }

                private IEnumerable<string> GetBoosters()
                {
                    return DataUtility.GetVehiclePartIds(Data.VehiclePart.Type.Booster);
                }

                private IEnumerable<string> GetUppers()
                {
                    return DataUtility.GetVehiclePartIds(Data.VehiclePart.Type.Upper);
                }

                private IEnumerable<string> GetSupplementary()
                {
                    return DataUtility.GetVehiclePartIds(Data.VehiclePart.Type.Supplementary);
                }
            }
        }

        /// <summary>
        /// A null or empty asset id fails; otherwise the id must be in cinematicAssetIds, and an
        /// empty list accepts any asset.
        /// </summary>
        [System.Serializable]
        protected class CinematicAssetContext : Context
        {
            [Popup("GetCinematicAssetIds")]
            public string[] cinematicAssetIds;

            private IEnumerable<string> GetCinematicAssetIds()
            {
                return DataUtility.GetCinematicAssetIds(ModuleView.EType.None);
            }

            public override bool IsValid(CinematicData cinematicData, CinematicBinding cinematicBinding)
            {
                if (string.IsNullOrEmpty(cinematicData.cinematicAssetId))
                {
                    return false;
                }

                return IsValid(cinematicData.cinematicAssetId, cinematicAssetIds);
            }
        }

        /// <summary>
        /// Unlike the other contexts, which accept any one listed value, this requires every listed
        /// milestone. Each id must be a key of the agency's milestoneTurnCompletion. With list {A,
        /// B} and keys {A}, the result is false.
        /// </summary>
        [System.Serializable]
        protected class MilestoneContext : Context
        {
            [Popup("GetMilestoneIds")]
            public string[] validMilestoneIds;

            private IEnumerable<string> GetMilestoneIds()
            {
                return DataUtility.GetMilestoneIds();
            }

            public override bool IsValid(CinematicData cinematicData, CinematicBinding cinematicBinding)
            {
                if (cinematicData.agency == null)
                {
                    return false;
                }

                return validMilestoneIds == null ||
                       validMilestoneIds.Length == 0 ||
                       validMilestoneIds.All(x => cinematicData.agency.milestoneTurnCompletion.Keys.Any(m => m == x));
            }
        }

        /// <summary>
        /// Requires an agency whose type is in validAgencies; an empty list accepts any agency
        /// type. BuildingContext reuses this check as its first step.
        /// </summary>
        [System.Serializable]
        protected class AgencyContext : Context
        {
            public Agency.Type[] validAgencies;

            public override bool IsValid(CinematicData cinematicData, CinematicBinding cinematicBinding)
            {
                if (cinematicData.agency == null)
                {
                    return false;
                }

                return IsValid(cinematicData.agency.type, validAgencies);
            }
        }

        /// <summary>
        /// Fails unless a mission exists and is a joint mission; then the friendly partner agency's
        /// type, not the player's agency, is matched against validAgencies.
        /// </summary>
        [System.Serializable]
        protected class JointAgencyContext : Context
        {
            public Agency.Type[] validAgencies;

            public override bool IsValid(CinematicData cinematicData, CinematicBinding cinematicBinding)
            {
                if (cinematicData.mission == null || !cinematicData.mission.IsJointMission)
                {
                    return false;
                }

                return IsValid(cinematicData.mission.templateInstance.jointMission.friendlyAgency.type, validAgencies);
            }
        }

        /// <summary>
        /// Base for all context kinds. Subclasses implement IsValid, and most delegate membership
        /// tests to the generic helper.
        /// </summary>
        protected abstract class Context
        {
            public abstract bool IsValid(CinematicData cinematicData, CinematicBinding cinematicBinding);
            /// <summary>
            /// A null or empty array means no restriction and returns true; otherwise the first
            /// element equal to compare (via Equals, so strings compare by value) returns true. For
            /// example, with array {Mars, Venus}, Venus matches at index 1, while Earth scans the
            /// whole array and returns false.
            /// </summary>
            protected bool IsValid<T>(T compare, T[] array)
            {
                if (array == null || array.Length == 0)
                {
                    return true;
                }

                for (int i = 0; i < array.Length; ++i)
                {
                    if (array[i].Equals(compare))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Kinds of effect a subclass reports through Tag; ToString shows these member names.
        /// </summary>
        public enum ETag
        {
            Instantiate,
            SetActive,
            SetSprite,
            SetTexture,
            Audio,
            AnimatorFloat
        }
    }
}
