/*
 * Fills a tooltip stat row whose icon slot shows a sprite, a text glyph or nothing, followed by
 * key and value texts and an optional checkbox. Each public overload sets up the icon slot and
 * then goes through the private Set, which shows or hides the key and value by emptiness and hides
 * the checkbox. The checkbox overload turns the checkbox back on afterwards, so that order must
 * hold.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipStatElement : MonoBehaviour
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

        [Header("Colour")]
        [SerializeField] private Color iconBackgroundColor;

        public void Set(string key, bool isOn, bool showBackground = false)
        {
            // Resolves to the checkbox overload with a null sprite, so the icon slot is hidden,
            // the null value hides the value text and the checkbox shows isOn.
            Set(null, key, null, isOn, false, showBackground);
            // Also turns off the icon background's own object after the shared path has run.
            iconBackground.gameObject.SetActive(false);
        }

        public void Set(Sprite spr, string key, string value, bool isOn, bool showIconBackground = true, bool showBackground = false)
        {
            Set(spr, key, value, showIconBackground, showBackground);
            // Must come after the inner Set, which deactivates the checkbox.
            checkboxObject.SetActive(true);
            checkboxTickObject.SetActive(isOn);
        }

        public void Set(string textIcon, string key, string value, bool showIconBackground = true, bool showBackground = false)
        {
            // A null or empty glyph hides the whole icon slot by deactivating the icon's parent.
            if (string.IsNullOrEmpty(textIcon))
            {
                icon.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                // The sprite image and the text glyph share the slot, so each branch shows one and
                // hides the other.
                icon.gameObject.SetActive(false);
                iconText.gameObject.SetActive(true);
                iconText.text = textIcon;
                iconBackground.color = showIconBackground ? iconBackgroundColor : Color.clear;
                icon.transform.parent.gameObject.SetActive(true);
            }
            Set(key, value, showBackground);
        }

        public void Set(Sprite spr, string key, string value, bool showIconBackground = true, bool showBackground = false)
        {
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
            Set(key, value, showBackground);
        }

        private void Set(string key, string value, bool showBackground = false)
        {
            // A null or empty key or value hides its text object instead of showing a blank label.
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

            background.gameObject.SetActive(showBackground);
            checkboxObject.SetActive(false);
        }
    }
}
