/*
 * Marks a stop on the camera path: the body it shows, its position on the spline, and the offset
 * that gives the camera's focused position.
 */
using static Valrovel.Data;
using UnityEngine;

namespace Valrovel.SolarSystemNav
{
    public class CameraPathWaypoint : MonoBehaviour
    {
        public PlanetaryBody planetaryBody;
        public float splineTime;
        public Vector3 focusOffset;

        [HideInInspector] public int pointIndex;

        public Vector3 FocusedPosition
        {
            get
            {
                return transform.position + focusOffset;
            }
        }

        public void Setup(int pointIndex, float t)
        {
            splineTime = t;
        }
    }
}
