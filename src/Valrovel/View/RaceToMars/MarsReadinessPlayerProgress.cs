/*
 * Shows the player agency's overall Mars readiness: its icon, a slider with percentage text and
 * threshold colour, a marker at the rules' minimum recommended value, and three breakdown elements
 * for the Experience, Expertise and Preparation categories. Set stores the state first, because
 * the helpers and the agency binding read it from the field.
 */
using UnityEngine;
using UnityEngine.UI;
using static Valrovel.Data.MarsReadiness;

using Valrovel;
using Valrovel.Tutorial.Tooltips;
using UnityEngine.Serialization;

namespace Valrovel.View.RaceToMars
{
    public class MarsReadinessPlayerProgress : MonoBehaviour, IDataBinding<Agency>
    {
        #region Fields
        [Header("Slider"), SerializeField]
        private Image playerIcon = null;

        [SerializeField, FormerlySerializedAs("variables")]
        private LocalisationVariables sliderVariables = null;

        [SerializeField]
        private Slider progressSlider = null;

        [SerializeField]
        private Image progressImage = null;

        [SerializeField]
        private RectTransform minRecIndicator = null;

        [Header("Breakdown"), SerializeField]
        private MarsReadinessBreakdownElement experienceBreakdown = null;

        [SerializeField]
        private MarsReadinessBreakdownElement expertiseBreakdown = null;

        [SerializeField]
        private MarsReadinessBreakdownElement preparationBreakdown = null;

        private MarsReadinessState state = null;

        #endregion

        #region Methods

        public void Set(MarsReadinessState state)
        {
            this.state = state;
            SetPlayerSprite();
            SetSlider();
            experienceBreakdown.Set(state.Agency, state.GetCategory<Experience>());
            expertiseBreakdown.Set(state.Agency, state.GetCategory<Expertise>());
            preparationBreakdown.Set(state.Agency, state.GetCategory<Preparation>());
        }

        private void SetSlider()
        {
            int percentage = state.AgencyReadiness.GetPercentage();
            sliderVariables.Set("value", percentage);
            progressSlider.value = percentage / 100f;
            progressImage.color = ViewData.GetRatingThresholdColour(percentage);
            // Marker placement is deferred through Delay and reads the state field when it runs.
            // If Set is called again in between, the marker uses the latest state.
            this.Delay(1, SetIndicatorPosition);
        }

        private void SetPlayerSprite()
        {
            // Without an agency sprite, the icon is hidden instead of keeping an old sprite.
            if (state.Agency.TryGetSprite(out Sprite sprite))
            {
                playerIcon.sprite = sprite;
                playerIcon.enabled = true;
            }
            else
            {
                playerIcon.enabled = false;
            }
        }

        private void SetIndicatorPosition()
        {
            // The slider is treated as centred on its pivot, spanning minus half to plus half of
            // its sizeDelta width. For example, width 400 and marsMinRecommended 60 give
            // Lerp(-200, 200, 0.6) = 40.
            float x = progressSlider.GetComponent<RectTransform>().sizeDelta.x / 2;
            float min = -x;
            float max = x;
            float minRec = state.Simulation.gamedata.rules.marsMinRecommended;

            float f = Mathf.Lerp(min, max, minRec / 100);
            minRecIndicator.anchoredPosition = new Vector2(f, minRecIndicator.anchoredPosition.y);
        }

        Agency IDataBinding<Agency>.GetBinding()
        {
            return state.Agency;
        }

        #endregion
    }
}
