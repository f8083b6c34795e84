/*
 * Shows a fixed milestone science line that is valid only when the bound agency has the
 * MilestoneScienceBonus trait; with no agency bound it is invalid. A null binding leaves the
 * earlier agency in place.
 */
using System;
using System.Collections.Generic;
using Valrovel.View;
using static Valrovel.Data;
using static Valrovel.Data.Rules;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipScienceMilestoneEmphasisContext : TutorialTooltipEmphasisContext
	{
		[NonSerialized]
		private Agency agency;

		public override string GetLocalisationTag(out object[] args)
		{
			args = null;
			return "Tooltip_Reward_Milestone_ScienceTrait_Content";
		}

		public override bool IsValid()
		{
			if (agency != null)
			{
				return agency.HasTrait(AgencyTrait.EAgencyTrait.MilestoneScienceBonus);
			}
			return false;
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new Type[1] { typeof(Agency) };
		}

		public override void TryBindData(DataBinding binding)
		{
			if (!(binding == null))
			{
				agency = binding.TryGetValue<Agency>();
			}
		}
	}
}
