/*
 * Shows a game event popup. Setup fills the title, description, icon and image, hides any part
 * left empty, and maps each option to a button that closes the popup and runs its action.
 * Controller confirm and cancel are bound only when there is exactly one option. While focused,
 * solar-system name tags are hidden and resources are shown; closing restores the tags and
 * refreshes the HUD resources.
 */
using System;
using Valrovel.View;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class EventPopupElement : AstroPopupElement
    {
        #region Classes
        [Serializable]
        public class ButtonTextBinding
        {
            public Button button;
            public AutoLocalise text;
            public UIInputDeviceDisable deviceDisable;
        }
        #endregion Classes
        
        #region Structs
        /// <summary>
        /// Content for one event; the options decide by position which buttons appear.
        /// </summary>
        public class PopupEventSettings
        {
            public string titleTag;
            public string descriptionTag;
            public Sprite eventIcon;
            public Texture eventImage;
            public GenericPopupElement.Option[] options;
        }
        #endregion Structs
        
        #region Editor
        [Header("Popup Components")]
        [SerializeField] AutoLocalise titleText;
        [SerializeField] AutoLocalise descriptionText;
        [SerializeField] Image eventIcon;
        [SerializeField] RawImage eventImage;
        [SerializeField] ButtonTextBinding[] buttons;
        
        [Header("Popup Settings")]
        [SerializeField] Sprite defaultIcon;
        
        [Header("Resources")]
        [SerializeField] LocalisationVariables resourceVariables;
        #endregion Editor

        public override void Initialise(UIStateController controller)
        {
            // After base setup, the popup takes the event-queue priority from ViewData.
            base.Initialise(controller);
            
            // Prioritise Event Queue Elements
            Priority = ViewData.GetEventQueuePriority;
        }

        /// <summary>
        /// With null or empty options it returns before changing anything, so the popup keeps its
        /// previous content and bindings.
        /// </summary>
        public void Setup(PopupEventSettings popupSettings)
        {
            // If there are no viable options, do not setup
            if (popupSettings.options == null || popupSettings.options.Length == 0)
            {
                return;
            }
            
            // Text Management
            AssignOrDeactivate(titleText, popupSettings.titleTag);
            AssignOrDeactivate(descriptionText, popupSettings.descriptionTag);
            
            // Icon Material
            AssignOrDeactivate(eventIcon, popupSettings.eventIcon ? popupSettings.eventIcon : defaultIcon);
            
            // Image Texture
            AssignOrDeactivate(eventImage, popupSettings.eventImage);

            // Configure Buttons
            MapButtons(popupSettings);
            
            // Configure Actions
            ClearActions();
            // A lone option drives both confirm and cancel and has its device-disable lifted; with
            // more options every deviceDisable stays forced on and no confirm or cancel action is
            // set after ClearActions.
            if (popupSettings.options.Length == 1)
            {
                buttons[0].deviceDisable.ForceDisabled(false);
                SetAction(UIAction.Navigate_Confirm, () => InvokeIfEnabled(buttons[0].button, false));
                SetAction(UIAction.Navigate_Cancel, () => InvokeIfEnabled(buttons[0].button, false));
            }
        }

        /// <summary>
        /// Matches options to buttons by index; each binding first loses its listeners and, if it
        /// has a deviceDisable, has it forced on.
        /// </summary>
        private void MapButtons(PopupEventSettings popupSettings)
        {
            for (var i = 0; i < buttons.Length; i++)
            {
                var binding = buttons[i];
                var button = binding.button;
                
                // Remove all trigger performance binding
                button.onClick.RemoveAllListeners();

                if (binding.deviceDisable)
                {
                    binding.deviceDisable.ForceDisabled(true);                    
                }
                
                // Deactivate excessive buttons
                if (i >= popupSettings.options.Length)
                {
                    // Buttons past the option count are hidden, e.g. 2 options and 4 buttons hide
                    // buttons 2 and 3.
                    button.gameObject.SetActive(false);
                    continue;
                }

                // Map setup option to button
                var option = popupSettings.options[i];
                
                // Append onClick functions
                if (option.peform is { } action)
                {
                    // Set Localisation Tag
                    var text = binding.text;
                    // An empty localisation keeps the text's existing tag.
                    if (text != null && !string.IsNullOrEmpty(option.localisation))
                    {
                        text.tag = option.localisation;
                    }

                    // Bind to button
                    button.onClick.AddListener(() => Close(false, action));
                    // Each lambda captures its own loop-local action, so each button runs its own
                    // option.
                    button.gameObject.SetActive(true);
                }
                else
                {
                    // An option without an action hides its button but still counts toward the
                    // options length.
                    button.gameObject.SetActive(false);
                }
            }
        }

        #region Tween
        protected override void OnFocused()
        {
            base.OnFocused();
            
            RefreshResourceDisplay();
            
            // Name tags stay hidden while the event is shown and are turned back on in PlayClose.
            astroController.scenes.GetController<SolarSystemScene>().SetNameTagsActive(false);
            
            AudioManager.Instance.Play(AudioClipId.SFX_EventOpen);
        }
        
        protected override void PlayClose()
        {
            base.PlayClose();

            AudioManager.Instance.Play(AudioClipId.SFX_EventClose);
            // The HUD resource display is refreshed as the popup closes.
            ClientViewer.GetViewElement<HUDResourceElement>().RefreshResourceDisplay();
            
            astroController.scenes.GetController<SolarSystemScene>().SetNameTagsActive(true);
        }
        #endregion Tween
        
        #region Static Helper Methods
        /// <summary>
        /// These helpers hide the target's object on null or empty input, so content from an
        /// earlier event is not left showing.
        /// </summary>
        private static void AssignOrDeactivate(Image img, Sprite sprite)
        {
            if (sprite == null)
            {
                img.gameObject.SetActive(false);
                return;
            }
            
            img.sprite = sprite;
            img.gameObject.SetActive(true);
        }
        
        private static void AssignOrDeactivate(RawImage img, Texture tex)
        {
            if (tex == null)
            {
                img.gameObject.SetActive(false);
                return;
            }
            
            img.texture = tex;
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
        #endregion Static Helper Methods
        
        #region Helper Methods
        private void RefreshResourceDisplay()
        {
            // With no agency the variables keep whatever values they had.
            if (agency != null)
            {
                // Funding ( Other Resource Text Is Updated Post Popup Acceptance )
                resourceVariables.Set("support_tier", ScriptableObjectSingleton<Localisation>.instance.Localise("Funding_Tier", new() { { "tierNumber", agency.fundingTier.ToString() } }));
                // Income uses sign-aware formats: 1234 gives "+1,234", -50 gives "-50" and 0 gives
                // "+0"; funds income adds K, so 250 gives "+250K".
                resourceVariables.Set("science_income", astroController.simulation.GetAgencyIncomeScience(agency).ToString("+#,#0;-#,#0;+0"),
                    "funds_income", astroController.simulation.GetAgencyIncomeFunds(agency).ToString("+#,#0K;-#,#0K;+0K"),
                    "science", agency.science.ToString("#,#0;#,#0;0"));
                // Science totals drop the minus sign (-300 shows "300") and funds carry K, e.g.
                // 1500 gives "1,500K"; "science" is set in both calls with the same value.
                resourceVariables.Set("funds", agency.funds.ToString("#,#0K"),
                    "support", agency.support.ToString("#,#0"),
                    "science", agency.science.ToString("#,#0;#,#0;0"));
            }
        }
        #endregion Helper Methods
    }
}
