/*
 * Each frame sets this object's rotation to a blend between the fixed angles and the tracked
 * camera's facing, weighted by skew.
 */
using UnityEngine;
using DG.Tweening;

public class KeepWorldRotation : MonoBehaviour
{
    public float skew = 0.1f;
    public Vector3 angles;
    public Transform trackedCamera;

    void Update()
    {
        this.transform.rotation = Quaternion.Lerp(Quaternion.Euler(angles), Quaternion.LookRotation(trackedCamera.forward, Vector3.right), skew);
    }
}
