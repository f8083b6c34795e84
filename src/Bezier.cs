/*
 * Evaluates quadratic and cubic Bézier curves in Bernstein form, along with their first
 * derivatives and an estimate of a cubic's length. The point functions clamp t to the 0..1 range.
 */
using UnityEngine;

public static class Bezier
{
	public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, float t)
	{
		t = Mathf.Clamp01(t);
		float oneMinusT = 1f - t;
		return oneMinusT * oneMinusT * p0 + 2f * oneMinusT * t * p1 + t * t * p2;
	}

	public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, float t)
	{
		return 2f * (1f - t) * (p1 - p0) + 2f * t * (p2 - p1);
	}

	public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		t = Mathf.Clamp01(t);
		float oneMinusT = 1f - t;
		return oneMinusT * oneMinusT * oneMinusT * p0 + 3f * oneMinusT * oneMinusT * t * p1 + 3f * oneMinusT * t * t * p2 + t * t * t * p3;
	}

	public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		t = Mathf.Clamp01(t);
		float oneMinusT = 1f - t;
		return 3f * oneMinusT * oneMinusT * (p1 - p0) + 6f * oneMinusT * t * (p2 - p1) + 3f * t * t * (p3 - p2);
	}

	public static float GetArcLength(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		float chord = (p3 - p0).magnitude;
		// The length is approximated as the average of the control polygon length and the chord,
		// since these bound the curve's length from above and below. For example, a straight cubic
		// with evenly spaced points and length 3 gives (3 + 3) / 2 = 3.
		return ((p0 - p1).magnitude + (p2 - p1).magnitude + (p3 - p2).magnitude + chord) / 2f;
	}
}
