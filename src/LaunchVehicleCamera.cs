/*
 * Places a Cinemachine virtual camera around a target using shots described by horizontal
 * distance, height and angle, and reads the camera's current placement back into that form. Both
 * directions measure from the target position captured at Start, so moving the target later does
 * not move the shot's origin.
 */
using UnityEngine;
using Cinemachine;
using System.Collections.Generic;

public class LaunchVehicleCamera : MonoBehaviour
{
	/// <summary>
	/// Angle is in degrees around the vertical axis, with 0 pointing along +X and 90 along +Z;
	/// distance is horizontal only.
	/// </summary>
	[System.Serializable]
    public struct CameraShot
    {
        public bool enabled;
        public float distance;
        public float height;
        public float angle;

        public override string ToString() { return string.Format("Distance: {0}, Height: {1}, Angle: {2}.", distance, height, angle); }
    }

    public CinemachineVirtualCamera camera;
    public Transform target;
    public List<CameraShot> cameraShots = new List<CameraShot>();
    /// <summary>
    /// Null until Start finds a target; until then both methods use the target's current position.
    /// </summary>
    private Vector3? initialPosition = null;

    void Start()
    {
        if (target) { initialPosition = target.position; }
    }

    /// <summary>
    /// Converts the shot to an offset: distance 10, height 2 and angle 90 give roughly (0, 2, 10)
    /// from the origin.
    /// </summary>
    public void SetCameraShot(CameraShot cameraData)
    {
        if (camera && target)
        {
            float x = cameraData.distance * Mathf.Cos(cameraData.angle * Mathf.Deg2Rad);
            float z = cameraData.distance * Mathf.Sin(cameraData.angle * Mathf.Deg2Rad);
            float y = cameraData.height;
            Vector3 offset = new Vector3(x, y, z);
            camera.transform.position = (initialPosition ?? target.position) + offset;
        }
    }

    /// <summary>
    /// Inverse of SetCameraShot; returns false with a zeroed shot when the camera or target is
    /// missing. Atan2 yields angles from -180 to 180, so a shot set at 270 reads back as -90.
    /// </summary>
    public bool GetCameraShot(out CameraShot cameraShot)
    {
        cameraShot = new CameraShot();

        if (camera && target)
        {
            Vector3 initialPosition = this.initialPosition ?? target.position;
            Vector3 offset = camera.transform.position - initialPosition;
            cameraShot.height = offset.y;
            cameraShot.distance = Vector3.Distance(Vector3.zero, new Vector3(offset.x, 0f, offset.z));
            cameraShot.angle = Mathf.Atan2(offset.z, offset.x) * Mathf.Rad2Deg;
            return true;
        }

        return false;
    }
}
