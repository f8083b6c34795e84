/*
 * Shows a joint mission's partner agency flag and that agency's share of the contribution as a
 * whole percentage, in a short or a long wording. Set and SetLong make the same checks. The
 * element appears, and they return true, only for a joint mission whose partner agency yields a
 * flag sprite. In every other case it is hidden and they return false. Each display reference is
 * optional and is skipped when unassigned.
 */
using static Valrovel.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.Elements
{
    public class DiplomacyModifierSetterLegacy : MonoBehaviour
    {
        [SerializeField] private Image otherAgencyFlag;
        [SerializeField] private AutoLocalise diplomacyText;
        [SerializeField] private LocalisationVariables diplomacyVariables;

        public bool Set(MissionTemplateInstance templateInstance)
        {
            // The flag lookup is part of the condition, so a partner agency without a sprite hides
            // the element just as a non-joint mission does.
            if (templateInstance != null && templateInstance.isJointMission && templateInstance.jointMission != null &&
                templateInstance.jointMission.friendlyAgency.TryGetSprite(out Sprite agencyFlag))
            {
                if (diplomacyText)
                {
                    diplomacyText.tag = "MissionBriefing_DiplomaticContribution";
                }

                if (otherAgencyFlag)
                {
                    otherAgencyFlag.sprite = agencyFlag;
                }

                // Turns the fraction into a rounded percent string; a contribution of 0.35 gives
                // "35".
                string contribution = Common.Utilities.MathUtility.RoundToInt(templateInstance.jointMission.otherAgencyContribution * 100).ToString();
                if (diplomacyVariables)
                {
                    diplomacyVariables.Set("contribution", contribution);
                }

                gameObject.SetActive(true);
                return true;
            }
            else
            {
                gameObject.SetActive(false);
                return false;
            }
        }
        
        public bool SetLong(MissionTemplateInstance templateInstance)
        {
            if (templateInstance != null && templateInstance.isJointMission && templateInstance.jointMission != null &&
                templateInstance.jointMission.friendlyAgency.TryGetSprite(out Sprite agencyFlag))
            {
                if (diplomacyText)
                {
                    // The long wording differs from Set only in this text entry and in also
                    // passing the partner agency's localised name.
                    diplomacyText.tag = "MissionBriefing_DiplomaticContribution_Long";
                }

                if (otherAgencyFlag)
                {
                    otherAgencyFlag.sprite = agencyFlag;
                }

                string contribution = Common.Utilities.MathUtility.RoundToInt(templateInstance.jointMission.otherAgencyContribution * 100).ToString();
                if (diplomacyVariables)
                {
                    diplomacyVariables.Set("contribution", contribution, "otherAgency", templateInstance.jointMission.friendlyAgency.NameLocalised);
                }

                gameObject.SetActive(true);
                return true;
            }
            else
            {
                gameObject.SetActive(false);
                return false;
            }
        }
    }
}
