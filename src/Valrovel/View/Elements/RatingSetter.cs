/*
 * Paints a row of images as a rating. With one value, the first `rating` images take the active
 * colour and the rest the inactive colour. With a previous rating as well, the span between the
 * old and new values takes the increase or decrease colour.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
namespace Valrovel.View.Elements
{
    public class RatingSetter : MonoBehaviour
    {
        [SerializeField] private Image[] elements;
        [SerializeField] private Color activeColor;
        [SerializeField] private Color inactiveColor;
        [SerializeField] private Color increaseColor;
        [SerializeField] private Color decreaseColor;

        /// <summary>
        /// Last rating painted by the one-value Set; -1 means nothing is cached.
        /// </summary>
        private int currentRating = -1;

        public void Set(int rating)
        {
            // Ratings are clamped to the range 0 to the image count, so out-of-range values fill
            // either no images or all of them.
            rating = Mathf.Clamp(rating, 0, elements.Length);
            // Skips repainting when the rating is unchanged; the two-value Set clears this cache,
            // so the next call repaints.
            if (rating == currentRating) return;

            var count = elements.Length;

            for (int i = 0; i < count; i++)
            {
                elements[i].color = (i + 1 <= rating) ? activeColor : inactiveColor;
            }

            currentRating = rating;
        }

        public void Set(int rating, int previousRating)
        {
            rating = Mathf.Clamp(rating, 0, elements.Length);
            previousRating = Mathf.Clamp(previousRating, 0, elements.Length);

            // With five images, rating 2 and previous 4: images 1 and 2 are active, images 3 and 4
            // take the decrease colour because delta is -2, and image 5 is inactive.
            int max = Mathf.Max(rating, previousRating);
            int min = Mathf.Min(rating, previousRating);

            var delta = rating - previousRating;

            var count = elements.Length;

            for (int i = 0; i < count; i++)
            {
                var index = i + 1;
                if (index > max)
                    elements[i].color = inactiveColor;
                else if (index <= min)
                    elements[i].color = activeColor;
                else
                    elements[i].color = delta > 0 ? increaseColor : decreaseColor;
            }

            currentRating = -1;
        }
    }
}
