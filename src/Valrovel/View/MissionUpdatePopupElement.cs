/*
 * Shows a popup about one mission event, with a button to dismiss it and a button to continue to
 * planned missions. Setup stores the mission and the notification type, takes the popup's priority
 * from the type, and shows the continue button only when the mission requires attention. On focus,
 * the popup closes itself if the mission is no longer waiting and is not among the agency's
 * missions for the current turn. Otherwise it applies its view state, refreshes its input glyphs
 * and plays a sound chosen by the notification type. Closing restores the solar system name tags
 * and refreshes the resource display.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Valrovel.Control;
using Valrovel.TechTrees;
using static Valrovel.Data;

namespace Valrovel.View
{
    public class MissionUpdatePopupElement : AstroPopupElement
    {
        [Header("View State")]
        [SerializeField] UIViewState viewState = null;

        [Header("Headers")]
        [SerializeField] AutoLocalise missionName = null;

        [Header("Buttons")]
        [SerializeField] Button dismissButton = null;
        [SerializeField] Button continueButton = null;        

        [SerializeField] AstroActionGlyph[] glyphs = null;

        Notification.EType type;
        Action onFocused;

        Mission mission;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            // Dismiss closes the popup with true and enters the default context. Continue closes
            // it with false and then enters Mission Control at the planned missions.
            dismissButton.onClick.AddListener(() =>
            {
                Close(true, astroController.clientViewer.EnterDefaultContext);
            });

            continueButton.onClick.AddListener(() =>
            {
                Close(false, () =>
                {
                    astroController.clientViewer.EnterMissionControl(MissionControl.EState.PlannedMissions);
                });
            });

            // The gamepad actions press the matching button through InvokeIfEnabled, so a hidden
            // or disabled continue button does nothing.
            SetAction(UIAction.Navigate_Additional_Action_2, () =>
            {
                InvokeIfEnabled(dismissButton, true);
            });

            SetAction(UIAction.Navigate_Additional_Action_1, () =>
            {
                InvokeIfEnabled(continueButton, true);
            });
        }

        public void Setup(Mission mission, Notification.EType type)
        {
            this.type = type;
            this.mission = mission;

            missionName.tag = mission.LocalisationTag();

            // The priority comes from the notification setup for this type.
            Priority = ViewData.GetNotificationSetup(type).priority;

            // The view state and glyph refresh are deferred to focus because the controller they
            // use is the one active when the popup gains focus.
            onFocused = () =>
            {
                controller.SetViewState(viewState);

                // Refresh all glyphs
                for (int i = 0; i < glyphs.Length; i++)
                {
                    AstroActionGlyph g = glyphs[i];
                    g.SetUIStateController(controller);
                    g.Refresh();
                }
            };
            if(!mission.RequiresAttention)
            {
                continueButton.gameObject.SetActive(false);
            }
            else
            {
                continueButton.gameObject.SetActive(true);
            }
        }

        protected override void OnFocused()
        {
            // Fix for an event popup appearing on player turn, even though it shouldn't.
            if ((mission.missionState != Mission.EState.Waiting) && Array.IndexOf(astroController.simulation.GetAgencyCurrentTurnMissions(agency), mission) < 0)
            {
                Close(false);
                MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(2, () =>
                {
                    ClientViewer.GetViewElement<HUDResourceElement>().RefreshResourceDisplay();
                    astroController.scenes.GetController<SolarSystemScene>().SetNameTagsActive(true);
                    astroController.clientViewer.EnterDefaultContext();
                });

                return;
            }

            base.OnFocused();
            // Name tags are hidden while the popup has focus, and PlayClose turns them back on.
            astroController.scenes.GetController<SolarSystemScene>().SetNameTagsActive(false);

            // Launch day plays its own sound, and every other type plays the milestone sound.
            if (type == Notification.EType.LaunchDay)
            {
                AudioManager.Instance.Play(AudioClipId.SFX_LaunchDay);
            }
            else
            {
                AudioManager.Instance.Play(AudioClipId.SFX_Milestone);
            }

            if (onFocused != null)
            {
                onFocused();
            }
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
