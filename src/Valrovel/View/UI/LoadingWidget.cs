using DG.Tweening;
using UnityEngine;

namespace Valrovel.View
{
    /// <summary>
    /// The spinning loading icon: fades in and out through its canvas group.
    /// </summary>
    public class LoadingWidget : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private float fadeDuration = 0.25f;

        private CanvasGroup Group => canvasGroup != null ? canvasGroup : (canvasGroup = GetComponent<CanvasGroup>() ?? gameObject.AddComponent<CanvasGroup>());

        public Tween TweenIn()
        {
            DOTween.Kill(Group);
            return Group.DOFade(1f, fadeDuration);
        }

        public Tween TweenOut()
        {
            DOTween.Kill(Group);
            return Group.DOFade(0f, fadeDuration);
        }

        /// <summary>
        /// Hides the widget at once.
        /// </summary>
        public void Clear()
        {
            DOTween.Kill(Group);
            Group.alpha = 0f;
            gameObject.SetActive(false);
        }
    }
}
