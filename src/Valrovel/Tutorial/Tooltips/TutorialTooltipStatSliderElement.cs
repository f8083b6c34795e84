/*
 * Fills a tooltip stat row that adds a slider, showing a current value out of a total. Every Set
 * overload ends in the private Set, which writes the current and total values and zeroes the
 * increase and decrease values. SetSliderIncrease and SetSliderDecrease therefore only persist
 * when called after Set. The icon slot shows a sprite, a text glyph or nothing, and the checkbox
 * overload turns the checkbox back on after the private Set has hidden it.
 */
using UnityEngine;
using UnityEngine.UI;
using Coffee.UIExtensions;

namespace Valrovel.Tutorial.Tooltips
{  
    public class TutorialTooltipStatSliderElement : MonoBehaviour
    {
        [Header("View")]
        [SerializeField] private Image iconBackground;
        [SerializeField] private Image icon;
        [SerializeField] private TextSetter iconText;
        [SerializeField] private TextSetter keyText;
        [SerializeField] private TextSetter valueText;
        [SerializeField] private GameObject background;
        [SerializeField] private GameObject checkboxObject;
        [SerializeField] private GameObject checkboxTickObject;
        [SerializeField] private UISlider slider;

        [Header("Colour")]
        [SerializeField] private Color iconBackgroundColor;

        public void Set(Sprite spr, string key, string value, float sliderCurrent, float sliderTotal, bool isOn, bool showIconBackground = true, bool showBackground = false)
        {
            Set(spr, key, value, sliderCurrent, sliderTotal, showIconBackground, showBackground);
            // Has to come after the inner Set, which deactivates the checkbox.
            checkboxObject.SetActive(true);
            checkboxTickObject.SetActive(isOn);
        }

        public void Set(string textIcon, string key, string value, float sliderCurrent, float sliderTotal, bool showIconBackground = true, bool showBackground = false)
        {
            // A null or empty glyph hides the whole icon slot through the icon's parent; otherwise
            // the glyph replaces the sprite image.
            if (string.IsNullOrEmpty(textIcon))
            {
                icon.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                icon.gameObject.SetActive(false);
                iconText.gameObject.SetActive(true);
                iconText.text = textIcon;
                iconBackground.color = showIconBackground ? iconBackgroundColor : Color.clear;
                icon.transform.parent.gameObject.SetActive(true);
            }
            Set(key, value, sliderCurrent, sliderTotal, showBackground);
        }

        public void Set(Sprite spr, string key, string value, float sliderCurrent, float sliderTotal, bool showIconBackground = true, bool showBackground = false)
        {
            // A null sprite hides the slot instead of showing an empty image.
            if (spr != null)
            {
                icon.sprite = spr;
                icon.gameObject.SetActive(true);
                iconText.gameObject.SetActive(false);
                iconBackground.color = showIconBackground ? iconBackgroundColor : Color.clear;
                icon.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                icon.transform.parent.gameObject.SetActive(false);
            }
            Set(key, value, sliderCurrent, sliderTotal, showBackground);
        }

        public void SetSliderIncrease(float increase)
        {
            // Any later Set call overwrites this back to zero.
            this.slider.IncreaseValue = increase;
        }

        public void SetSliderDecrease(float decrease)
        {
            this.slider.DecreaseValue = decrease;
        }

        private void Set(string key, string value, float sliderCurrent, float sliderTotal, bool showBackground = false)
        {
            this.slider.CurrentValue = sliderCurrent;
            this.slider.TotalValue = sliderTotal;
            // Clears any increase or decrease left from an earlier use of this row, so a reused
            // element shows only the new current and total.
            this.slider.IncreaseValue = 0f;
            this.slider.DecreaseValue = 0f;

            // A null or empty key or value hides its text object.
            if (string.IsNullOrEmpty(key))
            {
                keyText.gameObject.SetActive(false);
            }
            else
            {
                keyText.text = key;
                keyText.gameObject.SetActive(true);
            }
            if (string.IsNullOrEmpty(value))
            {
                valueText.gameObject.SetActive(false);
            }
            else
            {
                valueText.text = value;
                valueText.gameObject.SetActive(true);
            }

            // The checkbox is hidden here; only the isOn overload shows it again.
            background.gameObject.SetActive(showBackground);
            checkboxObject.SetActive(false);
        }
    }
}
