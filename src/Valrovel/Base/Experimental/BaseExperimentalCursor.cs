/*
 * Moves a top-down camera rig, made of this transform and a Cinemachine transposer follow offset,
 * from gamepad, keyboard and mouse input, and reports a world cursor point to OnCursorUpdate
 * subscribers. Each Update merges the frame's inputs into pan, angle and zoom values, adds them to
 * target position, rotation and offset, then eases the real transform and offset toward those
 * targets. The KBAM event methods sum raw keyboard and mouse-wheel amounts into fields that
 * GetInputValues reads and LateUpdate clears. The whole step is skipped while tutorial popups or
 * game popups block input, no action set exists, or OnStateChanged has disabled input.
 */
using System;
using System.Collections.Generic;
using Valrovel.Tutorial.Popups;
using Valrovel.View;
using Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace Valrovel.Base.Experimental
{
	public class BaseExperimentalCursor : MonoBehaviour
	{
		/// <summary>
		/// Each value picks one sprite in SetMode; nothing else in this class reads the stored
		/// mode.
		/// </summary>
		public enum CursorMode
		{
			Normal,
			Demolish,
			Demolish_Valid,
			Demolish_Invalid,
			Demolish_InsufficientMoney,
			Move,
			Move_Valid,
			Move_Invalid,
			Move_InsufficientMoney,
		}


		[Header("Camera")]
		[SerializeField] private Camera cam = null;
		[SerializeField] private CinemachineVirtualCamera vCam = null;
		[SerializeField] private LayerMask layerMask = default;

		[Header("Sprite Renderer")]
		[SerializeField] private GameObject root = null;
		[SerializeField] private SpriteRenderer cameraSpriteRenderer = null;

		[Header("Normal Sprite")]
		[SerializeField] private Sprite normalSprite = null;
		[SerializeField] private Sprite demolishSprite = null;
		[SerializeField] private Sprite demolishValidSprite = null;
		[SerializeField] private Sprite demolishInvalidSprite = null;
		[SerializeField] private Sprite demolishMoneySprite = null;
		[SerializeField] private Sprite moveSprite = null;
		[SerializeField] private Sprite moveValidSprite = null;
		[SerializeField] private Sprite moveInvalidSprite = null;
		[SerializeField] private Sprite moveMoneySprite = null;

		[Header("Input")]
		[SerializeField] private float lerpSpeed = 3.0f;
		[SerializeField] private AnimationCurve deadzoneCurve = null;
		[SerializeField] private float controllerPanStrength = 5.0f;
		[SerializeField] private float controllerAngleStrength = 40.0f;
		[SerializeField] private float controllerZoomStrength = 5.0f;

		[Space]
		[SerializeField] private float keyboardPanStrength = 3.0f;
		[SerializeField] private float keyboardAngleStrength = 35.0f;
		[SerializeField] private float keyboardZoomStrength = 3.0f;
		[Space]
		[SerializeField] private float mouseZoomStrength = 3.0f;
		[SerializeField] private float mouseEdgePanStrength = 2.0f;
		[SerializeField] private float mouseDragPanStrength = 2.0f;

		/// <summary>
		/// Per unit of zoom input and second, the follow offset's y drops by zoomYScaler and its z
		/// rises by zoomZScaler.
		/// </summary>
		[SerializeField] private float zoomYScaler = 1.0f;
		[SerializeField] private float zoomZScaler = 0.75f;
		[SerializeField] private Vector2 minMaxZoomY = new Vector2(4.0f, 12.0f);
		[SerializeField] private Vector2 minMaxZoomZ = new Vector2(-5.0f, -11.0f);
		/// <summary>
		/// Half-width of the square around the world origin that the target position's x and z are
		/// clamped to.
		/// </summary>
		[SerializeField] private float positionMax = 8.0f;

		// Computed values 
		private CursorMode cursorMode;
		private CinemachineTransposer transposer = null;

		/// <summary>
		/// Starts false, so Update does nothing until OnStateChanged receives a mode other than
		/// Purchase.
		/// </summary>
		private bool inputEnabled;

		/// <summary>
		/// Merged per-frame values: rebuilt by GetInputValues and zeroed in LateUpdate, so nothing
		/// carries over between frames.
		/// </summary>
		private Vector2 panInput;
		private float angleInput;
		private float zoomInput;
		/// <summary>
		/// Raw keyboard and wheel amounts summed by the KBAM event methods; the strength fields
		/// scale them only when GetInputValues merges them.
		/// </summary>
		private Vector2 kbamPan;
		private float kbamAngle;
		private float keyboardZoom;
		private float mouseZoom;

		/// <summary>
		/// Where the rig should end up; Translate eases the real transform and follow offset toward
		/// these, so targets can run ahead of what is shown.
		/// </summary>
		private Vector3 targetPosition;
		private Quaternion targetRotation;
		private Vector3 targetOffset;

		[Header("Initial State")]
		[SerializeField] private Vector3 initialEulerAngle = new Vector3(0.0f, 135.0f, 0.0f);
		[SerializeField] private Vector3 initialPosition = Vector3.zero;
		[SerializeField] private Vector3 initialTransposerOffset = new Vector3(0.0f, 8.0f, -8.0f);

		public delegate void CursorUpdate(Vector3 position);

		public event CursorUpdate OnCursorUpdate;

		/// <summary>
		/// Created in OnEnable; IsUIBlocking reports false until then.
		/// </summary>
		private PointerEventData pointer;
		private readonly List<RaycastResult> pointHitResults = new List<RaycastResult>(); // Hit result buffer
		/// <summary>
		/// Caches each hit object's UIIgnoreBlocking lookup, including a missing component, so
		/// repeated raycasts skip GetComponent.
		/// </summary>
		private readonly Dictionary<GameObject, UIIgnoreBlocking> ignoreBlocking = new Dictionary<GameObject, UIIgnoreBlocking>();

		/// <summary>
		/// Null when there is no Controller instance or it has no game UI, which makes Update
		/// return early.
		/// </summary>
		private static UIActionSet ActionSet =>
			!Controller.Instance || Controller.Instance.gameUI == null
				? null
				: Controller.Instance.gameUI.actionSet;

		/// <summary>
		/// True when the mouse, or the gamepad UI cursor if the last input was a controller, is
		/// over UI that lacks UIIgnoreBlocking. An inactive gamepad cursor counts as not blocking.
		/// </summary>
		public bool IsUIBlocking
		{
			get
			{
				if (pointer == null)
				{
					return false;
				}

				// Get pointer
				if (ActiveInputDeviceTracker.LastSourceWasMouse)
				{
					pointer.position = UnityEngine.Input.mousePosition;
				}
				else
				{
					if (!GamepadUICursor.instance.IsActive())
					{
						return false;
					}

					pointer.position = GamepadUICursor.instance.GetCursorScreenPosition();
				}

				// The same result list is reused as a buffer on every query.
				EventSystem.current.RaycastAll(pointer, pointHitResults);

				// No UI results
				if (pointHitResults.Count <= 0)
				{
					return false;
				}

				// Some UI elements are considered ignore blocking
				for (var i = 0; i < pointHitResults.Count; i++)
				{
					// A single hit without UIIgnoreBlocking is enough to block, whatever else lies
					// under the pointer.
					var result = pointHitResults[i];
					if (!IgnoreBlocking(result.gameObject))
					{
						return true;
					}
				}
				return false;
			}
		}

        private BaseScreen screen;

		/// <summary>
		/// Puts the rig back at its initial pose and offset on every enable and makes sure the
		/// transposer and hard look-at components exist.
		/// </summary>
		public void OnEnable()
		{
			screen = ClientViewer.GetViewElement<BaseScreen>();

			pointer = new PointerEventData(EventSystem.current);

			ResetInputValues();

			var t = transform;
			t.position = initialPosition;
			t.eulerAngles = initialEulerAngle;
			transposer = vCam.GetCinemachineComponent<CinemachineTransposer>();
			if (transposer == null)
			{
				transposer = vCam.AddCinemachineComponent<CinemachineTransposer>();
				transposer.m_XDamping = 0.0f; // Damping messes up the player's expectation of where the map will be facing when moving towards the edge
				transposer.m_YDamping = 0.0f;
				transposer.m_ZDamping = 0.0f;
			}

			if (vCam.GetCinemachineComponent<CinemachineHardLookAt>() == null)
			{
				vCam.AddCinemachineComponent<CinemachineHardLookAt>();
			}

			transposer.m_FollowOffset = initialTransposerOffset;

			root.SetActive(ActiveInputDeviceTracker.LastSourceWasController);

			if (ActiveInputDeviceTracker.instance != null)
			{
				ActiveInputDeviceTracker.instance.OnSourceSwitched += OnSourceSwitched;
			}

			// Targets are copied from the just-set pose and offset, so Translate's first frame
			// does not ease toward stale values.
			targetPosition = t.position;
			targetRotation = t.rotation;
			targetOffset = transposer.m_FollowOffset;
		}

		public void OnDisable()
		{
			if (ActiveInputDeviceTracker.instance != null)
			{
				ActiveInputDeviceTracker.instance.OnSourceSwitched -= OnSourceSwitched;
			}
		}

		private void OnSourceSwitched(ActiveInputDeviceTracker.SourceType source)
		{
			// The on-screen cursor is shown for every source other than KeyboardAndMouse and
			// Keyboard.
			var visible = source != ActiveInputDeviceTracker.SourceType.KeyboardAndMouse && source != ActiveInputDeviceTracker.SourceType.Keyboard;
			root.SetActive(visible);
		}

		/// <summary>
		/// Order matters: inputs are merged, targets advanced, the rig eased, then the cursor point
		/// reported from the updated transform.
		/// </summary>
		public void Update()
		{
			if (ActionSet == null || TutorialPopupManager.IsBlocking() || !inputEnabled ||
			    PopupsActive())
			{
				return;
			}

			GetInputValues();
			ComputeTargets();
			Translate();
			InvokeCursorUpdate();
		}

		private static bool PopupsActive() => Controller.Instance != null &&
		                                      Controller.Instance.gameUI != null &&
		                                      Controller.Instance.gameUI.popupsActive;

		/// <summary>
		/// Runs even on frames where Update returned early, so input arriving while blocked is
		/// dropped rather than queued.
		/// </summary>
		public void LateUpdate()
		{
			ResetInputValues();
		}

		/// <summary>
		/// Panning follows the rig's current facing, not targetRotation. Example with default zoom
		/// scalers, zoomInput 3 and deltaTime 0.02: y falls by 0.06 and z rises by 0.045 before
		/// clamping to 4..12 and -11..-5.
		/// </summary>
		private void ComputeTargets()
		{
			var t = transform;
			float deltaTime = Time.smoothDeltaTime;
			targetPosition += t.forward * (panInput.y * deltaTime);
			targetPosition += t.right * (panInput.x * deltaTime);
			targetPosition.x = Mathf.Clamp(targetPosition.x, -positionMax, positionMax);
			targetPosition.z = Mathf.Clamp(targetPosition.z, -positionMax, positionMax);

			// Positive angle input turns the target counter-clockwise about world up.
			targetRotation *= Quaternion.Euler(new Vector3(0.0f, -angleInput * deltaTime, 0.0f));

			targetOffset += new Vector3(0.0f, -zoomInput * zoomYScaler * deltaTime, zoomInput * zoomZScaler * deltaTime);
			targetOffset.y = Mathf.Clamp(targetOffset.y, minMaxZoomY.x, minMaxZoomY.y);
			// minMaxZoomZ defaults to (-5, -11), so its bounds are ordered before clamping.
			targetOffset.z = Mathf.Clamp(targetOffset.z, Mathf.Min(minMaxZoomZ.x, minMaxZoomZ.y), Mathf.Max(minMaxZoomZ.x, minMaxZoomZ.y));
		}

		/// <summary>
		/// Each frame covers lerpSpeed times deltaTime of the remaining gap; with defaults 3 and
		/// 0.02 that is 6%, so motion eases out as the target nears.
		/// </summary>
		private void Translate()
		{
			float deltaTime = Time.smoothDeltaTime;
			var t = transform;

			t.position = Vector3.Lerp(transform.position, targetPosition, lerpSpeed * deltaTime);
			transform.rotation = Quaternion.Lerp(t.rotation, targetRotation, lerpSpeed * deltaTime);
			transposer.m_FollowOffset = Vector3.Lerp(transposer.m_FollowOffset, targetOffset, lerpSpeed * deltaTime);
		}

		/// <summary>
		/// Controller stick axes go through the dead-zone curve. For mouse and keyboard, each
		/// source is offered per axis to SetInputValue, so the strongest source wins rather than
		/// sources adding up.
		/// </summary>
		private void GetInputValues()
		{
			// Gamepad
			if (ActiveInputDeviceTracker.LastSourceWasController)
			{
				var panInput = ActionSet.GetDirection(UIAction.Navigate_Objects);
				SetInputValue(ref this.panInput.x, deadzoneCurve.Evaluate(panInput.x) * controllerPanStrength);
				SetInputValue(ref this.panInput.y, deadzoneCurve.Evaluate(panInput.y) * controllerPanStrength);

				var otherInput = ActionSet.GetDirection(UIAction.Navigate_Scroll);
				SetInputValue(ref angleInput, deadzoneCurve.Evaluate(otherInput.x) * controllerAngleStrength);
				SetInputValue(ref zoomInput, deadzoneCurve.Evaluate(otherInput.y) * controllerZoomStrength);
			}
			// Mouse and Keyboard/Mouse
			else
			{
				// Mouse drag
				if (screen != null && !screen.IsBuildingMoveEditState)
				{
					// Drag panning is skipped while buildings are being moved, and whenever no
					// BaseScreen was found.
					var mouseDragDelta = MouseControl.DragDelta;
					SetInputValue(ref panInput.x, mouseDragDelta.x * mouseDragPanStrength);
					SetInputValue(ref panInput.y, mouseDragDelta.y * mouseDragPanStrength);
				}

				// Mouse edging
				var mouseEdgeDelta = MouseControl.PanDelta;
				SetInputValue(ref panInput.x, mouseEdgeDelta.x * mouseEdgePanStrength);
				SetInputValue(ref panInput.y, mouseEdgeDelta.y * mouseEdgePanStrength);

				// KBAM
				SetInputValue(ref panInput.x, this.kbamPan.x * keyboardPanStrength);
				SetInputValue(ref panInput.y, this.kbamPan.y * keyboardPanStrength);
				SetInputValue(ref angleInput, kbamAngle * keyboardAngleStrength);
				SetInputValue(ref zoomInput, keyboardZoom * keyboardZoomStrength);
				SetInputValue(ref zoomInput, mouseZoom * mouseZoomStrength);
			}
		}

		/// <summary>
		/// Keeps whichever value has the larger magnitude, with ties going to the new input.
		/// Example: current 0.5 and input -2 gives -2; a later input of 1 leaves -2.
		/// </summary>
		private static void SetInputValue(ref float current, float input)
		{
			float absCurrent = Mathf.Abs(current);
			if (Mathf.Abs(input) >= absCurrent)
			{
				current = input;
			}
		}

		private void ResetInputValues()
		{
			panInput.x = 0.0f;
			panInput.y = 0.0f;
			angleInput = 0.0f;
			zoomInput = 0.0f;
			kbamPan.x = 0.0f;
			kbamPan.y = 0.0f;
			kbamAngle = 0.0f;
			keyboardZoom = 0.0f;
			mouseZoom = 0.0f;
		}

		/// <summary>
		/// With a controller the point is the rig's own position. With a mouse it is where the
		/// camera ray through the pointer hits layerMask, and no event fires on a miss.
		/// </summary>
		private void InvokeCursorUpdate()
		{
			if (ActiveInputDeviceTracker.LastSourceWasController)
			{
				OnCursorUpdate?.Invoke(transform.position);
			}
			else
			{
				if (Physics.Raycast(cam.ScreenPointToRay(UnityEngine.Input.mousePosition), out var raycastHit, Mathf.Infinity, layerMask))
				{
					OnCursorUpdate?.Invoke(raycastHit.point);
				}
			}
		}

		/// <summary>
		/// Only moves the target; the rig eases there through Translate on later Updates, which
		/// also clamp it to positionMax.
		/// </summary>
		public void SetPosition(Vector3 pos)
		{
			targetPosition = pos;
		}

		/// <summary>
		/// Changes only the camera sprite; modes without a matching case leave it unchanged.
		/// </summary>
		public void SetMode(CursorMode mode)
		{
			cursorMode = mode;
			switch (cursorMode)
			{
				case CursorMode.Normal:
					cameraSpriteRenderer.sprite = normalSprite;
					break;
				case CursorMode.Demolish:
					cameraSpriteRenderer.sprite = demolishSprite;
					break;
				case CursorMode.Demolish_Valid:
					cameraSpriteRenderer.sprite = demolishValidSprite;
					break;
				case CursorMode.Demolish_Invalid:
					cameraSpriteRenderer.sprite = demolishInvalidSprite;
					break;
				case CursorMode.Demolish_InsufficientMoney:
					cameraSpriteRenderer.sprite = demolishMoneySprite;
					break;
				case CursorMode.Move:
					cameraSpriteRenderer.sprite = moveSprite;
					break;
				case CursorMode.Move_Valid:
					cameraSpriteRenderer.sprite = moveValidSprite;
					break;
				case CursorMode.Move_Invalid:
					cameraSpriteRenderer.sprite = moveInvalidSprite;
					break;
				case CursorMode.Move_InsufficientMoney:
					cameraSpriteRenderer.sprite = moveMoneySprite;
					break;
			}
		}

		public void OnStateChanged(BaseScreen.EMode state)
		{
			inputEnabled = state != BaseScreen.EMode.Purchase;
		}

        #region KBAM Events

        /// <summary>
        /// Calls within one frame add up. Example: PanForward(1) at pan sensitivity 1.5 makes
        /// kbamPan.y 1.5, offered as 4.5 with the default keyboard pan strength of 3.
        /// </summary>
        public void PanForward(float value)
		{
			this.kbamPan.y += value * GetPanSensitivity();
		}

		public void PanBack(float value)
		{
			this.kbamPan.y -= value * GetPanSensitivity();
		}

		public void PanLeft(float value)
		{
			this.kbamPan.x -= value * GetPanSensitivity();
		}

		public void PanRight(float value)
		{
			this.kbamPan.x += value * GetPanSensitivity();
		}

		public void ZoomIn(bool isMouse, float value = 1f)
		{
			float sensitivity = GetZoomSensitivity(isMouse);

			if (isMouse)
			{
				this.mouseZoom += value * sensitivity;
				return;
			}

			this.keyboardZoom += value * sensitivity;
		}

		public void ZoomOut(bool isMouse, float value = 1f)
		{
			float sensitivity = GetZoomSensitivity(isMouse);

			if (isMouse)
			{
				this.mouseZoom -= value * sensitivity;
				return;
			}

			this.keyboardZoom -= value * sensitivity;
		}

		public void RotateLeft(float value)
		{
			this.kbamAngle -= value * GetRotateSensitivity();
		}

		public void RotateRight(float value)
		{
			this.kbamAngle += value * GetRotateSensitivity();
		}

		/// <summary>
		/// Controller input, or missing settings, give a neutral 1; otherwise the player's keyboard
		/// pan setting is used.
		/// </summary>
		private static float GetPanSensitivity()
		{
			if (ActiveInputDeviceTracker.LastSourceWasController)
			{
				return 1.0f;
			}

			if (Controller.Instance == null ||
				Controller.Instance.settings == null ||
				Controller.Instance.settings.kbam == null)
			{
				return 1.0f;
			}

			return Controller.Instance.settings.kbam.keyboardPanSensitivity;
		}

		private static float GetRotateSensitivity()
		{
			if (ActiveInputDeviceTracker.LastSourceWasController)
			{
				return 1.0f;
			}

			if (Controller.Instance == null ||
				Controller.Instance.settings == null ||
				Controller.Instance.settings.kbam == null)
			{
				return 1.0f;
			}

			return Controller.Instance.settings.kbam.keyboardRotateSensitivity;
		}

		/// <summary>
		/// Picks the mouse-wheel or keyboard zoom setting from the player's settings.
		/// </summary>
		private static float GetZoomSensitivity(bool isMouse)
		{
			return (isMouse)
				? Controller.Instance.settings.kbam.mouseWheelZoomSensitivity
				: Controller.Instance.settings.kbam.keyboardZoomSensitivity;
		}

		/// <summary>
		/// The cached component converts to bool through Unity's object check, so a missing
		/// component counts as not ignoring.
		/// </summary>
		private bool IgnoreBlocking(GameObject gameObject)
		{
			if (!ignoreBlocking.TryGetValue(gameObject, out UIIgnoreBlocking ignore))
			{
				ignore = gameObject.GetComponent<UIIgnoreBlocking>();
				ignoreBlocking[gameObject] = ignore;
			}

			return ignore;
		}

        #endregion
	}
}
