// Stand-in for the Unity engine (UnityEngine.UI): layout elements and groups; a group's preferred size is summed from its children.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
    }

    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1;
        [SerializeField] private float m_MinHeight = -1;
        [SerializeField] private float m_PreferredWidth = -1;
        [SerializeField] private float m_PreferredHeight = -1;

        public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
        public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }

        /// <summary>
        /// Always 0 in this stub, unlike Unity, which gives the group's summed minimum size.
        /// </summary>
        public virtual float minWidth { get { return 0f; } }
        public virtual float minHeight { get { return 0f; } }
        public abstract float preferredWidth { get; }
        public abstract float preferredHeight { get; }

        // The active children that take part in the layout.
        protected List<RectTransform> rectChildren
        {
            get
            {
                List<RectTransform> children = new List<RectTransform>();
                foreach (Transform child in transform)
                {
                    RectTransform rect = child as RectTransform;
                    if (rect == null || !child.gameObject.activeInHierarchy)
                        continue;
                    LayoutElement element = child.GetComponent<LayoutElement>();
                    if (element != null && element.enabled && element.ignoreLayout)
                        continue;
                    children.Add(rect);
                }
                return children;
            }
        }

        // The largest preferred (or minimum) size the child's layout elements ask for.
        protected static float GetPreferredSize(RectTransform child, int axis)
        {
            float size = 0f;
            // Every active element counts here and the largest value wins, unlike Unity, which
            // takes only the elements of highest layoutPriority: a LayoutElement asking 50 beside
            // an Image with a 100-pixel sprite gives 100 here and 50 in Unity.
            foreach (ILayoutElement element in child.GetComponents<ILayoutElement>())
            {
                Behaviour behaviour = element as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                    continue;
                size = Mathf.Max(size, axis == 0 ? element.minWidth : element.minHeight);
                size = Mathf.Max(size, axis == 0 ? element.preferredWidth : element.preferredHeight);
            }
            return size;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }

        // Along the axis the children's sizes add up with spacing between them; across it the largest counts.
        protected float GetTotalPreferredSize(int axis, bool isVertical)
        {
            List<RectTransform> children = rectChildren;
            float combined = 0f;
            foreach (RectTransform child in children)
            {
                float size = GetPreferredSize(child, axis);
                combined = (axis == 1) == isVertical ? combined + size : Mathf.Max(combined, size);
            }
            if ((axis == 1) == isVertical && children.Count > 0)
                combined += spacing * (children.Count - 1);
            return combined + (axis == 0 ? padding.horizontal : padding.vertical);
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override float preferredWidth { get { return GetTotalPreferredSize(0, false); } }
        public override float preferredHeight { get { return GetTotalPreferredSize(1, false); } }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override float preferredWidth { get { return GetTotalPreferredSize(0, true); } }
        public override float preferredHeight { get { return GetTotalPreferredSize(1, true); } }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); } }

        // Flexible grids are taken as square: the square root of the child count, rounded up, wide.
        private int Columns(int count)
        {
            if (m_Constraint == Constraint.FixedColumnCount)
                return m_ConstraintCount;
            if (m_Constraint == Constraint.FixedRowCount)
                return Mathf.CeilToInt(count / (float)m_ConstraintCount - 0.001f);
            return Mathf.CeilToInt(Mathf.Sqrt(count));
        }

        public override float preferredWidth
        {
            get
            {
                int columns = Columns(rectChildren.Count);
                return padding.horizontal + (cellSize.x + spacing.x) * columns - (columns > 0 ? spacing.x : 0f);
            }
        }

        public override float preferredHeight
        {
            get
            {
                int count = rectChildren.Count;
                // A flexible grid takes its rows from the square-root column count here, unlike
                // Unity, which fits as many columns as the current width holds.
                int columns = Mathf.Max(1, Columns(count));
                int rows = Mathf.CeilToInt(count / (float)columns - 0.001f);
                return padding.vertical + (cellSize.y + spacing.y) * rows - (rows > 0 ? spacing.y : 0f);
            }
        }
    }

    // Layout is not computed on a frame: the preferred sizes are worked out when asked for.
    public static class LayoutRebuilder
    {
        /// <summary>
        /// Empty in this stub; Unity resizes and places the children under the root at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }

    }
}
