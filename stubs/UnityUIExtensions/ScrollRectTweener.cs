// Stand-in for the Unity UI Extensions library (UnityEngine.UI.Extensions): ScrollRectTweener and the RectTransform helper the game calls.
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    /// <summary>Moves its ScrollRect to a normalized position over a short time.</summary>
    public class ScrollRectTweener : MonoBehaviour
    {
        public float moveDuration = 0.25f;

        ScrollRect scrollRect;
        Vector2 start;
        Vector2 target;
        float elapsed;
        bool moving;

        ScrollRect Scroll => scrollRect != null ? scrollRect : (scrollRect = GetComponent<ScrollRect>());

        public void ScrollHorizontal(float normalizedX)
        {
            if (Scroll == null) return;
            StartMove(new Vector2(normalizedX, Scroll.normalizedPosition.y));
        }

        public void ScrollVertical(float normalizedY)
        {
            if (Scroll == null) return;
            StartMove(new Vector2(Scroll.normalizedPosition.x, normalizedY));
        }

        void StartMove(Vector2 to)
        {
            start = Scroll.normalizedPosition;
            target = to;
            elapsed = 0f;
            moving = true;
        }

        void Update()
        {
            if (!moving || Scroll == null) return;
            elapsed += Time.unscaledDeltaTime;
            float t = moveDuration > 0f ? Mathf.Clamp01(elapsed / moveDuration) : 1f;
            Scroll.normalizedPosition = Vector2.Lerp(start, target, t);
            if (t >= 1f) moving = false;
        }
    }

    public static class RectTransformExtension
    {
        /// <summary>
        /// The anchoredPosition that puts the centre of <paramref name="to"/> on the centre of
        /// <paramref name="from"/>.
        /// </summary>
        public static Vector2 switchToRectTransform(this RectTransform from, RectTransform to)
        {
            Vector3 worldCentre = from.TransformPoint(from.rect.center);
            Vector3 local = to.parent != null ? to.parent.InverseTransformPoint(worldCentre) : worldCentre;
            Vector2 centreOffset = Vector2.Scale(to.rect.center, to.localScale);
            Vector2 shift = (Vector2)local - centreOffset - (Vector2)to.localPosition;
            return to.anchoredPosition + shift;
        }
    }
}
