/*
 * Moves the object around its starting local position, easing toward a random point within
 * randomRadius and picking a new point every timeToRetarget seconds.
 */
using UnityEngine;

public class RandomMoveTween : MonoBehaviour
{
	public float timeToRetarget = 1.0f;
	public float moveTowardsSpeed = 0.1f;
	public float randomRadius = 1.0f;

	Vector3 localOrigin;
	Vector3 localTarget;

	float time = 0.0f;

	void Start()
	{
		localOrigin = this.gameObject.transform.localPosition;
		Retarget();
	}

	void Update ()
	{
		// Each frame closes a fraction of the gap; at speed 0.1 and 60 fps that is about 0.17% per
		// frame.
		transform.localPosition = Vector3.Lerp(transform.localPosition, localTarget, moveTowardsSpeed * Time.deltaTime);

		if(time > timeToRetarget)
        {
			Retarget();
        }

		time += Time.deltaTime;
	}

	void Retarget()
    {
		time = 0.0f;
		localTarget = localOrigin + (Random.insideUnitSphere * randomRadius);
	}
}
