/*
 * Passes a location marker's state to its animator through two write-only bools.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MissionGameplaySituationElement : MonoBehaviour {

	#region editor fields

	[SerializeField] private Animator animator;

	#endregion

	#region properties

	public bool isCurrentLocation {
		set { animator.SetBool("Is Current Location", value); }
	}

	/// <summary> Anims get negated </summary>
	public bool enabled {
		// Hides Behaviour.enabled and inverts the value: true sets Disabled false, without turning
		// the component on or off.
		set { animator.SetBool("Disabled", !value); }
	}

	#endregion
}
