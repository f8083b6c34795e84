namespace Valrovel.View.VehicleHangar
{
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;

    /// <summary>
    /// Rotates the transform based on input.
    /// </summary>
    public class VehiclePreviewRotator : MonoBehaviour
    {
        #region Inspector variables
        [Header("Input")]

        /// <summary>
        /// The speed in which we will rotate with a mouse.
        /// </summary>
        [SerializeField, Tooltip("THe speed in which we will rotate with a mouse")]
        private float mouseRotationSpeed = 20.0F;

        /// <summary>
        /// The speed in which we will rotate with controller.
        /// </summary>
        [SerializeField, Tooltip("The speed in which we will rotate with controller")]
        private float controllerRotationSpeed = 100.0F;

        [Header("Target")]

        /// <summary>
        /// The transform we are going to rotate.
        /// </summary>
        [SerializeField, Tooltip("The transform we are going to rotate")]
        private Transform target;

        /// <summary>
        /// Do we want to flip the rotation direction.
        /// </summary>
        [SerializeField, Tooltip("Do we want to flip the rotation direction")]
        private bool invertInput;

        [Space]

        /// <summary>
        /// Rect control over the valid input on the screen.
        /// </summary>
        [SerializeField, Tooltip("Rect control over the valid input on the screen.")]
        private ScreenInputRegion mouseInteractionRegion;
        #endregion

        #region Public variables
        /// <summary>
        /// The region in which we want the input to take effect.
        /// </summary>
        [Serializable]
        public class ScreenInputRegion
        {
            /// <summary>
            /// The bottom left corner X value in screen space where the mouse will take effect and rotate the object.
            /// </summary>
            [Range(0.0F, 1.0F)]
            public float minX = 1.0F;

            /// <summary>
            /// The top right corner X value in screen space where the mouse will take effect and rotate the object.
            /// </summary>
            [Range(0.0F, 1.0F)]
            public float maxX = 1.0F;

            /// <summary>
            /// The bottom left corner Y value in screen space where the mouse will take effect and rotate the object.
            /// </summary>
            [Range(0.0F, 1.0F)]
            public float minY = 1.0F;

            /// <summary>
            /// The top right corner Y value in screen space where the mouse will take effect and rotate the object.
            /// </summary>
            [Range(0.0F, 1.0F)]
            public float maxY = 1.0F;
        }
        #endregion

        #region Private variables
        /// <summary>
        /// Fixed frame time (60 frames a second) a mouse delta is scaled by, so a drag turns the same at any frame rate.
        /// </summary>
        private const float MouseFrameTime = 1.0F / 60.0F;

        /// <summary>
        /// Current scene controller for checking input.
        /// </summary>
        private SceneController controller;

        /// <summary>
        /// If we are currently tracking mouse input.
        /// </summary>
        private bool trackingMouseInput;

        /// <summary>
        /// The current input amount to rotate with.
        /// </summary>
        private float currentInput;

        /// <summary>
        /// Cached mouse position from the previous frame.
        /// </summary>
        private Vector3 lastMousePosition;
        #endregion

        #region Public methods
        /// <summary>
        /// Initialises the rotator with the current scene controller.
        /// </summary>
        /// <param name="sceneController">Active scene controller.</param>
        public void Initialise(SceneController sceneController)
        {
            controller = sceneController;
        }

        /// <summary>
        /// Updates the mouse rotation region from the passed value.
        /// Will clamp the value to a position on the screen.
        /// </summary>
        /// <param name="inputRegion">The regions for accepted mouse input.</param>
        public void SetInputRegion(ScreenInputRegion inputRegion)
        {
            // Every bound is clamped to 0 to 1. No ordering between min and max is enforced.
            mouseInteractionRegion.minX = Mathf.Clamp01(inputRegion.minX);
            mouseInteractionRegion.maxX = Mathf.Clamp01(inputRegion.maxX);
            mouseInteractionRegion.minY = Mathf.Clamp01(inputRegion.minY);
            mouseInteractionRegion.maxY = Mathf.Clamp01(inputRegion.maxY);
        }

        /// <summary>
        /// Resets the target transform's rotation to the identity rotation.
        /// </summary>
        [ContextMenu("Reset Rotation")]
        public void ResetRotation()
        {
            if (target == null)
            {
                return;
            }

            target.rotation = Quaternion.identity;
        }
        #endregion Public methods

        #region Private methods
        /// <summary>
        /// Process our Input.
        /// </summary>
        /// <param name="x">X input of the mouse or controller.</param>
        private void ProcessInput(float x)
        {
            x = invertInput ? -x : x;
            // Controller input is a rate, so scaling it by smoothDeltaTime makes the turn depend on time, not on the frame rate.
            // A mouse delta is already a distance moved since the last frame, so it takes the fixed MouseFrameTime instead.
            // With no input x is 0, so the preview stops at once with no drift.
            currentInput = ActiveInputDeviceTracker.LastSourceWasController ? x * Time.smoothDeltaTime : x * MouseFrameTime;
        }

        /// <inheritdoc />
        private void Update()
        {
            if (ActiveInputDeviceTracker.instance == null)
            {
                return;
            }

            float speed = 0.0F;
            float x = 0.0F;

            if (ActiveInputDeviceTracker.LastSourceWasController == false)
            {
                if (Input.GetMouseButton(0))
                {
                    // Start tracking within the region, or keep tracking while the mouse is still within the screen.
                    if (!trackingMouseInput && MouseWithinRegion())
                    {
                        // On the first tracked frame, lastMousePosition is the previous frame's
                        // position, because it is stored every frame below.
                        x = Input.mousePosition.x - lastMousePosition.x;
                        speed = mouseRotationSpeed;
                        trackingMouseInput = true;
                    }
                    else if (trackingMouseInput && MouseWithinScreen())
                    {
                        x = Input.mousePosition.x - lastMousePosition.x;
                        speed = mouseRotationSpeed;
                    }
                }
                else
                {
                    trackingMouseInput = false;
                }
            }
            else if (controller != null && controller.actionSet != null)
            {
                x = controller.actionSet.GetDirection(UIAction.Navigate_Scroll).x;
                speed = controllerRotationSpeed;
            }

            ProcessInput(x);
            // Turns about the world up axis through this object's position, so the target orbits
            // this pivot and does not spin about its own origin.
            target.RotateAround(transform.position, Vector3.up, currentInput * speed);
            // Stored every frame, even when not tracking, so the next drag delta is measured from
            // one frame back.
            lastMousePosition = Input.mousePosition;
        }

        /// <summary>
        /// Helper to determine if the mouse is within the entire screen.
        /// </summary>
        /// <returns>True if the mouse is still over the screen.</returns>
        private bool MouseWithinScreen()
        {
            var screenWidth = Screen.width;
            var screenHeight = Screen.height;

            return MouseWithinRegion(0, screenWidth, 0, screenHeight);
        }

        /// <summary>
        /// Helper to validate that the mouse is within the defined input reigon.
        /// </summary>
        /// <returns>True if the mouse is within our defined region.</returns>
        private bool MouseWithinRegion()
        {
            // A pointer over UI never starts a rotation, so clicks on overlaid panels do not turn
            // the preview.
            if (EventSystem.current.IsPointerOverGameObject())
            {
                return false;
            }

            var screenWidth = Screen.width;
            var screenHeight = Screen.height;

            // The min values are measured from the far edge. With minX 0.25 on a 1920-wide screen
            // the left bound is 1920 - 480 = 1440, and maxX 1 gives a right bound of 1920.
            var minX = screenWidth - (screenWidth * mouseInteractionRegion.minX);
            var maxX = screenWidth * mouseInteractionRegion.maxX;

            var minY = screenHeight - (screenHeight * mouseInteractionRegion.minY);
            var maxY = screenHeight * mouseInteractionRegion.maxY;

            return MouseWithinRegion(minX, maxX, minY, maxY);
        }

        /// <summary>
        /// Private helper to validate if the mouse is within the passed in region.
        /// Used to avoid the event system check.
        /// </summary>
        /// <param name="minX">Min x size for a region.</param>
        /// <param name="maxX">Max x size for a region.</param>
        /// <param name="minY">Min y size for a region.</param>
        /// <param name="maxY">Max y size for a region.</param>
        /// <returns>True if the mouse is within the given size.</returns>
        private bool MouseWithinRegion(float minX, float maxX, float minY, float maxY)
        {
            var t = Input.mousePosition;
            return t.x >= minX && t.x <= maxX && t.y >= minY && t.y <= maxY;
        }
        #endregion
    }
}
