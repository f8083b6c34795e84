/*
 * Represents one astronaut slot in a mission crew list: a Button with an extra clear button, a
 * portrait, a name, three skill numbers, and Animator flags for whether the slot is filled and
 * whether it must be filled. Callers set the display through properties and bind hover, unhover,
 * click and double-click handlers through Setup, which takes no label.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;

public class MissionCrewListButton : MonoBehaviour {
    [SerializeField] private Button button = null;
    [SerializeField] private UIOnClicks uiEvents = null;

    public Button clearButton = null;

    public Animator animator = null;

    // Portrait Image
    [Space]
    [SerializeField] private Image portraitImage = null;

    // Text
    [Header ("Text")]
    [SerializeField] private TextSetter nameTextSetter = null;
    [SerializeField] private TextSetter pilotSkillTextSetter = null;
    [SerializeField] private TextSetter mechanicSkillTextSetter = null;
    [SerializeField] private TextSetter missionSkillTextSetter = null;

    public string astronautName {
        set {
            nameTextSetter.text = value;
        }
    }

    public Sprite astronautPortrait {
        set {
            portraitImage.sprite = value;
        }
    }

    public int pilotSkill {
        set {
            pilotSkillTextSetter.text = value.ToString ();
        }
    }

    public int mechanicSkill {
        set {
            mechanicSkillTextSetter.text = value.ToString ();
        }
    }

    public int missionSkill {
        set {
            missionSkillTextSetter.text = value.ToString ();
        }
    }

    /// <summary>
    /// Assignment is shown through the Animator's "Selected" parameter, not through Button
    /// selection.
    /// </summary>
    public bool astronautAssigned {
        set {
            animator.SetBool ("Selected", value);
        }
    }

    public bool astronautRequired {
        set {
            animator.SetBool ("Required", value);
        }
    }

    /// <summary>
    /// Writes go to both the main button and the clear button, so the two are enabled together, but
    /// reads report only the main button's state; both buttons must be assigned.
    /// </summary>
    public bool interactable {
        get {
            return button.interactable;
        }
        set {
            button.interactable = value;
            clearButton.interactable = value;
        }
    }

    /// <summary>
    /// Every event is emptied of runtime listeners before binding, so a repeated Setup replaces the
    /// handlers; a null action leaves its event without one.
    /// </summary>
    public void Setup (Action onClick = null, Action onDouble = null, Action onHover = null, Action onUnhover = null) {
        if (uiEvents != null) {
            uiEvents.onHover.RemoveAllListeners ();
            uiEvents.onUnhover.RemoveAllListeners ();
            uiEvents.onClick.RemoveAllListeners ();
            uiEvents.onDouble.RemoveAllListeners ();

            if (onHover != null)
                uiEvents.onHover.AddListener (() => onHover ());
            if (onUnhover != null)
                uiEvents.onUnhover.AddListener (() => onUnhover ());
            if (onClick != null)
                uiEvents.onClick.AddListener (() => onClick ());
            if (onDouble != null)
                uiEvents.onDouble.AddListener (() => onDouble ());
        }
    }

    public void Select () {
        if (button != null)
            button.Select ();
    }
}
