/*
 * Drives a reusable modal popup whose title, prompt, image, text input, toggle and buttons are
 * configured per use through the public Setup overloads. Initialise must run first: it wraps each
 * serialized button in an OptionButton and wires its click to close the popup with whatever
 * callback that wrapper holds at click time, so later Setup calls only swap callbacks and never
 * add click listeners. Each public Setup sets refreshPopupsOnClose and funnels into the private
 * Setup, which shows or hides sections, assigns options to buttons in order, rebinds input actions
 * and glyphs, and records the option count that OnAnimatorInitialised hands to the animator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Valrovel.View
{
    public class GenericPopupElement : AstroPopupElement, IPointerEnterHandler
    {
        /// <summary>
        /// One button's content: the localisation key for its label, the callback run when the
        /// popup closes through it, and the input action that can trigger it, where UIAction.Null
        /// means no input binding.
        /// </summary>
        public class Option
        {
            public string localisation;
            public Action peform;
            public UIAction uiAction;

            public Option(string localisation, UIAction uiAction, Action perform = null)
            {
                this.localisation = localisation;
                // A null callback becomes a no-op so the close path can invoke it without a check.
                peform = perform ?? (() => { });
                this.uiAction = uiAction;
            }
        }

        /// <summary>
        /// Starting text, character limit (20 unless given) and the callback that receives the text
        /// when editing ends.
        /// </summary>
        public class PopupInputField
        {
            public string originalName;
            public Action<string> perform;
            public int inputLimit = 20;

            public PopupInputField(string originalName, int inputLimit = 20, Action<string> perform = null)
            {
                // A null callback becomes a no-op so the onEndEdit listener can call perform
                // unconditionally.
                this.perform = perform ?? ((string s) => { });
                this.originalName = originalName;
                this.inputLimit = inputLimit;
            }
        }

        /// <summary>
        /// The action may stay null here; the listener added in the toggle Setup checks it before
        /// calling.
        /// </summary>
        public class PopupToggleField
        {
            public string localisation;
            public Action<bool> action;
            public UIAction uiAction;

            public PopupToggleField(string localisation, UIAction uiAction, Action<bool> action)
            {
                this.localisation = localisation;
                this.action = action;
                this.uiAction = uiAction;
            }
        }

        /// <summary>
        /// The click listener reads action when the click happens, so SetOption changes what a
        /// button does without rewiring it.
        /// </summary>
        private class OptionButton
        {
            public Button button;
            public AutoLocalise text;
            public Action action;
            public UIAction uiAction;

            public void SetOption(Option option)
            {
                text.tag = option.localisation;
                action = option.peform;
                uiAction = option.uiAction;
            }
        }

        [Header("Title")]
        [SerializeField] private GameObject titleObject;
        [SerializeField] private AutoLocalise titleText;

        [Header("Prompt")]
        [SerializeField] private GameObject promptObject;
        [SerializeField] private AutoLocalise promptText;

        [Header("Image")]
        [SerializeField] private Image image;
        [SerializeField] private GameObject imageParent;

        [Header("Input Field")]
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private GameObject inputFieldParent;

        [Header("Input Toggle")]
        [SerializeField] private GameObject toggleParent;
        [SerializeField] private Toggle inputToggle;
        [SerializeField] private AutoLocalise toggleText;
        [SerializeField] private AstroActionGlyph toggleGlyph;

        [Header("Buttons")]
        [SerializeField] private Button[] buttons;
        [SerializeField] private AstroActionGlyph[] glyphs;

        private List<OptionButton> optionButtons;

        /// <summary>
        /// Read by every button click when it happens; the overloads without a refresh parameter
        /// reset it to true.
        /// </summary>
        private bool refreshPopupsOnClose = true;
        /// <summary>
        /// Every Setup clears this; a caller that sets it afterwards makes PlayClose enter the
        /// client viewer's default context.
        /// </summary>
        public bool enterDefaultContextOnClose = false;
        private int activeOptions;

        public string InputFieldValue => inputField.text;
        public bool ToggleFieldValue => inputToggle.isOn;

        public override void Initialise(UIStateController controller)
        {
            base.Initialise(controller);

            optionButtons = buttons.Select(button => new OptionButton
            {
                button = button,
                text = button.GetComponentInChildren<AutoLocalise>(),
                action = null
            }).ToList();

            foreach (var b in optionButtons)
            {
                // Each listener captures its own wrapper, so a click passes that wrapper's current
                // action to Close.
                var optionButton = b; // Workaround for copy issue for closures
                b.button.onClick.AddListener(() => Close(refreshPopupsOnClose, optionButton.action));
            }

            Priority = -99;
        }

        private void Setup(string title, string prompt, Sprite imageSprite, PopupInputField popupInputField, params Option[] options)
        {
            enterDefaultContextOnClose = false;
            // Text setup
            bool hasTitle = !string.IsNullOrEmpty(title);
            // A null or empty title hides the whole title object and leaves the label's previous
            // key untouched; the prompt works the same way.
            titleObject.SetActive(hasTitle);
            if (hasTitle)
            {
                titleText.tag = title;
            }

            bool hasPrompt = !string.IsNullOrEmpty(prompt);
            promptObject.SetActive(hasPrompt);
            if (hasPrompt)
            {
                promptText.tag = prompt;
            }

            // Image setup
            if (image && imageParent)
            {
                image.sprite = imageSprite;
                // The image section is only touched when both references are assigned; a null
                // sprite hides its parent.
                imageParent.SetActive(imageSprite != null);
            }

            // Button setup
            activeOptions = options.Length;
            // With 3 buttons and 2 options, buttons 0 and 1 are shown and button 2 hidden. Options
            // must not outnumber buttons, since the next loop indexes optionButtons by option.
            for (int i = 0; i < buttons.Length; i++)
            {
                if (i < options.Length)
                {
                    buttons[i].gameObject.SetActive(true);
                }
                else
                {
                    buttons[i].gameObject.SetActive(false);
                }
            }

            bool cancelExists = false;
            for (int i = 0; i < options.Length; i++)
            {
                optionButtons[i].SetOption(options[i]);
            }

            // (Re)map the actions accordingly
            ClearActions();
            // Glyphs and input bindings pair with buttons by index and stop at whichever of glyphs
            // or options runs out first; a glyph is refreshed even when its action is Null.
            for (int i = 0; i < glyphs.Length && i < options.Length; i++)
            {
                glyphs[i].SetUIStateController(controller);
                glyphs[i].action = options[i].uiAction.ToString();
                glyphs[i].Refresh();

                if(options[i].uiAction != UIAction.Null)
                {
                    // The button is copied into a local because a lambda capturing i would read it
                    // after the loop, when it holds the end value.
                    Button button = buttons[i];

                    if(options[i].uiAction == UIAction.Navigate_Cancel)
                    {
                        cancelExists = true;
                    }

                    SetAction(options[i].uiAction, () => InvokeIfEnabled(button));
                }
            }

            // Every wrapped button is passed, including those hidden above.
            UGUIExtensions.ClosedVerticalNavigation(
                optionButtons.Select(option => option.button).OfType<Selectable>()
            );

            if (popupInputField != null)
            {
                // Limit the text to the input field's own character limit.
                this.inputField.characterLimit = popupInputField.inputLimit;

                // Add a listener for sending text value to client via callback
                this.inputField.onEndEdit.RemoveAllListeners();
                this.inputField.onEndEdit.AddListener((string text) =>
                {
                    popupInputField.perform(text);
                });
                this.inputField.text = popupInputField.originalName;
                // Focuses the field so typing can start without selecting it first.
                inputField.ActivateInputField();
            }

            // Map cancel to the first button if no option claims it
            if (!cancelExists && options.Length > 0)
            {
                // Example: options Yes (Navigate_Confirm) and No (Null) leave cancel unclaimed, so
                // cancel is bound to button 0 and acts as Yes.
                Button button = buttons[0];
                SetAction(UIAction.Navigate_Cancel, () => InvokeIfEnabled(button), default(UIActionSet.ETriggerType));
            }

            inputFieldParent.SetActive(popupInputField != null);
            // The toggle is always hidden here; only the toggle overload shows it again after this
            // call returns.
            toggleParent.SetActive(false);
        }

        public void Setup(string title, string prompt, bool refresh, PopupToggleField toggle, params Option[] options)
        {
            refreshPopupsOnClose = refresh;
            enterDefaultContextOnClose = false;
            // The shared Setup hides the toggle, so the toggle is configured afterwards.
            Setup(title, prompt, null, null, options);
            if(toggle != null)
            {
                // Old listeners go before isOn is reset and the new one is added after, so the
                // reset fires neither the previous nor the new callback.
                inputToggle.onValueChanged.RemoveAllListeners();
                inputToggle.isOn = false;
                inputToggle.onValueChanged.AddListener(isOn =>
                {
                    if(toggle.action != null)
                    {
                        toggle.action(isOn);
                    }
                });

                toggleGlyph.SetUIStateController(controller);
                toggleGlyph.action = toggle.uiAction.ToString();
                toggleGlyph.Refresh();

                if(toggle.uiAction != UIAction.Null)
                {
                    if (toggle.uiAction == UIAction.Navigate_Cancel)
                    {
                        // The error is only logged; the binding below still goes ahead.
                        Debug.LogError("Cannot map a popup toggle to 'cancel'!");
                    }

                    // Setting isOn raises onValueChanged when the value changes, so the input
                    // action reaches the callback just as a click would.
                    SetAction(toggle.uiAction, () => inputToggle.isOn = !inputToggle.isOn);
                }

                toggleText.tag = toggle.localisation;
                toggleParent.SetActive(true);
            }
        }

        protected override void OnFocused()
        {
            base.OnFocused();

            // Plays the open sound and hides solar-system name tags while the popup has focus;
            // PlayClose plays the close sound and shows them again.
            AudioManager.Instance.Play(AudioClipId.SFX_EventOpen);
            astroController.scenes.GetController<SolarSystemScene>().SetNameTagsActive(false);
        }

        protected override void PlayClose()
        {
            base.PlayClose();

            AudioManager.Instance.Play(AudioClipId.SFX_EventClose);
            astroController.scenes.GetController<SolarSystemScene>().SetNameTagsActive(true);

            // Checked at close time, so a value set after Setup takes effect.
            if (enterDefaultContextOnClose)
            {
                astroController.clientViewer.EnterDefaultContext();
            }
        }

        protected override void OnAnimatorInitialised()
        {
            base.OnAnimatorInitialised();
            // Passes the option count from the most recent Setup.
            animator.SetInteger("Buttons", activeOptions);

            if (image != null)
            {
                // Only when an Image is assigned does the animator learn whether a sprite is set.
                animator.SetBool("Image", image.sprite != null);
            }
        }

        public void Setup(string title, string prompt, bool refresh, params Option[] options)
        {
            enterDefaultContextOnClose = false;
            refreshPopupsOnClose = refresh;
            Setup(title, prompt, null, null, options);
        }

        public void Setup(string title, string prompt, params Option[] options)
        {
            enterDefaultContextOnClose = false;
            refreshPopupsOnClose = true;
            Setup(title, prompt, null, null, options);
        }

        public void Setup(string title, string prompt, PopupInputField inputField, params Option[] options)
        {
            enterDefaultContextOnClose = false;
            refreshPopupsOnClose = true;
            Setup(title, prompt, null, inputField, options);
        }

        /// <summary>
        /// Logs the selection before and after; no move happens on a press that finds nothing
        /// selected.
        /// </summary>
        protected void NavigateLeft()
        {
            Debug.Log($"Before: {EventSystem.current.currentSelectedGameObject}");
            if (EnsureSelectable())
            {
                EventSystem.current.ManualMove(MoveDirection.Left);
            }
            Debug.Log($"After: {EventSystem.current.currentSelectedGameObject}");
        }

        protected void NavigateRight()
        {
            Debug.Log($"Before: {EventSystem.current.currentSelectedGameObject}");
            if (EnsureSelectable())
            {
                EventSystem.current.ManualMove(MoveDirection.Right);
            }
            Debug.Log($"After: {EventSystem.current.currentSelectedGameObject}");
        }

        /// <summary>
        /// Returns true only when something was already selected. Otherwise it selects the first
        /// entry of Selectable.allSelectables, which may lie outside this popup, and still returns
        /// false, so the first press only selects and the next one moves.
        /// </summary>
        private bool EnsureSelectable()
        {
            // We already have a valid selected game object -- we don't need to do anything
            bool hasSelected = EventSystem.current.currentSelectedGameObject != null;
            if (hasSelected)
            {
                return true;
            }

            // Find the first selectable object
            var next = Selectable.allSelectables.FirstOrDefault();
            if (next == null)
            {
                return false;
            }

            // Set it as active so the navigation events work nicely
            EventSystem.current.SetSelectedGameObject(next.gameObject);
            return false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
        }
    }
}
