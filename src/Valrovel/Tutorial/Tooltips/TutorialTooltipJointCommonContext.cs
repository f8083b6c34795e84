/*
 * Supplies header, subheader and description keys for a joint mission tooltip from a bound
 * Mission. The keys can be edited in the inspector and fall back to their defaults. The
 * description adds the other agency's contribution as a rounded percentage, plus that agency's
 * localised name.
 */
using System;
using System.Collections.Generic;

using Valrovel.Common.Utilities;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// A common portion of text for when a Mission as the status of JointMission
    /// </summary>
    public class TutorialTooltipJointCommonContext : TutorialTooltipCommonContext
    {
        public string headerTag = "Tooltip_JointMission_Header";
        public string subheaderTag = "Tooltip_MissionModifier_Subheader";
        public string descriptionTag = "Tooltip_JointMission_Content";

        [NonSerialized] private Mission mission;

        public override string GetHeaderTag(out bool localise, out object[] args)
        {
            args = null;
            localise = true;

            if (mission == null || !mission.IsJointMission)
                return string.Empty;

            return headerTag;
        }

        public override string GetSubheaderTag()
        {
            // The subheader key is returned even when the mission is missing or not joint, unlike
            // the header and description.
            return subheaderTag;
        }

        public override string GetDescriptionTag(out object[] args)
        {
            args = null;
            // Returns null here, while GetHeaderTag returns an empty string for the same case.
            if (mission == null || !mission.IsJointMission)
                return null;

            // The contribution is a fraction scaled to a whole percentage, e.g. 0.35 becomes 35.
            int percent = MathUtility.RoundToInt(mission.templateInstance.jointMission.otherAgencyContribution * 100);

            args = new object[] { "contribution", percent, "otherAgency", mission.templateInstance.jointMission.friendlyAgency.NameLocalised };

            return descriptionTag;
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { typeof(Mission) };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (binding == null)
                return;

            mission = binding.TryGetValue<Mission>();
        }
    }
}
