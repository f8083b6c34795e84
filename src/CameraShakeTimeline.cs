/*
 * Shakes a transform by offsetting its local position randomly each LateUpdate while shakeDuration
 * is positive, then restores the position captured when shaking began. Setting shakeDuration from
 * outside starts a shake, which counts down by frame time times decreaseFactor.
 */
using UnityEngine;

public class CameraShakeTimeline : MonoBehaviour
{
       public Transform camTransform;
     
     // How long the object should shake for.
     public float shakeDuration;
     
     // Amplitude of the shake. A larger value shakes the camera harder.
     public float shakeAmount = 0.7f;
     public float decreaseFactor = 1.0f;
     
     Vector3 originalPos;
     bool shaking;

     void Awake()
     {
         if (camTransform == null)
         {
             camTransform = GetComponent(typeof(Transform)) as Transform;
         }
     }
     
     void LateUpdate()
     {
            if (shakeDuration > 0)
            {
                if (!shaking)
                {
                    // Captured once per shake, so each offset is taken from the rest position
                    // instead of piling up.
                    originalPos = camTransform.localPosition;
                    shaking = true;
                }
                camTransform.localPosition = originalPos + Random.insideUnitSphere * shakeAmount;
                // For example, a duration of 1 with decreaseFactor 2 ends the shake after about
                // half a second.
                shakeDuration -= Time.deltaTime * decreaseFactor;
            }
            else
            {
                if (shaking)
                {
                    camTransform.localPosition = originalPos;
                    shaking = false;
                }
                shakeDuration = 0f;
            }
     }
}
