/*
 * Bundles a Toggle, a click-event relay and a localised agency-name label into one selectable
 * entry. Callers configure it through Setup and then drive it through the properties, which pass
 * state straight to the Toggle.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AgencySelectToggle : MonoBehaviour
{
    [SerializeField]
    private Toggle toggle;
    [SerializeField]
    private UIOnClicks toggleEvents;
    [SerializeField]
    private AutoLocalise agencyName;

    public bool interactable
    {
        get
        {
            return toggle.interactable;
        }

        // Setting this also updates the event relay, so a disabled entry stops firing its hover
        // and click callbacks too. The getter reads only the toggle.
        set
        {
            toggle.interactable = value;
            toggleEvents.interactable = value;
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

    public string textTag
    {
        set
        {
            // Unity's bool conversion treats a missing or destroyed component as false, so in that
            // case the tag is skipped.
            if (agencyName)
            {
                agencyName.tag = value;
            }
        }
    }

    public void Setup(string tag, Action onClick = null, Action onDouble = null, Action onHover = null, Action onUnhover = null)
    {
        textTag = tag;

        // All four event lists are cleared before anything is added, so a second Setup call
        // replaces the old handlers instead of stacking them. A null callback leaves that event
        // with no listener at all.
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
