/*
 * List entry for a vehicle design. It carries the Vehicle it stands for and forwards selection to
 * a toggle, the template flag to an animator bool and the name to a text setter.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Valrovel;

public class VehicleDesignListToggle : MonoBehaviour {

	#region editor fields

	[SerializeField] private Toggle toggle;

	[SerializeField] private UIOnClicks uiEvents;
	
	public Animator animator;
	
	[SerializeField] private TextSetter designNameTextSetter;

	#endregion

	#region properties

	public Vehicle vehicle { get; set; }

	public bool isOn { 
		get {
			// Returns false when no toggle is assigned.
			if (toggle) return toggle.isOn;
			return false;
		}
		set {
			if (toggle) toggle.isOn = value;
		}
	}
	public bool interactable {
		get {
			if (toggle) return toggle.interactable;
			return false;
		}
		set {
			if (toggle) toggle.interactable = value;
		}
	}
	public string designName { set { designNameTextSetter.text = value; } }
	public bool isTemplate { 
		// The flag is stored only in the animator.
		get { return animator.GetBool("Template"); }
		set { animator.SetBool("Template", value); }
	}

	#endregion

	#region public methods

	/// <summary>
	/// Clears both events before adding, so repeat calls replace handlers; a null action leaves its
	/// event empty.
	/// </summary>
	public void Setup (string designName, Action onClick = null, Action onDouble = null) {
		this.designName = designName;
		if (uiEvents) {
			uiEvents.onClick.RemoveAllListeners();
			uiEvents.onDouble.RemoveAllListeners();

			if (onClick != null) uiEvents.onClick.AddListener(() => onClick());
			if (onDouble != null) uiEvents.onDouble.AddListener(() => onDouble());
		}
	}

	public void Select () {
		if (toggle) toggle.SelectAndSetOn();
	}

	#endregion
}
