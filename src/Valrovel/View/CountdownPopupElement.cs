/*
 * Shows a countdown prompt with cancel and confirm options. Setup fills the text, stores the
 * actions and rebinds the buttons. While the popup is open, Update counts the timer down each
 * frame and refreshes the "time" variable only when the whole-second value changes. It takes the
 * cancel action once time runs out.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class CountdownPopupElement : AstroPopupElement
    {
        #region Editor
        [Header("Dynamic Text")]
        [SerializeField] AutoLocalise promptAutoLocalise;
        [SerializeField] AutoLocalise cancelAutoLocalise;
        [SerializeField] AutoLocalise confirmAutoLocalise;
        
        [Header("Buttons")]
        [SerializeField] Button cancelButton;
        [SerializeField] Button confirmButton;
        #endregion Editor

        #region Private Fields
        private float timer; // Gameplay Timer
        private int displayTime; // Display Timer ( Triggers text events - more efficient )
        private Action cancelAction, confirmAction;
        #endregion Private Fields

        
        public void Setup(string promptTag, float duration, GenericPopupElement.Option cancelOption, GenericPopupElement.Option confirmOption)
        {
            promptAutoLocalise.tag = promptTag;

            timer = duration;
            // The display starts at the duration rounded up, e.g. 2.3 s shows "3".
            displayTime = Mathf.CeilToInt(duration);
            
            variables.Set("time", displayTime.ToString());

            cancelAutoLocalise.tag = cancelOption.localisation;
            confirmAutoLocalise.tag = confirmOption.localisation;
            
            cancelAction = cancelOption.peform;
            confirmAction = confirmOption.peform;

            // Listeners are cleared first so a repeated Setup leaves no earlier actions on the
            // buttons; the lambdas read the action fields when clicked.
            cancelButton.onClick.RemoveAllListeners();
            cancelButton.onClick.AddListener(() => Close(true, cancelAction));
            
            confirmButton.onClick.RemoveAllListeners();
            confirmButton.onClick.AddListener(() => Close(true, confirmAction));

            SetAction(UIAction.Navigate_Cancel, () => InvokeIfEnabled(cancelButton));
            // Confirm is mapped to Navigate_Additional_Action_1, not Navigate_Confirm.
            SetAction(UIAction.Navigate_Additional_Action_1, () => InvokeIfEnabled(confirmButton));
        }

        private void Update()
        {
            if (!open)
            {
                return;
            }

            // Once the timer is at or below zero, each frame while the popup is open takes the
            // cancel path.
            if (timer > 0f)
            {
                timer -= Time.deltaTime;
            }
            else
            {
                // Cancel on Timeout
                Close(true, cancelAction);
            }

            // The ceiling changes only when a second boundary is crossed: counting from 3 s, "2"
            // appears once the timer reaches 2.0 or less.
            var displayTimeUpdated = Mathf.CeilToInt(timer);
            if (displayTime != displayTimeUpdated)
            {
                displayTime = displayTimeUpdated;
                variables.Set("time", displayTime.ToString());
                return;
            }
        }
        
        protected override void OnFocused()
        {
            base.OnFocused();
            // Cancel is the selected button when the popup gains focus.
            cancelButton.Select();
        }
    }
}
