/*
 * Calls CameraShake.Create with the inspector camera, target and shake settings on each left mouse
 * press.
 */
using UnityEngine;

public class CameraShakeTest : MonoBehaviour
{
	public Camera camera;
	public Transform target;
	public float frequency;
	public float ampitude;
	public float duration;

	// Update is called once per frame
	void Update ()
	{
		if(Input.GetMouseButtonDown(0))
			CameraShake.Create(camera, target, frequency, ampitude, duration);
	}
}
