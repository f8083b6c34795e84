// Stand-in for the Vectrosity line-drawing plug-in (Vectrosity): lines hold their points and settings; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    /// <summary>
    /// Lines only hold their points and settings: drawing, visibility tracking and the 3D camera
    /// have no effect, so the points a caller fills or MakeCircle writes are all there is to read
    /// back, through pointsCount, GetBounds and the public lists. A 2D line gets its own GameObject
    /// with a RectTransform and a VectorObject2D pointing back at the line, which SetCanvas parents
    /// and Destroy removes.
    /// </summary>
    public enum LineType { Continuous, Discrete, Points }

    public enum Joins { Fill, Weld, None }

    public enum EndCap { Front, Both, Mirror, Back, None }

    public enum Visibility { Dynamic, Static, Always, None }

    public enum Brightness { Fog, None }

    /// <summary>The object carrying a 2D line on its canvas.</summary>
    public class VectorObject2D : MonoBehaviour
    {
        public VectorLine vectorLine;
    }

    public class VectorLine
    {
        static Camera camera3D;

        public string name;
        public List<Vector2> points2;
        public List<Vector3> points3;
        public float lineWidth;
        public LineType lineType;
        public Joins joins;
        public Texture texture;
        public float textureScale;
        public Material material;
        public Color color = Color.white;
        public string endCap;
        public int layer;
        public int drawEnd;

        readonly GameObject lineObject;

        public VectorLine(string name, List<Vector3> points, float width)
            : this(name, points, null, width, LineType.Discrete, Joins.None) { }

        public VectorLine(string name, List<Vector3> points, Texture texture, float width)
            : this(name, points, texture, width, LineType.Discrete, Joins.None) { }

        public VectorLine(string name, List<Vector2> points, float width, LineType lineType, Joins joins)
            : this(name, points, null, width, lineType, joins) { }

        /// <summary>
        /// A 3D line gets no GameObject here, so its rectTransform is null and SetCanvas and
        /// Destroy have no object to act on, unlike Vectrosity, where each line has its own object.
        /// </summary>
        public VectorLine(string name, List<Vector3> points, Texture texture, float width, LineType lineType, Joins joins)
        {
            Setup(name, texture, width, lineType, joins);
            points3 = points ?? new List<Vector3>();
            // An empty list given a capacity is filled up to it, so MakeCircle and the like have
            // their points.
            if (points3.Count == 0)
                while (points3.Count < points3.Capacity) points3.Add(Vector3.zero);
            drawEnd = Mathf.Max(0, points3.Count - 1);
        }

        /// <summary>A 2D line lives on its own object, placed on a canvas by SetCanvas.</summary>
        public VectorLine(string name, List<Vector2> points, Texture texture, float width, LineType lineType, Joins joins)
        {
            Setup(name, texture, width, lineType, joins);
            points2 = points ?? new List<Vector2>();
            if (points2.Count == 0)
                while (points2.Count < points2.Capacity) points2.Add(Vector2.zero);
            drawEnd = Mathf.Max(0, points2.Count - 1);
            lineObject = new GameObject(name);
            lineObject.AddComponent<RectTransform>();
            lineObject.AddComponent<VectorObject2D>().vectorLine = this;
        }

        void Setup(string name, Texture texture, float width, LineType lineType, Joins joins)
        {
            this.name = name;
            this.texture = texture;
            lineWidth = width;
            this.lineType = lineType;
            this.joins = joins;
            textureScale = 0f;
        }

        public RectTransform rectTransform => lineObject != null ? lineObject.GetComponent<RectTransform>() : null;

        public int pointsCount => points2 != null ? points2.Count : points3.Count;

        public void SetColor(Color color)
        {
            this.color = color;
        }

        public void SetCanvas(Canvas canvas, bool worldPositionStays = true)
        {
            if (lineObject != null && canvas != null) lineObject.transform.SetParent(canvas.transform, worldPositionStays);
        }

        public void SetCanvas(GameObject canvasObject, bool worldPositionStays = true)
        {
            if (lineObject != null && canvasObject != null) lineObject.transform.SetParent(canvasObject.transform, worldPositionStays);
        }

        /// <summary>Drawing is the renderer's work; there is none.</summary>
        public void Draw() { }

        /// <summary>Places the line's points on a circle round origin in the XY plane, the last point closing it.</summary>
        public void MakeCircle(Vector3 origin, float radius)
        {
            int count = pointsCount;
            if (count < 2) return;
            int segments = lineType == LineType.Continuous ? count - 1 : count / 2;
            for (int i = 0; i < count; i++)
            {
                float angle = 2f * Mathf.PI * (lineType == LineType.Continuous ? i : (i + 1) / 2) / segments;
                var point = origin + new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f);
                if (points2 != null) points2[i] = point;
                else points3[i] = point;
            }
        }

        public static void SetCamera3D(Camera camera)
        {
            camera3D = camera;
        }

        public static void Destroy(ref VectorLine line)
        {
            if (line == null) return;
            if (line.lineObject != null) Object.Destroy(line.lineObject);
            line = null;
        }
    }

    public static class VectorManager
    {
        public static bool useDraw3D;

        /// <summary>Ties a line's drawing to an object's visibility; nothing is drawn, so nothing to do.</summary>
        public static void ObjectSetup(GameObject go, VectorLine line, Visibility visibility = Visibility.Dynamic, Brightness brightness = Brightness.None, bool makeBounds = true) { }

        /// <summary>The box round the line's points.</summary>
        public static Bounds GetBounds(VectorLine line)
        {
            if (line == null) return new Bounds();
            if (line.points3 != null)
            {
                if (line.points3.Count == 0) return new Bounds();
                var bounds = new Bounds(line.points3[0], Vector3.zero);
                foreach (var p in line.points3) bounds.Encapsulate(p);
                return bounds;
            }
            if (line.points2.Count == 0) return new Bounds();
            var b2 = new Bounds(line.points2[0], Vector3.zero);
            foreach (var p in line.points2) b2.Encapsulate(p);
            return b2;
        }
    }
}
