/*
 * Bends a TextMeshPro label and its sprite meshes so each glyph quad follows a MissionPath's
 * Bezier curve near the path's current tip. SetText and Refresh regenerate the flat text mesh and
 * collect the MeshFilters and MeshRenderers in children. RecalculateMesh then places every quad by
 * arc length along the path and assigns the text or sprite shader. The moved vertices are written
 * back into the shared meshes.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;


[AddComponentMenu("UI/Effects/Extensions/Curved Text by Sam")]
public class MissionPathText : MonoBehaviour
{
	private List<MeshFilter> meshFilters = new List<MeshFilter>();
	private List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
	public Shader textShader;
	public Shader spriteShader;
	public MissionPath pathToFollow;
	/// <summary>
	/// 1 lays the text behind the path tip; -1 reverses its direction along the arc length.
	/// </summary>
	public int direction = 1;
	TextMeshPro text;
	public float alpha;
	public float spriteYOffset;
	public float yOffset = 0;

	protected void OnValidate ()
	{
		Refresh();
	}

	private void EnsureReferences()
	{
		if (meshFilters.Count == 0)
		{
			meshFilters.AddRange(GetComponentsInChildren<MeshFilter>());
		}
		if (meshRenderers.Count == 0)
		{
			meshRenderers.AddRange(GetComponentsInChildren<MeshRenderer>());
		}

		if (!text)
		{
			text = GetComponent<TextMeshPro>();
		}
	}

	public void SetText(string inText)
	{
		// Clearing the lists makes EnsureReferences collect them again, picking up the current set
		// of child meshes.
		meshFilters.Clear();
		meshRenderers.Clear();
		if (!text)
		{
			text = GetComponent<TextMeshPro>();
		}
		text.SetText(inText);
		Refresh();
	}

	[ContextMenu("Refresh")]
	public void Refresh ()
	{
		if (text)
		{
			text.alpha = alpha;
			// Regenerates the flat glyph layout first, so the curve is applied to fresh vertices
			// rather than to a mesh already bent by an earlier pass.
			text.ForceMeshUpdate();
		}

		EnsureReferences();
		RecalculateMesh();
	}

	public void RecalculateMesh ()
	{
		EnsureReferences();
		if (text != null && pathToFollow != null && pathToFollow.Path != null && text.meshFilter && text.meshFilter.sharedMesh)
		{
			// Example with direction 1: rendered width 100 and first vertex x -50 give an offset
			// of 150 back from the tip.
			float width = direction == 1 ? text.renderedWidth : 0;
			for (int i = 0; i < meshFilters.Count; i++)
			{
				if (!meshFilters[i].sharedMesh || meshFilters[i].sharedMesh.vertices.Length == 0)
				{
					continue;
				}
				Vector3 firstVertice = meshFilters[i].sharedMesh.vertices[0];

				// Mesh 0 is the text and uses yOffset; later meshes use spriteYOffset, and a
				// negative spriteYOffset falls back to yOffset because -1 means no override.
				CurveMesh(meshFilters[i], width - (direction * firstVertice.x), i > 0 ? spriteYOffset : -1);

				if (meshRenderers.Count > i)
				{
					meshRenderers[i].materials[0].shader = (i == 0) ? textShader : spriteShader;
				}
			}


		}

	}

	private void CurveMesh (MeshFilter meshFilterToCurve, float offsetAlongSpline, float yOffsetOverride = -1)
	{
		// Glyphs are placed relative to the arc length at the path's current t.
		float currentDistance = pathToFollow.Path.GetDistanceAtT(pathToFollow.CurrentT);
		float sideOffset = yOffsetOverride >= 0 ? yOffsetOverride : yOffset;
		Vector3 charStartOffset = Vector3.zero;
		Vector3 charTextOffset = Vector3.zero;
		
		Vector3[] vertices = meshFilterToCurve.sharedMesh.vertices;
		
		for (int t = 0; t < vertices.Length; t += 4)
		{
			Vector3 r = vertices[t];			// Bottom left
			Vector3 b = vertices[t + 3];	// Top left
			Vector3 a = vertices[t + 2];	// Top right
			Vector3 d = vertices[t + 1];	// Bottom right

			// Cache character position relative to text
			if (t == 0)
			{
				charStartOffset = d;
			}
			else
			{
				charTextOffset = d - charStartOffset;
			}

			// Extent of the character quad
			Vector3 size = b - d;

			// Each quad's two sides map to two arc-length positions; charTextOffset.x is the
			// quad's offset from the first quad.
			float startDistance = currentDistance - offsetAlongSpline + direction * charTextOffset.x;
			float endDistance = currentDistance - offsetAlongSpline + direction * (charTextOffset.x + size.x);
			
			// Path t values for the character's leading and trailing edges.
			float startT = pathToFollow.Path.GetTAtDistance(startDistance);
			float endT = pathToFollow.Path.GetTAtDistance(endDistance);
			
			a = pathToFollow.Path.GetPoint(endT) +
			    new Vector3(0, charTextOffset.y + sideOffset, 0);
			d = pathToFollow.Path.GetPoint(startT) +
			    new Vector3(0, charTextOffset.y + sideOffset, 0);

			// Only the bottom edge follows the curve; the top is raised straight up by the quad
			// height, so glyphs stay upright in world Y.
			r = d + new Vector3(0, size.y, 0);
			b = a + new Vector3(0, size.y, 0);
			
			vertices[t] = r;
			vertices[t+3] = b;
			vertices[t+2] = a;
			vertices[t+1] = d;
		}

		meshFilterToCurve.sharedMesh.vertices = vertices;
		meshFilterToCurve.sharedMesh.RecalculateBounds();
		meshFilterToCurve.sharedMesh.RecalculateNormals();
	}
}
