/*
 * Uses a bound mission's own localisation tags for a tooltip's header and description, with no
 * subheader and no format arguments. TryBindData stores the mission, and until one is bound both
 * getters return empty strings.
 */
using System;
using System.Collections.Generic;
using Valrovel.View;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipMissionCommonContext : TutorialTooltipCommonContext
	{
		[NonSerialized] private Mission mission;
		
		public override string GetHeaderTag(out bool localise, out object[] args)
		{
			args     = null;
			localise = true;

			if (mission != null)
			{
				// The key comes from the mission itself rather than a fixed pattern, so each
				// mission supplies its own tag.
				return mission.LocalisationTag();
			}
			
			return string.Empty;
		}

		public override string GetSubheaderTag()
		{
			return string.Empty;
		}

		public override string GetDescriptionTag(out object[] args)
		{
			args = null;
			
			if (mission != null)
			{
				return mission.LocalisationTagDescription();
			}
			
			return string.Empty;
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new[] { typeof(Mission) };
		}

		/// <summary>
		/// A null binding returns early, leaving any previously bound mission in place.
		/// </summary>
		public override void TryBindData(DataBinding binding)
		{
			if (binding == null)
			{
				return;
			}
			
			mission = binding.TryGetValue<Mission>();
		}
	}
}
