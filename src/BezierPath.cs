using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Chain of cubic Bezier curves in local space. Curve i uses points 3i to 3i+3, so neighbouring
/// curves share a junction point and there are 3n+1 points. modes holds one entry per junction (n+1
/// entries). Positions are returned in world space.
/// </summary>
public class BezierPath : MonoBehaviour
{
	[SerializeField]
	private Vector3[] points;

	[SerializeField]
	private BezierControlPointMode[] modes;

	[SerializeField]
	private bool loop;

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
			this.loop = value;
			// In a loop the last junction is the same as the first, so its mode is copied.
			// Re-setting point 0 snaps the end onto the start.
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
			// Example: 7 points give 2 curves.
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

	/// <summary>
	/// Caches t and cumulative distance at each junction, with t = i/n. Example with curves of
	/// length 3 and 5: (0,0), (0.5,3), (1,8). Cached lookups do not see later point edits until
	/// this runs again.
	/// </summary>
	public void PrecalculateNodeData()
	{
		this.nodes = new List<BezierPath.Node>();
		int curveCount = this.CurveCount;
		for (int i = 0; i <= curveCount; i++)
		{
			BezierPath.Node item;
			item = default(BezierPath.Node);
			item.t = (float)i / (float)curveCount;
			item.distance = this.GetDistanceBetween(0, i);
			this.nodes.Add(item);
		}
	}

	public Vector3 GetControlPoint(int index)
	{
		return this.points[index];
	}

