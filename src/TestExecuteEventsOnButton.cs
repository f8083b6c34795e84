/*
 * Keyboard test driver that sends UI events to one button: H sends pointer enter, U sends pointer
 * exit, S sends submit, and pressing and releasing P send pointer down and pointer up. A new
 * PointerEventData for the current EventSystem is built each frame and used for all of them.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TestExecuteEventsOnButton : MonoBehaviour
{
    public Button button;

    private void Update()
    {
        var pointerData = new PointerEventData(EventSystem.current);

        if (Input.GetKeyDown(KeyCode.H))
            ExecuteEvents.Execute(button.gameObject, pointerData, ExecuteEvents.pointerEnterHandler);

        if (Input.GetKeyDown(KeyCode.U))
            ExecuteEvents.Execute(button.gameObject, pointerData, ExecuteEvents.pointerExitHandler);

        if (Input.GetKeyDown(KeyCode.S))
            ExecuteEvents.Execute(button.gameObject, pointerData, ExecuteEvents.submitHandler);

        if (Input.GetKeyDown(KeyCode.P))
            ExecuteEvents.Execute(button.gameObject, pointerData, ExecuteEvents.pointerDownHandler);

        if (Input.GetKeyUp(KeyCode.P))
            ExecuteEvents.Execute(button.gameObject, pointerData, ExecuteEvents.pointerUpHandler);
    }
}
