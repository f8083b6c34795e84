using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.RaceToMars
{
    /// <summary>
    /// The tick box of a Mars readiness objective: shown complete or not at once, or ticked with
    /// an animation when the objective is completed while the screen is open.
    /// </summary>
    public class ObjectiveTweener : MonoBehaviour
    {
        [SerializeField] private Image checkbox = default;
        [SerializeField] private Sprite checkboxIncomplete = default;
        [SerializeField] private Sprite checkboxComplete = default;
        [Space]
        [SerializeField] private RectTransform checkmark = default;
        [SerializeField] private CanvasGroup completeGroup = default;
        [SerializeField] private float tweenTime = 0.4f;
        [SerializeField] private Ease tweenEase = Ease.OutBack;

        private Tween tween;
        private bool showAsComplete;

        /// <summary>
        /// Setting it shows the state at once, stopping a tick animation that is still running.
        /// </summary>
        public bool ShowAsComplete
        {
            get { return showAsComplete; }
            set
            {
                tween?.Kill();
                tween = null;
                SetComplete(value);
                if (checkmark)
                {
                    checkmark.localScale = Vector3.one;
                }
                if (completeGroup)
                {
                    completeGroup.alpha = value ? 1f : 0f;
                }
            }
        }

        public void TweenCompleteObjective()
        {
            tween?.Kill();
            SetComplete(true);

            Sequence sequence = DOTween.Sequence();
            if (checkmark)
            {
                checkmark.localScale = Vector3.zero;
                sequence.Join(checkmark.DOScale(Vector3.one, tweenTime).SetEase(tweenEase));
            }
            if (completeGroup)
            {
                completeGroup.alpha = 0f;
                sequence.Join(completeGroup.DOFade(1f, tweenTime));
            }

            // Runs on unscaled time, so the tick still plays while the game is paused.
            sequence.SetUpdate(true);
            tween = sequence;
        }

        private void SetComplete(bool complete)
        {
            showAsComplete = complete;
            if (checkbox)
            {
                checkbox.sprite = complete ? checkboxComplete : checkboxIncomplete;
            }
            if (checkmark)
            {
                checkmark.gameObject.SetActive(complete);
            }
        }

        private void OnDisable()
        {
            tween?.Kill();
            tween = null;
        }
    }
}
