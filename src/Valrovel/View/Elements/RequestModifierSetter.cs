/*
 * Shows a request mission's modifier. The icon, header and optional description are chosen by the
 * modifier type, and the positive and negative values are passed to the text as whole numbers. Set
 * returns true only when it has filled in and shown the element.
 */
using static Valrovel.Data;
using UnityEngine;
using UnityEngine.UI;
using MathUtility = Valrovel.Common.Utilities.MathUtility;

// ReSharper disable once CheckNamespace
namespace Valrovel.View.Elements
{
    public class RequestModifierSetter : MonoBehaviour
    {
        [SerializeField] private Image requestVariationIcon;
        [SerializeField] private AutoLocalise requestVariationHeader;
        [SerializeField] private AutoLocalise requestVariationDesc;
        [SerializeField] private LocalisationVariables requestVariationVariables;

        public bool Set(MissionTemplateInstance templateInstance, MissionTemplate.RequestMissionType requestMissionType)
        {
            // Hiding first means every early return below leaves the element hidden.
            gameObject.SetActive(false);

            if (templateInstance == null || !templateInstance.isRequestMission) return false;
            if (requestMissionType == null) return false;

            var type = requestMissionType.type;
            if (type == MissionTemplate.RequestMissionType.EType.None) return false;

            requestVariationIcon.sprite = ViewData.GetMissionModifierSprite(type);
            // Header and description keys are built from the type name, so every type other than
            // None needs matching text entries.
            requestVariationHeader.tag = $"Request_Type_{type}";
            if (requestVariationDesc != null)
            {
                requestVariationDesc.tag = $"Request_Type_{type}_Desc";
            }

            float positive = requestMissionType.GetValue(true, out var positiveValueType);
            // A percentage value is scaled by 100; 0.15 becomes 15.
            if (positiveValueType == MissionTemplate.RequestMissionType.EValueType.Percentage) positive *= 100;

            float negative = requestMissionType.GetValue(false, out var negativeValueType);
            if (negativeValueType == MissionTemplate.RequestMissionType.EValueType.Percentage) negative *= 100;

            // Only rounded magnitudes are passed, so a value of -15.4 becomes 15.
            requestVariationVariables.Set("positiveValue", MathUtility.RoundToInt(Mathf.Abs(positive)), "negativeValue", MathUtility.RoundToInt(Mathf.Abs(negative)));

            gameObject.SetActive(templateInstance.isRequestMission);
            return true;
        }
    }
}
