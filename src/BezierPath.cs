/*
 * Stores a chain of cubic Bézier curves as one flat control-point array, where every third point
 * is an anchor shared by two neighbouring curves and the two points between anchors are its
 * handles. Edits go through SetControlPoint and SetControlPointMode, which move neighbouring
 * handles and then call EnforceMode so each joint keeps the relationship its mode asks for. When
 * Loop is on, the first and last anchors are tied together. PrecalculateNodeData caches cumulative
 * lengths at curve boundaries, and the t/distance conversions use that cache when it is filled;
 * otherwise they walk the curves again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class BezierPath : MonoBehaviour
{
	[SerializeField]
	private Vector3[] points;

	[SerializeField]
	private BezierControlPointMode[] modes;

	[SerializeField]
	private bool loop;

	/// <summary>
	/// Filled only by PrecalculateNodeData. Nothing in this class rebuilds it when points change,
	/// so it has to be recalculated after edits for the cached lookups to match the curves.
	/// </summary>
	private List<BezierPath.Node> nodes;

	public bool showDirection;

	public bool Loop
	{
		get
		{
			return this.loop;
		}
		set
		{
			// The first mode is copied to the last anchor. Re-setting point 0 with an unchanged
			// position then copies it onto the last point and re-applies the joint mode without
			// shifting any handles.
			this.loop = value;
			this.modes[this.modes.Length - 1] = this.modes[0];
			this.SetControlPoint(0, this.points[0]);
		}
	}

	public int ControlPointCount
	{
		get
		{
			return this.points.Length;
		}
	}

	public int CurveCount
	{
		get
		{
			// Each curve adds three points after the first one: 4 points give 1 curve and 7 give
			// 2.
			return (this.points.Length - 1) / 3;
		}
	}

	[ContextMenu("Reset")]
	public void Reset()
	{
		this.points = new Vector3[]
		{
			new Vector3(1f, 0f, 0f),
			new Vector3(2f, 0f, 0f),
			new Vector3(3f, 0f, 0f),
			new Vector3(4f, 0f, 0f)
		};
		this.modes = new BezierControlPointMode[2];
	}

	public void PrecalculateNodeData()
	{
		// Builds one node per anchor, CurveCount + 1 in total, holding that anchor's global t and
		// the path length up to it. For example, two curves of length 4 and 6 give nodes (0, 0),
		// (0.5, 4) and (1, 10).
		this.nodes = new List<BezierPath.Node>();
		int curveCount = this.CurveCount;
		for (int i = 0; i <= curveCount; i++)
		{
			BezierPath.Node item;
			item = default(BezierPath.Node);
			item.t = (float)i / curveCount;
			item.distance = this.GetDistanceBetween(0, i);
			this.nodes.Add(item);
		}
	}

	public Vector3 GetControlPoint(int index)
	{
		return this.points[index];
	}

	/// <summary>
	/// Calls AddCurve until the index exists, then writes the point directly. This skips the handle
	/// movement and mode enforcement that SetControlPoint applies.
	/// </summary>
	public void SetControlPointFixed(int index, Vector3 point)
	{
		while (this.ControlPointCount < index + 1)
		{
			this.AddCurve();
		}
		this.points[index] = point;
	}

	public void SetControlPoint(int index, Vector3 point)
	{
		// Moving an anchor drags its neighbouring handles by the same offset, so the shape around
		// the joint is kept.
		if (index % 3 == 0)
		{
			Vector3 b = point - this.points[index];
			if (this.loop)
			{
				// In a loop, the first and last points are one anchor. Moving either one moves
				// both, plus the handles on each side of that joint: point 1 and the
				// second-to-last point.
				if (index == 0)
				{
					this.points[1] += b;
					this.points[this.points.Length - 2] += b;
					this.points[this.points.Length - 1] = point;
				}
				else if (index == this.points.Length - 1)
				{
					this.points[0] = point;
					this.points[1] += b;
					this.points[index - 1] += b;
				}
				else
				{
					this.points[index - 1] += b;
					this.points[index + 1] += b;
				}
			}
			else
			{
				// On an open path the end anchors have only one handle each, which is why these
				// bounds checks exist.
				if (index > 0)
				{
					this.points[index - 1] += b;
				}
				if (index + 1 < this.points.Length)
				{
					this.points[index + 1] += b;
				}
			}
		}
		this.points[index] = point;
		// Runs after the write so that moving a handle adjusts its partner on the other side of
		// the anchor.
		this.EnforceMode(index);
	}

	public BezierControlPointMode GetControlPointMode(int index)
	{
		// For example, indices 2, 3 and 4 all map to mode 1, which is the joint at anchor 3.
		return this.modes[(index + 1) / 3];
	}

	public void SetControlPointMode(int index, BezierControlPointMode mode)
	{
		int modeIndex = (index + 1) / 3;
		this.modes[modeIndex] = mode;
		// In a loop, the first and last mode entries describe the same joint, so they are kept
		// equal.
		if (this.loop)
		{
			if (modeIndex == 0)
			{
				this.modes[this.modes.Length - 1] = mode;
			}
			else if (modeIndex == this.modes.Length - 1)
			{
				this.modes[0] = mode;
			}
		}
		this.EnforceMode(index);
	}

	private void EnforceMode(int index)
	{
		int modeIndex = (index + 1) / 3;
		BezierControlPointMode bezierControlPointMode = this.modes[modeIndex];
		// Free joints impose no constraint, and the end anchors of an open path have only one
		// handle to constrain.
		if (bezierControlPointMode == BezierControlPointMode.Free || (!this.loop && (modeIndex == 0 || modeIndex == this.modes.Length - 1)))
		{
			return;
		}
		int middleIndex = modeIndex * 3;
		int fixedIndex;
		int enforcedIndex;
		// If the edited point is the anchor or the handle before it, that handle stays fixed and
		// the one after is adjusted; editing the handle after the anchor reverses the roles.
		// Wrapping to Length - 2 or to 1 reaches across the joint that the first and last anchors
		// share in a loop.
		if (index <= middleIndex)
		{
			fixedIndex = middleIndex - 1;
			if (fixedIndex < 0)
			{
				fixedIndex = this.points.Length - 2;
			}
			enforcedIndex = middleIndex + 1;
			if (enforcedIndex >= this.points.Length)
			{
				enforcedIndex = 1;
			}
		}
		else
		{
			fixedIndex = middleIndex + 1;
			if (fixedIndex >= this.points.Length)
			{
				fixedIndex = 1;
			}
			enforcedIndex = middleIndex - 1;
			if (enforcedIndex < 0)
			{
				enforcedIndex = this.points.Length - 2;
			}
		}
		Vector3 middle = this.points[middleIndex];
		// The adjusted handle is placed opposite the fixed one, through the anchor. Aligned keeps
		// the adjusted handle's own distance and changes only its direction. Any other non-Free
		// mode also copies the length, so a fixed handle at anchor - (1,0,0) puts the other one at
		// anchor + (1,0,0).
		Vector3 enforcedTangent = middle - this.points[fixedIndex];
		if (bezierControlPointMode == BezierControlPointMode.Aligned)
		{
			enforcedTangent = enforcedTangent.normalized * Vector3.Distance(middle, this.points[enforcedIndex]);
		}
		this.points[enforcedIndex] = middle + enforcedTangent;
	}

	public void AddCurve()
	{
		// New points continue from the last point, one unit apart along x. For example, a last
		// point at (4,0,0) adds (5,0,0), (6,0,0) and (7,0,0).
		Vector3 point = this.points[this.points.Length - 1];
		Array.Resize<Vector3>(ref this.points, this.points.Length + 3);
		for (int i = 3; i >= 1; i--)
		{
			point.x += 1f;
			this.points[this.points.Length - i] = point;
		}
		Array.Resize<BezierControlPointMode>(ref this.modes, this.modes.Length + 1);
		// The new end anchor takes the previous end's mode. The former end anchor, now a joint at
		// Length - 4, then has its mode enforced.
		this.modes[this.modes.Length - 1] = this.modes[this.modes.Length - 2];
		this.EnforceMode(this.points.Length - 4);
		if (this.loop)
		{
			// In a loop, the new end point is snapped back onto point 0 and the joint there is
			// enforced again.
			this.points[this.points.Length - 1] = this.points[0];
			this.modes[this.modes.Length - 1] = this.modes[0];
			this.EnforceMode(0);
		}
	}

	public float GetPathDistance()
	{
		return this.GetDistanceBetween(0, this.CurveCount);
	}

	public float GetDistanceBetween(int startNode, int endNode)
	{
		float distance = 0f;
		// Sums the approximate lengths of curves startNode to endNode - 1, where node n begins at
		// point 3n. Equal or reversed arguments return 0.
		for (int i = 0; i < endNode - startNode; i++)
		{
			int pointIndex = (i + startNode) * 3;
			distance += Bezier.GetArcLength(this.points[pointIndex], this.points[pointIndex + 1], this.points[pointIndex + 2], this.points[pointIndex + 3]);
		}
		return distance;
	}

	public float GetDistanceAtT(float inT, bool precalculated = true)
	{
		if (precalculated && this.nodes != null && this.nodes.Count > 0)
		{
			return this.GetDistanceAtT_Precalculated(inT);
		}
		// Each curve gets an equal share of t regardless of its length, and distance is linear in
		// t within a curve. For example, with lengths 4 and 6 and inT 0.75: curve 0 ends at t 0.5
		// and adds 4, then curve 1 has local t 0.5 and adds 3, giving 7. A value of 1 or more adds
		// every curve.
		float tPerCurve = 1f / this.CurveCount;
		float distance = 0f;
		for (int i = 0; i < this.CurveCount; i++)
		{
			float distanceBetween = this.GetDistanceBetween(i, i + 1);
			float curveStartT = i * tPerCurve;
			float curveEndT = (i + 1) * tPerCurve;
			float curveSpanT = curveEndT - curveStartT;
			float localT = (inT - curveStartT) / curveSpanT;
			if (curveEndT > inT)
			{
				distance += distanceBetween * localT;
				break;
			}
			distance += distanceBetween;
		}
		return distance;
	}

	private float GetDistanceAtT_Precalculated(float inT)
	{
		// Returning early means the search never yields index 0, which would make node and
		// nextNode the same entry.
		if (inT <= 0f)
		{
			return 0f;
		}
		BezierPath.NodeFinder nodeFinder = default(BezierPath.NodeFinder);
		int index = nodeFinder.FindByT(this.nodes, inT, BezierPath.NodeFinder.CompareType.FirstGreaterOrEqual);
		BezierPath.Node node = this.nodes[Mathf.Max(0, index - 1)];
		BezierPath.Node nextNode = this.nodes[index];
		float curveDistance = nextNode.distance - node.distance;
		float tPerCurve = 1f / this.CurveCount;
		// Uses the same linear interpolation as the uncached path. (inT - node.t) / tPerCurve is
		// the local t within the bracketing curve.
		return node.distance + (inT - node.t) / tPerCurve * curveDistance;
	}

	public float GetTAtDistance(float distance, bool precalculated = true)
	{
		if (precalculated && this.nodes != null && this.nodes.Count > 0)
		{
			return this.GetTAtDistance_Precalculated(distance);
		}
		Stopwatch.StartNew();
		// Clamping the distance to the path length keeps the result at or below 1. A negative
		// distance gives a negative local t, which the final clamp turns into 0. For example,
		// lengths 4 and 6 with distance 7 fall in curve 1 at local 3 / 6 = 0.5, giving (1 + 0.5) *
		// 0.5 = 0.75.
		distance = Mathf.Min(distance, this.GetPathDistance());
		float tPerCurve = 1f / this.CurveCount;
		float localT = 0f;
		int curveIndex = 0;
		float startDistance = 0f;
		for (int i = 0; i < this.CurveCount; i++)
		{
			float distanceBetween = this.GetDistanceBetween(i, i + 1);
			if (distance - (startDistance + distanceBetween) <= float.Epsilon)
			{
				curveIndex = i;
				localT = (distance - startDistance) / distanceBetween;
				break;
			}
			startDistance += distanceBetween;
		}
		return Mathf.Clamp01((curveIndex + localT) * tPerCurve);
	}

	private float GetTAtDistance_Precalculated(float distance)
	{
		if (distance <= 0f)
		{
			return 0f;
		}
		BezierPath.NodeFinder nodeFinder = default(BezierPath.NodeFinder);
		int index = nodeFinder.FindByDistance(this.nodes, distance, BezierPath.NodeFinder.CompareType.FirstGreaterOrEqual);
		BezierPath.Node node = this.nodes[Mathf.Max(0, index - 1)];
		BezierPath.Node nextNode = this.nodes[index];
		float curveDistance = nextNode.distance - node.distance;
		// Avoids dividing by zero when two neighbouring nodes share a distance, as happens with a
		// zero-length curve.
		if (curveDistance.Equals(0f))
		{
			curveDistance = 1f;
		}
		float tPerCurve = 1f / this.CurveCount;
		// The inverse of GetDistanceAtT_Precalculated: the fraction of the bracketing curve's
		// length that has been covered becomes the same fraction of tPerCurve, added to node.t.
		return node.t + (distance - node.distance) / curveDistance * tPerCurve;
	}

	/// <summary>
	/// Treats inT as a fraction of the distance between two cached nodes and returns the global t
	/// at that point, so PrecalculateNodeData must have run first. For example, nodes 1 to 3 over
	/// curves of length 6 and 2 with inT 0.5: the target 4 lies in curve 1 at local 4 / 6, giving
	/// (1 + 0.667) / CurveCount.
	/// </summary>
	public float GetTBetween(float inT, int startNode, int endNode)
	{
		float totalDistance = this.nodes[endNode].distance - this.nodes[startNode].distance;
		float tPerCurve = 1f / this.CurveCount;
		float targetDistance = inT * totalDistance;
		float localT = 0f;
		int curveIndex = 0;
		float startDistance = 0f;
		for (int i = 0; i < endNode - startNode; i++)
		{
			float curveDistance = this.nodes[startNode + i + 1].distance - this.nodes[startNode + i].distance;
			float endFraction = (startDistance + curveDistance) / totalDistance;
			if (inT - endFraction <= float.Epsilon)
			{
				curveIndex = startNode + i;
				localT = (targetDistance - startDistance) / curveDistance;
				break;
			}
			startDistance += curveDistance;
		}
		return (curveIndex + localT) * tPerCurve;
	}

	public Vector3 GetPoint(float t)
	{
		int startIndex;
		// A t of 1 or more selects the last curve at its end, because scaling 1 by CurveCount
		// would index a curve past the end. Otherwise, for example, two curves and t 0.75 give
		// 1.5: curve 1, points 3 to 6, local t 0.5. The result is in world space.
		if (t >= 1f)
		{
			t = 1f;
			startIndex = this.points.Length - 4;
		}
		else
		{
			t = Mathf.Clamp01(t) * this.CurveCount;
			startIndex = (int)t;
			t -= startIndex;
			startIndex *= 3;
		}
		return base.transform.TransformPoint(Bezier.GetPoint(this.points[startIndex], this.points[startIndex + 1], this.points[startIndex + 2], this.points[startIndex + 3], t));
	}

	public Vector3 GetVelocity(float t)
	{
		int startIndex;
		if (t >= 1f)
		{
			t = 1f;
			startIndex = this.points.Length - 4;
		}
		else
		{
			t = Mathf.Clamp01(t) * this.CurveCount;
			startIndex = (int)t;
			t -= startIndex;
			startIndex *= 3;
		}
		// The derivative is a direction, so transforming it as a point and subtracting the
		// transform's position removes the translation and leaves only rotation and scale.
		return base.transform.TransformPoint(Bezier.GetFirstDerivative(this.points[startIndex], this.points[startIndex + 1], this.points[startIndex + 2], this.points[startIndex + 3], t)) - base.transform.position;
	}

	public Vector3 GetDirection(float t)
	{
		return this.GetVelocity(t).normalized;
	}

	public Dictionary<int, int> MonthToNodeId = new Dictionary<int, int>();

	private struct Node
	{
		public float t { get; set; }
		public float distance { get; set; }
	}

	private struct NodeFinder
	{
		/// <summary>
		/// Binary search on ascending t. With FirstGreaterOrEqual, the last probed node is stepped
		/// forward if it is still below the value, giving the first node at or above it. When every
		/// node is below the value, the result is capped at the last index.
		/// </summary>
		public int FindByT(List<BezierPath.Node> list, float value, BezierPath.NodeFinder.CompareType compareType)
		{
			int low = 0;
			int middle = 0;
			int high = list.Count - 1;
			while (low <= high)
			{
				middle = (low + high) / 2;
				if (compareType == BezierPath.NodeFinder.CompareType.Equal && list[middle].t.Equals(value))
				{
					return middle;
				}
				if (list[middle].t < value)
				{
					low = middle + 1;
				}
				else
				{
					high = middle - 1;
				}
			}
			if (compareType == BezierPath.NodeFinder.CompareType.FirstGreaterOrEqual && list[middle].t < value)
			{
				middle++;
			}
			return Mathf.Min(list.Count - 1, middle);
		}

		public int FindByDistance(List<BezierPath.Node> list, float value, BezierPath.NodeFinder.CompareType compareType)
		{
			int low = 0;
			int middle = 0;
			int high = list.Count - 1;
			while (low <= high)
			{
				middle = (low + high) / 2;
				if (compareType == BezierPath.NodeFinder.CompareType.Equal && list[middle].distance.Equals(value))
				{
					return middle;
				}
				if (list[middle].distance < value)
				{
					low = middle + 1;
				}
				else
				{
					high = middle - 1;
				}
			}
			if (compareType == BezierPath.NodeFinder.CompareType.FirstGreaterOrEqual && list[middle].distance < value)
			{
				middle++;
			}
			return Mathf.Min(list.Count - 1, middle);
		}

		public enum CompareType
		{
			FirstGreaterOrEqual,
			FirstLowerOrEqual,
			Equal
		}
	}
}
