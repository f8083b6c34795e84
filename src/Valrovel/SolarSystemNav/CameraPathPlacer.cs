/*
 * Editor tool that places CameraPathWaypoint objects on the anchors of a bezier path. When the
 * path changes and regenerate is set, Generate deletes every child of holder and instantiates one
 * prefab per anchor. RecalculatePositions, run from the context menu, moves the existing children
 * instead. Each waypoint receives the spline time closest to its anchor.
 */
using PathCreation;
using PathCreation.Examples;
using UnityEngine;

namespace Valrovel.SolarSystemNav
{
    public class CameraPathPlacer : PathSceneTool
    {
        [Header("Placer")]
        public CameraPathWaypoint prefab;
        public GameObject holder;
        public bool regenerate;

        // Misc
        void Generate()
        {
            // Skipped in play mode because it destroys and creates scene objects with
            // DestroyImmediate.
            if (Application.isPlaying)
                return;

            if (pathCreator != null && prefab != null && holder != null)
            {
                DestroyObjects();

                var path = pathCreator.bezierPath;
                // Stepping by 3 from 0 visits the anchors, since the bezier path stores two
                // control points between each pair of anchors.
                for (int i = 0; i < path.NumPoints; i += 3)
                {
                    Vector3 point = path.GetPoint(i);

                    var waypoint = Instantiate<CameraPathWaypoint>(prefab, point, Quaternion.identity, holder.transform);
                    var t = pathCreator.path.GetClosestTimeOnPath(point);

                    waypoint.Setup(i, t);
                }
            }
        }

        [ContextMenu("Recalculate Positions")]
        void RecalculatePositions()
        {
            if (pathCreator != null && prefab != null && holder != null)
            {
                var path = pathCreator.bezierPath;
                int count = 0;
                for (int i = 0; i < path.NumPoints; i += 3)
                {
                    Vector3 point = path.GetPoint(i);

                    // Assumes holder has one child per anchor in the same order, so the count-th
                    // child is matched to the anchor at point i.
                    var waypoint = holder.transform.GetChild(count).GetComponent<CameraPathWaypoint>();
                    waypoint.transform.position = point;
                    var t = pathCreator.path.GetClosestTimeOnPath(point);

                    waypoint.Setup(i, t);
                    count++;
                }
            }
        }

        void DestroyObjects()
        {
            // Runs backwards so that removing a child does not shift the indices of children not
            // yet visited.
            for (int i = holder.transform.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(holder.transform.GetChild(i).gameObject);
            }
        }

        protected override void PathUpdated()
        {
            if (pathCreator != null)
            {
                if(regenerate)
                    Generate();
            }
        }
    }
}
