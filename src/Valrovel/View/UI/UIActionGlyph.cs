using System;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    /// <summary>
    /// Shows the glyph of the input bound to an action, read from the controller's glyph action
    /// set; hidden when nothing is bound.
    /// </summary>
    public class UIActionGlyph : MonoBehaviour
    {
        public string action;
        [SerializeField] private Image image;

        private UIStateController controller;

        /// <summary>
        /// The names an action may take.
        /// </summary>
        public virtual string[] GetActionNames()
        {
            return new string[0];
        }

        public void SetUIStateController(UIStateController controller)
        {
            this.controller = controller;
        }

        public void Refresh()
        {
            if (image == null)
            {
                image = GetComponent<Image>();
            }

            UIActionSet set = controller != null ? controller.glyphActionSet : null;
            bool known = !string.IsNullOrEmpty(action) && Array.IndexOf(GetActionNames(), action) >= 0;
            Sprite glyph = set != null && known ? InputNameToGlyphMapping.instance.GetGlyph(set.GetGlyph(action)) : null;

            if (image != null)
            {
                image.sprite = glyph;
                image.enabled = glyph != null;
            }
        }
    }
}
