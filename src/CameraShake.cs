/*
 * Shakes a camera around its starting position while keeping it aimed at a target. Only one shared
 * shake runs at a time. Create stops any running shake, takes a pooled copy of a lazily built
 * prefab and starts a coroutine, which frees the copy back to the pool once it finishes.
 */
using System.Collections;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    static CameraShake prefab;
    static CameraShake instance;

    public static CameraShake Create(Camera camera, Transform target, float frequency, float ampitude, float duration)
    {
        if (instance)
        {
            instance.Stop();
        }

        prefab = prefab ?? new GameObject("Camera Shake").AddComponent<CameraShake>();

        instance = Singleton<Pooler>.instance.Get(prefab);
        instance.Play(camera, target, frequency, ampitude, duration);

        return instance;
    }

    public void Play(Camera camera, Transform target, float frequency, float ampitude, float duration)
    {
        StartCoroutine(PlayCo(camera, target, frequency, ampitude, duration));
    }

    public void Stop()
    {
        StopAllCoroutines();
        Singleton<Pooler>.instance.Free(this);

        // Clearing the static lets the next Create skip stopping a copy that is already back in
        // the pool.
        instance = null;
    }

    IEnumerator PlayCo(Camera camera, Transform target, float frequency, float ampitude, float duration)
    {
        float time = 0.0f;
        Vector3 cameraPosition = camera.transform.position;

        while (time < 1.0f)
        {
            yield return null;

            // time is normalized progress from 0 to 1; with duration 2 and deltaTime 0.02 it grows
            // 0.01 per frame and ends after about 100 frames.
            time += Time.deltaTime / duration;

            var position = cameraPosition;

            // Sin and Cos trace a circle of radius ampitude, completing frequency/2 turns per
            // second of global Time.time.
            float oX = Mathf.Sin(Mathf.PI * Time.time * frequency) * ampitude;
            float oY = Mathf.Cos(Mathf.PI * Time.time * frequency) * ampitude;

            // Lerp clamps at 1, so the final frame has zero offset and the camera lands back on
            // the stored position; at time 0.25 the offset is 75% of full.
            oX = Mathf.Lerp(oX, 0, time);
            oY = Mathf.Lerp(oY, 0, time);

            position.x += oX;
            position.y += oY;

            camera.transform.position = position;
            camera.transform.LookAt(target);
        }

        Stop();
    }
}
