using UnityEngine;

namespace Valrovel.View
{
    /// <summary>
    /// Opens and closes a menu through its Animator's "Expanded" flag.
    /// </summary>
    public class OnHoverSelectedTest : MonoBehaviour
    {
        [SerializeField] private Animator animator;

        public void Expand()
        {
            animator.SetBool("Expanded", true);
        }

        public void Shrink()
        {
            animator.SetBool("Expanded", false);
        }
    }
}
