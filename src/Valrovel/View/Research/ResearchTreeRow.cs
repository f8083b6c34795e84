/*
 * Base row component that turns a column and RowIndex into a position in the tree. Each row sits
 * 150 units below the one before it, starting at -100 for RowIndex 1.
 */
using UnityEngine;

namespace Valrovel.View.Research
{
    public abstract class ResearchTreeRow : MonoBehaviour
    {
        [Header("Positioning")]

        [SerializeField]
        float leftPadding;

        [SerializeField]
        float spacing;

        public int RowIndex { get; set; }

        /// <summary>
        /// For example, RowIndex 3, column 2, leftPadding 20 and spacing 100 give x = 220 and y =
        /// -400, plus the row's own anchored y.
        /// </summary>
        public Vector3 GetPosition(float column)
        {
            RectTransform rTrans = (RectTransform)transform;

            float yPos = -(100 + (RowIndex - 1) * 150);

            return new Vector2(leftPadding + spacing * column, yPos + rTrans.anchoredPosition.y);
        }

        /// <summary>
        /// Maps t onto a band 100 units tall around the row's line; t = 0 gives offset + 50 and t =
        /// 1 gives offset - 50. Unlike GetPosition, it does not add the row's anchored y.
        /// </summary>
        public float GetYPosition(float t)
        {
            RectTransform rTrans = (RectTransform)transform;
            float offset = -(100 + (RowIndex - 1) * 150);
            return offset - 100f * (t - 0.5f);
        }
    }
}
