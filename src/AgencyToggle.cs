/*
 * Wraps a Toggle, a click-event relay, a text label and a flag image into one agency entry. Setup
 * writes the label and rewires the relay's hover, unhover, click and double-click events, while
 * the properties push values straight to the child components.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AgencyToggle : MonoBehaviour
{
    [SerializeField]
    private Toggle toggle;
    [SerializeField]
    private UIOnClicks toggleEvents;
    [SerializeField]
    private TextSetter textSetter;
    [SerializeField]
    private Image flagImage;

    public bool interactable
    {
        get
        {
            return toggle.interactable;
        }

        // Unlike the toggle's state, this leaves the event relay untouched, so hover and click
        // callbacks still fire while the toggle is disabled.
        set
        {
            toggle.interactable = value;
        }
    }

    public bool isOn
    {
        get
        {
            return toggle.isOn;
        }
        set
        {
            toggle.isOn = value;
        }
    }

    public string text
    {
        set
        {
            textSetter.text = value;
        }
    }

    public Sprite flag
    {
        set
        {
            flagImage.sprite = value;
        }
    }

    public void Setup(string text, Action onClick = null, Action onDouble = null, Action onHover = null, Action onUnhover = null)
    {
        this.text = text;

        // Each event list is emptied before the new callbacks are added, so calling Setup again on
        // the same entry swaps its handlers. Any callback left null leaves its event silent.
        if (toggleEvents != null)
        {
            toggleEvents.onHover.RemoveAllListeners();
            toggleEvents.onUnhover.RemoveAllListeners();
            toggleEvents.onClick.RemoveAllListeners();
            toggleEvents.onDouble.RemoveAllListeners();

            if (onHover != null)
            {
                toggleEvents.onHover.AddListener(() => onHover());
            }
            if (onUnhover != null)
            {
                toggleEvents.onUnhover.AddListener(() => onUnhover());
            }
            if (onClick != null)
            {
                toggleEvents.onClick.AddListener(() => onClick());
            }
            if (onDouble != null)
            {
                toggleEvents.onDouble.AddListener(() => onDouble());
            }
        }
    }

    public void Select()
    {
        toggle.Select();
    }
}
