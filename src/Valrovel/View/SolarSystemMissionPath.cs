/*
 * Builds and caches a list of world points that traces a mission across the solar system scene, so
 * it can be drawn and so progress can be placed along it. Each pair of consecutive routes becomes
 * an elliptical arc centred midway between the two bodies, stepped one degree per point. The first
 * and last arcs can be blended into the agency's launch site. OnValidate resolves the scene views,
 * the launch site and the mission template, sets landing flags on each route and rebuilds
 * pathCached, and the public GetPath fills that same list. GetPhaseProgress turns a turn number
 * into a fraction of the list, which the gizmo drawing uses to show how far the mission has gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valrovel.View
{
    public class SolarSystemMissionPath : MonoBehaviour
    {

        #region INSPECTOR

        /// <summary>
        /// Chosen mission template id; when it is empty, OnValidate has no phases to offer and
        /// empties the phase progress points.
        /// </summary>
        [Popup("GetMissionIDs")]
        [SerializeField]
        private string missionId;
        [Header("Path")]
        [SerializeField]
        [HideIf(nameof(IsMissionSelected))]
        private bool useAgencyLaunch = true;
        [SerializeField]
        private bool useAgencyLand;
        [SerializeField]
        private float orbitRotation;
        [SerializeField]
        private float orbitOscillation;
        [SerializeField]
        [HideInInspector]
        private bool reverseDirection;
        /// <summary>
        /// Scales only the y radius of each arc, so values other than 1 stretch or flatten the
        /// ellipse.
        /// </summary>
        [SerializeField]
        private float radiusMultiplier = 1;
        [SerializeField]
        [Range(0f, 1f)]
        private float launchSmoothing = 0.25f;
        [SerializeField]
        [Range(0f, 1f)]
        private float landingSmoothing = 0.25f;

        [Header("Routes")]

        [SerializeField]
        private Route[] routes;
        /// <summary>
        /// A body the path passes. positionOffset shifts its centre, and radius is added to half
        /// the distance between bodies to size the arc. angleOffset is the arc angle, in degrees,
        /// at which the leg toward this body ends.
        /// </summary>
        [Serializable] 
        private class Route
        {
            public Data.PlanetaryBody planetaryBody;
            public int angleOffset;
            public Vector2 positionOffset;
            public float radius = 100;

            [HideIf(nameof(IsLandingHidden))]
            public bool land;

            [HideIf(nameof(IsLandingHidden))]
            [DisabledIf(nameof(IsLandRadiusDisabled))]
            public float landRadius;

            [SerializeField]
            [HideInInspector]
            private bool canEditPlanetaryBody, canEditTurnDelay, canLand;
            [SerializeField]
            [HideInInspector]
            private SolarSystemPlanetaryBodyView planetaryBodyView;

            private bool IsLandingHidden() => !canLand;
            private bool IsLandRadiusDisabled() => !land;

            /// <summary>
            /// Finds the scene view for the body lazily: the cached view is reused unless it is
            /// missing or belongs to another body, in which case the scene is searched again; None
            /// gives null.
            /// </summary>
            public SolarSystemPlanetaryBodyView PlanetaryBodyView
            {
                get
                {
                    if (this.planetaryBody == Data.PlanetaryBody.None) return null;

                    if (this.planetaryBodyView == null || this.planetaryBodyView.planetaryBody != this.planetaryBody)
                        this.planetaryBodyView = FindObjectsOfType<SolarSystemPlanetaryBodyView>().FirstOrDefault(v => v.planetaryBody == this.planetaryBody);

                    return this.planetaryBodyView;
                }
            }

            /// <summary>
            /// Uses the highlighter's collider transform as the body's centre; with no matching
            /// view, reading highlighter throws a NullReferenceException.
            /// </summary>
            public Vector3 PlanetaryBodyPosition => this.PlanetaryBodyView.highlighter.GetComponent<Collider>().transform.position;

            /// <summary>
            /// Stores whether this route may land. The path's OnValidate passes false for the first
            /// route, and also for the last route when the path lands back at the agency.
            /// </summary>
            public void OnValidate(bool canLand = true)
            {
                this.canLand = canLand;
            }
        }

        [Header("Phases")]

        [SerializeField]
        private PhaseProgressPoint[] phaseProgressPoints;
        /// <summary>
        /// Pins a mission phase, chosen by name, to a fraction of the path's points;
        /// GetPhaseProgress interpolates between these fractions.
        /// </summary>
        [Serializable]
        private class PhaseProgressPoint
        {
            [Popup("phaseNames", null, false)]
            public string phaseName;
            [Range(0f, 1f)]
            public float progressPoint;

            [SerializeField]
            [HideInInspector]
            private string[] phaseNames;

            /// <summary>
            /// Receives the current template's phase names from the path's OnValidate as the
            /// choices for phaseName.
            /// </summary>
            public void OnValidate(params string[] phaseNames)
            {
                this.phaseNames = phaseNames;
            }
        }

        private IEnumerable<string> GetMissionIDs() => DataUtility.GetMissionTemplateIds();
        /// <summary>
        /// Yields nothing until OnValidate has found a mission template.
        /// </summary>
        private IEnumerable<string> GetPhaseNames()
        {
            if (this.missionTemplate == null) yield break;
            foreach (var phase in this.missionTemplate.phases)
                yield return phase.name;
        }

        [Header("Testing")]

        [SerializeField]
        private Agency.Type agency;

        // Dev
        [SerializeField]
        private bool animateInEditor;
        /// <summary>
        /// Number of path points revealed so far when animateInEditor is set; OnDrawGizmosSelected
        /// advances it by one point per draw.
        /// </summary>
        private int animatedPathIndex;
        /// <summary>
        /// Test turn passed to GetPhaseProgress when drawing gizmos; the default of -1 counts as
        /// complete, so the whole path is drawn.
        /// </summary>
        [SerializeField]
        private int turn = -1;
        /// <summary>
        /// Sum of all phase turn delays, set only in OnValidate; GetPhaseProgress treats any later
        /// turn as complete.
        /// </summary>
        private int missionDuration;

        #endregion

        private bool IsMissionSelected() => !string.IsNullOrEmpty(this.missionId);

        public string MissionID => this.missionId;

        private const float angleOffsetDistanceMultiplier = 0.0765f, landingAngleMultiplier = 2f;

        [SerializeField]
        [HideInInspector]
        private SolarSystemPlanetaryBodyView planetaryBodyView,
            earthBodyView;
        [SerializeField]
        [HideInInspector]
        private SolarSystemAgencyLaunch agencyLaunch;

        [SerializeField]
        [HideInInspector]
        private Data.MissionTemplate missionTemplate;

        private Data GameData => ScriptableObjectSingleton<GameDataLoader>.instance.GameData;

        /// <summary>
        /// Rebuilds every derived reference and the cached path whenever serialized values change.
        /// </summary>
        private void OnValidate()
        {
            this.transform.localPosition = Vector3.zero;
            this.transform.localRotation = Quaternion.identity;

            // Earth's view is looked up once and then kept.
            if (this.earthBodyView == null)
            {
                this.earthBodyView = FindObjectsOfType<SolarSystemPlanetaryBodyView>().FirstOrDefault(v => v.planetaryBody == Data.PlanetaryBody.Earth);
            }

            if (this.agency != Agency.Type.None)
            {
                // Searches for the launch site again only when none is cached or the cached one
                // belongs to another agency.
                if (this.agencyLaunch == null || this.agencyLaunch.AgencyType != this.agency)
                {
                    this.agencyLaunch = FindObjectsOfType<SolarSystemAgencyLaunch>().FirstOrDefault(l => l.AgencyType == this.agency);
                }
            }


            if (!string.IsNullOrEmpty(this.missionId))
            {
                this.missionTemplate = ScriptableObjectSingleton<GameDataLoader>.instance.GameData.missionTemplates.FirstOrDefault(x => x.id == this.missionId);

                if (this.missionTemplate != null)
                {
                    this.name = this.MissionID + " (Mission Path)";

                    var phaseOptions = this.missionTemplate.phases.Select(x => x.name).ToArray();

                    for (int i = 0; i < this.phaseProgressPoints.Length; i++)
                    {
                        this.phaseProgressPoints[i].OnValidate(phaseOptions);
                    }

                    // Example: phases with turn delays of 2, 3 and 5 give a duration of 10.
                    this.missionDuration = this.missionTemplate.phases.Sum(x => x.turnDelay);
                }
            }
            else
            {
                // With no mission there are no phases to pin, so the progress points are emptied.
                this.phaseProgressPoints = new PhaseProgressPoint[]
                {
                };
            }

            for (int i = 0; i < this.routes.Length; i++)
            {
                // The first route is the departure and can never land. When the path ends at the
                // agency, the last route is the arrival and cannot land either. Example: three
                // routes with useAgencyLand give false, true, false.
                var canLand = i > 0 && (!this.useAgencyLand || i < this.routes.Length - 1);
                this.routes[i].OnValidate(canLand);
            }

            // Rebuilds using the serialized orbit rotation, writing straight into the list that
            // the public GetPath returns.
            this.pathCached.Clear();

            if (this.agencyLaunch)
            {
                GetPath(this.agencyLaunch, ref this.pathCached);
            }
        }

        private SolarSystemAgencyLaunch lastAgencyLaunch;
        /// <summary>
        /// Cache keys for the public GetPath: a call with the same launch site and rotation returns
        /// the list as it is.
        /// </summary>
        private float? lastOrbitRotation;

        private List<Vector3> pathCached = new List<Vector3>();

        /// <summary>
        /// Returns the shared pathCached instance, so a later call with other arguments, or
        /// OnValidate, refills the list a caller may still hold.
        /// </summary>
        public List<Vector3> GetPath(SolarSystemAgencyLaunch agencyLaunch, float? orbitRotation = null)
        {
            if (agencyLaunch == this.lastAgencyLaunch && orbitRotation == this.lastOrbitRotation)
                return this.pathCached;

            this.lastAgencyLaunch = agencyLaunch;
            this.lastOrbitRotation = orbitRotation;

            this.pathCached.Clear();

            GetPath(agencyLaunch, ref this.pathCached, orbitRotation);

            return this.pathCached;
        }

        /// <summary>
        /// Appends points to path. Routes set to None are dropped first, and if fewer than two
        /// remain, nothing is added.
        /// </summary>
        private void GetPath(SolarSystemAgencyLaunch agencyLaunch, ref List<Vector3> path, float? orbitRotation = null)
        {
            var routes = this.routes.Where(x => x.planetaryBody != Data.PlanetaryBody.None).ToArray();

            if (routes.Length < 2)
                return;

            // A null rotation falls back to the serialized orbitRotation, which then grows by
            // orbitOscillation at every point across the whole path.
            if (orbitRotation == null)
                orbitRotation = this.orbitRotation;

            var launchStart = agencyLaunch.Position;
            var landingEnd = agencyLaunch.Position;

            // Direction from the first route to the second, offsets included. direction records
            // whether it points left (-1) or right (+1), so the angle maths below is mirrored for
            // leftward paths.
            var fromToDirection = (routes[1].PlanetaryBodyPosition + (Vector3)routes[1].positionOffset - (routes[0].PlanetaryBodyPosition + (Vector3)routes[0].positionOffset)).normalized;
            var direction = Vector3.Dot(fromToDirection, Vector3.right) < 0 ? -1 : +1;

            // Measures where the launch site sits relative to a point agencyLaunch.Radius out from
            // the first body toward the second. This gives the start angle when useAgencyLaunch is
            // set, and nextAngleOffset adds the last route's angleOffset to it for the landing
            // leg.
            var planetStart = routes[0].PlanetaryBodyPosition + fromToDirection * agencyLaunch.Radius;
            var planetStartSpinePerp = Quaternion.Euler(0, 0, 90 * direction) * fromToDirection;
            var angleFromLaunchToPlanet = Vector2.SignedAngle((launchStart - planetStart).normalized, planetStartSpinePerp) - Vector2.SignedAngle(fromToDirection, Vector3.right * direction);
            var nextAngleOffset = angleFromLaunchToPlanet + routes[routes.Length - 1].angleOffset;
            var angle = this.useAgencyLaunch ? angleFromLaunchToPlanet : routes[0].angleOffset;

            // Each pass builds one leg, from route i-1 to route i, continuing from the angle where
            // the previous leg ended; a missing body view stops the path at that leg.
            for (int i = 1; i < routes.Length; i++)
            {
                if (routes[i - 1].PlanetaryBodyView == null 
                    || routes[i].PlanetaryBodyView == null) break;

                var fromPosition = routes[i - 1].PlanetaryBodyPosition + (Vector3)routes[i - 1].positionOffset;
                var toPosition = routes[i].PlanetaryBodyPosition + (Vector3)routes[i].positionOffset;
                // The arc is centred midway between the bodies. spinePerp is the unit direction
                // between them, and its unsigned angle to the right or left axis tilts the ellipse
                // so it lies along the leg.
                var spine = Vector3.Lerp(fromPosition, toPosition, 0.5f);
                var spinePerp = (toPosition - fromPosition).normalized;
                var spineAngle = Vector3.Dot(spinePerp, Vector3.right) < 0 ? -1 : +1;

                var isLanding = this.useAgencyLand && i == routes.Length - 1;
                var toAngle = isLanding ? nextAngleOffset : routes[i].angleOffset;

                // One point per whole degree between the current and target angles. Example: going
                // from 10 to 40 gives steps of 30 and 31 points, with t running 0, 1/30, and so on
                // up to 1, and the angle advancing one degree before each point.
                var steps = Mathf.Abs(toAngle - angle);
                var angleDirection = toAngle > angle ? +1 : -1;

                // If steps is zero, t is 1 for the single point added.
                for (int a = 0; a <= steps; a++)
                {
                    var t = steps > 0 ? a / steps : 1f;
                    angle += angleDirection;
                    orbitRotation += orbitOscillation;

                    var fromRadius = routes[i - 1].radius;
                    var toRadius = routes[i].radius;
                    var radius = Vector3.Distance(fromPosition, toPosition) * 0.5f;

                    // Half the leg length plus each route's own radius sets the arc size, eased
                    // with a sine curve from the start route's value to the end route's.
                    var orbitRadius = Mathf.Lerp(fromRadius + radius, toRadius + radius, EasingFunction.EaseInOutSine(0, 1, t));

                    // In the last landingSmoothing fraction of the leg, the radius is pulled
                    // toward landRadius. Example: with 0.25 and t = 0.875, the blend factor is
                    // (0.875 - 0.75) / 0.25 = 0.5 before cubic easing.
                    if (routes[i].land && t > 1 - this.landingSmoothing)
                    {
                        orbitRadius = Mathf.Lerp(orbitRadius, routes[i].landRadius + radius, EasingFunction.EaseInCubic(0, 1, (t - (1 - this.landingSmoothing)) / this.landingSmoothing));
                    }

                    var point = GetPoint(angle, orbitRadius, orbitRadius * this.radiusMultiplier, spine, Quaternion.Euler(orbitRotation.Value, 0, Vector3.Angle(spinePerp, Vector3.right * spineAngle)));

                    // Legs leaving the launch site, or leaving a body that was landed on, start
                    // from launchStart and ease out onto the arc during the first launchSmoothing
                    // fraction.
                    if ((this.useAgencyLaunch && i == 1) || routes[i - 1].land)
                    {
                        if (t < this.launchSmoothing)
                        {
                            point = Vector3.Lerp(launchStart, point, EasingFunction.EaseInOutExpo(0, 1, t / this.launchSmoothing));
                        }
                    }

                    // The landing leg eases back into the launch site position over its last
                    // landingSmoothing fraction.
                    if (this.useAgencyLand && i == routes.Length - 1)
                    {
                        if (t > 1 - this.landingSmoothing)
                        {
                            point = Vector3.Lerp(point, landingEnd, EasingFunction.EaseInOutExpo(0, 1, (t - (1 - this.landingSmoothing)) / this.landingSmoothing));
                        }
                    }

                    path.Add(point);
                }

                // After the first leg, launchStart becomes the previous leg's last point, so the
                // next launch blend starts where this leg ended.
                if (path.Any())
                    launchStart = path.Last();
            }
        }

        /// <summary>
        /// Maps an angle in degrees to a point on an ellipse. Shifting by -90 and negating makes 0
        /// point along +y and larger angles turn clockwise, so 0 gives (0, radiusY) and 90 gives
        /// (radiusX, 0). reverseDirection mirrors x before the rotation and offset are applied.
        /// </summary>
        private Vector3 GetPoint(float angle, float radiusX, float radiusY, Vector3 offsetPosition = default, Quaternion offsetRotation = default)
        {

            angle -= 90;
            angle *= -1;
            var reverseMultiplier = this.reverseDirection ? -1 : 1;

            var x = radiusX * Mathf.Cos((angle) * Mathf.Deg2Rad) * reverseMultiplier;
            var y = radiusY * Mathf.Sin((angle) * Mathf.Deg2Rad);

            return offsetRotation * new Vector3(x, y) + offsetPosition;
        }

        /// <summary>
        /// Wraps by a single 360 step only, so 725 becomes 365 and -10 becomes 350.
        /// </summary>
        private void ValidateAngle(ref float angle)
        {
            if (angle >= 360)
            {
                angle -= 360;
                return;
            }
            if (angle < 0)
            {
                angle += 360;
            }
        }

        /// <summary>
        /// Returns the fraction of the path reached at a turn: from the previous phase's progress
        /// point towards that of the phase that contains the turn, by how far the turn is into
        /// that phase.
        /// </summary>
        public float GetPhaseProgress(int turn)
        {
            // Checks the turn argument; a negative turn or any turn past the
            // total duration counts as complete.
            if (this.missionTemplate == null || turn < 0 || turn > this.missionDuration) 
                return 1;

            // Turn 0 is the launch turn, before the first phase range: nothing is reached yet.
            if (turn == 0)
                return 0;

            var result = 1f;
            var previousResult = 0f;
            var previousProgressTurn = 0;
            var progressTurn = 0;
            // Walks the phases in order, adding their turn delays into progressTurn, until it
            // reaches the phase whose range (previousProgressTurn, progressTurn] holds the turn,
            // or the last phase. A phase with no progress point makes the whole result 1.
            for (int i = 0; i < this.missionTemplate.phases.Length; i++)
            {
                var progress = this.phaseProgressPoints
                    .FirstOrDefault(x => x.phaseName == this.missionTemplate.phases[i].name);

                if (progress == null)
                {
                    return 1f;
                }

                result = progress.progressPoint;
                progressTurn += this.missionTemplate.phases[i].turnDelay;

                if (turn > previousProgressTurn && turn <= progressTurn || i == this.missionTemplate.phases.Length - 1)
                    break;

                previousProgressTurn = progressTurn;
                previousResult = result;
            }

            // Example: phase spanning turns 3 to 8 at turn 5 gives 2/5 = 0.4 of the way from the
            // previous phase's progress point to its own.
            var multiplier = (float)(turn - previousProgressTurn) / (progressTurn - previousProgressTurn);

            return previousResult + (result - previousResult) * multiplier;
        }

        /// <summary>
        /// Draws the path only up to the fraction GetPhaseProgress gives for the test turn,
        /// lowering alpha by 0.75 divided by the point count per segment, so a full path ends at
        /// about a quarter opacity. Example: with 100 points at progress 0.4, drawing stops after
        /// index round(99 × 0.4) = 40.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (!this.earthBodyView || !this.planetaryBodyView)
                return;

            var gizmoColor = Color.white;
            Gizmos.color = gizmoColor;

            var pathCount = this.animateInEditor ? Mathf.Min(this.animatedPathIndex, this.pathCached.Count) : this.pathCached.Count;

            var progress = GetPhaseProgress(this.turn);
            for (int i = 1; i < pathCount; i++)
            {
                if (i > Mathf.RoundToInt((this.pathCached.Count - 1) * progress))
                    break;

                Gizmos.DrawLine(this.pathCached[i - 1], this.pathCached[i]);

                gizmoColor.a -= 1f / this.pathCached.Count * 0.75f;
                Gizmos.color = gizmoColor;
            }

            // Green spheres mark each phase's progress point on the path.
            Gizmos.color = Color.green;
            if (this.phaseProgressPoints != null)
            {
                for (int i = 0; i < this.phaseProgressPoints.Length; i++)
                {
                    var index = Mathf.RoundToInt((this.pathCached.Count - 1) * this.phaseProgressPoints[i].progressPoint);
                    Gizmos.DrawWireSphere(this.pathCached[index], 3);
                }
            }

            // Advances the reveal by one point per gizmo draw, and restarts from zero once the
            // whole path is shown or when animation is off.
            if (this.animateInEditor && this.animatedPathIndex < this.pathCached.Count)
            {
                this.animatedPathIndex++;
            }
            else
            {
                this.animatedPathIndex = 0;
            }
        }

        private void EditorUpdate()
        {

        }
    }
}
