/*
 * Shows a divider whose header is hidden when no tag is given and otherwise shows that tag.
 */
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipDividerElement : MonoBehaviour
    {
        [SerializeField]
        private AutoLocalise headerText;

        public void Set(string headerTag)
        {
            if (string.IsNullOrEmpty(headerTag))
            {
                headerText.gameObject.SetActive(false);
                return;
            }

            // The tag is assigned before the object is activated, so it is already in place when
            // the header appears.
            headerText.tag = headerTag;
            headerText.gameObject.SetActive(true);
        }
    }
}
