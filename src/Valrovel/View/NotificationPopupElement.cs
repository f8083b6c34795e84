/*
 * Popup that turns a notification record into an image, texts and buttons, then plays a
 * type-specific sound when focused. Setup looks up the view setup for the type, stores the
 * parameters as localisation variables, picks the main and milestone sprites, fills or hides each
 * text, and maps each configured button action to a context-switching delegate with an optional
 * controller binding. currentType, set last in Setup, is what OnFocused uses to choose the sound,
 * so Setup has to run before the popup gains focus. PlayClose restores the name tags hidden on
 * focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class NotificationPopupElement : AstroPopupElement
    {
        /// <summary>
        /// Label tag for the fallback dismiss button; a button carrying this tag closes with its
        /// refresh flag set to true.
        /// </summary>
        private const string DefaultButtonTag = "Notification_Button_Dismiss";
        
        /// <summary>
        /// One on-screen button slot: the button, its localised label and the controller glyph
        /// shown for its UI action.
        /// </summary>
        [Serializable]
        public class ButtonTextBinding
        {
            public Button button;
            public AutoLocalise text;
            public AstroActionGlyph glyph;
        }

        /// <summary>
        /// RetrieveAction maps each value to the client-viewer call a button runs.
        /// </summary>
        public enum NotificationAction
        {
            EnterDefaultContext,
            EnterResearchContext,
            EnterBaseContext,
            EnterDiplomacyContext,
            EnterMarsPreparationContext,
            EnterCrewContext,
            EnterVehicleContext,
            EnterActiveMissionContext,
        }

        [Header("Notification Components")]
        [SerializeField] private Image notificationImage;
        [FormerlySerializedAs("notificationIcon")]
        [SerializeField] private Image milestoneIcon;
        [SerializeField] private TextSetter iconText;
        [SerializeField] private AutoLocalise notificationTopic;
        [SerializeField] private AutoLocalise notificationTitle;
        [SerializeField] private AutoLocalise notificationDescription;
        [SerializeField] private ButtonTextBinding[] buttons;

        /// <summary>
        /// Reused across Setup calls: cleared each time, filled from the notification parameters
        /// and handed to variables.Set.
        /// </summary>
        private readonly List<string> paramMappings = new();
        private Data.Notification.EType currentType;

        public void Setup(Data.Notification notificationData)
        {
            var notification = ViewData.GetNotificationSetup(notificationData.type);

            // With no setup for the type, the popup keeps whatever it showed before and Setup
            // stops here.
            if (notification == null)
            {
                Debug.LogError("We don't have a notification setup for the type " + notificationData.type);
                return;
            }

            Priority = notification.priority;

            MapParameters(notificationData);

            var notificationSprite = ViewData.GetNotificationDefaultSprite;
            // For an opponent milestone, parameter 1 is parsed as an Agency.Type name (Enum.Parse
            // throws if it does not match) and that agency's sprite is preferred, falling back to
            // the setup image. Parameter 3 is the milestone whose rank for that opponent picks the
            // award sprite and rank text.
            if (notificationData.type == Data.Notification.EType.OpponentMilestoneComplete)
            {
                var agencyType = (Agency.Type)Enum.Parse(typeof(Agency.Type), paramMappings[1]);
                if (Controller.Instance.simulation.universe.agencies.Find(x => x.type == agencyType).TryGetSprite(out var sprite))
                {
                    notificationSprite = sprite;
                }
                else if (notification.notificationImage != null)
                {
                    notificationSprite = notification.notificationImage;
                }

                if (milestoneIcon != null)
                {
                    var sim = astroController.simulation;
                    var opponent = sim.GetAgency(agencyType);
                    var rank = sim.GetAgencyMilestoneRank(opponent, paramMappings[3]);
        
                    milestoneIcon.sprite = ViewData.GetMilestoneAwardSprite(rank);
                    iconText.text = ViewData.GetMilestoneRankText(rank);
                    iconText.gameObject.SetActive(true);
                }
            }
            else
            {
                // Other types reset the milestone tint and hide the rank text; the main image is
                // the setup's if set, else the default sprite.
                milestoneIcon.color = Color.white;
                iconText.gameObject.SetActive(false);
                
                if (notification.notificationImage != null)
                {
                    notificationSprite = notification.notificationImage;
                }
            }

            notificationImage.sprite = notificationSprite;
            
            // Milestone icon: a null setup icon hides it; other types show the setup icon; a
            // milestone notification with a setup icon keeps the rank sprite assigned above.
            AssignOrDeactivate(milestoneIcon, notification.milestoneIcon == null || notificationData.type != Data.Notification.EType.OpponentMilestoneComplete ? notification.milestoneIcon : milestoneIcon.sprite);
            AssignOrDeactivate(notificationTopic, notification.topicLocalisationTag);
            AssignOrDeactivate(notificationTitle, notification.titleNotificationTag);
            AssignOrDeactivate(notificationDescription, notification.descriptionNotificationTag);

            // Previous actions are cleared before MapButtons registers the new ones.
            ClearActions();

            MapButtons(notification);

            currentType = notification.type;
        }

        private static void PlaySound(Data.Notification.EType type)
        {
            // Each listed type has its sound; any other type throws ArgumentOutOfRangeException,
            // so a new notification type needs a case here before it can be focused.
            switch (type)
            {
                case Data.Notification.EType.ResearchComplete:
                    AudioManager.Instance.Play(AudioClipId.SFX_ResearchComplete);
                    break;
                case Data.Notification.EType.BuildingComplete:
                    AudioManager.Instance.Play(AudioClipId.SFX_BuildingComplete);
                    break;
                case Data.Notification.EType.OpponentMilestoneComplete:
                    AudioManager.Instance.Play(AudioClipId.SFX_GenericError);
                    break;
                case Data.Notification.EType.LaunchDay:
                case Data.Notification.EType.MissionContinue:
                    AudioManager.Instance.Play(AudioClipId.SFX_LaunchDay);
                    break;
                case Data.Notification.EType.EraAdvanced:
                case Data.Notification.EType.DiplomacyStatusChanged:
                case Data.Notification.EType.AstronautRehabComplete:
                case Data.Notification.EType.VehicleComplete:
                case Data.Notification.EType.VehicleRefitComplete:
                case Data.Notification.EType.InstallationExpiry:
                case Data.Notification.EType.MarsPreparationUnlocked:
                case Data.Notification.EType.AstronautRetired:
                case Data.Notification.EType.PayloadComplete:
                    AudioManager.Instance.Play(AudioClipId.SFX_Milestone);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void MapParameters(Data.Notification notificationData)
        {
            paramMappings.Clear();

            // Parameters are copied only when present and of even length; otherwise the list stays
            // empty and the variables are set from an empty list.
            if (notificationData.parameters != null && notificationData.parameters.Length % 2 == 0)
            {
                paramMappings.AddRange(notificationData.parameters);
            }

            variables.Set(paramMappings);
        }

        private void MapButtons(ViewData.NotificationSetup notification)
        {
            var numOptions = notification.buttonActions.Length;

            if (numOptions == 0)
            {
                // With no configured actions, a single dismiss action to the default context is
                // written back into the setup object itself, giving one option.
                notification.buttonActions = new []
                {
                    new ViewData.ButtonAction { action = NotificationAction.EnterDefaultContext, buttonTag = DefaultButtonTag },
                };
                numOptions = notification.buttonActions.Length;
            }
            
            var hasCancelButton = false;

            var numButtons = buttons.Length;
            // Slot i takes action i; slots beyond the configured count, or whose action is null,
            // are hidden. Listeners are removed first because the same buttons are reused on every
            // Setup.
            for (var i = 0; i < numButtons; i++)
            {
                var buttonData = buttons[i];
                var controllerButton = buttonData.button;

                controllerButton.onClick.RemoveAllListeners();

                if (i >= numOptions)
                {
                    controllerButton.gameObject.SetActive(false);
                    continue;
                }

                var option = notification.buttonActions[i];
                var action = RetrieveAction(option.action);

                if (action == null)
                {
                    controllerButton.gameObject.SetActive(false);
                    continue;
                }

                if (buttonData.text != null && !string.IsNullOrEmpty(option.buttonTag))
                {
                    buttonData.text.tag = option.buttonTag;
                }

                // A case-insensitive match on the dismiss tag decides the refresh flag that Close
                // receives along with the action.
                var refresh = string.Equals(option.buttonTag, DefaultButtonTag, StringComparison.InvariantCultureIgnoreCase);
                controllerButton.onClick.AddListener(() => Close(refresh, action));

                // A non-default UI action binds the glyph to it and routes that input to the
                // button through InvokeIfEnabled; Navigate_Cancel is recorded so no fallback
                // cancel is added.
                if (option.uiAction != default)
                {
                    if (option.uiAction == UIAction.Navigate_Cancel)
                    {
                        hasCancelButton = true;
                    }
                    
                    var glyph = buttonData.glyph;
                    glyph.SetUIStateController(astroController.gameUI);
                    glyph.action = option.uiAction.ToString();
                    glyph.Refresh();

                    SetAction(option.uiAction, () => InvokeIfEnabled(controllerButton));
                }

                controllerButton.gameObject.SetActive(true);
            }
            
            UGUIExtensions.ClosedHorizontalNavigation(buttons.Select(option => option.button).OfType<Selectable>());

            // Without an explicit cancel binding, cancel invokes the first slot's button.
            if (!hasCancelButton && numButtons > 0)
            {
                var firstButton = buttons[0].button;
                SetAction(UIAction.Navigate_Cancel, () =>
                {
                    InvokeIfEnabled(firstButton);
                });
            }
        }

        private Action RetrieveAction(NotificationAction type)
        {
            // The BaseScreen element is looked up when buttons are mapped, not at click time; the
            // active-mission case wraps a call that opens planned missions.
            var cv = astroController.clientViewer;
            switch (type)
            {
                case NotificationAction.EnterDefaultContext:
                    return cv.EnterDefaultContext;
                case NotificationAction.EnterResearchContext:
                    return cv.EnterResearchContext;
                case NotificationAction.EnterBaseContext:
                    return ClientViewer.GetViewElement<BaseScreen>().EnterMainState;
                case NotificationAction.EnterDiplomacyContext:
                    return cv.EnterDiplomacyContext;
                case NotificationAction.EnterMarsPreparationContext:
                    return cv.EnterRaceToMarsContext;
                case NotificationAction.EnterCrewContext:
                    return cv.EnterCrewContext;
                case NotificationAction.EnterVehicleContext:
                    return cv.EnterVehicleDesignerContext;
                case NotificationAction.EnterActiveMissionContext:
                    return () => cv.EnterMissionControl(MissionControl.EState.PlannedMissions);
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        protected override void OnFocused()
        {
            base.OnFocused();

            // Focus goes to the first slot, if any, and solar system name tags stay hidden until
            // PlayClose turns them back on.
            var firstButton = buttons.FirstOrDefault();
            firstButton?.button.Select();
            
            astroController.scenes.GetController<SolarSystemScene>().SetNameTagsActive(false);
            
            PlaySound(currentType);
        }

        protected override void PlayClose()
        {
            base.PlayClose();

            AudioManager.Instance.Play(AudioClipId.SFX_EventClose);
            // Closing also refreshes the resource display and plays the close sound.
            ClientViewer.GetViewElement<HUDResourceElement>().RefreshResourceDisplay();

            astroController.scenes.GetController<SolarSystemScene>().SetNameTagsActive(true);
        }

        private static void AssignOrDeactivate(Image img, Sprite sprite)
        {
            // A null sprite hides the image object; otherwise the sprite is assigned and the
            // object shown. The text overload does the same with an empty or null tag.
            if (sprite == null)
            {
                img.gameObject.SetActive(false);
                return;
            }

            img.sprite = sprite;
            img.gameObject.SetActive(true);
        }
        
        private static void AssignOrDeactivate(AutoLocalise local, string localTag)
        {
            if (string.IsNullOrEmpty(localTag))
            {
                local.gameObject.SetActive(false);
                return;
            }

            local.tag = localTag;
            local.gameObject.SetActive(true);
        }
    }
}
