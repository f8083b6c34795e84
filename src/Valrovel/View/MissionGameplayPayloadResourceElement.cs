/*
 * Extends the action resource icon with animator-driven Removed and Potential flags, a separate
 * canvas group for the icon, and a wiggle toggle. These flags are animator parameters and are
 * independent of the base class's Removed and Potential, which set the overlay and the group alpha
 * directly.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Valrovel.View
{
    public class MissionGameplayPayloadResourceElement : MissionGameplayActionResourceElement
    {
        [SerializeField] private CanvasGroup iconCanvasGroup;
        [SerializeField] private Animator animator;
        [SerializeField] private UIWiggle uIWiggle;

        public CanvasGroup ResourceCanvasGroup => iconCanvasGroup;
        
        public bool RemoveResource
        {
            get { return animator.GetBool("Removed"); }
            set { animator.SetBool("Removed", value); }
        }

        public bool PotentialResource
        {
            get { return animator.GetBool("Potential"); }
            set { animator.SetBool("Potential", value); }
        }

        public void SetWiggleActive(bool active)
        {
            uIWiggle.Active = active;
        }
    }
}
