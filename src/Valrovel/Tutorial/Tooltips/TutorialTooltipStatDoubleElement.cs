/*
 * Fills a tooltip row that shows an icon, a key line and a subline, with an optional value text.
 * The two overloads differ only in whether the value text is filled and shown or hidden, so a
 * reused row needs no separate reset of that text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipStatDoubleElement : MonoBehaviour
    {
        [Header("View")]
        [SerializeField] private Image iconBackground;
        [SerializeField] private Image icon;
        [SerializeField] private TextSetter keyText;
        [SerializeField] private TextSetter sublineText;
        [SerializeField] private TextSetter valueText;
        [SerializeField] private GameObject background;

        [Header("Colour")]
        [SerializeField] private Color iconBackgroundColor;

        public void Set(Sprite spr, string key, string subline, string value, bool showIconBackground = false, bool showBackground = false)
        {
            icon.sprite = spr;
            // When the icon background is off, only its colour becomes transparent; the object
            // itself stays active.
            iconBackground.color = showIconBackground ? iconBackgroundColor : Color.clear;
            keyText.text = key;
            sublineText.text = subline;
            valueText.text = value;
            // Turned on explicitly because the other overload hides it, and the same row may have
            // been set that way before.
            valueText.gameObject.SetActive(true);
            background.gameObject.SetActive(showBackground);
        }

        public void Set(Sprite spr, string key, string subline, bool showIconBackground = false, bool showBackground = false)
        {
            icon.sprite = spr;
            iconBackground.color = showIconBackground ? iconBackgroundColor : Color.clear;
            keyText.text = key;
            sublineText.text = subline;
            valueText.gameObject.SetActive(false);
            background.gameObject.SetActive(showBackground);
        }
    }
}
