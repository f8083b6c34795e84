/*
 * Computes and caches a world-space box around a selectable solar-system object from its assigned
 * mesh renderers, and uses it for the object's position, height, ray picking and highlighter
 * sizing. Initialise stores the controller that simulation and agency read from, then builds the
 * box and sizes the highlighter from it. The box is only rebuilt by RefreshBounds or
 * GetBounds(true), so position, height and ray tests read the last computed box. Subclasses
 * replace the renderer set through SetRenderers and override the empty navigation hooks.
 */
using UnityEngine;

namespace Valrovel.View
{
	public class SolarSystemSelectableView : MonoBehaviour
	{
		[SerializeField, Tooltip("These are the renderers that are used for camera framing when zoomed in on this object.")]
		private Renderer[] renderers;
		[SerializeField]
		private bool drawBounds;

		public Highlighter highlighter;
		public Anchors anchors;

		/// <summary>
		/// Cached box; the default value (zero size at the origin) marks "nothing encapsulated
		/// yet".
		/// </summary>
		protected Bounds bounds;

		protected Controller astroController;
		protected bool isInitialised;

        #region Public Methods

        /// <summary>
        /// Destroys the whole GameObject of each previous renderer, not just the component. It does
        /// not rebuild the box, so callers call RefreshBounds afterwards.
        /// </summary>
        public void SetRenderers(Renderer[] renderers)
        {
            // clean up old ones
            foreach (Renderer r in this.renderers)
            {
                Destroy(r.gameObject);
            }

            this.renderers = renderers;
        }

        #endregion Public Methods

        #region Properties

        public SolarSystemScene scene => SolarSystemScene.instance;
		/// <summary>
		/// Reads through astroController, so it is usable only after Initialise has stored one.
		/// </summary>
		public Simulation simulation => astroController.activeClient.simulation;
		public Agency agency => astroController.activeClient.agency;

		public virtual bool isActive
		{
			get => gameObject.activeSelf;
			set => gameObject.SetActive(value);
		}

		public Vector3 position
		{
			get
			{
				AssertBounds();
				return bounds.center;
			}
		}

		public float height
		{
			get
			{
				AssertBounds();
				// Equals the box's size on the y axis.
				return Mathf.Abs(bounds.max.y- bounds.min.y);
			}
		}

		public bool isHidden { get; private set; }

		#endregion Properties

		#region Methods

		/// <summary>
		/// The order matters: the box is built before the highlighter, because the highlighter's
		/// collider radius and scale are taken from it.
		/// </summary>
		public virtual void Initialise(Controller astroController)
		{
			this.astroController = astroController;
			isInitialised = true;

			GetBounds(refresh: true);

			highlighter.InitializeHighlighter();
			highlighter.SetColliderRadiusBySelectableBounds(bounds);
			highlighter.SetScaleBySelectableBounds(bounds);
		}

		/// <summary>
		/// Recomputes the bounds
		/// </summary>
		public virtual void RefreshBounds()
		{
			// Resets to the empty sentinel, so renderers removed since the last refresh no longer
			// contribute. With no qualifying renderer the box stays zero-sized at the origin.
			bounds = new Bounds();

            MapToRenderers(r =>
            {
                if ((r is MeshRenderer) || (r is SkinnedMeshRenderer))
                {
                    EncapsulateBounds(r.bounds);
                }
            });
		}

		protected void EncapsulateBounds(Bounds bounds)
		{
			// The first box replaces the sentinel instead of being merged with it, because merging
			// would stretch the box to the origin. For example, a box from (9,-1,-1) to (11,1,1)
			// merged with the default would span (0,-1,-1) to (11,1,1), with its centre at
			// (5.5,0,0) instead of (10,0,0).
			if(this.bounds == new Bounds())
			{
				this.bounds = bounds;
			}
			else
			{
				this.bounds.Encapsulate(bounds);
			}
		}

