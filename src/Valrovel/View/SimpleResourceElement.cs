/*
 * Shows one resource as an icon looked up by its name and a count, and skips either part when its
 * reference is unset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class SimpleResourceElement : MonoBehaviour
    {
        [SerializeField]
        private Image resourceIcon;

        [SerializeField]
        private TextSetter resourceValue;

        public void Set (string resourceName, int value)
        {
            // If no sprite is found, the previous sprite stays, which matters when a pooled
            // element is reused for another name.
            if (this.resourceIcon != null && ViewData.TryGetResourceSprite (resourceName, out Sprite sprite))
            {
                this.resourceIcon.sprite = sprite;
            }

            // Zero or negative values clear the text, so the element shows only its icon, as with
            // the zero-amount markers added by TaskSummaryNextTask.
            if (this.resourceValue != null && value > 0)
            {
                this.resourceValue.text = value.ToString ();
            }
            else if (this.resourceValue != null)
            {
                this.resourceValue.text = string.Empty;
            }
        }
    }
}
