/*
 * List entry for a vehicle in the inventory. It holds the Vehicle it shows and forwards selection
 * to a toggle, labels and a mission colour marker to child components, and the mission, refit and
 * construction flags to animator bools. Remaining refit and construction times are turn counts,
 * turned into text by Data.instance.FormatTurnDuration.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Valrovel;

public class VehicleInventoryListToggle : MonoBehaviour {

	#region editor fields
	
	[SerializeField] private Toggle toggle;

	[SerializeField] private UIOnClicks uiEvents;

	[SerializeField] private Animator animator;

	[SerializeField] private TextSetter vehicleNameTextSetter;
	[SerializeField] private AutoLocalise missionNameAutoLocalise;
	[SerializeField] private Image missionMarkerImage;
	[SerializeField] private TextSetter remainingRefitTimeTextSetter;
	[SerializeField] private TextSetter remainingConstructionTimeTextSetter;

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
	
	public string vehicleName { set { vehicleNameTextSetter.text = value; } }
	/// <summary>
	/// Sets the localiser's tag, not the text itself.
	/// </summary>
	public string missionNameTag { set { missionNameAutoLocalise.tag = value; } }
	public Color missionColour { set { missionMarkerImage.color = value; } }

	public int remainingRefitTime { set { remainingRefitTimeTextSetter.text = Data.instance.FormatTurnDuration(value, true); } }
	public int remainingConstructionTime { set { remainingConstructionTimeTextSetter.text = Data.instance.FormatTurnDuration(value, true); } }

	/// <summary>
	/// These three flags live only in the animator; the getters read its current bool values.
	/// </summary>
	public bool isAssignedToMission { 
		get { return animator.GetBool("Mission Assigned"); }
		set { animator.SetBool("Mission Assigned", value); }
	}
	public bool isUnderRefit { 
		get { return animator.GetBool("Refit"); }
		set { animator.SetBool("Refit", value); }
	}
	public bool isUnderConstruction { 
		get { return animator.GetBool("Under Construction"); }
		set { animator.SetBool("Under Construction", value); }
	}

	#endregion

	#region public methods

	/// <summary>
	/// Clears both events before adding, so repeat calls replace handlers; an omitted action leaves
	/// its event empty.
	/// </summary>
	public void Setup (string vehicleName, Action onClick = null, Action onDouble = null) {
		this.vehicleName = vehicleName;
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