		public Bounds GetBounds(bool refresh = false)
		{
			if (refresh) RefreshBounds();
			return bounds;
		}

		public void SetHighlighterActive(bool active)
		{
			// Inactive or hidden objects ignore the request, and a request for the current state
			// is skipped.
			if (!isActive || isHidden) return;
			if (highlighter.IsActive() == active) return;
			highlighter.SetActive(active);
		}

		public bool DoesIntersectRay(Ray ray, bool useHighlighter = false)
		{
			if (!isActive || isHidden) return false;
			if (useHighlighter)
			{
				// Bounding box from actual colliders
				// We should use this when need act like actual object.
				return highlighter.GetComponent<Collider>().bounds.IntersectRay(ray);
			}

			// Bounding box from meshes in renderers
			// RefreshBounds() need to be called before this
			AssertBounds();
			return bounds.IntersectRay(ray);
		}

		private void AssertBounds()
		{
		}

		#region RendererQueries

		private void MapToRenderers(System.Action<Renderer> mapping)
		{
			// A null array is treated as having no renderers.
			if (renderers == null) return;

			for (int i = 0; i < renderers.Length; i++)
			{
				Renderer r = renderers[i];
				// Unity's null check also catches renderers that have been destroyed.
				if (r == null) continue;

				mapping(r);
			}
		}
		#endregion RendererQueries

		#region Control
		/// <summary>
		/// Default input hooks do nothing; subclasses override the ones they handle.
		/// </summary>
		public virtual void NavigateUp() {}
		public virtual void NavigateDown() {}
		public virtual void NavigateLeft() {}
		public virtual void NavigateRight() {}
		public virtual void Confirm() {}
		public virtual void Cancel() {}
		#endregion

		#endregion Methods

		#region Sub-Types

		[System.Serializable]
		public struct Anchors
		{
            public Transform nameTag;
            public Transform activity;
            public Transform missionMarker;
		}

		#endregion

		#region MonoBehaviour Implementation

		protected virtual void Update()
		{
            if (drawBounds)
            {
                DrawBounds(bounds, Color.blue);
            }
        }

		private void DrawBounds(Bounds bounds, Color colour)
		{
			Vector3 center = bounds.center;
            Vector3 extents = bounds.extents;

            // Points p0 to p3 are the corners of the face at minimum z, and p4 to p7 those of the
            // face at maximum z. The three groups of DrawLine calls below draw the two faces and
            // then the four edges joining them.
            Vector3 p0 = new Vector3(center.x - extents.x, center.y + extents.y, center.z - extents.z);
            Vector3 p1 = new Vector3(center.x + extents.x, center.y + extents.y, center.z - extents.z);
            Vector3 p2 = new Vector3(center.x - extents.x, center.y - extents.y, center.z - extents.z);
            Vector3 p3 = new Vector3(center.x + extents.x, center.y - extents.y, center.z - extents.z);

            Vector3 p4 = new Vector3(center.x - extents.x, center.y + extents.y, center.z + extents.z);
            Vector3 p5 = new Vector3(center.x + extents.x, center.y + extents.y, center.z + extents.z);
            Vector3 p6 = new Vector3(center.x - extents.x, center.y - extents.y, center.z + extents.z);
            Vector3 p7 = new Vector3(center.x + extents.x, center.y - extents.y, center.z + extents.z);

            Debug.DrawLine(p0, p1, colour);
            Debug.DrawLine(p1, p3, colour);
            Debug.DrawLine(p3, p2, colour);
            Debug.DrawLine(p2, p0, colour);

            Debug.DrawLine(p4, p5, colour);
            Debug.DrawLine(p5, p7, colour);
            Debug.DrawLine(p7, p6, colour);
            Debug.DrawLine(p6, p4, colour);

            Debug.DrawLine(p0, p4, colour);
            Debug.DrawLine(p1, p5, colour);
            Debug.DrawLine(p3, p7, colour);
            Debug.DrawLine(p2, p6, colour);
        }

        #endregion
    }
}
