using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// Responsible for showing and hiding the tooltip icons.
    /// </summary>
    public class TutorialTooltipIcon : MonoBehaviour
    {
        [Header("View")]
        [SerializeField] private Image icon;

        [Header("Layout")]
        [SerializeField] private int headerLayoutLeftPadding = 24;
        [SerializeField] private VerticalLayoutGroup headerLayout;

        /// <summary>
        /// Reset by SetDirty and set by any successful SetContent. Clean then reads it to lay out
        /// the header.
        /// </summary>
        bool hasContent = false;

        /// <summary>
        /// Marks the display as having no content.
        /// </summary>
        public void SetDirty()
        {
            hasContent = false;
        }

        /// <summary>
        /// After the icons are set, call this to cleanup and ensure the display is ready.
        /// </summary>
        public void Clean()
        {
            // Without an icon, the header is padded on the left in its place. With an icon, the
            // padding is removed and the icon takes that space.
            headerLayout.padding.left = hasContent ? 0 : headerLayoutLeftPadding;

            gameObject.SetActive(hasContent);
        }

        /// <summary>
        /// Sets the icon with the context.
        /// </summary>
        public void SetContent(TutorialTooltipIconContext dc)
        {
            // A null context or a null sprite leaves hasContent unchanged, so the previous sprite
            // stays and the display may still be hidden.
            if (dc == null)
                return;

            Sprite s = dc.GetSprite();
            if (s == null)
                return;

            icon.sprite = s;

            hasContent = true;
        }
    }
}
