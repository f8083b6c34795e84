/*
 * Marks one point on a line chart and holds its value and colour. It offers two label positions,
 * offset above and below its anchored position, and SelectAnchor picks which one SelectedAnchor
 * returns.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class LineChartPoint : MonoBehaviour
    {
        [SerializeField]
        private Image sprite;
        [SerializeField]
        private Vector2 labelOffset;

        /// <summary>
        /// Assumes this object's transform is a RectTransform, since the explicit cast throws
        /// otherwise.
        /// </summary>
        public Vector2 UpperAnchor { get { return ((RectTransform)transform).anchoredPosition + labelOffset; } }
        public Vector2 LowerAnchor { get { return ((RectTransform)transform).anchoredPosition - labelOffset; } }
        public Vector2 SelectedAnchor { get { return selectedUpperAnchor ? UpperAnchor : LowerAnchor; } }

        /// <summary>
        /// The upper label position is used until SelectAnchor(false) is called.
        /// </summary>
        private bool selectedUpperAnchor = true;

        public int Value { get; private set; }

        public void Set(Color color, int value)
        {
            Value = value;
            sprite.color = color;
            gameObject.SetActive(true);
        }

        public void SelectAnchor(bool upper)
        {
            selectedUpperAnchor = upper;
        }
    }
}
