/*
 * Each physics step, pulls this rigidbody toward every registered SgtGravitySource except itself,
 * with an inverse-square force.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Rigidbody))]
[AddComponentMenu("Space Graphics Toolkit/SGT Gravity Receiver")]
public class SgtGravityReceiver : MonoBehaviour
{
	private Rigidbody thisRigidbody;

	protected virtual void FixedUpdate()
	{
		if (thisRigidbody == null)
		{
			thisRigidbody = GetComponent<Rigidbody>();
		}

		for (var i = SgtGravitySource.AllGravitySources.Count - 1; i >= 0; i--)
		{
			var gravitySource = SgtGravitySource.AllGravitySources[i];

			if (gravitySource.transform != transform)
			{
				var totalMass  = thisRigidbody.mass * gravitySource.Mass;
				var difference = gravitySource.transform.position - transform.position;
				var distanceSq = difference.sqrMagnitude;

				// Skips a source at the same position, which avoids dividing by zero.
				if (distanceSq > 0.0f)
				{
					var totalForce = totalMass / distanceSq;

					// Example: a mass of 2, a source Mass of 100 and a distance of 10 give 200 /
					// 100 = 2. This is applied as an acceleration scaled by fixedDeltaTime.
					thisRigidbody.AddForce(difference.normalized * totalForce * Time.fixedDeltaTime, ForceMode.Acceleration);
				}
			}
		}
	}
}
