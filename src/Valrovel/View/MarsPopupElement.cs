/*
 * Shows the Mars preparation notification. Setup must be called before showing: it takes its
 * priority from the MarsPreparationUnlocked notification setup, shows the research or the mission
 * object group depending on whether the agency has unlocked Mars preparation, and wires the single
 * dismiss button. Closing plays a sound, refreshes the resource HUD and restores the solar-system
 * name tags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using static Valrovel.Data.Notification;

namespace Valrovel.View
{
    public class MarsPopupElement : AstroPopupElement
    {
        [Header("Objects")]
        [SerializeField] private GameObject[] unlockedResearchObjects;
        [SerializeField] private GameObject[] unlockedMissionObjects;

        [Header("Buttons")]
        [SerializeField] private NotificationPopupElement.ButtonTextBinding dismissButton;

        public void Setup()
        {
            ViewData.NotificationSetup notificationSetup = ViewData.GetNotificationSetup(EType.MarsPreparationUnlocked);
            // Without a setup it returns early, leaving priority, object groups and button exactly
            // as the last successful Setup left them.
            if (notificationSetup == null)
            {
                Debug.LogError($"We don't have a notification setup for the type {EType.MarsPreparationUnlocked}");
                return;
            }

            Priority = notificationSetup.priority;

            bool unlocked = astroController.simulation.HasAgencyUnlockedMarsPreparation(agency);
            // Research objects show while preparation is still locked and mission objects once it
            // is unlocked, so only one group is visible.
            SetObjectsActive(unlockedResearchObjects, !unlocked);
            SetObjectsActive(unlockedMissionObjects, unlocked);
            MapButtons();
        }

        private void MapButtons()
        {
            ClientViewer clientViewer = astroController.clientViewer;
            // Dismissing closes the popup with refresh on and passes EnterDefaultContext as the
            // close callback.
            SetButtonActionAndGlyph(dismissButton, UIAction.Navigate_Confirm, true, clientViewer.EnterDefaultContext);
            dismissButton.text.tag = "Notification_Button_Dismiss";

            UGUIExtensions.ClosedHorizontalNavigation(new Button[] { dismissButton.button });
        }

        private void SetButtonActionAndGlyph(NotificationPopupElement.ButtonTextBinding binding, UIAction action, bool refresh, Action callback)
        {
            Button button = binding.button;
            // Removing old listeners keeps repeated Setup calls from stacking close handlers on
            // the button.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => Close(refresh, callback));
            // The input action invokes the button's own onClick, so keyboard or pad input and a
            // click share one listener.
            SetAction(action, button.onClick.Invoke);

            AstroActionGlyph glyph = binding.glyph;
            // The glyph is given the game UI controller rather than this element's controller.
            glyph.SetUIStateController(this.astroController.gameUI);
            glyph.action = action.ToString();
            glyph.Refresh();
        }

        private static void SetObjectsActive(IEnumerable<GameObject> objects, bool active)
        {
            foreach (var obj in objects)
            {
                obj.SetActive(active);
            }
        }

        protected override void OnFocused()
        {
            base.OnFocused();
            astroController.scenes.GetController<SolarSystemScene>().SetNameTagsActive(false);

            AudioManager.Instance.Play(AudioClipId.SFX_Milestone);
        }

        protected override void PlayClose()
        {
            base.PlayClose();

            AudioManager.Instance.Play(AudioClipId.SFX_EventClose);
            ClientViewer.GetViewElement<HUDResourceElement>().RefreshResourceDisplay();
            astroController.scenes.GetController<SolarSystemScene>().SetNameTagsActive(true);
        }
    }
}
