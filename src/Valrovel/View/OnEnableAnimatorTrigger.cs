/*
 * Fires a named Animator trigger each time the object is enabled, after a short delay.
 */
using UnityEngine;

namespace Valrovel.View
{
    [RequireComponent(typeof(Animator))]
    public class OnEnableAnimatorTrigger : MonoBehaviour
    {
        /// <summary>
        /// Name of the Animator trigger parameter. It must exist on the controller.
        /// </summary>
        public string trigger = "DeployInstant";
        public int frameDelay = 1;

        private void OnEnable()
        {
            Animator animator = GetComponent<Animator>();

            if (animator == null) return;

            // A negative frameDelay is clamped to 0 before it is passed to Delay.
            int delay = Mathf.Max(0, this.frameDelay);

            this.Delay(delay, () =>
            {
                // The animator fetched in OnEnable is captured here, so the trigger goes to that
                // component when the delay ends.
                animator.SetTrigger(this.trigger);
            });
        }
    }
}
