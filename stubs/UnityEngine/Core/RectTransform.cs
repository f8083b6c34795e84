// Stand-in for the Unity engine (UnityEngine): RectTransform, a Transform laid out in its parent's rectangle.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r)
            {
                anchorMin = r.anchorMin;
                anchorMax = r.anchorMax;
                anchoredPosition = r.anchoredPosition;
                sizeDelta = r.sizeDelta;
                pivot = r.pivot;
            }
            else anchoredPosition = other.localPos;
        }

        internal override void CopyLocal(Transform other)
        {
            base.CopyLocal(other);
            if (other is RectTransform r)
            {
                anchorMin = r.anchorMin;
                anchorMax = r.anchorMax;
                anchoredPosition = r.anchoredPosition;
                sizeDelta = r.sizeDelta;
                pivot = r.pivot;
            }
        }

        // The size of the parent's rectangle; a root canvas fills the screen.
        Vector2 parentSize
        {
            get
            {
                if (parent is RectTransform p) return p.rect.size;
                if (parent == null && owner != null && owner.GetComponent<Canvas>() != null) return new Vector2(Screen.width, Screen.height);
                return Vector2.zero;
            }
        }

        // Where, in the parent's local space, the anchors place the pivot before anchoredPosition.
        Vector2 anchorReference
        {
            get
            {
                if (!(parent is RectTransform p)) return Vector2.zero;
                Rect pr = p.rect;
                Vector2 a = new Vector2(Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
                return pr.position + Vector2.Scale(pr.size, a);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 p = anchorReference + anchoredPosition;
                return new Vector3(p.x, p.y, localPos.z);
            }
            set
            {
                anchoredPosition = (Vector2)value - anchorReference;
                base.localPosition = new Vector3(0f, 0f, value.z);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 ps = parentSize;
                Vector2 size = Vector2.Scale(ps, anchorMax - anchorMin) + sizeDelta;
                if (parent == null && owner != null && owner.GetComponent<Canvas>() != null) size = ps;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = parentSize;
            Vector2 d = sizeDelta;
            if (axis == Axis.Horizontal) d.x = size - ps.x * (anchorMax.x - anchorMin.x);
            else d.y = size - ps.y * (anchorMax.y - anchorMin.y);
            sizeDelta = d;
        }

        /// <summary>
        /// A null array or one shorter than four elements fails here with a .NET exception. Unity
        /// instead logs an error and returns without writing any corners.
        /// </summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
    }
}
