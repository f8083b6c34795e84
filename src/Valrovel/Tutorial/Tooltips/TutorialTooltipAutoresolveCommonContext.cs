/*
 * Tooltip text context for autoresolve. It swaps to the Mars-specific header and description tags
 * when the bound mission's template is the final Mars mission. Otherwise it uses the generic
 * autoresolve tags.
 */
using System;
using System.Collections.Generic;
using Valrovel.Autoresolve;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipAutoresolveCommonContext : TutorialTooltipCommonContext
	{
		[NonSerialized]
		private AutoresolveMission autoresolve;
		
		public override string GetHeaderTag(out bool localise, out object[] args)
		{
			args = null;
			localise = true;
			
			// No bound autoresolve also selects the generic tag, so the header is never empty.
			if (autoresolve == null
			    || !autoresolve.Mission.template.IsFinalMarsMission)
			{
				return "Tooltip_Autoresolve_Header";
			}
			
			return "Tooltip_Autoresolve_MarsMission_Header";
		}

		/// <summary>
		/// An empty subheader makes TutorialTooltipCommon hide the subheader text.
		/// </summary>
		public override string GetSubheaderTag()
		{
			return string.Empty;
		}

		public override string GetDescriptionTag(out object[] args)
		{
			args = null;
			
			if (autoresolve == null
			    || !autoresolve.Mission.template.IsFinalMarsMission)
			{
				return "Tooltip_Autoresolve_Description";
			}
			
			return "Tooltip_Autoresolve_MarsMission_Description";
		}
		
		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new[]
			{
				typeof(AutoresolveMission)
			};
		}
		
		public override void TryBindData(DataBinding binding)
		{
			if (binding == null)
			{
				return;
			}
			
			autoresolve = binding.TryGetValue<AutoresolveMission>();
		}
	}
}
