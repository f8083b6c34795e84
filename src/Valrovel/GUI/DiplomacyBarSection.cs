/*
 * One segment of a diplomacy bar: callers place and size it along x with SetWidthAndOffset and set
 * its image fill with SetFillAmount. OnValidate pushes the inspector value through the same fill
 * path.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.GUI
{
    public class DiplomacyBarSection : MonoBehaviour
    {
        [SerializeField]
        private Image fill;

        [SerializeField]
        [Range(0f, 1f)]
        private float fillAmount;

        public RectTransform rectTransform => transform as RectTransform;

        private void OnValidate()
        {
            SetFillAmount(fillAmount);
        }

        public void SetWidthAndOffset(float width, float offset)
        {
            // Only x changes on anchoredPosition and sizeDelta, and the y values are read back and
            // kept.
            Vector3 anchoredPosition = rectTransform.anchoredPosition;
            anchoredPosition.x = offset;
            rectTransform.anchoredPosition = anchoredPosition;

            Vector3 sizeDelta = rectTransform.sizeDelta;
            sizeDelta.x = width;
            rectTransform.sizeDelta = sizeDelta;

        }

        public void SetFillAmount(float fillAmount)
        {
            this.fillAmount = fillAmount;
            if (fill)
            {
                fill.fillAmount = fillAmount;
            }
        }
    }
}
