/*
 * Runs the single tutorial tooltip on screen through static Show, Hide and Refresh calls. Show
 * first validates the data. A coroutine then waits the settings delay before Show_INTERNAL fills
 * the element and fades the canvas group in. Hide cancels any pending wait and fades out. Update
 * keeps a visible tooltip following the mouse or gamepad cursor, and every static call shares the
 * instance, the last requesting transform and the pending coroutine.
 */
using UnityEngine;

using System;
using System.Collections;

using DG.Tweening;

using Valrovel.View;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// Stores and controls the Tootltip UI.
    /// </summary>
    public class TutorialTooltipManager : MonoBehaviour
    {
        #region Singleton
        private static TutorialTooltipManager instance;

        /// <summary>
        /// Records which context requested the latest Show, so Hide with a rect only closes the
        /// tooltip that rect opened.
        /// </summary>
        private static RectTransform lastTooltipTransform;
        /// <summary>
        /// Holds the pending ShowRoutine so that a later Show or Hide can cancel a delay that has
        /// not finished.
        /// </summary>
        private static Coroutine delayedRoutine;

        [Header("Controller")]
        [SerializeField] private UIStateController stateController;

        [Header("Tooltip")]
        [SerializeField] private Camera cam;
        [Space()]
        [SerializeField] private TutorialTooltipElement tooltipElement;

        [Header("View")]
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private float tweenTime = 0.25f;
        [SerializeField] private Ease tweenEase = Ease.InOutQuad;

        private Tween tween;

        private bool isShowing;
        /// <summary>
        /// Stored by Show_INTERNAL so that Update keeps positioning with the same setting while the
        /// tooltip is visible.
        /// </summary>
        private bool preventObscuringContext;

        private static bool IsUsingKBAM
        {
            get { return !ActiveInputDeviceTracker.LastSourceWasController; }
        }
        
        /// <summary>
        /// Get the current mouse position or cursor position when using Gamepad.
        /// </summary>
        static Vector2 GetCursorPosition()
        {
            if (IsUsingKBAM)
                return Input.mousePosition;

            return GamepadUICursor.instance.GetCursorScreenPosition();
        }

        public void Awake()
        {
            // Only the first manager becomes the instance; any later one returns before
            // subscribing to events or hiding itself.
            if (instance == null)
                instance = this;
            else
                return;

            UIStateController.OnControllerCursorStateChange += delegate (bool isActive)
           {
               if (!isActive)
                   Hide();
           };

            stateController.OnStateChanged += OnStateChanged;

            // A zero-length fade to transparent, so the tooltip starts hidden and its element is
            // deactivated when that tween completes.
            Display(false, true);

            isShowing = false;
        }

        void OnStateChanged(UIViewState state)
        {
            if (state == null || state.entries == null || state.entries.Length == 0)
                return;

            ITutorialBackground bg = null;
            // Takes the first entry whose element implements ITutorialBackground and fetches its
            // live instance from the controller. When there is none, null is passed on.
            UIViewState.Entry entry = Array.Find(state.entries, (e) => e.element is ITutorialBackground);
            if (entry != null && entry.element != null)
                bg = stateController.ElementPrefabInstances[entry.element] as ITutorialBackground;

            tooltipElement.CacheBackgroundSetter(bg);
        }

        /// <summary>
        /// Show the prefab and set it with the given tooltip data.
        /// </summary>
        public static void Show(RectTransform contextRt, TutorialTooltipData data, DataBinding binding, bool preventObscuringContext = true, float overrideWidth = -1f)
        {
            if (instance == null)
                return;

            // Recorded before validation, so even a Show whose data fails validation becomes the
            // transform that Hide(rect) compares against.
            lastTooltipTransform = contextRt;

            // Stop any previous routine so we don't stack up the queues.
            if (delayedRoutine != null)
                instance.StopCoroutine(delayedRoutine);

            Controller c = Controller.Instance;
            if (c != null && c.activeClient != null)
            {
                Mission m = binding != null ? binding.TryGetValue<Mission>() : null;
                // With an active client, the data must pass IsValid for that agency, the
                // simulation and the bound mission (null without a binding); with no controller or
                // client, no validation runs. Because the previous routine was already stopped,
                // invalid data also cancels a pending show.
                if (data != null && data.IsValid(c.activeClient.agency, c.simulation, m))
                    delayedRoutine = instance.StartCoroutine(instance.ShowRoutine(contextRt, data, preventObscuringContext, overrideWidth));
            }
            else
                delayedRoutine = instance.StartCoroutine(instance.ShowRoutine(contextRt, data, preventObscuringContext, overrideWidth));
        }

        IEnumerator ShowRoutine(RectTransform contextRt, TutorialTooltipData data, bool preventObscuringContext, float overrideWidth = -1f)
        {
            float timer = GetDelayTime();
            // Counts down by frame time, so a 0.5 second delay at 60 frames per second waits about
            // 30 frames. A delay of zero or less skips the loop and shows during the
            // StartCoroutine call itself.
            while (timer > 0)
            {
                timer -= Time.deltaTime;
                yield return null;
            }

            Show_INTERNAL(contextRt, data, preventObscuringContext, overrideWidth);
        }

        /// <summary>
        /// Returns the time to wait before showing the tooltip. Based upon Settings.
        /// </summary>
        static float GetDelayTime()
        {
            if (Controller.Instance == null || Controller.Instance.settings == null || Controller.Instance.settings.general == null)
                return 0;

            return Controller.Instance.settings.general.tooltipDelay;
        }

        /// <summary>
        /// Hide the Tooltip prefab.
        /// </summary>
        public static void Hide(RectTransform rect = null)
        {
            if (instance == null)
                return;

            // A null rect hides unconditionally; a rect other than the last requester is ignored,
            // so it cannot close a tooltip opened by another context.
            if (rect != null && rect != lastTooltipTransform)
                return;

            if (delayedRoutine != null)
                instance.StopCoroutine(delayedRoutine);

            lastTooltipTransform = null;
            instance.Hide_INTERNAL();
        }

        /// <summary>
        /// Refreshes the tooltip prefab with whatever the last updates were.
        /// </summary>
        public static void Refresh()
        {
            if (instance == null)
                return;

            instance.Refresh_INTERNAL();
        }

        void Show_INTERNAL(RectTransform contextRt, TutorialTooltipData data, bool preventObscuringContext, float overrideWidth = -1f)
        {
            this.preventObscuringContext = preventObscuringContext;

            tooltipElement.Set(contextRt, data, overrideWidth);

            // When already showing, only the content changes, with no repositioning or new fade.
            // When hidden, an alpha above zero means a fade-out is still running, so the tooltip
            // fades back in where it is.
            if (!isShowing)
            {
                // Only Set the position if the tooltip was hidden.
                // This way the Tooltip can progress to a new tooltip from that point in-game
                if (Math.Abs(canvasGroup.alpha) < Mathf.Epsilon)
                    tooltipElement.SetPosition(cam, GetCursorPosition(), preventObscuringContext);

                Display(true);
            }

            isShowing = true;
        }

        void Hide_INTERNAL()
        {
            if (!isShowing)
                return;

            Display(false);

            isShowing = false;
        }

        void Refresh_INTERNAL()
        {
            // Skips the refresh while the element is inactive, which is the state after a fade-out
            // has completed.
            if (tooltipElement.isActiveAndEnabled)
                tooltipElement.Refresh();
        }

        public void Update()
        {
            if (tooltipElement == null || cam == null)
                return;

            if (tooltipElement.isActiveAndEnabled)
                tooltipElement.UpdatePosition(cam, GetCursorPosition(), preventObscuringContext);
        }

        /// <summary>
        /// Tweens the opacity of the tooltip.
        /// </summary>
        void Display(bool show, bool instant = false)
        {
            // Kill(false) stops the previous fade without completing it, so a fade-out interrupted
            // by a show never runs its deactivate callback.
            tween?.Kill(false);

            float alpha = show ? 1f : 0f;
            float duration = instant ? 0f : tweenTime;

            var t = canvasGroup.DOFade(alpha, duration).SetEase(tweenEase);
            // The element is activated when a fade-in starts and deactivated only after a fade-out
            // finishes, so it stays visible for the whole fade.
            if (show)
                t.onPlay += delegate
                {
                    tooltipElement.gameObject.SetActive(true);
                };
            else
                t.onComplete += delegate
                {
                    tooltipElement.gameObject.SetActive(false);
                };

            tween = t;
        }
        #endregion Singleton
    }
}
