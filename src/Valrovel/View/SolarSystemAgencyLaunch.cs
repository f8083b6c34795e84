/*
 * Places an agency's launch marker on a sphere around the parent planetary body view and exposes
 * its position, angles and colour. In the editor, OnValidate wraps both angles by one 360-degree
 * step. It then converts them to spherical coordinates of the given radius around the body and
 * turns the marker to face away from the body. Gizmos draw it as a coloured sphere.
 * SolarSystemLineData indexes these markers by agency type.
 */
using UnityEngine;

namespace Valrovel.View
{
    public class SolarSystemAgencyLaunch : MonoBehaviour
    {
        [SerializeField] private Agency.Type agency;
        [SerializeField] private float radius;
        [SerializeField] private Vector2 angle;
        [SerializeField] private Color color;
        [SerializeField, HideInInspector] private SolarSystemPlanetaryBodyView earthBodyView = null;

        public Agency.Type AgencyType => agency;

        public Vector3 Position => transform.position;

        public Quaternion Rotation => transform.rotation;

        public float Radius => radius;

        public Vector2 Angle => angle;

        public Color Colour => color;

        private void OnValidate()
        {
            if (earthBodyView == null)
            {
                earthBodyView = GetComponentInParent<SolarSystemPlanetaryBodyView>();
            }
            #region Math
            // health check on angle values
            if (angle.x >= 360f)
            {
                angle.x -= 360f;
            }
            else if (angle.x < 0f)
            {
                angle.x += 360f;
            }
            if (angle.y >= 360f)
            {
                angle.y -= 360f;
            }
            else if (angle.y < 0f)
            {
                angle.y += 360f;
            }
            // angle.x is the azimuth in the XZ plane and angle.y is measured from +Y. Example:
            // radius 5 with angles (0, 90) gives body + (5, 0, 0).
            var x = earthBodyView.transform.position.x + (radius * Mathf.Cos(angle.x * Mathf.Deg2Rad) * Mathf.Sin(angle.y * Mathf.Deg2Rad));
            var z = earthBodyView.transform.position.z + (radius * Mathf.Sin(angle.x * Mathf.Deg2Rad) * Mathf.Sin(angle.y * Mathf.Deg2Rad));
            var y = earthBodyView.transform.position.y + (radius * Mathf.Cos(angle.y * Mathf.Deg2Rad));
            #endregion
            transform.position = new Vector3(x, y, z);
            // The forward direction points outward from the body centre along the radius.
            transform.rotation = Quaternion.LookRotation(transform.position - earthBodyView.transform.position);
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = color;
            Gizmos.DrawSphere(transform.position, 1f);
            Gizmos.DrawWireSphere(transform.position, 1f);
        }
    }
}
