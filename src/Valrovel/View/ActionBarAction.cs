/*
 * One entry of the action bar: it holds a relevant action, shows that action's input glyph and its
 * localised name, and reflects a locked state through the Animator. ActionBar calls SetAction when
 * it binds the entry and sets locked on each refresh.
 */
using UnityEngine;

namespace Valrovel.View
{
    [RequireComponent(typeof(Animator))]
    public class ActionBarAction : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField] private AstroActionGlyph glyph;
        [SerializeField] private AutoLocalise nameText;

        private UIViewState.RelevantAction action;

        /// <summary>
        /// Write-only and not stored: it only forwards the value to the Animator's Disabled bool,
        /// and does nothing if no animator is assigned.
        /// </summary>
        public bool locked { set
            {
                if (this.animator != null)
                {
                    this.animator.SetBool("Disabled", value);
                }
            }
        }

        public void SetAction(UIViewState.RelevantAction action)
        {
            this.action = action;
            // Redraws at once so a reused pooled entry drops what it showed for its previous
            // action.
            this.Refresh();
        }

        public void Refresh()
        {
            // The glyph takes the action name and the text takes the localisation tag;
            // glyph.Refresh then redraws with the new name.
            this.glyph.action = action.action;
            this.nameText.tag = action.localisation;

            this.glyph.Refresh();
        }
    }
}
