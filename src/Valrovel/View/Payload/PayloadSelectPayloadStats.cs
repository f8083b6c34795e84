/*
 * Shows the payload's figures for the chosen mission: suitability stars, a reliability bar, crew,
 * starting power, mass, build time, cost and description. Every figure is read from the
 * PayloadSelectState passed to Refresh, so Refresh must run again to show later changes to the
 * state. Enable runs it and then fades the panel in. Build time and cost also return modifier
 * bindings that are handed to tooltip helpers, and the reliability bar gains a second, fainter
 * fill on experimental-payload request missions.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using static Valrovel.Data;
using Valrovel.View.Elements;
using Valrovel.Model.Modifiers;

namespace Valrovel.View.Payload
{
    public class PayloadSelectPayloadStats : MonoBehaviour, IPayloadSelectElement
    {
        /// <summary>
        /// In Preview the mission setup text group is made transparent; Default shows it.
        /// </summary>
        public enum Mode { Default, Preview }

        [Header("Text Container")]

        [SerializeField] private CanvasGroup missonSetupGroup;

        [Header("Stats")]

        [SerializeField] private RatingSetter suitabilityStars;

        [SerializeField] private Image reliabilityPositive;
        [SerializeField] private Image reliabilityNegative;
        [SerializeField] private TextSetter reliabilityValue;

        [SerializeField] private TextSetter crewValue;
        [SerializeField] private TextSetter powerValue;
        [SerializeField] private TextSetter massValue;

        [SerializeField] private TextSetter buildTimeValue;
        [SerializeField] private TextSetter costValue;

        [SerializeField] private AutoLocalise payloadDesc;

        [Header("Modifier Bindings")]

        [SerializeField] private Tutorial.Tooltips.TooltipModifierBindingHelper buildTimeModifiers;
        [SerializeField] private Tutorial.Tooltips.TooltipModifierBindingHelper buildCostModifiers;

        [Header("Animation")]

        [SerializeField] private float tweenTime = 0.25f;
        [SerializeField] private Ease tweenEase = Ease.InOutQuad;

        [Header("Canvas Groups")]

        [SerializeField] private CanvasGroup mainCanvasGroup;

        private Mode mode;

        public void SetMode(Mode mode) => this.mode = mode;

        public void Enable(PayloadSelectState state)
        {
            Refresh(state);
            EnableCanvasGroup(mainCanvasGroup);
        }

        public void Refresh(PayloadSelectState state)
        {
            // Only alpha is set, so the group's object stays active in Preview.
            missonSetupGroup.alpha = mode == Mode.Default ? 1f : 0f;

            var data = Data.instance;

            suitabilityStars.Set(state.MissionSuitability);

            SetReliabilitySlider(state);

            crewValue.text = string.Format("<sprite name=Crew> {0}", state.MaxCrew);
            powerValue.text = string.Format("<sprite name=Power> {0}", state.StartingPower);
            massValue.text = data.FormatWeight(state.Mass);

            // GetBuildTime and GetCost return the figure and, through out, the bindings behind it;
            // those bindings feed the two tooltip helpers at the end.
            buildTimeValue.text = data.FormatTurnDuration(state.GetBuildTime(out var buildTimeBindings), false);
            costValue.text = data.FormatCost(state.GetCost(out var buildCostBindings), false, true);

            payloadDesc.tag = state.Mission.PayloadLocalisationDescriptionTag(state.TempPayload);

            buildTimeModifiers.SetModifiers(buildTimeBindings);
            buildCostModifiers.SetModifiers(buildCostBindings);
        }

        private void SetReliabilitySlider(PayloadSelectState state)
        {
            // Reliability is treated as a fraction: it is used directly as the bar fill and
            // multiplied by 100 for the colour threshold. For example, 0.85 fills 85 percent of
            // the bar, picks the colour for 85 and prints 85%.
            var v = state.GetReliability();
            var c = ViewData.GetRatingThresholdColour(v * 100f);

            reliabilityValue.text = string.Format("<sprite name=PayloadReliability> {0:0%}", v);
            reliabilityPositive.fillAmount = v;
            reliabilityPositive.color = c;

            var requestMissionType = state.Mission.requestMissionType;
            // On experimental-payload request missions the second bar shows GetReliability(false)
            // in the same colour at half opacity. On any other mission it is emptied, so a value
            // from an earlier mission does not linger.
            if (requestMissionType != null && requestMissionType.type == MissionTemplate.RequestMissionType.EType.ExperimentalPayload)
            {
                reliabilityNegative.fillAmount = state.GetReliability(false);
                reliabilityNegative.color = new Color(c.r, c.g, c.b, 0.5f);
            }
            else
            {
                reliabilityNegative.fillAmount = 0f;
            }
        }

        public void Disable() => DisableCanvasGroup(mainCanvasGroup);

        private void EnableCanvasGroup(CanvasGroup cg, bool instant = false)
        {
            // Stops any running fade, then either sets alpha to 1 at once or activates the object
            // and fades in over tweenTime.
            cg.DOKill();
            if (instant)
            {
                cg.alpha = 1f;
                cg.gameObject.SetActive(true);
                return;
            }

            cg.gameObject.SetActive(true);
            cg.DOFade(1f, tweenTime).SetEase(tweenEase);
        }

        private void DisableCanvasGroup(CanvasGroup cg, bool instant = false)
        {
            if (instant)
            {
                cg.alpha = 0f;
                cg.gameObject.SetActive(false);
                return;
            }

            // Deactivation waits for the fade-out to finish, and EnableCanvasGroup's DOKill
            // cancels it if the panel is shown again first.
            cg.DOFade(0f, tweenTime).SetEase(tweenEase).onComplete += () => cg.gameObject.SetActive(false);
        }
    }
}
