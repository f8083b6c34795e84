/*
 * Base for the resources screen's tab views: Initialise stores the owning screen, Show and Hide
 * toggle the GameObject, and subclasses report whether their content overflows.
 */
using UnityEngine;

namespace Valrovel.View
{
	public abstract class ResourcesScreenView : MonoBehaviour
	{
		protected ResourcesScreen view;

		public abstract bool IsScrollable();
		
		public virtual void Initialise(ResourcesScreen view)
		{
			this.view = view;
		}
		
		public virtual void Show(ResourcesScreen viewElement)
		{
			gameObject.SetActive(true);
		}
		
		public virtual void Hide(ResourcesScreen viewElement)
		{
			gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Returns the box in viewport-local space around four world corners; min and max start at
		/// the float extremes so the first corner replaces them.
		/// </summary>
		protected static Bounds InternalGetBounds(Vector3[] corners, ref Matrix4x4 viewWorldToLocalMatrix)
		{
			var vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			var vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

			for (int j = 0; j < 4; j++)
			{
				var v = viewWorldToLocalMatrix.MultiplyPoint3x4(corners[j]);
				vMin = Vector3.Min(v, vMin);
				vMax = Vector3.Max(v, vMax);
			}

			var bounds = new Bounds(vMin, Vector3.zero);
			bounds.Encapsulate(vMax);
			return bounds;
		}
	}
}
