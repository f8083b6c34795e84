/*
 * Selectable view for a planetary base that draws a locator line to its highlight. On Initialise,
 * it creates a child GameObject with a two-point Vectrosity line, computed once from the locator
 * sphere and the highlight circle, and draws it in the inactive colour. SetLineActive switches the
 * line between the shared active and inactive colours. SetAgencyPlanetaryBase stores the
 * installation this view represents.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

namespace Valrovel.View
{
    public class SolarSystemAgencyPlanetaryBaseView : SolarSystemSelectableView
    {
        [Space]
        [SerializeField] private SphereCollider locatorCollider = default;

        private VectorLine line;

        private SolarSystemLineData lineData => MonoBehaviourSingleton<SolarSystemLineData>.instance;

        public Vector3 locatorCenter => locatorCollider.transform.TransformPoint(locatorCollider.center);

        /// <summary>
        /// World-space radius: the collider radius multiplied by the largest lossy-scale axis.
        /// </summary>
        public float locatorRadius => Mathf.Max(locatorCollider.transform.lossyScale.x, locatorCollider.transform.lossyScale.y, locatorCollider.transform.lossyScale.z) * locatorCollider.radius;

        // model
        public Installation planetaryBase { get; private set; }

        public override void Initialise(Controller astroController)
        {
            base.Initialise(astroController);

            CreateLocatorLine();
        }

        private void CreateLocatorLine()
        {
            // create line object
            var lineObject = new GameObject($"Line");
            lineObject.AddComponent<MeshRenderer>();
            lineObject.transform.SetParent(transform, false);

            // create vector line and render
            var direction = (position - locatorCenter).normalized;
            // this gets the point on the circumference
            var point0 = locatorCenter + (locatorRadius * direction);
            // this gets the point on the circumference of the highlight
            var point1 = highlighter.center - (highlighter.radius * direction);
            // Converted into the line object's local space, which is parented under this view.
            var linePoints = new List<Vector3>()
            {
                lineObject.transform.InverseTransformPoint(point0),
                lineObject.transform.InverseTransformPoint(point1),
            };
            line = new VectorLine(lineObject.name, linePoints, lineData.planetaryBaseLines.texture, lineData.planetaryBaseLines.width);
            line.material = lineData.planetaryBaseLines.material;
            line.SetColor(lineData.inactiveColour);
            VectorManager.ObjectSetup(lineObject, line);
        }

        public void SetAgencyPlanetaryBase(Agency agency, Installation planetaryBase)
        {
            this.planetaryBase = planetaryBase;
        }

        public void SetLineActive(bool active)
        {
            // can happen due to unity editor failover
            if (line == null)
            {
                return;
            }

            line.SetColor(active ? lineData.activeColour : lineData.inactiveColour);
        }
    }
}
