// Stand-in for the path creation plug-in (PathCreation): a bezier path of anchor and control points, and the vertex path evaluated along it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PathCreation
{
    public enum EndOfPathInstruction { Loop, Reverse, Stop }

    /// <summary>Points in the order anchor, control, control, anchor, ...; each run of four is one cubic segment.</summary>
    [Serializable]
    public class BezierPath
    {
        public List<Vector3> points = new List<Vector3>();

        public int NumPoints => points.Count;

        public int NumSegments => points.Count >= 4 ? (points.Count - 1) / 3 : 0;

        public Vector3 GetPoint(int i) => points[i];

        public Vector3 EvaluateSegment(int segment, float t)
        {
            var p0 = points[segment * 3];
            var p1 = points[segment * 3 + 1];
            var p2 = points[segment * 3 + 2];
            var p3 = points[segment * 3 + 3];
            float u = 1f - t;
            return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
        }
    }

    /// <summary>The bezier path sampled into a line of vertices, each with its share (time) of the total length.</summary>
    public class VertexPath
    {
        const int SamplesPerSegment = 32;

        readonly List<Vector3> vertices = new List<Vector3>();
        readonly List<float> times = new List<float>();

        public float length { get; }

        public int NumPoints => vertices.Count;

        /// <summary>
        /// Vertices come from a fixed 32 samples per bezier segment. The plug-in's VertexPath also
        /// takes a maximum angle error and a minimum vertex spacing, which set where its vertices
        /// fall.
        /// </summary>
        public VertexPath(BezierPath bezierPath, Transform transform)
        {
            int segments = bezierPath.NumSegments;
            if (segments == 0 && bezierPath.NumPoints > 0)
                vertices.Add(bezierPath.GetPoint(0));
            for (int s = 0; s < segments; s++)
                for (int i = s == 0 ? 0 : 1; i <= SamplesPerSegment; i++)
                    vertices.Add(bezierPath.EvaluateSegment(s, i / (float)SamplesPerSegment));
            if (transform != null)
                for (int i = 0; i < vertices.Count; i++) vertices[i] = transform.TransformPoint(vertices[i]);

            var distances = new List<float>();
            float total = 0f;
            for (int i = 0; i < vertices.Count; i++)
            {
                if (i > 0) total += Vector3.Distance(vertices[i - 1], vertices[i]);
                distances.Add(total);
            }
            length = total;
            foreach (var d in distances) times.Add(total > 0f ? d / total : 0f);
        }

        public Vector3 GetPointAtTime(float t, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop)
        {
            if (vertices.Count == 0) return Vector3.zero;
            if (vertices.Count == 1) return vertices[0];
            switch (endOfPathInstruction)
            {
                case EndOfPathInstruction.Loop:
                    t = t - Mathf.Floor(t);
                    break;
                case EndOfPathInstruction.Reverse:
                    t = Mathf.PingPong(t, 1f);
                    break;
                default:
                    t = Mathf.Clamp01(t);
                    break;
            }
            int next = 1;
            while (next < times.Count - 1 && times[next] < t) next++;
            float span = times[next] - times[next - 1];
            float k = span > 0f ? (t - times[next - 1]) / span : 0f;
            return Vector3.Lerp(vertices[next - 1], vertices[next], k);
        }

        /// <summary>The time of the point on the path nearest to the given one.</summary>
        public float GetClosestTimeOnPath(Vector3 point)
        {
            if (vertices.Count < 2) return 0f;
            float bestTime = 0f;
            float bestDistance = float.MaxValue;
            for (int i = 1; i < vertices.Count; i++)
            {
                var a = vertices[i - 1];
                var ab = vertices[i] - a;
                float sq = Vector3.Dot(ab, ab);
                float k = sq > 0f ? Mathf.Clamp01(Vector3.Dot(point - a, ab) / sq) : 0f;
                float distance = Vector3.Distance(point, a + ab * k);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestTime = Mathf.Lerp(times[i - 1], times[i], k);
                }
            }
            return bestTime;
        }
    }

    public class PathCreator : MonoBehaviour
    {
        [SerializeField] BezierPath m_BezierPath = new BezierPath();
        VertexPath vertexPath;

        public event Action pathUpdated;

        public BezierPath bezierPath
        {
            get { return m_BezierPath; }
            set
            {
                m_BezierPath = value ?? new BezierPath();
                TriggerPathUpdate();
            }
        }

        /// <summary>The path in world space, made from the bezier path on first use.</summary>
        public VertexPath path => vertexPath ?? (vertexPath = new VertexPath(m_BezierPath, transform));

        public void TriggerPathUpdate()
        {
            vertexPath = null;
            pathUpdated?.Invoke();
        }
    }
}
