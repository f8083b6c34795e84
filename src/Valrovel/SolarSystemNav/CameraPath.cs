/*
 * Describes one navigable camera route: a spline, its waypoints and the navigation speed settings.
 * Activate hands these to a CameraPathFollower, which either snaps to the starting waypoint or
 * finds its own nearest point on the spline. The path also holds the range of path positions that
 * wants dark UI, which the follower checks through CheckShouldUseDarkUI.
 */
using static Valrovel.Data;
using PathCreation;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.SolarSystemNav
{
    public class CameraPath : MonoBehaviour
    {
        [SerializeField]
        private PathCreator pathCreator;
        [SerializeField]
        private int startingIndex;
        [SerializeField]
        private CameraPathWaypoint[] waypoints;
        [SerializeField]
        private AnimationCurve cameraNavCurve;
        [SerializeField]
        private float cameraNavSpeed = 0.05f;

        [Header("Dark Mode Trigger")]
        [Tooltip("Enable dark UI for subscribed objects within the darkUIRange range.")]
        public bool enableDarkUI;

        public PathRange darkUIRange;

        [System.Serializable]
        public class PathRange
        {
            public float min;
            public float max;
        }

        public IEnumerable<PlanetaryBody> ValidBodies()
        {
            foreach (var waypoint in waypoints)
                yield return waypoint.planetaryBody;
        }

        public void Activate(CameraPathFollower follower, bool snapPosition)
        {
            if (snapPosition)
                follower.SetPath(this, pathCreator, waypoints, startingIndex);
            else
                follower.SetPath(this, pathCreator, waypoints);

            follower.SetNavSpeed(cameraNavSpeed);
            follower.SetNavCurve(cameraNavCurve);
        }

        private void OnValidate()
        {
            // Runs whenever the component is edited in the editor, so both fields are always
            // refilled from children. Waypoint order follows the child hierarchy, and the follower
            // relies on that order.
            pathCreator = GetComponentInChildren<PathCreator>();
            waypoints = GetComponentsInChildren<CameraPathWaypoint>();
        }
    }
}
