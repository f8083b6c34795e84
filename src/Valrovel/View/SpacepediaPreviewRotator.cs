/*
 * Turns a preview model about the world vertical axis through this object's position. Input comes
 * from a mouse drag, an optional right stick, or outside calls to Rotate. A mouse drag starts only
 * when the click is pressed inside the configured screen region and not over UI. It continues
 * while the button is held and the cursor stays on screen, using the horizontal mouse movement
 * since the previous frame. Each path scales its input through ProcessInput into currentInput,
 * which is then multiplied by a speed to give the angle in degrees. Update reads
 * controller.actionSet on the mouse path, so Initialise is expected to run first.
 */
using UnityEngine;

namespace Valrovel.View
{
    public class SpacepediaPreviewRotator : MonoBehaviour
    {

        #region Fields and Properties

        [Header("Input")]
        [SerializeField, Tooltip("The speed in which we will rotate with a mouse")]
        private float mouseRotationSpeed = 20f;
        [SerializeField, Tooltip("The speed in which we will rotate with controller")]
        private float controllerRotationSpeed = 100f;
        [SerializeField, Tooltip("The speed in which we will rotate with keyboard")]
        private float keyboardRotationSpeed = 10f;

        [Header("Allow Right Stick Rotation")]
        [SerializeField] private bool allowRightStickRotation = false;

        [Header("Target"), SerializeField, Tooltip("The transform we are going to rotate")]
        private Transform target = null;
        [SerializeField, Tooltip("Do we want to flip the rotation direction")]
        private bool invertInput;

        [Space]
        [SerializeField, Tooltip("Rect control over the valid input on the screen.")]
        private ScreenInputRegion mouseInteractionRegion;

        #endregion Fields

        #region Public Methods

        private SpacepediaScene controller;
        private bool trackingMouseInput;

        [System.Serializable]
        public class ScreenInputRegion
        {
            [Range(0, 1)] public float minX = 1f;
            [Range(0, 1)] public float maxX = 1f;
            [Range(0, 1)] public float minY = 1f;
            [Range(0, 1)] public float maxY = 1f;
        }

        #endregion

        #region Public Methods

        public void Initialise(SpacepediaScene sceneController)
        {
            controller = sceneController;
        }

        public void SetInputRegion(ScreenInputRegion inputRegion)
        {
            // Values are clamped and copied into the existing region, so later changes to the
            // argument object have no effect.
            mouseInteractionRegion.minX = Mathf.Clamp01(inputRegion.minX);
            mouseInteractionRegion.maxX = Mathf.Clamp01(inputRegion.maxX);
            mouseInteractionRegion.minY = Mathf.Clamp01(inputRegion.minY);
            mouseInteractionRegion.maxY = Mathf.Clamp01(inputRegion.maxY);
        }

        [ContextMenu("Reset Rotation")]
        public void ResetRotation()
        {
            if (target == null) return;
            // Sets the world rotation, which also discards any rotation inherited from a parent.
            target.rotation = Quaternion.identity;
        }

        #endregion


        #region MonoBehaviour Implementation

        // Fixed frame time (60 frames a second) a mouse delta is scaled by.
        private const float MouseFrameTime = 1f / 60f;
        /// <summary>
        /// Scaled input from the most recent ProcessInput call, shared by Update and Rotate.
        /// </summary>
        private float currentInput;
        /// <summary>
        /// Updated at the end of every Update, so a mouse delta covers exactly one frame.
        /// </summary>
        Vector3 lastMousePosition;

        private void ProcessInput(float x, bool mouseDelta = false)
        {
            x = invertInput ? -x : x;
            // A rate is scaled by frame time, so the same input turns at the same rate at any
            // frame rate; a mouse delta is a distance, so it takes the fixed MouseFrameTime.
            currentInput = x * (mouseDelta ? MouseFrameTime : Time.smoothDeltaTime);
        }

