/*
 * Turns a pivot's local position into an offset with y negated. A pivot at (1, 2, 3) gives (1, -2,
 * 3), and no pivot gives zero.
 */
using UnityEngine;

namespace Valrovel.Gameplay
{
    public class CustomPivot : MonoBehaviour
    {
        public Transform pivot;

        public Vector3 GetPositionOffset()
        {
            Vector3 positionOffset = Vector3.zero;
            if (pivot)
            {
                Vector3 p = pivot.localPosition;
                positionOffset = positionOffset - new Vector3(-p.x, p.y, -p.z);
            }
            return positionOffset;
        }
    }
}
