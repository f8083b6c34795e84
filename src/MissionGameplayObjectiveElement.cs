/*
 * Write-only properties pass an objective marker's state to the animator's Main Objective and
 * Complete bools, and its letter to the text setter.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MissionGameplayObjectiveElement : MonoBehaviour {

	#region editor fields

	[SerializeField] private Animator animator;
	
	[SerializeField] private TextSetter letterTextSetter;

	#endregion

	#region properties

	public bool isRequired {
		set { animator.SetBool("Main Objective", value); }
	}

	public bool isComplete {
		set { animator.SetBool("Complete", value); }
	}

	public string letterText {
		set { letterTextSetter.text = value; }
	}

	#endregion
}
