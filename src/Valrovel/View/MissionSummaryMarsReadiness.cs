/*
 * Shows a mission summary's Mars readiness rows for experience, preparation and total, each with a
 * slider, a value label and an increase label. Prepare resets the panel and fills each row with
 * the agency's current percentage and the gain from this mission. It also stores the target values
 * in fields that Animate reads. Animate returns a DOTween sequence that fades the panel in, pops
 * the increase labels and runs each slider and label from the old value to the new one. Initialise
 * must be called before Animate, and Prepare must run before Animate.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Valrovel.Model;

namespace Valrovel.View
{
    public class MissionSummaryMarsReadiness : MonoBehaviour
    {
        [Header("Display")]
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Color firstColor;
        [SerializeField] private Color secondColor;

        [Header("Mars Prep Experience")]
        [SerializeField] private GameObject experienceObject;
        [SerializeField] private Image experienceBackground;
        [SerializeField] private Slider experienceSlider;
        [SerializeField] private TextSetter experienceValue;
        [SerializeField] private TextSetter experienceIncrease;
        [SerializeField] private CanvasGroup experienceIncreaseCg;

        [Header("Mars Prep Preparation")]
        [SerializeField] private GameObject preparationObject;
        [SerializeField] private Image preparationBackground;
        [SerializeField] private Slider preparationSlider;
        [SerializeField] private TextSetter preparationValue;
        [SerializeField] private TextSetter preparationIncrease;
        [SerializeField] private CanvasGroup preparationIncreaseCg;

        [Header("Mars Prep Total")]
        [SerializeField] private Slider totalSlider;
        [SerializeField] private Image totalBackground;
        [SerializeField] private TextSetter totalValue;
        [SerializeField] private TextSetter totalIncrease;
        [SerializeField] private CanvasGroup totalIncreaseCg;

        /// <summary>
        /// Set by Initialise; Animate reads the agency's current readiness through it, so Animate
        /// fails if Initialise was never called.
        /// </summary>
        private MissionSummary summary;

        /// <summary>
        /// Targets written by Prepare. newExperience and newPreparation are percentages for
        /// Animate; newExperienceValue is the raw experience amount fed into the total formula.
        /// </summary>
        private float newExperience;
        private float newExperienceValue;
        private float newPreparation;
        private float newTotal;

        /// <summary>
        /// Backgrounds of the rows shown this time, in display order, so hidden rows take no part
        /// in the striping.
        /// </summary>
        private readonly List<Image> activeBackgrounds = new List<Image>();

        public void Initialise(MissionSummary summary)
        {
            this.summary = summary;
        }

        public void Hide()
        {
            canvasGroup.alpha = 0.0f;
        }

        /// <summary>
        /// PrepareTotal must run last because it reads newExperienceValue and newPreparation, which
        /// the two calls before it write.
        /// </summary>
        public void Prepare(Agency agency, Simulation sim, Mission mission)
        {
            Hide();

            experienceIncreaseCg.alpha = 0.0f;
            preparationIncreaseCg.alpha = 0.0f;
            totalIncreaseCg.alpha = 0.0f;

            activeBackgrounds.Clear();

            PrepareExperience(agency, sim, mission);
            PreparePreparation(agency, sim, mission);
            PrepareTotal(agency);

            SetBackgroundColours();
        }

        private void PrepareExperience(Agency agency, Simulation sim, Mission mission)
        {
            // The experience row appears only when the template grants experience; zero or a
            // negative value hides it.
            float experienceValueTotal = mission.template.marsReadinessExperience.value;
            if (experienceValueTotal > 0.0f)
            {
                experienceObject.SetActive(true);
                activeBackgrounds.Add(experienceBackground);

                Model.Modifiers.ModifiedMarsReadiness mmr = sim.GetModifiedAgencyMarsReadiness(agency, mission, experienceValueTotal);
                SetInitialValues(experienceSlider, experienceValue, experienceIncrease, Data.MarsReadiness.Experience.GetPercentage(agency.marsReadinessCurrent.experience.value) / 100.0f, Data.MarsReadiness.Experience.GetPercentage(mmr.Experience) / 100.0f);
                
                newExperience = Data.MarsReadiness.Experience.GetPercentage(agency.marsReadinessCurrent.experience.value) + Data.MarsReadiness.Experience.GetPercentage(mmr.Experience);
                newExperienceValue = agency.marsReadinessCurrent.experience.value + mmr.Experience;

                // Only the animated target is clamped, while the increase label keeps the full
                // gain. A current 80% plus a 30% gain shows "+ 30%", but the slider stops at 100%.
                newExperience = Mathf.Clamp(newExperience, 0.0f, 100.0f);
            }
            else
            {
                // This branch stores the raw experience value, and newExperienceValue takes the
                // current experience, so the total row's change holds no experience gain.
                newExperience = agency.marsReadinessCurrent.experience.value;
                newExperienceValue = agency.marsReadinessCurrent.experience.value;
                experienceObject.SetActive(false);
            }
        }

        private void PreparePreparation(Agency agency, Simulation sim, Mission mission)
        {
            if (mission.template.isMarsPreparationMission == true)
            {
                preparationObject.SetActive(true);
                activeBackgrounds.Add(preparationBackground);
                // Preparation values are already percentages, so they are only divided by 100 for
                // the slider and labels.
                SetInitialValues(preparationSlider, preparationValue, preparationIncrease, agency.marsReadinessCurrent.preparation.value / 100.0f, sim.GetMarsPreparationPercentageAmount() / 100.0f);

                newPreparation = agency.marsReadinessCurrent.preparation.value + sim.GetMarsPreparationPercentageAmount();
            }
            else
            {
                newPreparation = agency.marsReadinessCurrent.preparation.value;
                preparationObject.SetActive(false);
            }
        }

        private void PrepareTotal(Agency agency)
        {
            activeBackgrounds.Add(totalBackground);
            float val = Data.MarsReadiness.GetPercentage(agency);

            // The change is the readiness recomputed with the new experience value, unchanged
            // expertise and new preparation, minus the current total. A current 40 and a
            // recomputed 46 gives 6, shown as "+ 6%".
            float changeVal = Data.MarsReadiness.GetPercentage(newExperienceValue, agency.marsReadinessCurrent.expertise.value, newPreparation) - val;

            SetInitialValues(totalSlider, totalValue, totalIncrease, val / 100.0f, changeVal / 100.0f);

            newTotal = val + changeVal;
        }

        public Tween Animate()
        {
            // The panel fades in over 0.5 s. The increase labels snap to 1.5 scale at 0, then fade
            // in and shrink back between 0.25 and 0.6 s. From 1.0 s they fade out while the
            // sliders and value labels move to their targets over 0.35 s.
            Sequence combine = DOTween.Sequence();
            combine.Insert(0.0f, canvasGroup.DOFade(1.0f, .5f));
            combine.Insert(0.0f, experienceIncreaseCg.transform.DOScale(1.5f, 0.0f));
            combine.Insert(0.0f, preparationIncreaseCg.transform.DOScale(1.5f, 0.0f));
            combine.Insert(0.0f, totalIncreaseCg.transform.DOScale(1.5f, 0.0f));

            combine.Insert(0.25f, experienceIncreaseCg.DOFade(1.0f, .35f));
            combine.Insert(0.25f, experienceIncreaseCg.transform.DOScale(1.0f, .35f));
            combine.Insert(0.25f, preparationIncreaseCg.DOFade(1.0f, .35f));
            combine.Insert(0.25f, preparationIncreaseCg.transform.DOScale(1.0f, .35f));
            combine.Insert(0.25f, totalIncreaseCg.DOFade(1.0f, .35f));
            combine.Insert(0.25f, totalIncreaseCg.transform.DOScale(1.0f, .35f));

            combine.Insert(1.0f, experienceIncreaseCg.DOFade(0.0f, .35f));
            combine.Insert(1.0f, preparationIncreaseCg.DOFade(0.0f, .35f));
            combine.Insert(1.0f, totalIncreaseCg.DOFade(0.0f, .35f));

            // Start points come from the agency's readiness at the moment Animate is called.
            Data.MarsReadiness old = summary.Mission.agency.marsReadinessCurrent;

            combine.Insert(1.0f, DOSliderTotal(experienceSlider, experienceValue, old.experience.GetPercentage() / 100.0f, newExperience / 100.0f, .35f));
            combine.Insert(1.0f, DOSliderTotal(preparationSlider, preparationValue, old.preparation.GetPercentage() / 100.0f, newPreparation / 100.0f, .35f));
            combine.Insert(1.0f, DOSliderTotal(totalSlider, totalValue, old.GetPercentage() / 100.0f, newTotal / 100.0f, .35f));

            return combine;
        }

        /// <summary>
        /// Takes fractions: the 0% format multiplies by 100, so 0.42 shows "42%". The slider takes
        /// the same fraction.
        /// </summary>
        private static void SetInitialValues(Slider slider, TextSetter currentText, TextSetter increaseText, float current, float increase)
        {
            currentText.text = string.Format("{0:0%}", current);
            increaseText.text = string.Format("+ {0:0%}", increase);

            slider.value = current;
        }

        /// <summary>
        /// Runs the slider tween and a label counter together over the same duration. The counter
        /// tweens from currentValue and writes each step to the label as a whole percentage.
        /// </summary>
        private static Tween DOSliderTotal(Slider slider, TextSetter value, float currentValue, float endValue, float duration)
        {
            Sequence combine = DOTween.Sequence();

            combine.Join(slider.DOValue(endValue, duration));
            combine.Join(DOTween.To(() => currentValue, x => {
                float current = x;
                value.text = string.Format("{0:0%}", current); }, endValue, duration));

            return combine;
        }

        private void SetBackgroundColours()
        {
            // Stripes the visible rows: if experience is hidden, preparation gets firstColor and
            // total gets secondColor.
            for (var i = 0; i < activeBackgrounds.Count; ++i)
            {
                activeBackgrounds[i].color = (i % 2 == 0) ? firstColor : secondColor;
            }
        }
    }
}
