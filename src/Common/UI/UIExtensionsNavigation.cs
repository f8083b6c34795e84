using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Helpers for moving the UI selection from code, as a gamepad's directions would.
/// </summary>
public static class UIExtensionsNavigation
{
    /// <summary>
    /// Moves the selection from the selected control to its neighbour in that direction, if any.
    /// </summary>
    public static void ManualMove(this EventSystem eventSystem, MoveDirection direction)
    {
        GameObject selected = eventSystem.currentSelectedGameObject;
        Selectable current = selected != null ? selected.GetComponent<Selectable>() : null;
        if (current == null)
        {
            return;
        }

        Selectable next;
        switch (direction)
        {
            case MoveDirection.Left:
                next = current.FindSelectableOnLeft();
                break;
            case MoveDirection.Right:
                next = current.FindSelectableOnRight();
                break;
            case MoveDirection.Up:
                next = current.FindSelectableOnUp();
                break;
            case MoveDirection.Down:
                next = current.FindSelectableOnDown();
                break;
            default:
                next = null;
                break;
        }

        if (next != null)
        {
            eventSystem.SetSelectedGameObject(next.gameObject);
        }
    }

    /// <summary>
    /// True while the control is the selected object.
    /// </summary>
    public static bool IsSelected(this Selectable selectable)
    {
        return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == selectable.gameObject;
    }

    public static RectTransform AsRectTransform(this Transform transform)
    {
        return transform as RectTransform;
    }
}
