using UnityEngine;

public static class Packer {
	/// <summary>
	/// Packs normalized values into floating point.
	/// </summary>
	/// <param name="x">Normalized value to pack. Value should be [0.0, 1.0) but accepts all real.</param>
	/// <param name="y">Normalized value to pack. Value should be [0.0, 1.0) but accepts all real.</param>
	/// <param name="z">Normalized value to pack. Value should be [0.0, 1.0) but accepts all real.</param>
	/// <param name="w">Normalized value to pack. Value should be [0.0, 1.0) but accepts all real.</param>
	public static float ToFloat(float x, float y, float z, float w) {
		// Clamping keeps each field within its bits; 1.0 maps to 63, 0.5 to 31.
		x = x < 0f ? 0f : (1f < x ? 1f : x);
		y = y < 0f ? 0f : (1f < y ? 1f : y);
		z = z < 0f ? 0f : (1f < z ? 1f : z);
		w = w < 0f ? 0f : (1f < w ? 1f : w);
		// Four 6-bit fields, w highest, give 24 bits; the largest result, 16777215, is still
		// exactly representable as a float.
		return Mathf.FloorToInt(w * 63f) << 18 | Mathf.FloorToInt(z * 63f) << 12 | Mathf.FloorToInt(y * 63f) << 6 | Mathf.FloorToInt(x * 63f);
	}
	public static float ToFloat(Vector4 factor) {
		return Packer.ToFloat(Mathf.Clamp01(factor.x), Mathf.Clamp01(factor.y), Mathf.Clamp01(factor.z), Mathf.Clamp01(factor.w));
	}
	/// <summary>
	/// Packs normalized values into floating point.
	/// </summary>
	/// <param name="x">Normalized value to pack. Value should be [0.0, 1.0) but accepts all real.</param>
	/// <param name="y">Normalized value to pack. Value should be [0.0, 1.0) but accepts all real.</param>
	/// <param name="z">Normalized value to pack. Value should be [0.0, 1.0) but accepts all real.</param>
	public static float ToFloat(float x, float y, float z) {
		x = x < 0f ? 0f : (1f < x ? 1f : x);
		y = y < 0f ? 0f : (1f < y ? 1f : y);
		z = z < 0f ? 0f : (1f < z ? 1f : z);
		// Three 8-bit fields, z highest; (1, 0.5, 0) packs to 255 + 127×256 = 32767.
		return Mathf.FloorToInt(z * 255f) << 16 | Mathf.FloorToInt(y * 255f) << 8 | Mathf.FloorToInt(x * 255f);
	}

	/// <summary>
	/// Packs normalized values into floating point.
	/// </summary>
	/// <param name="x">Normalized value to pack. Value should be [0.0, 1.0) but accepts all real.</param>
	/// <param name="y">Normalized value to pack. Value should be [0.0, 1.0) but accepts all real.</param>
	public static float ToFloat(float x, float y) {
		x = x < 0f ? 0f : (1f < x ? 1f : x);
		y = y < 0f ? 0f : (1f < y ? 1f : y);
		// Two 12-bit fields, y highest, again 24 bits in total.
		return Mathf.FloorToInt(y * 4095f) << 12 | Mathf.FloorToInt(x * 4095f);
	}

}
