/*
 * Sends left-button pointer clicks to the actions given to Setup: a click count of 1 runs the
 * single-click action and 2 runs the double action. Other buttons, higher counts and unset actions
 * are ignored, and calling Setup again replaces both actions.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace Valrovel.View
{
    public abstract class NavigatableElement : MonoBehaviour, IPointerClickHandler
    {
        Action onClick;
        Action onDouble;

        public void Setup(
            Action onClick = null,
            Action onDouble = null)
        {
            this.onClick = onClick;
            this.onDouble = onDouble;
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // During a double click the first press arrives with clickCount 1, so onClick runs
            // before onDouble.
            if (eventData.clickCount == 1 &&
                onClick != null)
            {
                onClick();
                return;
            }

            if (eventData.clickCount == 2 &&
                onDouble != null)
            {
                onDouble();
                return;
            }
        }
    }
}
