/*
 * Drives a camera that orbits a focus point through three parts, Position, Rotation and Zoom. Each
 * part has a target that input methods set and a current value that LateUpdate eases toward it.
 * Pan, rotate and zoom calls ramp a per-part increment up while they are held. LateUpdate decays
 * that increment after any frame without such a call. Limits are applied in OnValidate and in
 * SetPosition, SetAngle and SetZoom, so every move passes through those.
 */
using System.Collections.Generic;
using Valrovel.View;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Camera))]
public abstract class CameraController : MonoBehaviour
{
	// Variables
	[SerializeField] protected Camera camera = null;

	[SerializeField] protected Position position = new Position();
	[SerializeField] protected Rotation rotation = new Rotation();
	[SerializeField] protected Zoom zoom = new Zoom();

	protected Transform target = null;

	private bool panActive = false;
	private bool rotateActive = false;
	private bool zoomActive = false;
	private PointerEventData pointer = null;
	private List<RaycastResult> pointHitResults = new List<RaycastResult>();
	/// <summary>
	/// Caches the UIIgnoreBlocking lookup for each hit object, null results included, so
	/// GetComponent runs once per object.
	/// </summary>
	private Dictionary<GameObject, UIIgnoreBlocking> uiIngoreBlockingLookup = new Dictionary<GameObject, UIIgnoreBlocking>();

	// Properties
	public Camera Camera { get { return camera; } }
	public abstract bool UseDefaultControls { get; }

	/// <summary>
	/// Moves the shared pointer to the mouse, or to the gamepad UI cursor, and raycasts all UI
	/// under it; any hit without a UIIgnoreBlocking component blocks. With a gamepad and no active
	/// UI cursor nothing blocks, and before Awake creates the pointer the result is false.
	/// </summary>
	public bool IsUIBlocking
	{
		get
		{
			if (pointer != null)
			{
				if (ActiveInputDeviceTracker.LastSourceWasMouse)
				{
					pointer.position = Input.mousePosition;
				}
				else
				{
					if (GamepadUICursor.instance.IsActive())
					{
						pointer.position = GamepadUICursor.instance.GetCursorScreenPosition();
					}
					else
					{
						return false;
					}
				}

				EventSystem.current.RaycastAll(pointer, pointHitResults);

				if (pointHitResults.Count > 0)
				{
					foreach (RaycastResult result in pointHitResults)
					{
						if (!IgnoreBlocking(result.gameObject))
						{
							return true;
						}
					}
				}

				return false;
			}

			return false;
		}
	}

	private bool IgnoreBlocking(GameObject gameObject)
	{
		UIIgnoreBlocking ignoreBlocking;
		if (!uiIngoreBlockingLookup.TryGetValue(gameObject, out ignoreBlocking))
		{
			ignoreBlocking = gameObject.GetComponent<UIIgnoreBlocking>();
			uiIngoreBlockingLookup[gameObject] = ignoreBlocking;
		}
		// The implicit Unity object-to-bool conversion turns a missing component into false.
		return ignoreBlocking;
	}

	// Methods
	protected virtual	void		Awake()
	{
		pointer = new PointerEventData(EventSystem.current);
		// Reset(true) snaps the current values to the defaults, so the camera does not ease in
		// from zero on the first frame.
		Reset(true);
	}

	/// <summary>
	/// Clamps settings into a usable shape. The outer radius is at least 1, the inner radius lies
	/// between 1 and the outer, the center stays on y = 0 and the default position is pulled inside
	/// the outer radius. Example: center at the origin, radius 100, default (0,0,150) becomes
	/// (0,0,100).
	/// </summary>
	private void OnValidate()
	{
		if (!camera)
		{
			camera = GetComponent<Camera>();
		}

		position.boundsRadius = Mathf.Max(position.boundsRadius, 1f);
		position.boundsRadiusInner = Mathf.Clamp(position.boundsRadiusInner, 1f, position.boundsRadius);
		position.boundsCenter.y = 0f;
		Vector3 boundsVector = position.defaultPosition - position.boundsCenter;
		position.defaultPosition = position.boundsCenter + Vector3.ClampMagnitude(boundsVector, position.boundsRadius);

		rotation.minAngle = Mathf.Max(rotation.minAngle, 0);
		rotation.maxAngle = Mathf.Min(rotation.maxAngle, 360);
		rotation.defaultAngle = Mathf.Clamp(rotation.defaultAngle, rotation.minAngle, rotation.maxAngle);

		zoom.minDistance = Mathf.Max(zoom.minDistance, 0.01f);
		zoom.minHeight = Mathf.Max(zoom.minHeight, 0);
		zoom.defaultZoom = Mathf.Clamp(zoom.defaultZoom, zoom.minDistance, zoom.maxDistance);
	}

