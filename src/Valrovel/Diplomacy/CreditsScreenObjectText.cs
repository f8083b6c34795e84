/*
 * Credits entry that shows literal text: Set writes the string to the TextSetter, then ApplyStyle
 * copies a TextStyle onto the TextMeshPro component.
 */
using static Valrovel.View.CreditsScreen;
using TMPro;
using UnityEngine;

namespace Valrovel.Diplomacy
{
    public class CreditsScreenObjectText : CreditsScreenObjectBase
    {
        [SerializeField]
        private TextMeshProUGUI textStyle;

        [SerializeField]
        private TextSetter textValue;

        public virtual void Set(string text, TextStyle styleData)
        {
            textValue.text = text;
            ApplyStyle(styleData);
        }

        public virtual void ApplyStyle(TextStyle styleData)
        {
            textStyle.font = styleData.font;
            textStyle.fontMaterial = styleData.fontMaterial;
            textStyle.enableAutoSizing = styleData.autoSize;
            textStyle.fontSizeMin = styleData.textSizeMin;
            // The current size also takes textSizeMax, which is the size used when auto-sizing is
            // off.
            textStyle.fontSizeMax = textStyle.fontSize = styleData.textSizeMax;
            textStyle.fontStyle = styleData.fontStyles;
            textStyle.margin = styleData.textPadding;
            
            // Refreshes the font asset after the font and material have been swapped.
            textStyle.UpdateFontAsset();
        }
    }
}
