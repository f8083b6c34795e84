/*
 * Supplies localisation keys for a request mission's tooltip. The header and description keys
 * embed the bound mission's request type, while the subheader key is fixed. When no request
 * mission is bound, both return an empty string.
 */
using System;
using System.Collections.Generic;
using static Valrovel.Data;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipRequestCommonContext : TutorialTooltipCommonContext
	{
		[NonSerialized]
		private Mission mission;

		public override string GetHeaderTag(out bool localise, out object[] args)
		{
			args = null;
			localise = true;
			if (mission == null || !mission.IsRequestMission)
			{
				return string.Empty;
			}
			return $"Tooltip_Request_Type_{mission.requestMissionType.type}_Header";
		}

		public override string GetSubheaderTag()
		{
			return "Tooltip_MissionModifier_Subheader";
		}

		public override string GetDescriptionTag(out object[] args)
		{
			args = null;
			if (mission == null || !mission.IsRequestMission)
			{
				return string.Empty;
			}
			return $"Tooltip_Request_Type_{mission.requestMissionType.type}_Content";
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new Type[1] { typeof(Mission) };
		}

		public override void TryBindData(DataBinding binding)
		{
			// A null binding leaves the previously bound mission in place.
			if (!(binding == null))
			{
				mission = binding.TryGetValue<Mission>();
			}
		}
	}
}
