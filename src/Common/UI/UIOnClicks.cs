/*
 * Turns pointer events into UnityEvents, timed with unscaled time so Time.timeScale does not
 * affect them. A click within 0.3 s of the previous one raises onDouble in place of onClick. A
 * press sets held, and Update then raises onRepeatClick until release or exit.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Pointer events of a UI object as events: click, double click, a click held down (repeat), hover
/// and unhover. Nothing is raised while disabled or not interactable.
/// </summary>
public class UIOnClicks : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    private const float DoubleClickTime = 0.3f;
    private const float RepeatDelay = 0.5f;
    private const float RepeatInterval = 0.1f;

    public UnityEvent onClick = new UnityEvent();
    public UnityEvent onDouble = new UnityEvent();
    public UnityEvent onRepeatClick = new UnityEvent();
    public UnityEvent onHover = new UnityEvent();
    public UnityEvent onUnhover = new UnityEvent();

    public bool interactable = true;

    private float lastClickTime = float.NegativeInfinity;
    private bool held;
    private float nextRepeatTime;

    private bool Usable => enabled && interactable;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!Usable)
        {
            return;
        }

        if (Time.unscaledTime - lastClickTime <= DoubleClickTime)
        {
            // Reset so a third quick click counts as a new single click; the pair's first click
            // has already raised onClick.
            lastClickTime = float.NegativeInfinity;
            onDouble.Invoke();
            return;
        }

        lastClickTime = Time.unscaledTime;
        onClick.Invoke();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (Usable)
        {
            onHover.Invoke();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Leaving the object ends a hold, so repeats stop even with the button still down.
        held = false;
        if (Usable)
        {
            onUnhover.Invoke();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        held = true;
        nextRepeatTime = Time.unscaledTime + RepeatDelay;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        held = false;
    }

    private void Update()
    {
        // Pressed at 2.0 s, repeats fire at about 2.5, 2.6, 2.7 s; Usable is checked here because
        // OnPointerDown records holds regardless.
        if (held && Usable && Time.unscaledTime >= nextRepeatTime)
        {
            nextRepeatTime = Time.unscaledTime + RepeatInterval;
            onRepeatClick.Invoke();
        }
    }
}