	/// <summary>
	/// Runs OnValidate first so the defaults are clamped before they are applied; without immediate
	/// the camera eases to them over the next frames.
	/// </summary>
	public void Reset(bool immediate = false)
	{
		OnValidate();
		SetPosition(position.defaultPosition, immediate);
		SetAngle(rotation.defaultAngle, immediate);
		SetZoom(zoom.defaultZoom, immediate);
	}

	/// <summary>
	/// Each axis moves only beyond a 0.001 dead zone and in one direction, with its magnitude
	/// passed on as delta.
	/// </summary>
	public void Pan(Vector2 dir)
	{
		if (dir.y > 0.001f)
		{
			PanForward(dir.y);
		}
		else if (dir.y < -0.001f)
		{
			PanBack(-dir.y);
		}

		if (dir.x > 0.001f)
		{
			PanRight(dir.x);
		}
		else if (dir.x < -0.001f)
		{
			PanLeft(-dir.x);
		}
	}

	/// <summary>
	/// The increment eases toward the base increment scaled by zoom, then is multiplied by delta
	/// and stored, so the next call's lerp starts from the scaled value. With the default ramp
	/// speed of float.MaxValue the lerp factor clamps to 1 and the step is full size at once.
	/// Example: increment 1, zoom-out multiplier 3 and zoom halfway give 2 units per call.
	/// </summary>
	public void PanForward(float delta = 1)
	{
		delta *= GetPanSensitivity();

		var positionIncrement = position.increment * GetPositionIncrementMultiplier();
		position.currentIncrement = delta * Mathf.Lerp(position.currentIncrement, positionIncrement, position.incrementRampSpeed * Time.smoothDeltaTime);
		SetPositionDelta(Vector3.forward * position.currentIncrement);
		panActive = true;
	}

	public void PanBack(float delta = 1)
	{
		delta *= GetPanSensitivity();

		var positionIncrement = position.increment * GetPositionIncrementMultiplier();
		position.currentIncrement = delta * Mathf.Lerp(position.currentIncrement, positionIncrement, position.incrementRampSpeed * Time.smoothDeltaTime);
		SetPositionDelta(Vector3.back * position.currentIncrement);
		panActive = true;
	}

	public void PanLeft(float delta = 1)
	{
		delta *= GetPanSensitivity();

		var positionIncrement = position.increment * GetPositionIncrementMultiplier();
		position.currentIncrement = delta * Mathf.Lerp(position.currentIncrement, positionIncrement, position.incrementRampSpeed * Time.smoothDeltaTime);
		SetPositionDelta(Vector3.left * position.currentIncrement);
		panActive = true;
	}

	public void PanRight(float delta = 1)
	{
		delta *= GetPanSensitivity();

		var positionIncrement = position.increment * GetPositionIncrementMultiplier();
		position.currentIncrement = delta * Mathf.Lerp(position.currentIncrement, positionIncrement, position.incrementRampSpeed * Time.smoothDeltaTime);
		SetPositionDelta(Vector3.right * position.currentIncrement);
		panActive = true;
	}

	/// <summary>
	/// Controller input and missing settings use 1; otherwise the keyboard pan sensitivity scales
	/// delta.
	/// </summary>
	private static float GetPanSensitivity()
	{
		if (ActiveInputDeviceTracker.LastSourceWasController)
		{
			return 1.0f;
		}

		if (Controller.Instance != null && Controller.Instance.settings != null && Controller.Instance.settings.kbam != null)
		{
			return Controller.Instance.settings.kbam.keyboardPanSensitivity;
		}

		return 1.0f;
	}

	/// <summary>
	/// Only x rotates, and positive x lowers the angle, the same sign as RotateRight.
	/// </summary>
	public void Rotate(Vector2 vec)
	{
		if (vec.x > 0.001f || vec.x < -0.001f)
		{
			rotation.currentIncrement = Mathf.Lerp(rotation.currentIncrement, rotation.increment, rotation.incrementRampSpeed * Time.smoothDeltaTime);
			SetAngleDelta(-vec.x * rotation.currentIncrement);
			rotateActive = true;
		}
	}

	public void RotateLeft()
	{
		var sensitivity = GetRotateSensitivity();

		rotation.currentIncrement = Mathf.Lerp(rotation.currentIncrement, rotation.increment, rotation.incrementRampSpeed * Time.smoothDeltaTime);
		SetAngleDelta(sensitivity * rotation.currentIncrement);
		rotateActive = true;
	}