	/// <summary>
	/// Grows the path by whole curves until the index exists. Unlike SetControlPoint, this does not
	/// move handles or enforce modes.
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
		// Moving a junction carries both of its handles along, so the shape around it is kept.
		if (index % 3 == 0)
		{
			Vector3 b = point - this.points[index];
			if (this.loop)
			{
				// In a loop, point 0 and the last point are one junction, so both ends and both
				// adjacent handles move together.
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
		this.EnforceMode(index);
	}

	public BezierControlPointMode GetControlPointMode(int index)
	{
		// Maps handles to their junction. For example, indices 2, 3 and 4 all use mode 1.
		return this.modes[(index + 1) / 3];
	}

	public void SetControlPointMode(int index, BezierControlPointMode mode)
	{
		int num = (index + 1) / 3;
		this.modes[num] = mode;
		if (this.loop)
		{
			if (num == 0)
			{
				this.modes[this.modes.Length - 1] = mode;
			}
			else if (num == this.modes.Length - 1)
			{
				this.modes[0] = mode;
			}
		}
		this.EnforceMode(index);
	}

	private void EnforceMode(int index)
	{
		int num = (index + 1) / 3;
		BezierControlPointMode bezierControlPointMode = this.modes[num];
		// Free mode is left alone. So are the ends of an open path, which have only one handle.
		if (bezierControlPointMode == BezierControlPointMode.Free || (!this.loop && (num == 0 || num == this.modes.Length - 1)))
		{
			return;
		}
		int num2 = num * 3;
		int num3;
		int num4;
		// The handle on the edited side stays fixed and the opposite handle is adjusted. Indices
		// wrap to Length-2 or 1 so a loop's first junction works.
		if (index <= num2)
		{
			num3 = num2 - 1;
			if (num3 < 0)
			{
				num3 = this.points.Length - 2;
			}
			num4 = num2 + 1;
			if (num4 >= this.points.Length)
			{
				num4 = 1;
			}
		}
		else
		{
			num3 = num2 + 1;
			if (num3 >= this.points.Length)
			{
				num3 = 1;
			}
			num4 = num2 - 1;
			if (num4 < 0)
			{
				num4 = this.points.Length - 2;
			}
		}
		Vector3 a = this.points[num2];
		Vector3 a2 = a - this.points[num3];
		// Aligned keeps the opposite handle's own length and only mirrors its direction. Any other
		// mode reflects the handle exactly.
		if (bezierControlPointMode == BezierControlPointMode.Aligned)
		{
			a2 = a2.normalized * Vector3.Distance(a, this.points[num4]);
		}
		this.points[num4] = a + a2;
	}

	public void AddCurve()
	{
		// The new points step +1 in x from the last point. Example: (4,0,0) becomes (5,0,0),
		// (6,0,0), (7,0,0).
		Vector3 vector = this.points[this.points.Length - 1];
		Array.Resize<Vector3>(ref this.points, this.points.Length + 3);
		for (int i = 3; i >= 1; i--)
		{
			vector.x += 1f;
			this.points[this.points.Length - i] = vector;
		}
		Array.Resize<BezierControlPointMode>(ref this.modes, this.modes.Length + 1);
		this.modes[this.modes.Length - 1] = this.modes[this.modes.Length - 2];
		// The old end point is now an inner junction, so its mode has to be applied.
		this.EnforceMode(this.points.Length - 4);
		if (this.loop)
		{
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
		float num = 0f;
		// Sums curves startNode through endNode-1. When endNode ≤ startNode the result is 0.
		for (int i = 0; i < endNode - startNode; i++)
		{
			int num2 = (i + startNode) * 3;
			num += Bezier.GetArcLength(this.points[num2], this.points[num2 + 1], this.points[num2 + 2], this.points[num2 + 3]);
		}
		return num;
	}

	public float GetDistanceAtT(float inT, bool precalculated = true)
	{
		if (precalculated && this.nodes != null && this.nodes.Count > 0)
		{
			return this.GetDistanceAtT_Precalculated(inT);
		}
		// Each curve gets an equal share of t, scaled linearly within it. Example with lengths 3
		// and 5 at t=0.75: 3 + 5·0.5 = 5.5.
		float num = 1f / (float)this.CurveCount;
		float num2 = 0f;
		for (int i = 0; i < this.CurveCount; i++)
		{
			float distanceBetween = this.GetDistanceBetween(i, i + 1);
			float num3 = (float)i * num;
			float num4 = (float)(i + 1) * num;
			float num5 = num4 - num3;
			float num6 = (inT - num3) / num5;
			if (num4 > inT)
			{
				num2 += distanceBetween * num6;
				break;
			}
			num2 += distanceBetween;
		}
		return num2;
	}

	private float GetDistanceAtT_Precalculated(float inT)
	{
		if (inT <= 0f)
		{
			return 0f;
		}
		BezierPath.NodeFinder nodeFinder = default(BezierPath.NodeFinder);
		int index = nodeFinder.FindByT(this.nodes, inT, BezierPath.NodeFinder.CompareType.FirstGreaterOrEqual);
		// The node before the first node at or above inT brackets the value, and the distance is
		// interpolated linearly inside that curve.
		BezierPath.Node node = this.nodes[Mathf.Max(0, index - 1)];
		BezierPath.Node node2 = this.nodes[index];
		float num = node2.distance - node.distance;
		float num2 = 1f / (float)this.CurveCount;
		return node.distance + (inT - node.t) / num2 * num;
	}

	public float GetTAtDistance(float distance, bool precalculated = true)
	{
		if (precalculated && this.nodes != null && this.nodes.Count > 0)
		{
			return this.GetTAtDistance_Precalculated(distance);
		}
		Stopwatch.StartNew();
		// Distance is capped at the path length. The epsilon test picks the first curve whose end
		// reaches the distance.
		distance = Mathf.Min(distance, this.GetPathDistance());
		float num = 1f / (float)this.CurveCount;
		float num2 = 0f;
		int num3 = 0;
		float num4 = 0f;
		for (int i = 0; i < this.CurveCount; i++)
		{
			float distanceBetween = this.GetDistanceBetween(i, i + 1);
			if (distance - (num4 + distanceBetween) <= float.Epsilon)
			{
				num3 = i;
				num2 = (distance - num4) / distanceBetween;
				break;
			}
			num4 += distanceBetween;
		}
		return Mathf.Clamp01(((float)num3 + num2) * num);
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
		BezierPath.Node node2 = this.nodes[index];
		float num = node2.distance - node.distance;
		// A zero-length curve would divide by zero, so 1 is used instead.
		if (num.Equals(0f))
		{
			num = 1f;
		}
		float num2 = 1f / (float)this.CurveCount;
		return node.t + (distance - node.distance) / num * num2;
	}

	/// <summary>
	/// Requires PrecalculateNodeData. Maps inT across nodes startNode..endNode by distance and
	/// returns a path-wide t. Example with distances 0, 3, 8, nodes 0..2 and inT 0.5: target 4
	/// falls in curve 1 at (4-3)/5 = 0.2, giving (1+0.2)·0.5 = 0.6.
	/// </summary>
	public float GetTBetween(float inT, int startNode, int endNode)
	{
		float num = this.nodes[endNode].distance - this.nodes[startNode].distance;
		float num2 = 1f / (float)this.CurveCount;
		float num3 = inT * num;
		float num4 = 0f;
		int num5 = 0;
		float num6 = 0f;
		for (int i = 0; i < endNode - startNode; i++)
		{
			float num7 = this.nodes[startNode + i + 1].distance - this.nodes[startNode + i].distance;
			float num8 = (num6 + num7) / num;
			if (inT - num8 <= float.Epsilon)
			{
				num5 = startNode + i;
				num4 = (num3 - num6) / num7;
				break;
			}
			num6 += num7;
		}
		return ((float)num5 + num4) * num2;
	}

	public Vector3 GetPoint(float t)
	{
		int num;
		// At t ≥ 1, CurveCount·t would index past the last curve, so the end of the last curve is
		// used instead.
		if (t >= 1f)
		{
			t = 1f;
			num = this.points.Length - 4;
		}
		else
		{
			// Example: with 3 curves, t=0.5 becomes 1.5, which is curve 1 (points 3 to 6) at local
			// t 0.5.
			t = Mathf.Clamp01(t) * (float)this.CurveCount;
			num = (int)t;
			t -= (float)num;
			num *= 3;
		}
		return base.transform.TransformPoint(Bezier.GetPoint(this.points[num], this.points[num + 1], this.points[num + 2], this.points[num + 3], t));
	}

	public Vector3 GetVelocity(float t)
	{
		int num;
		if (t >= 1f)
		{
			t = 1f;
			num = this.points.Length - 4;
		}
		else
		{
			t = Mathf.Clamp01(t) * (float)this.CurveCount;
			num = (int)t;
			t -= (float)num;
			num *= 3;
		}
		// Subtracting the transformed origin keeps rotation and scale but drops translation.
		return base.transform.TransformPoint(Bezier.GetFirstDerivative(this.points[num], this.points[num + 1], this.points[num + 2], this.points[num + 3], t)) - base.transform.position;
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
		/// Binary search on ascending t. FirstGreaterOrEqual returns the first node at or above the
		/// value, clamped to the last node.
		/// </summary>
		public int FindByT(List<BezierPath.Node> list, float value, BezierPath.NodeFinder.CompareType compareType)
		{
			int num = 0;
			int num2 = 0;
			int num3 = list.Count - 1;
			while (num <= num3)
			{
				num2 = (num + num3) / 2;
				if (compareType == BezierPath.NodeFinder.CompareType.Equal && list[num2].t.Equals(value))
				{
					return num2;
				}
				if (list[num2].t < value)
				{
					num = num2 + 1;
				}
				else
				{
					num3 = num2 - 1;
				}
			}
			if (compareType == BezierPath.NodeFinder.CompareType.FirstGreaterOrEqual && list[num2].t < value)
			{
				num2++;
			}
			return Mathf.Min(list.Count - 1, num2);
		}

		public int FindByDistance(List<BezierPath.Node> list, float value, BezierPath.NodeFinder.CompareType compareType)
		{
			int num = 0;
			int num2 = 0;
			int num3 = list.Count - 1;
			while (num <= num3)
			{
				num2 = (num + num3) / 2;
				if (compareType == BezierPath.NodeFinder.CompareType.Equal && list[num2].distance.Equals(value))
				{
					return num2;
				}
				if (list[num2].distance < value)
				{
					num = num2 + 1;
				}
				else
				{
					num3 = num2 - 1;
				}
			}
			if (compareType == BezierPath.NodeFinder.CompareType.FirstGreaterOrEqual && list[num2].distance < value)
			{
				num2++;
			}
			return Mathf.Min(list.Count - 1, num2);
		}

		public enum CompareType
		{
			FirstGreaterOrEqual,
			FirstLowerOrEqual,
			Equal
		}
	}
}
