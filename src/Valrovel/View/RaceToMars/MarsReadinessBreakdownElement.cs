/*
 * Shows one readiness category as a filled bar, a threshold colour and a percentage label. It
 * keeps the agency and category it was last given, so other code can read them back through the
 * two explicit IDataBinding interfaces. Both bindings return null until Set has run.
 */
using UnityEngine;
using UnityEngine.UI;
using static Valrovel.Data.MarsReadiness;

using Valrovel;
using Valrovel.Tutorial.Tooltips;

namespace Valrovel.View.RaceToMars
{
    public class MarsReadinessBreakdownElement : MonoBehaviour, IDataBinding<Agency>, IDataBinding<Catergory>
    {
        #region Fields

        [SerializeField]
        private Image fillImage = null;

        [SerializeField]
        private TextSetter textSetter = null;

        private Catergory category = null;

        private Agency agency = null;

        #endregion

        #region Methods

        public void Set(Agency agency, Catergory category)
        {
            this.category = category;
            this.agency = agency;
            // A percentage of 73 gives a fill of 0.73. Dividing by 100f keeps the division in
            // floats, so the result isn't truncated to 0.
            int percentage = category.GetPercentage();
            fillImage.fillAmount = percentage / 100f;
            fillImage.color = ViewData.GetRatingThresholdColour(percentage);
            textSetter.text = $"{percentage}%";
        }

        Catergory IDataBinding<Catergory>.GetBinding()
        {
            return category;
        }

        Agency IDataBinding<Agency>.GetBinding()
        {
            return agency;
        }

        #endregion
    }
}
