/*
 * Draws a height marker from two six-point Vectrosity lines and a TextMeshPro label, all at x
 * equal to the radius. One line rises from 0 and the other comes down from the full height, with a
 * gap in the middle for the label. SetPositions caches the radius so later SetHeight calls reuse
 * it, and both rebuild every point through LinesUpdate.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Vectrosity;

namespace Valrovel.View
{
	public class BlueprintVectorLines
	{
		private readonly VectorLine lowerLine;
		private readonly VectorLine upperLine;
		private readonly TextMeshPro textLabel;
		private readonly float linePadding;

		public float Alpha
		{
			// Alpha is read from the lower line only; the setter keeps both lines and the label in
			// step.
			get { return ((Color)lowerLine.color).a; }
			set
			{
				Color col = lowerLine.color;
				col.a = value;
				lowerLine.color = col;
				upperLine.color = col;
				textLabel.alpha = value;
			}
		}

		public float Height
		{
			// Point 0 of each line is its outer end, at y 0 and y height, so this distance equals
			// the height last passed to LinesUpdate.
			get { return Vector3.Distance(lowerLine.points3[0], upperLine.points3[0]); }
		}

		public BlueprintVectorLines(Camera cam, GameObject lowerParent, GameObject upperParent, TextMeshPro label, float padding, float width)
		{
			linePadding = padding;
			textLabel = label;
			var lowerPoints = new List<Vector3>();
			var upperPoints = new List<Vector3>();
			// Six points are allocated up front because LinesUpdate writes indices 0 to 5 in
			// place.
			lowerPoints.AddRange(Enumerable.Repeat(Vector3.zero, 6));
			upperPoints.AddRange(Enumerable.Repeat(Vector3.zero, 6));
			VectorLine.SetCamera3D(cam);
			lowerLine = DrawLine("Blueprint_Line_Lower", lowerParent, lowerPoints, width);
			upperLine = DrawLine("Blueprint_Line_Upper", upperParent, upperPoints, width);
		}

		private float cachedRadius;

		public void SetPositions(float height, float radius)
		{
			cachedRadius = radius;
			LinesUpdate(height, radius);
		}

		public void SetHeight(float height)
		{
			var radius = cachedRadius;
			LinesUpdate(height, radius);
		}

		private void LinesUpdate(float height, float radius)
		{
			// For example, height 10 and padding 0.2 give a gap of 2 and lines of 4: the lower
			// line runs from y 0 to 4, the upper from 6 to 10, and the label sits at y 5 with font
			// size 7.5.
			var midgap = height * linePadding;
			var line = (height - midgap) / 2f;
			textLabel.transform.localPosition = new Vector3(radius, height / 2);
			textLabel.fontSize = height * .75f;
			var fontSize = textLabel.fontSize * .05f;
			var tcapsize = fontSize * 2.5f;
			Vector3 position = new Vector3(radius, 0f, 0f);
			// Points 0 and 1 are each line's outer and inner ends; the points after them sit
			// either side of those ends, ±2.5 × fontSize at the outer end and ±fontSize at the
			// inner end, with fontSize here one twentieth of the label's font size.
			lowerLine.points3[0] = position;
			lowerLine.points3[2] = position + (Vector3.right * tcapsize);
			lowerLine.points3[3] = position - (Vector3.right * tcapsize);
			position.y += line;
			lowerLine.points3[1] = position;
			lowerLine.points3[4] = position + (Vector3.right * fontSize);
			lowerLine.points3[5] = position - (Vector3.right * fontSize);
			position.y += midgap;
			upperLine.points3[1] = position;
			upperLine.points3[2] = position + (Vector3.right * fontSize);
			upperLine.points3[3] = position - (Vector3.right * fontSize);
			position.y += line;
			upperLine.points3[0] = position;
			upperLine.points3[4] = position + (Vector3.right * tcapsize);
			upperLine.points3[5] = position - (Vector3.right * tcapsize);
		}

		private static VectorLine DrawLine(string name, GameObject parent, List<Vector3> points, float width)
		{
			// Lines go on the HangarBlueprint layer and are always visible and unlit.
			VectorLine line = new VectorLine(name, points, width) { layer = LayerMask.NameToLayer("HangarBlueprint") };
			VectorManager.ObjectSetup(parent, line, Visibility.Always, Brightness.None);
			VectorManager.useDraw3D = true;
			return line;
		}
	}
}
