/*
 * Toggle that calls onTabSelected after the base Select, and calls onTabDisabled when its own
 * GameObject is switched off.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Tab : Toggle
{
    public delegate void OnTabSelected();
    public delegate void OnTabDisabled();

    public RectTransform rectT;
    public TextSetter text;

    private bool highlighted;
    
    public OnTabSelected onTabSelected;
    public OnTabDisabled onTabDisabled;

    public override void Select()
    {
        base.Select();

        if (onTabSelected != null)
        {
            onTabSelected();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // activeSelf stays true when a parent is deactivated or only this component is disabled,
        // so neither case calls onTabDisabled.
        if (onTabDisabled != null && !gameObject.activeSelf)
        {
            onTabDisabled();
        }
    }
}