        private void Update()
        {
            // With no tracker the method returns before lastMousePosition is updated, so the first
            // delta afterwards can span many frames.
            if(MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance == null)
            {
                return;
            }

            float rotationSpeed = 0f;
            float input = 0;
            if (ActiveInputDeviceTracker.LastSourceWasMouse)
            {
                if (controller.actionSet.WasPressed(UIAction.Navigate_Click) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
                {
                    if (!trackingMouseInput)
                    {
                        if (MouseWithinRegion())
                        {
                            // Press frame: starts tracking and takes this frame's delta.
                            input = Input.mousePosition.x - lastMousePosition.x;
                            rotationSpeed = mouseRotationSpeed;
                            trackingMouseInput = true;
                        }
                    }
                }
                else if (controller.actionSet.WasReleased(UIAction.Navigate_Click))
                {
                    trackingMouseInput = false;
                }

                // Leaving the screen pauses rotation without ending the drag.
                if (trackingMouseInput && MouseWithinScreen())
                {
                    input = Input.mousePosition.x - lastMousePosition.x;
                    rotationSpeed = mouseRotationSpeed;
                }
            }
            else if (controller != null && controller.actionSet != null && allowRightStickRotation && ActiveInputDeviceTracker.LastSourceWasController)
            {
                input = controller.actionSet.GetDirection(UIAction.Navigate_Scroll).x;
                rotationSpeed = controllerRotationSpeed;
            }

            // For mouse input the angle is delta / 60 × mouseRotationSpeed, so a 30-pixel move at
            // speed 20 gives 30 / 60 × 20 = 10 degrees. For the stick, a full tilt at 60 fps gives
            // about 1 × 0.0167 × 100 ≈ 1.67 degrees per frame.
            ProcessInput(input, ActiveInputDeviceTracker.LastSourceWasMouse);
            target.RotateAround(transform.position, Vector3.up, currentInput * rotationSpeed);
            lastMousePosition = Input.mousePosition;
        }

        public void Rotate(float horizontalDirection)
        {
            // The angle is keyboardRotationSpeed × direction × smoothDeltaTime ×
            // keyboardRotationSpeed. At the default of 10, with a direction of 1 and 60 fps, one
            // call turns about 10 × 0.0167 × 10 ≈ 1.67 degrees; a negative direction turns the
            // other way.
            float rotationSpeed = keyboardRotationSpeed * horizontalDirection;
            float input = keyboardRotationSpeed;
            ProcessInput(rotationSpeed);
            target.RotateAround(transform.position, Vector3.up, currentInput * input);
        }
        #endregion

        #region Utitity

        private static bool MouseWithinScreen()
        {
            int screenWidth = Screen.width;
            int screenHeight = Screen.height;
            // Treats the full screen in pixels as the region, with no check for UI under the
            // cursor.
            return MouseWithinRegion(0f, screenWidth, 0f, screenHeight);
        }

        private bool MouseWithinRegion()
        {
            if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                return false;
            }

            float screenWidth = Screen.width;
            float screenHeight = Screen.height;
            // Minimum edges are measured back from the far side: on a 1000-pixel-wide screen, minX
            // 0.6 and maxX 0.8 give 400 to 800 pixels. The same rule applies to y.
            float minXPosition = screenWidth - screenWidth * mouseInteractionRegion.minX;
            float maxXPosition = screenWidth * mouseInteractionRegion.maxX;
            float minYPosition = screenHeight - screenHeight * mouseInteractionRegion.minY;
            float maxYPosition = screenHeight * mouseInteractionRegion.maxY;
            return MouseWithinRegion(minXPosition, maxXPosition, minYPosition, maxYPosition);
        }

        private static bool MouseWithinRegion(float minX, float maxX, float minY, float maxY)
        {
            Vector3 currentMousePosition = Input.mousePosition;
            // Both ends are inclusive, so a cursor exactly on an edge counts as inside.
            bool mouseWithinXBounds = currentMousePosition.x >= minX && currentMousePosition.x <= maxX;
            bool mouseWithinYBounds = currentMousePosition.y >= minY && currentMousePosition.y <= maxY;
            return mouseWithinXBounds && mouseWithinYBounds;
        }

        #endregion
    }
}
