using UnityEngine;

public static class Bezier
{
	public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, float t)
	{
		t = Mathf.Clamp01(t);
		float num = 1f - t;
		return num * num * p0 + 2f * num * t * p1 + t * t * p2;
	}

	public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, float t)
	{
		return 2f * (1f - t) * (p1 - p0) + 2f * t * (p2 - p1);
	}

	public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		t = Mathf.Clamp01(t);
		float num = 1f - t;
		// Cubic Bernstein form. Clamping t means the curve is never extrapolated.
		return num * num * num * p0 + 3f * num * num * t * p1 + 3f * num * t * t * p2 + t * t * t * p3;
	}

	public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		t = Mathf.Clamp01(t);
		float num = 1f - t;
		return 3f * num * num * (p1 - p0) + 6f * num * t * (p2 - p1) + 3f * t * t * (p3 - p2);
	}

	/// <summary>
	/// Approximation that averages the chord and the control-polygon length. It is exact for evenly
	/// spaced collinear points; for example, (0..3,0,0) gives (3+3)/2 = 3.
	/// </summary>
	public static float GetArcLength(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		float magnitude = (p3 - p0).magnitude;
		return ((p0 - p1).magnitude + (p2 - p1).magnitude + (p3 - p2).magnitude + magnitude) / 2f;
	}
}
