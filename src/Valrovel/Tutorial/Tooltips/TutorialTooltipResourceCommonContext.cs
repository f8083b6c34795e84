/*
 * Produces tooltip keys for a mission resource. The header and description keys are built from the
 * resource's name, and both are empty strings when no resource is bound.
 */
using System;
using System.Collections.Generic;
using Valrovel.View;
using static Valrovel.Data;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipResourceCommonContext : TutorialTooltipCommonContext
	{
		[NonSerialized]
		private Agency agency;

		[NonSerialized]
		private MissionResource resource;

		public override string GetHeaderTag(out bool localise, out object[] args)
		{
			args = null;
			localise = true;
			if (resource != null)
			{
				return "Tooltip_MissionGameplay_Resource_" + resource.name;
			}
			return string.Empty;
		}

		public override string GetSubheaderTag()
		{
			// Heat, radiation and drift, matched case-insensitively, get the threat subheader. Any
			// other resource, or no resource at all, gets the resource subheader.
			if (resource != null && (resource.Name.ToLowerInvariant() == "heat" || resource.name.ToLowerInvariant() == "radiation" || resource.name.ToLowerInvariant() == "drift"))
			{
				return "Tooltip_MissionGameplay_Threat_Subheader";
			}
			return "Tooltip_MissionGameplay_Resource_Subheader";
		}

		public override string GetDescriptionTag(out object[] args)
		{
			args = null;
			if (resource != null)
			{
				return "Tooltip_MissionGameplay_Resource_" + resource.name + "_Desc";
			}
			return string.Empty;
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new Type[2]
			{
				typeof(Agency),
				typeof(MissionResource)
			};
		}

		public override void TryBindData(DataBinding binding)
		{
			if (!(binding == null))
			{
				agency = binding.TryGetValue<Agency>();
				resource = binding.TryGetValue<MissionResource>();
			}
		}
	}
}
