/*
 * Controls a screen-wide canvas group that turns the view black, either at once or by fading, and
 * blocks input while it is black. The first instance claims the static instance, and later ones
 * destroy themselves. Every entry point kills the stored tween and replaces or clears it, so only
 * the latest fade runs and TweenIsActive reflects it. The FadeInOut variants fade to black, run a
 * callback and fade back. The coroutine variant waits on a condition and shows a loading widget
 * once the wait exceeds waitTime seconds.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.View
{
    public class Blackout : MonoBehaviour
    {

        public static Blackout instance;

        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private LoadingWidget loadingWidget;

        private Tween tween;
        public float tweenTime = 1;
        public float waitTime = 3;
        private const float OnValue = 1;
        private const float OffValue = 0;

        public bool TweenIsActive
        {
            // Set clears the reference, so this reads false after any Set call.
            get
            {
                // Support tween killing from Blackout.Set
                if (tween != null)
                    return tween.active && tween.IsPlaying();

                return false;
            }
        }

       public void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else
            {
                // A duplicate returns before the reset below, so it does not touch the surviving
                // instance's canvas or widget.
                Destroy(gameObject);
                return;
            }

            canvasGroup.alpha = OffValue;
            loadingWidget.gameObject.SetActive(false);
            SetInteractable(false);
        }

        /// <summary>
        /// Turn screen black
        /// </summary>
        /// <param name="on">Turn black or off</param>
        public void Set(bool on)
        {
            // Killing first stops a running fade from overwriting the alpha set here.
            tween?.Kill();
            tween = null;
            if (on)
            {
                canvasGroup.alpha = OnValue;
                SetInteractable(true);
            }
            else
            {
                canvasGroup.alpha = OffValue;
                SetInteractable(false);
            }
        }

        /// <summary>
        /// Tween bool screen black or not
        /// </summary>
        public void Fade(bool fadeIn, Action callback = null)
        {
            tween?.Kill();
            if (fadeIn)
            {
                tween = canvasGroup.DOFade(OnValue, tweenTime);
                // Input is blocked when the fade in starts and released when the fade out starts,
                // not when either finishes.
                SetInteractable(true);
            }
            else
            {
                tween = canvasGroup.DOFade(OffValue, tweenTime);
                SetInteractable(false);
            }

            // A tween killed by a later call does not complete, so its callback is skipped.
            tween.onComplete += () => callback?.Invoke();
        }

        /// <summary>
        /// Tween bool screen black or not
        /// </summary>
        public void Fade(float time, bool fadeIn, Action callback = null)
        {
            tween?.Kill();
            if (fadeIn)
            {
                tween = canvasGroup.DOFade(OnValue, time);
                SetInteractable(true);
            }
            else
            {
                tween = canvasGroup.DOFade(OffValue, time);
                SetInteractable(false);
            }

            tween.onComplete += () => callback?.Invoke();
        }

        public void FadeInOut(Action callback, Func<bool> waitUntil)
        {
            StartCoroutine(FadeInOutRoutine(callback, waitUntil));
        }

        public void FadeInOut(Action callback, Func<bool> waitUntil, Action postCallback)
        {
            StartCoroutine(FadeInOutRoutine(callback, waitUntil, postCallback));
        }

        private IEnumerator FadeInOutRoutine(Action callback = null, Func<bool> waitUntil = null, Action postCallback = null)
        {
            tween?.Kill();
            SetInteractable(true);
            var tweenIn = DOTween.Sequence();
            tweenIn.Append(canvasGroup.DOFade(OnValue, tweenTime));
            tween = tweenIn;
            yield return tweenIn.WaitForCompletion(true);

            callback?.Invoke();
            // Waits one frame after the callback before the first check of waitUntil.
            yield return null;
            var loadingIconActive = false;
            if (waitUntil != null)
            {
                var time = 0f;
                // The condition is polled once per frame while time accumulates Time.deltaTime.
                // With waitTime 3, the widget appears on the first frame after 3 seconds of
                // waiting and is shown at most once.
                while (!waitUntil.Invoke())
                {
                    if (time > waitTime && !loadingIconActive)
                    {
                        loadingWidget.gameObject.SetActive(true);
                        loadingWidget.TweenIn();
                        loadingIconActive = true;
                    }

                    yield return null;
                    time += Time.deltaTime;
                }
            }

            postCallback?.Invoke();
            SetInteractable(false);
            var tweenOut = DOTween.Sequence();
            // Join on the empty sequence makes the widget's fade out run alongside the canvas
            // fade. The coroutine ends without waiting for either.
            tweenOut.Join(canvasGroup.DOFade(OffValue, tweenTime));
            if (loadingIconActive)
            {
                tweenOut.Join(loadingWidget.TweenOut());
                tweenOut.onComplete += () => loadingWidget.gameObject.SetActive(false);
            }
            tween = tweenOut;
        }

        /// <summary>
        /// Tween in, pause then tween out
        /// </summary>
        public void FadeInOut(Action callback = null)
        {
            tween?.Kill();
            SetInteractable(true);
            var tweenIn = DOTween.Sequence();
            tweenIn.Append(canvasGroup.DOFade(OnValue, tweenTime));
            // Input is released at the callback, once fully black and before the hold.
            tweenIn.AppendCallback(() =>
            {
                SetInteractable(false);
                callback?.Invoke();
            });
            // With tweenTime 1 this gives 1 s of fade in, a 0.5 s hold and 1 s of fade out, 2.5 s
            // in total.
            tweenIn.AppendInterval(tweenTime / 2);
            tweenIn.Append(canvasGroup.DOFade(OffValue, tweenTime));
            tween = tweenIn;
        }

        public void FadeInOut(float time, Action callback = null)
        {
            tween?.Kill();
            SetInteractable(true);
            var tweenIn = DOTween.Sequence();
            tweenIn.Append(canvasGroup.DOFade(OnValue, time));
            tweenIn.AppendCallback(() =>
            {
                SetInteractable(false);
                callback?.Invoke();
            });
            tweenIn.AppendInterval(time / 2);
            tweenIn.Append(canvasGroup.DOFade(OffValue, time));
            tween = tweenIn;
        }

        public void SetInteractable(bool interactable)
        {
            canvasGroup.interactable = interactable;
            // Blocking raycasts lets the overlay stop clicks. The game UI flag is set only when
            // both Controller.Instance and its gameUI exist.
            canvasGroup.blocksRaycasts = interactable;

            if (Controller.Instance != null && Controller.Instance.gameUI != null)
                Controller.Instance.gameUI.DisableInputAction = interactable;
        }
    }
}
