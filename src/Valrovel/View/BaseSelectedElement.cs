/*
 * Shows and hides a screen element, optionally sliding it horizontally with DOTween instead of
 * only switching it on and off. wasActive holds the last requested state, so repeating SetActive
 * with the same value starts no new slide. AstroInitialise snaps the element to its hidden offset
 * at once.
 */
using UnityEngine;
using DG.Tweening;

namespace Valrovel.View
{
    public class BaseSelectedElement : BaseScreenElement
    {
        [Header("Tween")]
        [SerializeField]
        private bool doTween = false;
        private Tween tween = null;

        private bool wasActive = false;
        public bool IsActive => wasActive;

        private void TweenIn(float duration)
        {
            if(doTween)
                GetComponent<RectTransform>().DOAnchorPosX(0f, duration).SetEase(Ease.OutQuad);
        }

        private void TweenOut(float duration)
        {
            if(doTween)
                GetComponent<RectTransform>().DOAnchorPosX(768 - 12, duration).SetEase(Ease.OutQuad);
        }

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            // A zero duration places it at the hidden offset immediately, and only when doTween is
            // set.
            TweenOut(0f);
        }

        public override void SetActive(bool isActive)
        {
            base.SetActive(isActive);

            if (isActive != wasActive)
            {
                // The state is stored before the slide starts, so a call during a slide compares
                // against the newest request.
                wasActive = isActive;

                if (isActive)
                {
                    // The object must be active before the tween is visible; with doTween,
                    // deactivation keeps it active and only slides it out.
                    gameObject.SetActive(isActive);
                    TweenIn(0.25f);
                }
                else
                {
                    if (doTween)
                        gameObject.SetActive(true);
                    TweenOut(0.25f);
                }
            }

            wasActive = isActive;
        }
    }
}
