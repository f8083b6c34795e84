/*
 * Base for summary stat rows, holding the stat name and value text plus a fade-in that subclasses
 * can override.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel
{
    public class GameSummaryStatBase : MonoBehaviour
    {
        [Header("Canvas Group")]

        [SerializeField]
        private CanvasGroup canvasGroup;

        [Header("Text")]

        [SerializeField]
        protected AutoLocalise textStatName;

        [SerializeField]
        protected TextSetter textStatValue;

        public virtual Tween AnimateIn(float startDelay = 0)
        {
            // Alpha is zeroed at once, so with a startDelay of 0.2 the row is fully visible at 0.7
            // seconds.
            canvasGroup.alpha = 0;
            Sequence sequence = DOTween.Sequence();
            sequence.PrependInterval(startDelay).Append(canvasGroup.DOFade(1, 0.5f));
            return sequence;
        }
    }
}
