/*
 * Shows an agency's flag and its progress value in a slider for one standings row.
 */
using UnityEngine;

namespace Valrovel.View
{
    public class AgencyStandingsProgressBar : MonoBehaviour
    {
        public UnityEngine.UI.Image agencyFlag;
        public UnityEngine.UI.Slider slider;
        public RectTransform fillArea;
        public RectTransform fill;

        public void SetAgency(Agency agency)
        {
            // If no sprite is found the previous flag stays, which on a pooled row is the last
            // agency's.
            if (agency.TryGetSprite(out Sprite flag, true, true))
            {
                this.agencyFlag.sprite = flag;
            }
        }

        public void SetProgress(float start, float end)
        {
            // Only end is written. Unity's Slider clamps it to its minValue..maxValue range.
            this.slider.value = end;
        }
    }
}
