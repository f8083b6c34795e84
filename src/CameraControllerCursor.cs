/*
 * Base for cursor objects that the generic camera controller moves to a world position each frame.
 */
using UnityEngine;

public abstract class CameraControllerCursor : MonoBehaviour
{
	public abstract void OnUpdatePosition(Vector3 position);
}
