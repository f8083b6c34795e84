/*
 * Each late update compares the seed and child count with those of the last layout; when either
 * differs, it re-seeds a generator and gives every child, in order, a random x then y inside the
 * rect, so equal seeds and counts reproduce the same positions.
 */
using UnityEngine;

namespace Valrovel.View
{
    /// <summary>
    /// Places its children at random points inside its rect; the same seed gives the same places.
    /// </summary>
    public class ScatterLayoutGroup : MonoBehaviour
    {
        public int seed;

        private int laidOutSeed;
        /// <summary>
        /// -1 never equals a child count, so the first LateUpdate always lays out, even when seed
        /// is 0 and matches laidOutSeed's default.
        /// </summary>
        private int laidOutCount = -1;

        private void LateUpdate()
        {
            if (seed != laidOutSeed || transform.childCount != laidOutCount)
            {
                Scatter();
            }
        }

        private void Scatter()
        {
            laidOutSeed = seed;
            laidOutCount = transform.childCount;

            Rect rect = ((RectTransform)transform).rect;
            System.Random random = new System.Random(seed);
            foreach (Transform child in transform)
            {
                float x = Mathf.Lerp(rect.xMin, rect.xMax, (float)random.NextDouble());
                float y = Mathf.Lerp(rect.yMin, rect.yMax, (float)random.NextDouble());
                child.localPosition = new Vector3(x, y, 0f);
            }
        }
    }
}
