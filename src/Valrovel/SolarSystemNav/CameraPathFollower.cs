/*
 * Moves a camera along the spline of a CameraPath. Free movement works in two steps: ProcessInput
 * advances the spline parameter t, and OnUpdate eases the position toward the point at t. Waypoint
 * skips and focusing on a body run as DOTween moves instead. While such a tween is live or focused
 * is set, both input and per-frame updates are ignored. Each jump resets t to the target
 * waypoint's splineTime, so free movement resumes from there.
 */
using UnityEngine;
using PathCreation;
using DG.Tweening;
using static Valrovel.Data;

namespace Valrovel.SolarSystemNav
{
    public class CameraPathFollower : MonoBehaviour
    {
        [Header("Navigation")]

        [Tooltip("This will be overriden by Camera Path's but it's here for quick tweaking")]
        public float navSpeed = 0.05f;
        [Tooltip("How quickly we reach our new spline target")]
        public float navTravel = 10.0f;
        [Tooltip("This will be overriden by the Camera Path's but it's here for quick tweaking")]
        public AnimationCurve navSpeedCurve;
        [Tooltip("The T margin used to decide what we consider to be the next waypoint when skipping")]
        public float tMargin = 0.0001f;

        [Header("Tweening")]

        [Tooltip("The time taken for us to focus in on a planetary body")]
        public float focusTime = 0.5f;
        [Tooltip("The ease to use when for the focus tween")]
        public Ease focusEase = Ease.OutSine;
        [Tooltip("The time taken for us to quick travel between planetary bodies")]
        public float travelTime = 0.5f;
        [Tooltip("The ease to use when for the travel tween")]
        public Ease travelEase = Ease.InOutSine;

        private CameraPath cameraPath;
        private PathCreator pathCreator;
        private CameraPathWaypoint[] waypoints;
        /// <summary>
        /// Spline parameter kept within 0 to 1 by ProcessInput; HandleNavigation turns it into a
        /// position.
        /// </summary>
        private float t;
        private int index;

        /// <summary>
        /// Non-null only while a move is running; the onComplete callbacks clear it. The public
        /// methods treat it as a lock.
        /// </summary>
        private Tween cameraTween;

        /// <summary>
        /// Set by EnterFocusedState and cleared by ExitFocusedState; blocks ProcessInput and
        /// OnUpdate while set.
        /// </summary>
        private bool focused;

        #region Public and Setup
        public void SetNavSpeed(float navSpeed)
        {
            this.navSpeed = navSpeed;
        }

        public void SetNavCurve(AnimationCurve navSpeedCurve)
        {
            this.navSpeedCurve = navSpeedCurve;
        }

        /// <summary>
        /// Leaves the camera where it is, takes t from the nearest spline point and derives index
        /// from that t. With a null pathCreator, the references are stored but t and index are left
        /// unchanged.
        /// </summary>
        public void SetPath(CameraPath cameraPath, PathCreator pathCreator, CameraPathWaypoint[] waypoints)
        {
            this.cameraPath = cameraPath;
            this.pathCreator = pathCreator;
            this.waypoints = waypoints;

            if (pathCreator == null) return;

            // Get the closest spline T to the current position
            t = pathCreator.path.GetClosestTimeOnPath(transform.position);
            GetCurrentWaypoint(t);
        }

        /// <summary>
        /// Snaps to the waypoint's own position rather than its focused position. startingIndex
        /// must be a valid index into waypoints.
        /// </summary>
        public void SetPath(CameraPath cameraPath, PathCreator pathCreator, CameraPathWaypoint[] waypoints, int startingIndex)
        {
            this.cameraPath = cameraPath;
            this.pathCreator = pathCreator;
            this.waypoints = waypoints;

            index = startingIndex;
            var startWaypoint = waypoints[index];

            transform.position = startWaypoint.transform.position;
            t = startWaypoint.splineTime;
        }

        /// <summary>
        /// The current waypoint is the one whose focused position is nearest in x and y; the step
        /// forward is capped at the last waypoint.
        /// </summary>
        public void TravelToNextWaypoint()
        {
            if (cameraTween != null) return;

            var waypoint = GetCurrentWaypoint();
            if (waypoint != null)
                index = System.Array.IndexOf(waypoints, waypoint);

            int oldIndex = index;

            index++;

            // Ceil this off at the last waypoint
            if (index >= waypoints.Length)
                index = waypoints.Length - 1;

            // At t = 1 the camera is already at the path's end, so no move is started.
            if (t < 1)
            {
                // If we've tweened half way, then retain the old index
                if (cameraTween == null && (waypoints[oldIndex].splineTime - t) > tMargin)
                    index = oldIndex;

                t = waypoints[index].splineTime;
                DOTravel(index, travelTime).SetEase(travelEase);
            }
        }

        public void TravelToPreviousWaypoint()
        {
            if (cameraTween != null) return;

            var waypoint = GetCurrentWaypoint();
            if (waypoint != null)
                index = System.Array.IndexOf(waypoints, waypoint);

            int oldIndex = index;

            index--;

            // Ceil this off at the first waypoint
            if (index < 0)
                index = 0;

            if (t > 0)
            {
                // If we've tweened half way, then retain the old index
                if (cameraTween == null && (t - waypoints[oldIndex].splineTime) > tMargin)
                    index = oldIndex;

                t = waypoints[index].splineTime;
                DOTravel(index, travelTime).SetEase(travelEase);
            }
        }

