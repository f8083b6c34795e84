/*
 * Base class for the game's main views. AstroInitialise binds a view to the controller and its GUI
 * event, and PostInitialise subscribes it to input-device switches. Both handlers forward only
 * while the view is visible and remove themselves once the Unity object is destroyed. Refresh runs
 * the overridable _Refresh only when a client and an agency are set, the view is visible and
 * history is not being replayed. Becoming visible refreshes the view, its glyphs and the tutorial
 * popups. There are also helpers to press buttons, listen for network messages only while open,
 * and step through toggle groups.
 */
using Valrovel.Tutorial.Popups;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class AstroViewElement : UIViewElement
    {
        protected Controller astroController;

        public Client client { get; protected set; }
        public Agency agency { get; protected set; }

        public ClientViewer clientViewer
        {
            get
            {
                if (this.astroController == null)
                {
                    return null;
                }

                return this.astroController.clientViewer;
            }
        }

        public bool ready
        {
            get
            {
                return this.client != null && this.agency != null;
            }
        }

        public static bool isMouseActive => ActiveInputDeviceTracker.instance.lastSource == ActiveInputDeviceTracker.SourceType.Mouse;
        /// <summary>
        /// Any device other than keyboard-and-mouse or mouse counts as a controller, so a newly
        /// added source type counts as a controller too.
        /// </summary>
        public static bool isControllerActive => ActiveInputDeviceTracker.instance.lastSource != ActiveInputDeviceTracker.SourceType.KeyboardAndMouse && ActiveInputDeviceTracker.instance.lastSource != ActiveInputDeviceTracker.SourceType.Mouse;

        private Dictionary<Button, ButtonAudio> cachedButtonAudio = new Dictionary<Button, ButtonAudio>();

        [Header("Tutorial")]
        [SerializeField] protected TutorialPopupSet[] tutorialPopups;

        /// <summary>
        /// Static, so setting it stops tutorial popup checks in every view at once.
        /// </summary>
        public static bool BlockTutorialPopupRefreshes { get; set; }

        public virtual void AstroInitialise(Controller astroController)
        {
            this.astroController = astroController;
            // The handler is removed before it is added, so calling AstroInitialise twice keeps
            // one subscription.
            Controller.onGUI -= this.OnSafeGUIInternal;
            Controller.onGUI += this.OnSafeGUIInternal;
        }

        public override void PostInitialise()
        {
            base.PostInitialise();

            // Same remove-then-add pattern as in AstroInitialise, here for the input-device event.
            ActiveInputDeviceTracker.instance.OnSourceSwitched -= this.OnSourceSwitchedInternal;
            ActiveInputDeviceTracker.instance.OnSourceSwitched += this.OnSourceSwitchedInternal;
        }

        private void OnSourceSwitchedInternal(ActiveInputDeviceTracker.SourceType source)
        {
            // Unity's == reports a destroyed component as null while the static event still holds
            // the delegate, so the handler detaches itself on its next call.
            if (this == null)
            {
                ActiveInputDeviceTracker.instance.OnSourceSwitched -= this.OnSourceSwitchedInternal;
                return;
            }

            if (this.visible)
            {
                this.OnSourceSwitched(source);
            }
        }

        protected virtual void OnSourceSwitched(ActiveInputDeviceTracker.SourceType source)
        {

        }

        protected void ListenUpdate<TMessage>(Action<TMessage> callback) where TMessage : NetMessages.Message
        {
            this.astroController.clientStream.Listen<TMessage>((m) =>
            {
                // Messages are dropped, not queued, while the view is closed, so a reopened view
                // must fetch fresh state itself. The view's runtime type name is passed along with
                // the listener.
                if (this.state != State.Closed)
                {
                    callback.Invoke(m);
                }
            }, this.GetType().Name);
        }

        public virtual void RefreshGlyphs()
        {
            foreach (var glyph in GetComponentsInChildren<UIActionGlyph>(true))
            {
                glyph.Refresh();
            }
        }

        public virtual void SetClientAndAgency(Client client, Agency agency)
        {
            this.client = client;
            this.agency = agency;

            // Goes through Refresh, so nothing is drawn unless the view is visible and both values
            // are non-null.
            this.Refresh();
        }

        protected override void OnVisible()
        {
            base.OnVisible();
            this.Refresh();
            // Order: content first, then input glyphs, then tutorial popups, which are judged on
            // the refreshed view.
            this.RefreshGlyphs();
            this.RefreshTutorialPopups();
        }

        public void Refresh()
        {
            if (this.ready && this.visible && !Host.isReplayingHistory)
            {
                this._Refresh();
            }
        }

        /// <summary>
        /// Sends at most one tutorial popup. It stops if popups are blocked, the tutorial stat is
        /// missing, the view has no popup sets, or the popup manager already has one queued.
        /// </summary>
        public void RefreshTutorialPopups()
        {
            if (BlockTutorialPopupRefreshes)
            {
                return;
            }

            if (!GameStats.HasEntry("Tutorial", "Tutorial_Active"))
            {
                return;
            }

            if (this.tutorialPopups == null)
            {
                return;
            }

            if (TutorialPopupManager.HasNext)
            {
                return;
            }

            TutorialPopupSet highestPrioritySet = null;

            foreach (TutorialPopupSet popupSet in this.tutorialPopups)
            {
                if (popupSet?.primaryPopup == null || popupSet.primaryPopup.popupData == null)
                {
                    continue;
                }

                TutorialPopupData popupData = popupSet.primaryPopup.popupData;
                bool isValid = popupSet.IsValid(this.agency, this.astroController.simulation, GetTutorialPopupMission());

                if (isValid)
                {
                    // A lower priority number wins. With valid sets at priority 3 then 1, the
                    // second is chosen. On a tie the earlier set in the array is kept.
                    if (highestPrioritySet == null || highestPrioritySet.primaryPopup.popupData.priority > popupData.priority)
                    {
                        highestPrioritySet = popupSet;
                    }
                }
            }

            highestPrioritySet?.Send(this.agency, this.astroController.simulation, GetTutorialPopupMission());
        }

        protected virtual Mission GetTutorialPopupMission()
        {
            return null;
        }

        protected virtual void _Refresh()
        {
            // To be overridden in derived classes
        }

        public override bool OnActionTriggered(object action, UIActionSet.ETriggerType triggerType)
        {
            if (MouseControl.IsDragging)
            {
                return false;
            }

            // The action must be a string naming a UIAction member. Any other name makes
            // Enum.Parse throw, and a non-string makes the cast throw. While the mouse drags,
            // every action is refused.
            return base.OnActionTriggered((UIAction)Enum.Parse(typeof(UIAction), (string)action), triggerType);
        }

        protected void GoBackToDefaultContext()
        {
            this.astroController.clientViewer.EnterDefaultContext();
        }

        /// <summary>
        /// Same behaviour as in AstroPopupElement: click only when usable, and sound optionally,
        /// even for a blocked click.
        /// </summary>
        public void InvokeIfEnabled(Button button, bool tryPlayButtonAudio = false)
        {
            if (button.interactable && button.isActiveAndEnabled)
            {
                button.onClick.Invoke();
            }

            if (tryPlayButtonAudio && this.TryGetButtonAudio(button, out ButtonAudio audio))
            {
                audio.Select(button.interactable);
            }
        }

        /// <summary>
        /// Caches only buttons that have a ButtonAudio. The others are searched again on every
        /// call.
        /// </summary>
        private bool TryGetButtonAudio(Button button, out ButtonAudio audio)
        {
            if (this.cachedButtonAudio.ContainsKey(button))
            {
                audio = this.cachedButtonAudio[button];
            } 
            else
            {
                audio = button.GetComponent<ButtonAudio>();
                if (audio != null)
                {
                    this.cachedButtonAudio.Add(button, audio);
                }
            }

            return audio != null;
        }

        protected void SelectPrevToggle(Toggle[] toggles, bool loop = false)
        {
            this.SelectNextToggle(toggles, true, loop);
        }

        protected void SelectNextToggle(Toggle[] toggles, bool loop = false)
        {
            this.SelectNextToggle(toggles, false, loop);
        }

        /// <summary>
        /// Starts from a toggle that is on and tries up to Length steps in the given direction,
        /// taking the first one that is active and interactable. With loop, Mathf.Repeat wraps: 4
        /// toggles, on at 3, next gives k=4→0, and previous from 0 gives −1→3. Without loop, k is
        /// clamped, so from the last toggle every step lands on it again and can select the same
        /// toggle. If nothing fits, the next toggle that is on is tried.
        /// </summary>
        private void SelectNextToggle(Toggle[] toggles, bool previous = false, bool loop = false)
        {
            for (int i = 0; i < toggles.Length; i++)
            {
                if (toggles[i].isOn)
                {
                    for (int j = 0; j < toggles.Length; j++)
                    {
                        int k = previous ? i - 1 - j : i + 1 + j;

                        if (loop)
                        {
                            k = (int)Mathf.Repeat(k, toggles.Length);
                        }
                        else
                        {
                            k = Mathf.Clamp(k, 0, toggles.Length - 1);
                        }

                        if(toggles[k].gameObject.activeInHierarchy && toggles[k].interactable)
                        {
                            toggles[k].SelectAndSetOn();
                            return;
                        }
                    }
                }
            }

            // If no toggle is on or no step found a usable one, the fallback picks the last usable
            // toggle for previous and the first for next.
            if (previous)
            {
                for (int i = toggles.Length - 1; i >= 0; i--)
                {
                    if (toggles[i].gameObject.activeInHierarchy && toggles[i].interactable)
                    {
                        toggles[i].SelectAndSetOn();
                        return;
                    }
                }

                return;
            }

            for (int i = 0; i < toggles.Length; i++)
            {
                if (toggles[i].gameObject.activeInHierarchy && toggles[i].interactable)
                {
                    toggles[i].SelectAndSetOn();
                    return;
                }
            }
        }

        private void OnSafeGUIInternal(Rect screenRect)
        {
            // Same self-detach as OnSourceSwitchedInternal, for the static onGUI event.
            if (this == null)
            {
                Controller.onGUI -= this.OnSafeGUIInternal;
                return;
            }

            if (this.visible)
            {
                OnSafeGUI(screenRect);
            }
        }

        protected virtual void OnSafeGUI(Rect screenRect)
        {
            // To be overridden in derived classes
        }
    }
}
