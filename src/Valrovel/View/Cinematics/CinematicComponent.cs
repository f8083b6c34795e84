namespace Valrovel.View.Cinematics
{
    using System.Linq;
    using UnityEngine;

    /// <summary>
    /// Cinematic component that is used on the prefab itself.
    /// </summary>
    public abstract class CinematicComponent : MonoBehaviour
    {
        /// <summary>
        /// All the valid model types that this component can execute under.
        /// </summary>
        [SerializeField]
        private CinematicBinding.Type[] validBindings;

        /// <summary>
        /// Executes the cinematic component. E.g. Animates the object.
        /// </summary>
        public abstract void Execute();

        /// <summary>
        /// Checks that the component is valid for the given binding.
        /// </summary>
        /// <param name="cinematicBindingType">The binding to check.</param>
        /// <returns>True if the binding is valid.</returns>
        public virtual bool IsValid(CinematicBinding.Type cinematicBindingType)
        {
            // A component with no bindings listed is never valid.
            return validBindings.Contains(cinematicBindingType);
        }
    }
}
