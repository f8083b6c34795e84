/*
 * Credits entry whose text comes through AutoLocalise: Set stores the given string as its tag
 * instead of as literal text. It then styles the TextMeshPro component the same way as the plain
 * text entry.
 */
using static Valrovel.View.CreditsScreen;
using TMPro;
using UnityEngine;

namespace Valrovel.Diplomacy
{
    public class CreditsScreenObjectTextLocalised : CreditsScreenObjectBase
    {
        [SerializeField]
        private TextMeshProUGUI textStyle;

        [SerializeField]
        private AutoLocalise textValue;

        public void Set(string text, TextStyle styleData)
        {
            textValue.tag = text;
            ApplyStyle(styleData);
        }

        public virtual void ApplyStyle(TextStyle styleData)
        {
            textStyle.font = styleData.font;
            textStyle.fontMaterial = styleData.fontMaterial;
            textStyle.enableAutoSizing = styleData.autoSize;
            textStyle.fontSizeMin = styleData.textSizeMin;
            // fontSize mirrors textSizeMax, which is the size in effect when auto-sizing is off.
            textStyle.fontSizeMax = textStyle.fontSize = styleData.textSizeMax;
            textStyle.fontStyle = styleData.fontStyles;
            textStyle.margin = styleData.textPadding;

            textStyle.UpdateFontAsset();
        }
    }
}
