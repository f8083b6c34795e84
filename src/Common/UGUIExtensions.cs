using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Helpers for the engine's UI controls: gamepad navigation between buttons, hovering and
/// pressing a control from code, and scrolling.
/// </summary>
public static class UGUIExtensions
{
    /// <summary>
    /// Links the controls top to bottom in the order given, wrapping from the last to the first
    /// and back; left and right lead nowhere.
    /// </summary>
    public static void ClosedVerticalNavigation(this IEnumerable<Selectable> selectables)
    {
        Link(selectables, true);
    }

    /// <summary>
    /// Links the controls left to right in the order given, wrapping at both ends; up and down
    /// lead nowhere.
    /// </summary>
    public static void ClosedHorizontalNavigation(this IEnumerable<Selectable> selectables)
    {
        Link(selectables, false);
    }

    static void Link(IEnumerable<Selectable> selectables, bool vertical)
    {
        Selectable[] items = selectables.Where(s => s != null).ToArray();
        for (int i = 0; i < items.Length; i++)
        {
            Selectable previous = items[(i + items.Length - 1) % items.Length];
            Selectable next = items[(i + 1) % items.Length];

            Navigation navigation = items[i].navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = vertical ? previous : null;
            navigation.selectOnDown = vertical ? next : null;
            navigation.selectOnLeft = vertical ? null : previous;
            navigation.selectOnRight = vertical ? null : next;
            items[i].navigation = navigation;
        }
    }

    /// <summary>
    /// Selects the toggle and turns it on, as a click would.
    /// </summary>
    public static void SelectAndSetOn(this Toggle toggle)
    {
        toggle.Select();
        toggle.isOn = true;
    }

    /// <summary>
    /// Shows the control as hovered, as if the pointer had entered it.
    /// </summary>
    public static void ManualHover(this Selectable selectable)
    {
        selectable.OnPointerEnter(new PointerEventData(EventSystem.current));
    }

    public static void ManualUnhover(this Selectable selectable)
    {
        selectable.OnPointerExit(new PointerEventData(EventSystem.current));
    }

    /// <summary>
    /// Clicks the button from code, but only while it is shown and interactable.
    /// </summary>
    public static void InvokeIfEnabled(this Button button)
    {
        if (button != null && button.IsActive() && button.IsInteractable())
        {
            button.onClick.Invoke();
        }
    }

    public static void ScrollToTop(this ScrollRect scrollRect)
    {
        scrollRect.verticalNormalizedPosition = 1f;
    }
}