	public void RotateRight()
	{
		var sensitivity = -GetRotateSensitivity();

		rotation.currentIncrement = Mathf.Lerp(rotation.currentIncrement, rotation.increment, rotation.incrementRampSpeed * Time.smoothDeltaTime);
		SetAngleDelta(sensitivity * rotation.currentIncrement);
		rotateActive = true;
	}

	private static float GetRotateSensitivity()
	{
		if (ActiveInputDeviceTracker.LastSourceWasController)
		{
			return 1.0f;
		}

		if (Controller.Instance != null && Controller.Instance.settings != null && Controller.Instance.settings.kbam != null)
		{
			return Controller.Instance.settings.kbam.keyboardRotateSensitivity;
		}

		return 1.0f;
	}

	/// <summary>
	/// Zooming in lowers targetZoom, the orbit distance; SetZoom then clamps it and derives the
	/// height.
	/// </summary>
	public void ZoomIn(bool isMouse, float delta = 1)
	{
		delta *= GetZoomSensitivity(isMouse);

		zoom.currentIncrement = Mathf.Lerp(zoom.currentIncrement, zoom.increment, zoom.incrementRampSpeed * Time.smoothDeltaTime);
		SetZoomDelta((-1 * zoom.currentIncrement) * delta);
		zoomActive = true;
	}

	public void ZoomOut(bool isMouse, float delta = 1)
	{
		delta *= GetZoomSensitivity(isMouse);

		zoom.currentIncrement = Mathf.Lerp(zoom.currentIncrement, zoom.increment, zoom.incrementRampSpeed * Time.smoothDeltaTime);
		SetZoomDelta((1 * zoom.currentIncrement) * delta);
		zoomActive = true;
	}

	/// <summary>
	/// Chooses by isMouse, not by the last input device: keyboard zoom sensitivity for false, wheel
	/// sensitivity for true.
	/// </summary>
	private static float GetZoomSensitivity(bool isMouse)
	{
		if (!isMouse)
		{
			return Controller.Instance.settings.kbam.keyboardZoomSensitivity;
		}

		return Controller.Instance.settings.kbam.mouseWheelZoomSensitivity;
	}

	/// <summary>
	/// Scales pan speed linearly from 1 at minimum zoom to incrementZoomOutMultiplier at maximum
	/// zoom.
	/// </summary>
	private float GetPositionIncrementMultiplier()
	{
		return 1 + ((position.incrementZoomOutMultiplier - 1) * GetZoomDistanceNormalised());
	}

	/// <summary>
	/// Uses currentZoom, so pan speed follows the eased distance. Example: min 5, max 20, current
	/// 12.5 gives 0.5.
	/// </summary>
	private float GetZoomDistanceNormalised()
	{
		return (zoom.currentZoom - zoom.minDistance) / (zoom.maxDistance - zoom.minDistance);
	}

	/// <summary>
	/// In local space the delta is turned by the camera's rotation and flattened to the ground
	/// plane. For non-controller input, a move outward within the band between the inner and outer
	/// radius is scaled down linearly, down to zero at the outer edge. Example: inner 90, outer
	/// 100, new distance 95 gives multiplier 0.5.
	/// </summary>
	public void SetPositionDelta(Vector3 positionDelta, bool isLocalSpace = true)
	{
		if (isLocalSpace)
		{
			positionDelta = camera.transform.rotation * positionDelta;
			positionDelta.y = 0;
		}

		Vector3 newPosition = position.targetPosition + positionDelta;

		float minRadiusOuter = position.boundsRadiusInner;
		float maxRadiusOuter = position.boundsRadius;

		if (!ActiveInputDeviceTracker.LastSourceWasController)
		{
			// Clamping first makes a step beyond the outer radius measure as lying exactly on it,
			// which gives multiplier 0.
			Vector3 newPositionBounded = Vector3.ClampMagnitude(newPosition - position.boundsCenter, maxRadiusOuter);
			if (minRadiusOuter < maxRadiusOuter && newPositionBounded.magnitude > minRadiusOuter)
			{
				if (newPositionBounded.magnitude > (position.targetPosition - position.boundsCenter).magnitude)
				{
					float additionalMultiplier = 1.0f - ((newPositionBounded.magnitude - minRadiusOuter) / (maxRadiusOuter - minRadiusOuter));
					positionDelta *= additionalMultiplier;
				}
			}
		}

		SetPosition(position.targetPosition + positionDelta);
	}