        /// <summary>
        /// Focuses on the waypoint assigned to the body. If no waypoint has that body, it falls
        /// back to the waypoint nearest the camera.
        /// </summary>
        public void EnterFocusedState(PlanetaryBody planetaryBody, bool a)
        {
            AudioManager.Instance.Play(
                AudioClipId.SFX_CelestialBodyZoomIn);

            var body = System.Array.Find(waypoints, w =>
            {
                return w.planetaryBody == planetaryBody;
            });

            if (body != null)
            {
                t = body.splineTime;
                index = System.Array.IndexOf(waypoints, body);
                DOFocus(body.FocusedPosition, focusTime)
                    .SetEase(focusEase);
                focused = true;
            }
            else
            {
                Debug.LogError($"No Planetary Body in data for: {planetaryBody}. Getting the nearest one instead.");
                EnterFocusedState();
            }
        }

        /// <summary>
        /// Chooses the waypoint by distance from the current position, not by body.
        /// </summary>
        private void EnterFocusedState()
        {
            var waypoint = GetCurrentWaypoint();
            t = waypoint.splineTime;
            DOFocus(waypoint.FocusedPosition, focusTime)
                .SetEase(focusEase);
            focused = true;
        }

        /// <summary>
        /// Moves back to the index waypoint's unfocused position using the focus timing and ease.
        /// focused clears at once, but input stays blocked until the tween completes.
        /// </summary>
        public void ExitFocusedState()
        {
            if (!focused) return;

            AudioManager.Instance.Play(
                AudioClipId.SFX_CelestialBodyZoomOut);

            DOTravel(index, focusTime)
                .SetEase(focusEase);
            focused = false;
        }

        /// <summary>
        /// progress is 0 when input is blocked, otherwise the new t. Example: input 1, navSpeed
        /// 0.05, curve value 1 and deltaTime 0.02 raise t by 0.001.
        /// </summary>
        public void ProcessInput(float input, out float progress, bool clamp = true)
        {
            progress = 0;

            if (pathCreator == null || cameraTween != null || focused) return;

            // Limit the input to avoid crazy values
            if (clamp)
                input = Mathf.Clamp(input, -1f, 1f);

            // Calculate the t based on the input device and speed (projected onto the t-route)
            t += input * navSpeed * navSpeedCurve.Evaluate(t) * Time.deltaTime;

            // Clamp the T to the valid path
            t = Mathf.Clamp01(t);
            progress = t;
        }

        /// <summary>
        /// Has to be called every frame by the owner; this class defines no Update of its own.
        /// </summary>
        public void OnUpdate()
        {
            if (pathCreator == null || cameraTween != null || focused) return;

            HandleNavigation();
        }
        #endregion

        #region Implementation
        private void HandleNavigation()
        {
            var targetPos = pathCreator.path.GetPointAtTime(t, EndOfPathInstruction.Stop);
            // With navTravel 10 and deltaTime 0.02, each frame covers 20% of the remaining
            // distance, giving an easing approach that slows near the target.
            transform.position = Vector3.Lerp(transform.position, targetPos, navTravel * Time.deltaTime);
        }

        public CameraPathWaypoint GetCurrentWaypoint()
        {
            if (pathCreator == null)
                return null;

            return GetClosestWaypoint(transform.position);
        }

        /// <summary>
        /// Ignores z so depth does not affect the choice. Ties keep the earlier waypoint because of
        /// the strict comparison, and an empty array returns null.
        /// </summary>
        private CameraPathWaypoint GetClosestWaypoint(Vector3 pos)
        {
            int length = waypoints.Length;
            float closestSqrDistance = 0;
            CameraPathWaypoint best = null;

            for (int i = 0; i < length; i++)
            {
                var w = waypoints[i];
                Vector3 vec = w.FocusedPosition - pos;
                vec.z = 0;
                float mag = vec.sqrMagnitude;

                if (best == null || mag < closestSqrDistance)
                {
                    best = w;
                    closestSqrDistance = mag;
                }
            }

            return best;
        }

        /// <summary>
        /// Walks the array in order and stops once the distance in t stops shrinking, which assumes
        /// splineTime rises along the array. Example: with t = 0.5 and times 0, 0.3, 0.6 and 0.9,
        /// the distances are 0.5, 0.2 and 0.1, then 0.4 stops the loop, so index becomes 2.
        /// </summary>
        private void GetCurrentWaypoint(float t)
        {
            var best = 0;
            var min = -1f;

            var length = waypoints.Length;
            for (int i = 0; i < length; i++)
            {
                var p = waypoints[i];
                var mag = Mathf.Abs(t - p.splineTime);

                if (min >= 0 && mag >= min)
                    break;

                best = i;
                min = mag;
            }

            index = best;
        }

        /// <summary>
        /// Kills any running tween first so only one move drives the transform. The target is the
        /// waypoint's own position, not its focused position.
        /// </summary>
        private Tween DOTravel(int waypoint, float time)
        {
            cameraTween?.Kill();
            var pos = waypoints[waypoint].transform.position;
            cameraTween = transform
                .DOMove(pos, time);
            cameraTween.onComplete += () => cameraTween = null;
            return cameraTween;
        }

        private Tween DOFocus(Vector3 target, float time)
        {
            cameraTween?.Kill();
            cameraTween = transform
                .DOMove(target, time);
            cameraTween.onComplete += () =>
            {
                cameraTween = null;
            };
            return cameraTween;
        }

        /// <summary>
        /// Returns false before any path is set. Both ends of the range are inclusive.
        /// </summary>
        public bool CheckShouldUseDarkUI(float currentPathPosition)
        {
            if (cameraPath == null)
                return false;

            var range = cameraPath.darkUIRange;
            return cameraPath.enableDarkUI &&
                currentPathPosition >= range.min &&
                currentPathPosition <= range.max;
        }
        #endregion
    }
}
