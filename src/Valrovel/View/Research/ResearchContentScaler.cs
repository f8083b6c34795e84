/*
 * Pads this RectTransform's left edge by a curve sampled at how far the UI canvas scale exceeds 1.
 */
using UnityEngine;

namespace Valrovel.View.Research
{
    public class ResearchContentScaler : MonoBehaviour
    {
        public AnimationCurve leftPaddingCurve ;

        public void Refresh()
        {
            var ui = Controller.Instance.gameUI;
            // Scales at or below 1 clamp to 0, e.g. 1.25 samples the curve at 0.25.
            var scaling = Mathf.Max(0f,ui.CanvasScale-1f);
            var padding = leftPaddingCurve.Evaluate(scaling);
            
            SetLeft((RectTransform)transform,padding);
        }

        
        static void SetLeft (RectTransform rectTransform, float left)
        {
            rectTransform.offsetMin = new Vector2(left, rectTransform.offsetMin.y);
        }
    }
}