	/// <summary>
	/// While a target is set, LateUpdate eases toward the target's position instead of
	/// targetPosition; immediate also snaps to it now.
	/// </summary>
	public void SetTarget(Transform target, bool immediate = false)
	{
		this.target = target;

		if (immediate && target)
		{
			SetPosition(target.position, immediate);
		}
	}

	/// <summary>
	/// NaN positions are logged and dropped before they reach the transform. The target is clamped
	/// to boundsRadius around boundsCenter, or to boundsRadiusController when the last input came
	/// from a controller.
	/// </summary>
	public void SetPosition(Vector3 position, bool immediate = false)
	{

	    if (float.IsNaN(position.x) || float.IsNaN(position.y) || float.IsNaN(position.z))
        {
            Debug.LogError(position);
            return;
        }

		Vector3 positionBounded = position - this.position.boundsCenter;

		float maxRadiusOuter = this.position.boundsRadius;

		if (ActiveInputDeviceTracker.LastSourceWasController)
		{
			maxRadiusOuter = this.position.boundsRadiusController;
		}

		this.position.targetPosition = this.position.boundsCenter + Vector3.ClampMagnitude(positionBounded, maxRadiusOuter);

		if (immediate)
		{
			this.position.currentPosition = this.position.targetPosition;
		}
	}

	public void SetAngleDelta(float angleDelta)
	{
		SetAngle(rotation.targetAngle + angleDelta);
	}

	/// <summary>
	/// Wraps a single turn into 0..360 before clamping, so 355 + 10 = 365 becomes 5; an angle
	/// beyond ±360 is wrapped only once.
	/// </summary>
	public void SetAngle(float angle, bool immediate = false)
	{
		if (angle < 0)
		{
			angle += 360f;
		}
		else if (angle >= 360f)
		{
			angle -= 360f;
		}

		rotation.targetAngle = Mathf.Clamp(angle, rotation.minAngle, rotation.maxAngle);

		if (immediate)
		{
			rotation.currentAngle = rotation.targetAngle;
		}
	}

	public void SetZoomDelta(float zoomDelta)
	{
		SetZoom(zoom.targetZoom += zoomDelta);
	}

	/// <summary>
	/// Height follows distance linearly. Example: distances 5..20, zoom 10 gives t = 1/3, and
	/// heights 1..10 give height 4.
	/// </summary>
	public void SetZoom(float zoom, bool immediate = false)
	{
		this.zoom.targetZoom = Mathf.Clamp(zoom, this.zoom.minDistance, this.zoom.maxDistance);

		var distanceNormalised = (this.zoom.targetZoom - this.zoom.minDistance) / (this.zoom.maxDistance - this.zoom.minDistance);
		this.zoom.targetHeight = Mathf.Lerp(this.zoom.minHeight, this.zoom.maxHeight, distanceNormalised);

		if (immediate)
		{
			this.zoom.currentZoom = this.zoom.targetZoom;
			this.zoom.currentHeight = this.zoom.targetHeight;
		}
	}

	// Unity Methods
	protected virtual void Update()
	{
	}

	/// <summary>
	/// Eases each current value by speed × smoothDeltaTime, then places the camera on a circle of
	/// radius currentZoom around the focus at currentHeight and aims it at the focus. At angle 90
	/// the camera sits on +x of the focus, at angle 0 on +z, and LerpAngle takes the short way
	/// round.
	/// </summary>
	protected virtual	void		LateUpdate()
	{
		if (enabled && camera)
		{
			position.currentPosition = Vector3.Lerp(position.currentPosition, target ? target.position : position.targetPosition, position.speed * Time.smoothDeltaTime);
			rotation.currentAngle = Mathf.LerpAngle(rotation.currentAngle, rotation.targetAngle, rotation.speed * Time.smoothDeltaTime);
			zoom.currentZoom = Mathf.Lerp(zoom.currentZoom, zoom.targetZoom, zoom.speed * Time.smoothDeltaTime);
			zoom.currentHeight = Mathf.Lerp(zoom.currentHeight, zoom.targetHeight, zoom.speed * Time.smoothDeltaTime);

			float posX = position.currentPosition.x + (zoom.currentZoom * Mathf.Sin(rotation.currentAngle * Mathf.Deg2Rad));
			float posZ = position.currentPosition.z + (zoom.currentZoom * Mathf.Cos(rotation.currentAngle * Mathf.Deg2Rad));
			float posY = zoom.currentHeight;

			camera.transform.position = new Vector3(posX, posY, posZ);
			camera.transform.rotation = Quaternion.LookRotation(position.currentPosition - camera.transform.position);

			// Increments decay four times faster than they ramp after a frame with no input call;
			// the active flags then reset, so each frame must set them again.
			if (!panActive)
			{
				position.currentIncrement = Mathf.Lerp(position.currentIncrement, 0f, position.incrementRampSpeed * Time.smoothDeltaTime * 4f);
			}

			if (!rotateActive)
			{
				rotation.currentIncrement = Mathf.Lerp(rotation.currentIncrement, 0f, rotation.incrementRampSpeed * Time.smoothDeltaTime * 4f);
			}

			if (!zoomActive)
			{
				zoom.currentIncrement = Mathf.Lerp(zoom.currentIncrement, 0f, zoom.incrementRampSpeed * Time.smoothDeltaTime * 4f);
			}

			panActive = rotateActive = zoomActive = false;
		}
	}

