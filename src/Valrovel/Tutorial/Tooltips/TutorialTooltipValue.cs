/*
 * Shows one text value from a context, and on Clean hides itself unless SetContent ran since the
 * last SetDirty.
 */
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipValue : MonoBehaviour
    {
        #region Fields
        
        [SerializeField]
        private TextSetter valueText;

        private bool hasContent;
        
        #endregion

        #region Methods

        public void SetDirty()
        {
            hasContent = false;
        }
        
        public void Clean()
        {
            gameObject.SetActive(hasContent);
        }
        
        /// <summary>
        /// The context is used without a null check, so callers must pass a non-null one. Any
        /// value, even an empty one, marks the section as having content.
        /// </summary>
        public void SetContent(TutorialTooltipValueContext context)
        {
            valueText.text = context.GetValue();
            
            hasContent = true;
        }
        
        #endregion
    }
}
