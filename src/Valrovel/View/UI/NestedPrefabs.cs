using UnityEngine;

namespace Valrovel.View
{
    /// <summary>
    /// Marks a model made of nested prefabs and names the animator that drives it.
    /// </summary>
    public class NestedPrefabs : MonoBehaviour
    {
        [SerializeField] private Animator animator;

        public Animator GetAnimator => animator != null ? animator : GetComponentInChildren<Animator>(true);
    }
}
