/*
 * Colours the difficulty icon and sets the localised label for a mission's difficulty rating.
 */
using static Valrovel.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class MissionDifficultyRatingElement : MonoBehaviour
    {
        [Header("Visuals")]
        [SerializeField] private Image difficultyIcon;
        [SerializeField] private AutoLocalise difficultyText;

        [Header("Rating Colors")]
        [SerializeField] private Color[] difficultyColors;
            
        public void SetDifficultyRating(int difficultyRating)
        {
            // Out-of-range input is clamped: 7 becomes 5, which uses colour index 4 and key suffix
            // 5, and 0 becomes 1, which uses index 0. difficultyColors needs at least five
            // entries.
            difficultyRating = Mathf.Clamp(difficultyRating, 1, 5);
            int colorArrayIndex = difficultyRating - 1;
            Color color = difficultyColors[colorArrayIndex];

            difficultyText.tag = $"Mission_DifficultyRating_{difficultyRating}";
            difficultyIcon.color = color;
        }
    }
}
