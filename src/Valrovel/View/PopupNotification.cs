using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    /// <summary>
    /// Fades a localised message in, keeps it on screen for visibleTime, fades it out and then
    /// closes itself. With the defaults the fade-in runs 0 to 0.5 s, the fade-out runs 2.5 to 3.0
    /// s, and Close is called at 3.0 s.
    /// </summary>
    public class PopupNotification : AstroPopupElement
    {
        [SerializeField] float visibleTime = 2;
        [SerializeField] float fadeTime = 0.5f;
        [SerializeField] Ease fadeEase = Ease.InOutQuad;
        [Space]
        [SerializeField] AutoLocalise message = null;
        [SerializeField] CanvasGroup canvasGroup = null;

        Tween tween;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);
            // A priority of -99 is set on every initialisation.
            Priority = -99;
        }

        public void Setup(string localisationTag)
        {
            message.tag = localisationTag;
            // Alpha starts at 0 so that the fade-in set up in OnFocused begins from fully
            // transparent.
            canvasGroup.alpha = 0;
        }

        protected override void OnFocused()
        {
            base.OnFocused();

            float time = 0;
            Sequence sequence = DOTween.Sequence();
            sequence.Insert(time, canvasGroup.DOFade(1, fadeTime).SetEase(fadeEase));
            time += fadeTime + visibleTime;
            sequence.Insert(time, canvasGroup.DOFade(0, fadeTime).SetEase(fadeEase));
            time += fadeTime;

            sequence.InsertCallback(time, () =>
            {
                Close();
            });

            tween = sequence;
        }

        protected override void PlayClose()
        {
            // The running sequence is killed first so its scheduled Close callback cannot fire
            // after the popup has already closed.
            if (tween != null)
            {
                tween.Kill();
                tween = null;
            }

            base.PlayClose();
        }
    }
}