	/// <summary>
	/// In play mode marks the eased focus. In the editor draws the outer and inner bound circles on
	/// y = 0 as 359 one-degree segments, plus the center.
	/// </summary>
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;

		if (Application.isPlaying)
		{
			Gizmos.DrawWireSphere(position.currentPosition, 0.5f);
		}
		else
		{
			for (int angle = 1; angle < 360; angle++)
			{
				var startX1 = position.boundsCenter.x + position.boundsRadius * Mathf.Sin((angle - 1) * Mathf.Deg2Rad);
				var startY1 = position.boundsCenter.z + position.boundsRadius * Mathf.Cos((angle - 1) * Mathf.Deg2Rad);
				var endX1 = position.boundsCenter.x + position.boundsRadius * Mathf.Sin(angle * Mathf.Deg2Rad);
				var endY1 = position.boundsCenter.z + position.boundsRadius * Mathf.Cos(angle * Mathf.Deg2Rad);

				var startX2 = position.boundsCenter.x + position.boundsRadiusInner * Mathf.Sin((angle - 1) * Mathf.Deg2Rad);
				var startY2 = position.boundsCenter.z + position.boundsRadiusInner * Mathf.Cos((angle - 1) * Mathf.Deg2Rad);
				var endX2 = position.boundsCenter.x + position.boundsRadiusInner * Mathf.Sin(angle * Mathf.Deg2Rad);
				var endY2 = position.boundsCenter.z + position.boundsRadiusInner * Mathf.Cos(angle * Mathf.Deg2Rad);

				Gizmos.DrawLine(new Vector3(startX1, 0, startY1), new Vector3(endX1, 0, endY1));
				Gizmos.DrawLine(new Vector3(startX2, 0, startY2), new Vector3(endX2, 0, endY2));
			}

			Gizmos.DrawWireSphere(position.boundsCenter, 1f);
		}
	}

	// Sub-classes
	[System.Serializable]
	protected class Position
	{
		// Variables
		public Vector3 defaultPosition = Vector3.zero;

		public float speed = 5;
		public float increment = 1;
		public float incrementZoomOutMultiplier = 1f;
		public float incrementRampSpeed = float.MaxValue;

		public Vector3 boundsCenter = Vector3.zero;
		public float boundsRadius = 100;
		public float boundsRadiusInner = 90;
		/// <summary>
		/// SetPosition uses this in place of boundsRadius after controller input, and
		/// SetPositionDelta applies its soft edge only to other input.
		/// </summary>
		public float boundsRadiusController = 9;
		
		[System.NonSerialized] public Vector3 currentPosition;
		[System.NonSerialized] public Vector3 targetPosition;
		[System.NonSerialized] public float currentIncrement;
	}

	[System.Serializable]
	protected class Rotation
	{
		// Variables
		public float defaultAngle = 90;

		public float speed = 5;
		public float increment = 5;
		public float incrementRampSpeed = float.MaxValue;

		public float minAngle = 0;
		public float maxAngle = 360;

		[System.NonSerialized] public float currentAngle;
		[System.NonSerialized] public float targetAngle;
		[System.NonSerialized] public float currentIncrement;
	}

	[System.Serializable]
	protected class Zoom
	{
		// Variables
		public float defaultZoom = 10;

		public float speed = 5;
		public float increment = 1;
		public float incrementRampSpeed = float.MaxValue;

		public float minDistance = 5;
		public float maxDistance = 20;
		public  float minHeight = 1;
		public  float maxHeight = 10;

		[System.NonSerialized] public float currentZoom;
		[System.NonSerialized] public float targetZoom;
		[System.NonSerialized] public float currentHeight;
		[System.NonSerialized] public float targetHeight;
		[System.NonSerialized] public float currentIncrement;
	}
}
