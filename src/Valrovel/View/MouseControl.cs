/*
 * Turns raw mouse input into drag and edge-pan values that other code reads through static
 * properties. Awake stores the component in a static field that those properties read, so it must
 * have run before they are used. Each frame, Update eases a drag delta while the click action is
 * held. Only when no drag is active does it compute an edge pan from how deep the cursor sits in a
 * border band. LateUpdate ends the drag on release. All of this runs only when the UI action set
 * and the input device tracker exist and the last input did not come from a controller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Valrovel.View
{
    public class MouseControl : MonoBehaviour
    {
        public enum EType
        {
            Default,
            DragScroll,
        }

        [HeaderAttribute("Drag Default")]
        [SerializeField]
        private float dragMultiplier = 1;

        /// <summary>
        /// dragMultiplier raised to this power scales each frame's mouse movement; for example, 2
        /// and 2 give a factor of 4.
        /// </summary>
        [SerializeField]
        private float dragMultiplerMathPow = 1;

        [HideInInspector]
        [SerializeField]
        private float dragSensitivity = 1;

        [HideInInspector]
        [SerializeField]
        private float minDragDelta = -1;

        [SerializeField]
        private float dragAcceleration = 1;

        [SerializeField]
        private float dragAccelerationMathPow = 1;

        [SerializeField]
        private float dragDeceleration = 1;
        
        [SerializeField]
        private float dragDecelerationMathPow = 1;

        [HeaderAttribute("Edge Pan")]
        [SerializeField]
        private Vector2 edgeScrollRegion = new Vector2(0.01f, 0.01f);

        [SerializeField]
        private float minDragTime = 0;

        [SerializeField]
        private float minDragDistance = 0;
        
        [SerializeField]
        private bool invertDrag = false;
        /// <summary>
        /// Null unless the controller and its game UI both exist; Update and LateUpdate skip all
        /// work then, so the drag methods never see a null set.
        /// </summary>
        private UIActionSet ActionSet
        {
            get
            {
                if ( Controller.Instance != null && Controller.Instance.gameUI != null )
                {
                    return Controller.Instance.gameUI.actionSet;
                }
                return null;
            }
        }

        private static MouseControl instance = null;

        public static bool InvertDrag { 
            get => instance.invertDrag;
            set { instance.invertDrag = value; } 
        }
        public static bool IsDragging { get; private set; }
        /// <summary>
        /// Holds the previous frame's IsDragging, copied at the start of each drag update, so
        /// readers can spot the frame a drag ended.
        /// </summary>
        public static bool WasDragging { get; private set; }
        public static bool IsPanning { get; private set; }

        public static Vector2 DragDelta { 
            // Returned negated unless InvertDrag is set, so by default a rightward mouse move
            // yields a leftward delta.
            get => instance.dragDelta * (InvertDrag ? 1 : -1); 
            set { instance.dragDelta = value; }
        }
        public static Vector2 DragDeltaContinuous { get; private set; }

        public static Vector2 PanDelta { get; private set; }
        /// <summary>
        /// Edge band size in pixels, never below 1; for example, a 1920-pixel-wide screen with 0.01
        /// gives a 19.2-pixel band.
        /// </summary>
        private Vector2 MouseEdgeScrollRegionScaled => new Vector2(Mathf.Max(1, edgeScrollRegion.x * Screen.width), Mathf.Max(1, edgeScrollRegion.y * Screen.height));

        private Vector2 dragDelta = Vector2.zero;
        private Vector2 dragContinuous = Vector2.zero;

        private float dragStartTime = 0;
        
        private Vector2 mouseDragStartPosition;
        private Vector2 mouseDragCurrentPosition;
        
        private float acceleration;
        private float deceleration;

        private IEnumerator routine;

        private void Awake()
        {
            instance = this;
        }

        private void Update()
        {
            if ( ActionSet != null && MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance && !ActiveInputDeviceTracker.LastSourceWasController )
            {
                UpdateMouseDrag();

                if (!IsDragging)
                {
                    UpdateEdgePan();
                }
                else
                {
                    PanDelta = Vector2.zero;
                    IsPanning = false;
                }
            }
        }

        private void LateUpdate()
        {
            if ( ActionSet != null && MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance && !ActiveInputDeviceTracker.LastSourceWasController )
            {
                LateUpdateMouseDrag();
            }
        }

        private void UpdateMouseDrag()
        {
            WasDragging = IsDragging;

            if ( ActionSet.WasPressed( UIAction.Navigate_Click ) )
            {
                // A new press resets the easing values and anchors both the start and last
                // positions at the cursor, so the first held frame measures movement from here.
                acceleration = deceleration = 0;

                mouseDragStartPosition = mouseDragCurrentPosition = Input.mousePosition;

                dragStartTime = Time.time;
            }
            else if ( ActionSet.IsPressed( UIAction.Navigate_Click ) )
            {
                // Dragging starts once either the hold time or the distance from the press point
                // exceeds its threshold; both thresholds default to 0.
                IsDragging = ( Time.time - dragStartTime > minDragTime ) || ( Vector2.Distance(Input.mousePosition, mouseDragStartPosition ) > minDragDistance );

                acceleration = Mathf.Lerp(acceleration, 1.0f, Time.deltaTime * dragAcceleration );

                // Eases dragDelta toward this frame's scaled movement at a rate of deltaTime times
                // dragAcceleration^dragAccelerationMathPow. At 60 fps with a rate factor of 1 it
                // closes about 1.7% of the gap per frame. A factor of 60 or more reaches the
                // target at once, because Lerp clamps its fraction to 1.
                dragDelta = Vector3.Lerp( dragDelta, ((Vector2)Input.mousePosition - mouseDragCurrentPosition) * Mathf.Pow(dragMultiplier, dragMultiplerMathPow), Time.deltaTime * Mathf.Pow(dragAcceleration, dragAccelerationMathPow) );

                mouseDragCurrentPosition = Input.mousePosition;
            }

            if (!IsDragging)
            {
                // When not dragging, both deltas decay toward zero at the deceleration rate. On
                // the release frame IsDragging is still true here, because it is only cleared in
                // LateUpdate.
                dragDelta = Vector3.Lerp( dragDelta, Vector3.zero, Time.deltaTime * Mathf.Pow( dragDeceleration, dragDecelerationMathPow ) );
                DragDeltaContinuous = Vector3.Lerp( DragDeltaContinuous, Vector3.zero, Time.deltaTime * Mathf.Pow( dragDeceleration, dragDecelerationMathPow ) );
            }
        }

        private void LateUpdateMouseDrag()
        {
            if ( ActionSet.WasReleased( UIAction.Navigate_Click ) )
            {
                // Clearing here rather than in Update leaves IsDragging true for the rest of the
                // release frame.
                IsDragging = false;
            }
        }

        private void UpdateEdgePan()
        {
            Vector3 mousePosition = Input.mousePosition;
            float screenWidth = Screen.width;
            float screenHeight = Screen.height;
            PanDelta = Vector2.zero;
            IsPanning = false;
            // Nothing pans when edge panning is off, a drag is active or the cursor lies outside
            // the window.
            if (!IsEdgePanningEnabled() || IsDragging || mousePosition.x < 0.0f || mousePosition.x > screenWidth || mousePosition.y < 0.0f || mousePosition.y > screenHeight)
            {
                return;
            }

            float panX = 0.0f;
            float panY = 0.0f;
            // Left and bottom edges give negative values that reach -1 at the border; for example,
            // x = 9.6 in a 19.2-pixel band gives InverseLerp 0.5 and panX -0.5. The right and top
            // checks run afterwards and win if the bands overlap.
            if (mousePosition.x < MouseEdgeScrollRegionScaled.x)
            {
                panX = -(1f - Mathf.InverseLerp(0.0f, MouseEdgeScrollRegionScaled.x, mousePosition.x));
            }

            if (mousePosition.x > (screenWidth - MouseEdgeScrollRegionScaled.x))
            {
                panX = Mathf.InverseLerp(screenWidth - MouseEdgeScrollRegionScaled.x, screenWidth, mousePosition.x);
            }

            if (mousePosition.y < MouseEdgeScrollRegionScaled.y)
            {
                panY = -(1f - Mathf.InverseLerp(0.0f, MouseEdgeScrollRegionScaled.y, mousePosition.y));
            }

            if (mousePosition.y > (screenHeight - MouseEdgeScrollRegionScaled.y))
            {
                panY = Mathf.InverseLerp(screenHeight - MouseEdgeScrollRegionScaled.y, screenHeight, mousePosition.y);
            }

            float edgePanningSensitivity = GetEdgePanningSensitivity();
            panX *= edgePanningSensitivity;
            panY *= edgePanningSensitivity;


            // Sensitivity can push values past 1, so each axis is clamped to [-1, 1]; for example,
            // -0.5 at sensitivity 3 becomes -1.
            PanDelta = new Vector2(Mathf.Clamp(panX, -1f, 1f), Mathf.Clamp(panY, -1f, 1f));

            IsPanning = PanDelta.magnitude > Mathf.Epsilon;
        }

        /// <summary>
        /// Falls back to sensitivity 1 when the controller, its settings or the kbam settings are
        /// missing.
        /// </summary>
        private static float GetEdgePanningSensitivity()
        {
            if (Controller.Instance == null || Controller.Instance.settings == null || Controller.Instance.settings.kbam == null)
            {
                return 1f;
            }

            return Controller.Instance.settings.kbam.edgePanningSensitivity;
        }

        /// <summary>
        /// Edge panning counts as enabled when any link in that settings chain is null.
        /// </summary>
        private static bool IsEdgePanningEnabled()
        {
            if (Controller.Instance == null || Controller.Instance.settings == null || Controller.Instance.settings.kbam == null)
            {
                return true;
            }

            return Controller.Instance.settings.kbam.edgePanningEnabled;
        }
    }
}
