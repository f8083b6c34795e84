/*
 * Serves as a general list entry built around either a Toggle or a Button, with an optional label,
 * progress slider, background image and Animator. Each member that touches the control checks the
 * Toggle first and uses the Button only when no Toggle is assigned, so an entry with both behaves
 * as a toggle.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;

public class GenericListToggle : MonoBehaviour {
    [SerializeField] private Toggle toggle = null;
    [SerializeField] private Button button = null;
    [SerializeField] private UIOnClicks clicks = null;
    [SerializeField] private TextSetter text = null;

    [SerializeField] private Slider progressSlider = null;

    public Image backgroundImage;
    public Animator animator = null;

    /// <summary>
    /// With neither control assigned, the getter gives false and the setter does nothing.
    /// </summary>
    public bool interactable {
        get {
            if (toggle != null) return toggle.interactable;
            if (button != null) return button.interactable;
            return false;
        }
        set {
            if (toggle != null)
                toggle.interactable = value;
            else if (button != null)
                button.interactable = value;
        }
    }

    public float progress {
        set {
            if (progressSlider != null)
                progressSlider.value = value;
        }
    }

    public Color color {
        get {
            if (backgroundImage == null) return Color.clear;
            return backgroundImage.color;
        }
        set {
            if (backgroundImage != null)
                backgroundImage.color = value;
        }
    }

    /// <summary>
    /// This label write is null-guarded, but Setup writes the same label without a check, so Setup
    /// needs the text reference assigned.
    /// </summary>
    public string text_ {
        set {
            if (text != null)
                text.text = value;
        }
    }

    public Sprite backgroundSprite {
        set {
            backgroundImage.sprite = value;
        }
    }

    /// <summary>
    /// Handlers are cleared before they are bound, so repeated Setup calls on a reused entry
    /// replace them; a null action leaves its event without runtime listeners.
    /// </summary>
    public void Setup (string text, Action onClick = null, Action onDouble = null, Action onHover = null, Action onUnhover = null) {
        this.text.text = text;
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
        if (toggle != null)
            toggle.SelectAndSetOn ();
        else if (button != null)
            button.Select ();
    }

    /// <summary>
    /// Forwards hover state by hand through ManualHover or ManualUnhover on whichever control is
    /// present, checking the Toggle first.
    /// </summary>
    public void SetHovered (bool hovered) {
        if (hovered) {
            if (toggle != null) toggle.ManualHover ();
            else if (button != null) button.ManualHover ();
        } else {
            if (toggle != null) toggle.ManualUnhover ();
            else if (button != null) button.ManualUnhover ();
        }
    }
}
