/*
 * Marks a UI element as a tooltip source: pointer enter and exit register it with Tooltip, and
 * while it is hovered it feeds frame time into Tooltip.Hover unless a nested trigger is hovered.
 */
using UnityEngine;
using UnityEngine.EventSystems;


// Simple data storage and wrapper to trigger tooltip hover
public class TooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Optional]
    public LocalisationVariables variables;
    [HideInInspector]
    public string tag;

    protected bool hovering = false;
    
    public void Update()
    {
        // Only the innermost hovered trigger advances the shared timer.
        if (hovering && !ChildHovering())
        {
            Tooltip.Hover(this, Time.deltaTime);
        }
    }

    private bool ChildHovering()
    {
        // GetComponentsInChildren includes this component and skips inactive children, hence the
        // self check.
        foreach (TooltipTrigger t in GetComponentsInChildren<TooltipTrigger>())
            if (t != this && t.hovering) return true;
        return false;
    }

    
    public void OnPointerEnter(PointerEventData data)
    {
        hovering = true;
        Tooltip.Enter(this);
    }

    
    public void OnPointerExit(PointerEventData data)
    {
        hovering = false;
        Tooltip.Exit(this);
    }


    /// <summary>
    /// Clears the flag and calls Exit, which hides the tooltip only if this trigger is the current
    /// one.
    /// </summary>
    public void OnDisable()
    {
        hovering = false;
        Tooltip.Exit(this);
    }
}
