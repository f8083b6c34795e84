using UnityEngine;

namespace ValraTix
{
	/// <summary>
	/// Removes its object a fixed time after spawning.
	/// </summary>
	public class ForceShieldDestroyBall : MonoBehaviour {

		public float lifetime = 5.0f;

		//Destroy our game object after the set time.
		void Start () {
	        // Scheduled once in Start, so changing lifetime later has no effect.
	        Destroy(gameObject, lifetime);
	    }
	}
}
