/*
 * One slot in a vehicle part list. It forwards interactivity, hover and selection to its toggle,
 * shows the part name, level and module sprite, and marks new parts through an animator bool.
 * Setup sets the label and replaces the hover, click, double-click and more-info handlers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class VehiclePartToggle : MonoBehaviour {

	#region editor fields

	public Toggle toggle;

	[SerializeField] private UIOnClicks clicks;

	[SerializeField] private TextSetter partNameTextSetter;
	[SerializeField] private TextSetter levelTextSetter;
	[SerializeField] private Image vehicleModuleImage;
	[SerializeField] private Animator animator;

	[SerializeField] private Button moreInfoButton;

	/// <summary> The element to disable when the part is empty </summary>
	[SerializeField] private GameObject moreInfoButtonDisableObject;

	#endregion

	#region properties

	public bool interactable {
		// False when no toggle is assigned.
		get { return toggle && toggle.interactable; }
		set {
			if (toggle) toggle.interactable = value;
		}
	}

	/// <summary>
	/// Hides Object.name, so assigning through this type, as Setup does, sets the label instead of
	/// renaming the GameObject.
	/// </summary>
	public new string name {
		set {
			if (partNameTextSetter) partNameTextSetter.text = value;
		}
	}

	public string level {
		set {
			if (levelTextSetter) levelTextSetter.text = value;
		}
	}

	public Sprite sprite {
		set {
			vehicleModuleImage.sprite = value;
		}
	}

	public bool isNew {
		set {
			animator.SetBool("New", value);
		}
	}

	public bool isEmpty {
		set {
			// Empty hides the more-info element, the level and the image; non-empty shows them.
			if (moreInfoButtonDisableObject) moreInfoButtonDisableObject.gameObject.SetActive(!value);
			if (levelTextSetter) levelTextSetter.gameObject.SetActive(!value);
			if (vehicleModuleImage) vehicleModuleImage.gameObject.SetActive(!value);
			// Emptying also clears New; marking the slot non-empty leaves New as it was.
			if (value) isNew = false;
		}
	}

	#endregion

	#region public methods

	public void Setup (string name, Action onClick = null, Action onDouble = null,
			Action onHover = null, Action onUnhover = null, Action onClickMoreInfo = null) {
		this.name = name;
		if (clicks) {
			clicks.onHover.RemoveAllListeners();
			clicks.onUnhover.RemoveAllListeners();
			clicks.onClick.RemoveAllListeners();
			clicks.onDouble.RemoveAllListeners();

			if (onHover != null) clicks.onHover.AddListener(() => onHover());
			if (onUnhover != null) clicks.onUnhover.AddListener(() => onUnhover());
			if (onClick != null) clicks.onClick.AddListener(() => onClick());
			if (onDouble != null) clicks.onDouble.AddListener(() => onDouble());
		}

		moreInfoButton.onClick.RemoveAllListeners();
		// The more-info button is cleared on each call, so omitting onClickMoreInfo leaves it with
		// no handler.
		if (onClickMoreInfo != null) moreInfoButton.onClick.AddListener(() => onClickMoreInfo());
	}

	public void Select () {
		if (toggle) toggle.SelectAndSetOn();
	}
	public void SetHovered (bool hovered) {
		// Hover changes are ignored without a toggle.
		if (!toggle) return;
		if (hovered) toggle.ManualHover();
		else toggle.ManualUnhover();
	}

	#endregion
}
