/*
 * Wraps a Button with a text label and a UIOnClicks source, so a caller can set the label and bind
 * hover, unhover, click and double-click handlers in one Setup call.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;

public class CrewTrainingButton : MonoBehaviour {
    [SerializeField] private Button button = null;
    [SerializeField] private UIOnClicks clicks = null;

    [SerializeField] private Animator _animator = null;

    [SerializeField] private TextSetter textSetter = null;

    /// <summary>
    /// Without a Button assigned, interactable reads false and writes are ignored.
    /// </summary>
    public bool interactable {
        get {
            if (button == null) return false;
            return button.interactable;
        }
        set {
            if (button != null)
                button.interactable = value;
        }
    }

    public Animator animator {
        get {
            return _animator;
        }
    }

    public string text {
        set {
            textSetter.text = value;
        }
    }

    /// <summary>
    /// All four events are cleared first, so calling Setup again swaps the handlers instead of
    /// adding to them; an action left null leaves its event without a runtime listener. The label
    /// write has no null check, so textSetter must be assigned.
    /// </summary>
    public void Setup (string text, Action onClick = null, Action onDouble = null, Action onHover = null, Action onUnhover = null) {
        this.text = text;
        if (clicks != null) {
            clicks.onHover.RemoveAllListeners ();
            clicks.onUnhover.RemoveAllListeners ();
            clicks.onClick.RemoveAllListeners ();
            clicks.onDouble.RemoveAllListeners ();

            if (onHover != null)
                clicks.onHover.AddListener (() => onHover ());
            if (onUnhover != null)
                clicks.onUnhover.AddListener (() => onUnhover ());
            if (onClick != null)
                clicks.onClick.AddListener (() => onClick ());
            if (onDouble != null)
                clicks.onDouble.AddListener (() => onDouble ());
        }
    }

    public void Select () {
        if (button != null)
            button.Select ();
    }
}
