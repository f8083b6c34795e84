/*
 * Shows the request-specific panel of the payload view, chosen by mission: Mars readiness for the
 * final Mars mission, the request modifier for experimental-payload requests, and nothing
 * otherwise. Only Enable chooses the content, while Disable just fades the panel out.
 */
using Valrovel.View.Elements;
using DG.Tweening;
using static Valrovel.Data;
using UnityEngine;

namespace Valrovel.View.Payload
{
    public class PayloadSelectRequestModifier : MonoBehaviour, IPayloadSelectElement
    {
        [Header("Modifier")]

        [SerializeField] private RequestModifierSetter modifier;
        [SerializeField] private PayloadSelectMarsReadiness marsReadiness;

        [Header("Animation")]

        [SerializeField] private float tweenTime = 0.25f;
        [SerializeField] private Ease tweenEase = Ease.InOutQuad;

        [Header("Canvas Groups")]

        [SerializeField] private CanvasGroup mainCanvasGroup;

        public void Enable(PayloadSelectState state)
        {
            // The final Mars mission returns early after showing mainCanvasGroup with the
            // Mars readiness display.
            if (state.Mission.template.IsFinalMarsMission)
            {
                modifier.gameObject.SetActive(false);

                marsReadiness.gameObject.SetActive(true);
                marsReadiness.Set(state.GetAgency());
                EnableCanvasGroup(mainCanvasGroup);

                return;
            }

            // Any mission without an experimental-payload request hides the panel instantly rather
            // than fading it, and leaves the modifier object's active state as it was.
            if (state.Mission.requestMissionType == null ||
                state.Mission.requestMissionType.type != MissionTemplate.RequestMissionType.EType.ExperimentalPayload)
            {
                marsReadiness.gameObject.SetActive(false);

                DisableCanvasGroup(mainCanvasGroup, true);

                return;
            }

            // Experimental-payload requests show the modifier, set from the mission's template
            // instance and request type, with the readiness display hidden.
            modifier.gameObject.SetActive(true);
            marsReadiness.gameObject.SetActive(false);

            modifier.Set(state.Mission.templateInstance, state.Mission.requestMissionType);
            EnableCanvasGroup(mainCanvasGroup);
        }

        public void Disable() => DisableCanvasGroup(mainCanvasGroup);

        private void EnableCanvasGroup(CanvasGroup cg, bool instant = false)
        {
            // DOKill first stops a running fade-out whose completion would otherwise deactivate
            // the group after it has been shown.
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

            cg.DOFade(0f, tweenTime).SetEase(tweenEase).onComplete += () => cg.gameObject.SetActive(false);
        }
    }
}
