namespace Valrovel.View.VehicleHangar
{
    using UnityEngine;

    /// <summary>
    /// A component that rotates the object based on the given amount from the player.
    /// </summary>
    public class VehicleRotator : MonoBehaviour
    {
        /// <summary>
        /// The additive rotation amount.
        /// </summary>
        [SerializeField] private Vector3 rotationAmount;

        /// <summary>
        /// Adds rotation to the object.
        /// </summary>
        [ContextMenu("Apply Rotation")]
        public void RotateObject()
        {
            // The rotation is reset before it is applied, so using this more than once sets the
            // same fixed rotation instead of adding to it.
            transform.localRotation = Quaternion.identity;
            transform.Rotate(rotationAmount, Space.Self);
        }
    }
}
