/*
 * Puts one interface over a navigable UI element that may have a button, a toggle or both, plus an
 * animator, an icon, a localised label and click events. Properties and methods forward to
 * whichever of these are assigned, and they drive the element's looks through animator bools and
 * triggers. Select waits until the animator is initialised, and Setup swaps the click-event
 * handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MissionGameplayNavigatableElement : MonoBehaviour {

	#region editor fields

	[SerializeField] private Animator animator;

	[SerializeField] private UIOnClicks uiEvents;

	[SerializeField] private Button button;
	[SerializeField] private Toggle toggle;

	/// <summary>
	/// This serialized field, not the component's own GameObject, is what activeSelf,
	/// activeInHierarchy, SetActive, Show, Hide and Highlight use.
	/// </summary>
	[SerializeField] private GameObject gameObject;

	[SerializeField] private Image iconImage;
	[SerializeField] private AutoLocalise autoLocalise;
	[SerializeField] private TextSetter textSetter;

	#endregion

	#region properties

	public bool isAnimatorInitialised {
		get {
			// With no animator there is nothing to wait for, so SelectCo proceeds at once.
			if (!animator) return true;
			return animator.isInitialized;
		}
	}

	public bool isContinuous {
		set {
			if (animator) animator.SetBool("Continuous", value);
		}
	}
	public bool isContinuousOn {
		set {
			if (animator) animator.SetBool("Continuous Action On", value);
		}
	}

	public Sprite icon {
		set {
			if (iconImage) {
				// A null sprite hides the image rather than showing it empty.
				iconImage.enabled = value != null;
				iconImage.sprite = value;
			}
		}
	}

	public string textTag {
		set {
			if (autoLocalise) autoLocalise.tag = value;
		}
	}
	public string text {
		set {
			if (textSetter) textSetter.text = value;
		}
	}

	public int astronautEnergy {
		set {
			text = value.ToString();
			animator.SetInteger("Energy", value);
		}
	}

	public bool interactable {
		get {
			if (button) return button.interactable;
			if (toggle) return toggle.interactable;
			// Gives false with neither assigned; with both, the button's value wins.
			return false;
		}
		set {
			if (button) button.interactable = value;
			if (toggle) toggle.interactable = value;
			// Only disabling fires the Disabled trigger; enabling sets no trigger.
			if (animator && !value) animator.SetTrigger("Disabled");
		}
	}

	public bool isOn {
		get {
			if (toggle)
				return toggle.isOn;
			return false;
		}
		set {
			if (toggle) toggle.isOn = value;

			// Normal fires on every assignment, even when the value is unchanged.
			if (animator)
				animator.SetTrigger("Normal");
		}
	}

	public bool activeSelf {
		get {
			return gameObject.activeSelf;
		}
	}
	public bool activeInHierarchy {
		get {
			return gameObject.activeInHierarchy;
		}
	}

	#endregion

	#region public methods

	public void Show () {
		if (activeInHierarchy && animator) animator.SetTrigger("Show");
	}
	public void Hide () {
		if (activeInHierarchy && animator) animator.SetTrigger("Hide");
	}
	public void Highlight (){
		if (activeInHierarchy && animator) animator.SetTrigger("Highlight");
	}
	public void SetVariables (params object [] mappings) {
		if (autoLocalise && autoLocalise.variables) autoLocalise.variables.Set(mappings);
	}

	public void SetActive (bool active) {
		gameObject.SetActive(active);
	}

	/// <summary>
	/// Clears all four events first, so repeated calls replace handlers rather than stacking them;
	/// an omitted action leaves its event empty.
	/// </summary>
	public void Setup (Action onClick = null, Action onDouble = null, Action onHover = null, Action onUnhover = null) {
		if (uiEvents) {
			uiEvents.onHover.RemoveAllListeners();
			uiEvents.onUnhover.RemoveAllListeners();
			uiEvents.onClick.RemoveAllListeners();
			uiEvents.onDouble.RemoveAllListeners();

			if (onHover != null) uiEvents.onHover.AddListener(() => onHover());
			if (onUnhover != null) uiEvents.onUnhover.AddListener(() => onUnhover());
			if (onClick != null) uiEvents.onClick.AddListener(() => onClick());
			if (onDouble != null) uiEvents.onDouble.AddListener(() => onDouble());
		}
	}
	public void Select () {
		// The wait runs on CoroutineSingleton.instance, not on this component.
		CoroutineSingleton.instance.StartCoroutine(SelectCo());
	}
	IEnumerator SelectCo() {
		while (!isAnimatorInitialised) yield return null;
		if (button) button.Select();
		if (toggle) toggle.Select();
	}

	public void SetHovered (bool hovered) {
		if (hovered) {
			if (button) button.ManualHover();
			if (toggle) toggle.ManualHover();
		} else {
			if (button) button.ManualUnhover();
			if (toggle) toggle.ManualUnhover();
		}
	}

	#endregion
}
