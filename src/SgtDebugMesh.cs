/*
 * Holds the draw scale and the colours for the normals and tangents of the required MeshFilter.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class SgtDebugMesh : MonoBehaviour
{
	public float DrawScale = 1.0f;

	public Color NormalsColor = Color.red;

	public Color TangentsColor = Color.green;

	private MeshFilter meshFilter;
}
