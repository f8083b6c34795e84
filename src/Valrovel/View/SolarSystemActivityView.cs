/*
 * Draws a selectable activity marker in the solar system view, with a two-point Vectrosity line.
 * The line runs from the surface of a locator sphere to the edge of the highlight circle.
 * Initialise records the button's vertical offset, refreshes bounds and builds the line, then
 * turns zoom off and marks the view inactive. CreateLine has to run before isActive is assigned,
 * because the setter recolours the line. Active state drives the animator's "Show" flag and
 * switches the line between the shared active and inactive colours.
 */
using UnityEngine;
using Vectrosity;

namespace Valrovel.View
{
    public class SolarSystemActivityView : SolarSystemSelectableView
    {
        [Space]
        [SerializeField] private Animator animator = default;
        [SerializeField] private Transform buttonTransform = default;
        [SerializeField] private SphereCollider locatorCollider = default;
        [SerializeField] private Transform modelRoot = default;

        private bool _isActive;
        private VectorLine line;
        private GameObject lineObject;
        private float buttonOriginalLocalYDistance;

        /// <summary>
        /// Shared styles and colours, read from the scene singleton.
        /// </summary>
        private SolarSystemLineData lineData => MonoBehaviourSingleton<SolarSystemLineData>.instance;

        public override bool isActive
        {
            get => _isActive;
            set
            {
                // Runs on every assignment, even when the value is unchanged.
                animator.SetBool("Show", value);
                SetLineActive(value);
                _isActive = value;
            }
        }

        private Vector3 locatorCenter => locatorCollider.transform.TransformPoint(locatorCollider.center);

        /// <summary>
        /// The collider radius is scaled by the largest lossy-scale axis. Example: scale (1, 2, 1)
        /// with radius 0.5 gives 1.
        /// </summary>
        private float locatorRadius => Mathf.Max(locatorCollider.transform.lossyScale.x, locatorCollider.transform.lossyScale.y, locatorCollider.transform.lossyScale.z) * locatorCollider.radius;

        public override void Initialise(Controller astroController)
        {
            base.Initialise(astroController);

            // Stored as an absolute value so SetAboveCenterLine can pick the sign later.
            buttonOriginalLocalYDistance = Mathf.Abs(buttonTransform.localPosition.y);

            RefreshBounds();
            CreateLine();
            SetZoomStateActive(false);
            isActive = false;
        }

        private void CreateLine()
        {
            // create line object
            lineObject = new GameObject($"Activity_Line");
            lineObject.AddComponent<MeshRenderer>();
            lineObject.transform.SetParent(transform, false);

            // create vector line and render
            line = new VectorLine(lineObject.name, GetLinePoints(), lineData.planetaryBaseLines.texture, lineData.planetaryBaseLines.width);
            line.material = lineData.planetaryBaseLines.material;
            line.SetColor(lineData.inactiveColour);
            VectorManager.ObjectSetup(lineObject, line);
        }

        public void RefreshLine()
        {
            line.points3 = GetLinePoints();
        }

        private System.Collections.Generic.List<Vector3> GetLinePoints()
        {
            // The unit direction from the locator centre toward the view's position; both line
            // endpoints are placed along it.
            var direction = (position - locatorCenter).normalized;
            // this gets the point on the circumference
            var point0 = locatorCenter + (locatorRadius * direction);
            // this gets the point on the circumference of the highlight
            var point1 = highlighter.center - (highlighter.radius * direction);

            // Points are stored in the line object's local space because the line object is
            // parented under this view.
            return new System.Collections.Generic.List<Vector3>()
                {
                    lineObject.transform.InverseTransformPoint(point0),
                    lineObject.transform.InverseTransformPoint(point1),
                };
        }

        private void SetLineActive(bool active)
        {
            line.SetColor(active ? lineData.activeColour : lineData.inactiveColour);
        }

        public void SetZoomStateActive(bool active)
        {
            animator.SetBool("Zoomed In", active);
        }

        public void SetAboveCenterLine(bool above)
        {
            var position = Vector3.zero;
            // Example: an original y of -0.4 gives 0.4 when above and -0.4 when below; x and z are
            // reset to 0.
            position.y = above ? buttonOriginalLocalYDistance : -buttonOriginalLocalYDistance;
            buttonTransform.localPosition = position;
            // Only the bounds are refreshed; the line points are recomputed separately, by
            // RefreshLine.
            RefreshBounds();
        }
    }
}
