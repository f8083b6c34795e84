/*
 * Shows a localised warning from a context and on Clean hides itself unless a non-empty warning
 * tag arrived since the last SetDirty.
 */
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipWarning : MonoBehaviour
    {
        #region Fields
        
        [SerializeField]
        private TextSetter warningText;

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
        
        public void SetContent(TutorialTooltipWarningContext context)
        {
            if (context == null)
            {
                return;
            }

            // The context gives a tag and format arguments. The arguments are turned into a string
            // dictionary because Localise takes named string values.
            var tag = context.GetWarningTag(out var args);
            // A null or empty tag adds nothing and leaves hasContent false, so Clean hides the
            // warning.
            if (string.IsNullOrEmpty(tag))
            {
                return;
            }

            var convertedArgs = TutorialTooltipContent.ConvertToStringDict(args);
            var descriptionText = ScriptableObjectSingleton<Localisation>.instance.Localise(tag, convertedArgs);

            warningText.text = descriptionText;

            hasContent = true;
        }
        
        #endregion
    }
}
