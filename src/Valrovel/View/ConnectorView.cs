/*
 * Scales the top and bottom nodes so each connector end matches a given size relative to the
 * module's radius, keeping y at 1. For example, size 2 with radius 4 scales x and z to 0.5.
 */
using UnityEngine;

namespace Valrovel.View {
	public class ConnectorView : MonoBehaviour {

		public ModuleView module;

		[Header("Scale Nodes")]
		[SerializeField]
		private Transform topScale;
		[SerializeField]
		private Transform botScale;
		public float topSize {
			set {
				value /= module.top.radius;
				topScale.localScale = new Vector3(value, 1, value);
			}
		}
		public float bottomSize {
			set {
				value /= module.bottom.radius;
				botScale.localScale = new Vector3(value, 1, value);
			}
		}
	}
}
