using UnityEngine;

namespace Valrovel.View
{
    /// <summary>
    /// Turns the object each frame by the axis, in degrees per second about each axis.
    /// </summary>
    public class AutoRotate : MonoBehaviour
    {
        [SerializeField] private Vector3 axis;

        public void SetAxis(Vector3 axis)
        {
            this.axis = axis;
        }

        private void Update()
        {
            transform.Rotate(axis * Time.deltaTime);
        }
    }
}
