/*
 * Wraps a difficulty Toggle whose label comes from a localisation tag, and binds hover, unhover,
 * click and double-click handlers through a UIOnClicks source. Unlike the null-guarded crew
 * wrappers, it uses its toggle and label references directly, so both must be assigned.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;

public class DifficultySelectToggle : MonoBehaviour {
    [SerializeField] private Toggle toggle = null;
    [SerializeField] private UIOnClicks toggleEvents = null;

    [SerializeField] private AutoLocalise difficultyAutoLocalise = null;

    public bool interactable {
        get {
            return toggle.interactable;
        }
        set {
            toggle.interactable = value;
        }
    }

    public bool isOn {
        get {
            return toggle.isOn;
        }
        set {
            toggle.isOn = value;
        }
    }

    /// <summary>
    /// Sets the localisation tag on the label, not the visible text.
    /// </summary>
    public string textTag {
        set {
            difficultyAutoLocalise.tag = value;
        }
    }

    /// <summary>
    /// Listeners are cleared before binding, so a second Setup replaces the handlers rather than
    /// duplicating them.
    /// </summary>
    public void Setup (string tag, Action onClick = null, Action onDouble = null, Action onHover = null, Action onUnhover = null) {
        textTag = tag;
        if (toggleEvents != null) {
            toggleEvents.onHover.RemoveAllListeners ();
            toggleEvents.onUnhover.RemoveAllListeners ();
            toggleEvents.onClick.RemoveAllListeners ();
            toggleEvents.onDouble.RemoveAllListeners ();

            if (onHover != null)
                toggleEvents.onHover.AddListener (() => onHover ());
            if (onUnhover != null)
                toggleEvents.onUnhover.AddListener (() => onUnhover ());
            if (onClick != null)
                toggleEvents.onClick.AddListener (() => onClick ());
            if (onDouble != null)
                toggleEvents.onDouble.AddListener (() => onDouble ());
        }
    }

    /// <summary>
    /// Calls Toggle.Select, which moves UI focus to the toggle without changing isOn.
    /// </summary>
    public void Select () {
        toggle.Select ();
    }
}
