// Stand-in for the UIEffect plug-in (Coffee.UIExtensions): the area an effect spans and the matrix mapping vertices into it.
using UnityEngine;
using UnityEngine.UI;

namespace Coffee.UIExtensions
{
    public enum EffectArea
    {
        RectTransform,
        Fit,
        Character
    }

    /// <summary>Maps a point to 0..1 across a rect, turned about the rect's centre by the given cos/sin.</summary>
    public struct Matrix2x3
    {
        public float m00, m01, m02, m10, m11, m12;

        public Matrix2x3(Rect rect, float cos, float sin)
        {
            float dx = -rect.xMin / rect.width - 0.5f;
            float dy = -rect.yMin / rect.height - 0.5f;
            m00 = cos / rect.width;
            m01 = -sin / rect.height;
            m02 = dx * cos - dy * sin + 0.5f;
            m10 = sin / rect.width;
            m11 = cos / rect.height;
            m12 = dx * sin + dy * cos + 0.5f;
        }

        public static Vector2 operator *(Matrix2x3 m, Vector2 v)
        {
            return new Vector2(m.m00 * v.x + m.m01 * v.y + m.m02, m.m10 * v.x + m.m11 * v.y + m.m12);
        }
    }

    public static class EffectAreaExtensions
    {
        /// <summary>The rect of the whole graphic, or of its vertices for Fit.</summary>
        public static Rect GetEffectArea(this EffectArea area, VertexHelper vh, Rect rectangle, float aspectRatio = -1)
        {
            if (area == EffectArea.Fit && vh.currentVertCount > 0)
            {
                var vertex = default(UIVertex);
                vh.PopulateUIVertex(ref vertex, 0);
                float xMin = vertex.position.x, xMax = xMin, yMin = vertex.position.y, yMax = yMin;
                for (int i = 1; i < vh.currentVertCount; i++)
                {
                    vh.PopulateUIVertex(ref vertex, i);
                    xMin = Mathf.Min(xMin, vertex.position.x);
                    xMax = Mathf.Max(xMax, vertex.position.x);
                    yMin = Mathf.Min(yMin, vertex.position.y);
                    yMax = Mathf.Max(yMax, vertex.position.y);
                }
                rectangle = Rect.MinMaxRect(xMin, yMin, xMax, yMax);
            }
            if (aspectRatio > 0)
            {
                if (rectangle.width < rectangle.height) rectangle.width = rectangle.height * aspectRatio;
                else rectangle.height = rectangle.width / aspectRatio;
            }
            return rectangle;
        }

        /// <summary>
        /// Where a vertex lies in the area; for Character on text, each glyph's quad spans the
        /// whole 0..1 square by its corner.
        /// </summary>
        public static void GetNormalizedFactor(this EffectArea area, int index, Matrix2x3 matrix, Vector2 position, bool isText, out Vector2 normalizedPos)
        {
            if (isText && area == EffectArea.Character)
            {
                switch (index % 4)
                {
                    case 0: normalizedPos = new Vector2(0, 0); break;
                    case 1: normalizedPos = new Vector2(0, 1); break;
                    case 2: normalizedPos = new Vector2(1, 1); break;
                    default: normalizedPos = new Vector2(1, 0); break;
                }
                return;
            }
            normalizedPos = matrix * position;
        }
    }
}
