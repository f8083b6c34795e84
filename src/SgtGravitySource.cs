/*
 * Adds itself to a shared static list while enabled, and each frame copies Mass from an attached
 * Rigidbody if one exists.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[AddComponentMenu("Space Graphics Toolkit/SGT Gravity Source")]
public class SgtGravitySource : MonoBehaviour
{
	/// <summary>
	/// SgtGravityReceiver reads this list on every physics step.
	/// </summary>
	public static List<SgtGravitySource> AllGravitySources = new List<SgtGravitySource>();

	public float Mass = 100.0f;

	private Rigidbody thisRigidbody;

	protected virtual void OnEnable()
	{
		AllGravitySources.Add(this);
	}

	protected virtual void OnDisable()
	{
		AllGravitySources.Remove(this);
	}

	protected virtual void Update()
	{
		if (thisRigidbody == null)
		{
			thisRigidbody = GetComponent<Rigidbody>();
		}

		if (thisRigidbody != null)
		{
			Mass = thisRigidbody.mass;
		}
	}
}
