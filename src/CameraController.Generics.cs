/*
 * Adds a world cursor to the camera controller. After the base LateUpdate moves the camera, the
 * cursor goes to where the mouse ray hits the chosen layers. When a controller or console test
 * mode drives the camera, it goes to the camera's focus point instead.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public abstract class CameraController<T> : CameraController where T : CameraControllerCursor
{
	// Variables
	[Space]
	[SerializeField]
	protected ETestState testState = ETestState.None;

	private Vector3 cursorPosition;
	private int layerMask = -1;
	private Vector3 lastMousePosition;

	[Space]
	[SerializeField]
	private T cursor;

	// Enums
	protected enum ETestState
	{
		None,
		Controller,
		Mouse
	}

	// Methods
	public void SetLayerNames(params string[] layerNames)
	{
		if (layerNames.Length == 0)
		{
			// -1 sets every bit, so with no names the raycast hits all layers; names that do not
			// resolve to a layer are skipped.
			layerMask = -1;
		}
		else
		{
			layerMask = 0;

			for(var i = 0; i < layerNames.Length; i++)
			{
				var layer = LayerMask.NameToLayer(layerNames[i]);
				if (layer >= 0)
				{
					layerMask |= 1 << layer;
				}
			}
		}
	}

	// Properties
	public abstract bool UsingController { get; }
	public abstract bool TestConsoleControls { get; }

	// Unity Methods
	protected override void LateUpdate()
	{
		base.LateUpdate();

		if (enabled && camera && cursor)
		{
			if (!UsingController && !TestConsoleControls)
			{
				{
					RaycastHit hit;
					Ray ray = camera.ScreenPointToRay(Input.mousePosition);
					if (Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask))
					{
						// With no hit, cursorPosition keeps its last value.
						cursorPosition = hit.point;
					}
				}
				lastMousePosition = Input.mousePosition;
			}
			else
			{
				cursorPosition = position.currentPosition;
			}

			cursor.OnUpdatePosition(cursorPosition);
		}
	}

	public T Cursor => cursor;
}
