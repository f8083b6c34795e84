/*
 * Shows a diplomacy value and its pending change on two bars, one for negative standing and one
 * for positive, plus a signed text label.
 */
using Valrovel.Common.Utilities;
using Coffee.UIExtensions;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipDiplomacyElement : MonoBehaviour
    {
        [SerializeField]
        private UISlider negativeSlider;
        [SerializeField]
        private UISlider positiveSlider;

        [SerializeField]
        private TextSetter valueText;

        public void Set(int current, int increase)
        {
            this.SetSliders(current, increase);
            string sign = MathUtility.GetSignString(Mathf.Sign(increase), false);
            valueText.text = string.Format("{0} {1}", sign, increase);
        }

        private void SetSliders(int current, int increase)
        {
            // Both bars are scaled to the full point range, so the negative bar's total is the
            // magnitude of the minimum.
            this.negativeSlider.TotalValue = -Data.Diplomacy.MinPoints;
            this.positiveSlider.TotalValue = Data.Diplomacy.MaxPoints;

            if (current >= 0)
            {
                this.positiveSlider.CurrentValue = current;
                this.positiveSlider.IncreaseValue = increase;
                this.negativeSlider.CurrentValue = 0.0f;
                this.negativeSlider.DecreaseValue = 0.0f;
            }
            else
            {
                // Example: current -30 with increase 50 fills 30 on the negative bar and marks all
                // 30 as recovered (clamped to -current). The remaining 20 shows as an increase on
                // the positive bar. With increase -10, the clamp gives 0 and the positive increase
                // stays 0.
                this.negativeSlider.CurrentValue = -current;
                this.negativeSlider.DecreaseValue = Mathf.Clamp(increase, 0, -current);
                this.positiveSlider.CurrentValue = 0.0f;
                this.positiveSlider.IncreaseValue = current + increase > 0 ? current + increase : 0;
            }
        }
    }
}
