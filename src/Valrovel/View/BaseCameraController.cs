/*
 * Drives the base camera from mouse or gamepad input and keeps a cursor object in step with it.
 * Each Update forwards pan, rotation and zoom deltas unless purchase mode or a tutorial lock
 * blocks input. The gamepad path is used when the last input came from a controller and an action
 * set exists. LateUpdate shows the cursor only for controller input outside purchase mode and
 * reports its position through onCursorUpdate. Initialise must run before the cursor is used, and
 * Awake calls it when no Controller instance exists.
 */
using System;
using UnityEngine;
using DG.Tweening;

namespace Valrovel.View
{
    public class BaseCameraController : CameraController<BaseCameraCursor>
    {
        [Header("Mouse")]
        [SerializeField] private float mouseDragMultiplier = 1f;
        [SerializeField] private bool invertScrolling;

        [Header("Controller")]
        [SerializeField] private float controllerPanMultiplier = 1f;
        [SerializeField] private float controllerRotateMultiplier = 1f;
        [SerializeField] private float controllerZoomMultiplier = 1f;
        [SerializeField] private AnimationCurve deadzoneCurve;

        [Header("Testing")]
        [SerializeField] private bool useDefaultControls;
        [SerializeField] private bool testCursor;
        [SerializeField] private bool testConsoleControls;

        /// <summary>
        /// Null when there is no Controller instance or no game UI, and Update then falls back to
        /// mouse input.
        /// </summary>
        private UIActionSet ActionSet
        {
            get
            {
                if(!Controller.Instance || Controller.Instance.gameUI == null)
                {
                    return null;
                }
                return Controller.Instance.gameUI.actionSet;
            }
        }

        /// <summary>
        /// Optional gate for LateUpdate; when it is null the cursor is updated every frame.
        /// </summary>
        private Func<bool> isActiveFunc;

        private bool allowInput = true;
        private bool cursorActive;
        private bool tutorialLock;

        public Action<Vector3> onCursorUpdate;

        /// <summary>
        /// Without a Controller instance the default controls and the test cursor are forced on, so
        /// the camera can run in a scene on its own.
        /// </summary>
        public override bool UseDefaultControls
        {
            get { return useDefaultControls || !Controller.Instance; }
        }

        public override bool UsingController
        {
            get { return Controller.Instance && ActiveInputDeviceTracker.LastSourceWasController; }
        }

        public bool TestCursor
        {
            get { return testCursor || !Controller.Instance; }
        }

        public override bool TestConsoleControls
        {
            get {return testConsoleControls;}
        }


        protected override void Awake()
        {
            base.Awake();
            // With no Controller instance nothing else calls Initialise, so the cursor is set up
            // here with no gate function.
            if(Controller.Instance == null)
            {
                Initialise();
            }
        }

        public void Initialise(Func<bool> isActiveFunc = null)
        {
            this.isActiveFunc = isActiveFunc;

            Cursor.Initialise(this);
        }

        public void OnStateChanged(BaseScreen.EMode state)
        {
            // Purchase mode both hides the cursor and blocks camera input; every other mode turns
            // both back on.
            cursorActive = state != BaseScreen.EMode.Purchase;
            allowInput = state != BaseScreen.EMode.Purchase;
        }

        private void MouseDrag(Vector2 deltaPos)
        {
            // if true then invert.
            if (invertScrolling)
            {
                deltaPos *= -1;
            }
            // Drops drags under 0.1 on both axes; for example (0.05, 0.2) still pans because y
            // passes.
            if (Mathf.Abs(deltaPos.x) < 0.1f && Mathf.Abs(deltaPos.y) < 0.1f)
            {
                return;
            }
            SetPositionDelta(deltaPos);
        }

        public void SetTutorialLock(bool b)
        {
            tutorialLock = b;
        }

        protected override void Update()
        {
            base.Update();
            // base.Update still runs while input is blocked; only new deltas are held back.
            if (!allowInput || tutorialLock)
            {
                return;
            }
            bool controller = ActiveInputDeviceTracker.LastSourceWasController && ActionSet != null;
            if(controller)
            {
                float x = ActionSet.GetDirection(UIAction.Navigate_Scroll).x;
                float y = ActionSet.GetDirection(UIAction.Navigate_Scroll).y;

                SetPositionDelta(ActionSet.GetDirection(UIAction.Navigate_Objects) * controllerPanMultiplier);

                // The curve maps stick magnitude to speed and Sign restores the direction, then
                // the result is negated; for example x = -0.5 gives -curve(0.5) * multiplier * -1,
                // a positive angle delta. Zoom works the same way on y.
                SetAngleDelta((-deadzoneCurve.Evaluate(Mathf.Abs(x)) * controllerRotateMultiplier) * Mathf.Sign(x));
                SetZoomDelta((-deadzoneCurve.Evaluate(Mathf.Abs(y)) * controllerZoomMultiplier) * Mathf.Sign(y));
            }
            else
            {
                // Drag goes through MouseDrag for inversion and the small-movement check, while
                // pan is applied directly; both are scaled by the same multiplier.
                MouseDrag(MouseControl.DragDelta * mouseDragMultiplier);
                SetPositionDelta(MouseControl.PanDelta * mouseDragMultiplier);
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            // When a gate function is set, the cursor is left untouched while it returns false.
            if (isActiveFunc == null || isActiveFunc())
            {
                bool active = cursorActive && ActiveInputDeviceTracker.LastSourceWasController;

                Cursor.gameObject.SetActive(active);

                if(onCursorUpdate != null)
                {
                    onCursorUpdate(Cursor.transform.position);
                }
            }
        }
    }
}
