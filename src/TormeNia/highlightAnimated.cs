using UnityEngine;

namespace TormeNia
{
	/// <summary>
	/// Toggles the shader's highlight flag on mouse hover. OnMouse events need a collider on the
	/// object.
	/// </summary>
	public class highlightAnimated : MonoBehaviour {
		private Material mat;

		/// <summary>
		/// Reading .material gives this renderer its own copy, so only this object is highlighted.
		/// </summary>
		void Start () {
			//getting our material
			mat = GetComponent<Renderer>().material;
		}

		//When the mouse pointer enters our mesh we want to highlight it.
		void OnMouseEnter () {
			switchhighlighted(true);
		}
		
		//When the mouse pointer exits we want to remove the highlighting.
		void OnMouseExit () {
			switchhighlighted(false);
		}

		//Flick the switch.
		void switchhighlighted(bool highlighted) {
			mat.SetFloat("_Highlighted", (highlighted?1:0));		
		}
	}
}
