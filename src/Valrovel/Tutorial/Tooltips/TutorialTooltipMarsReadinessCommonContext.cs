/*
 * Maps the bound Mars readiness category to the localisation tags for a tooltip's header,
 * subheader and description. TryBindData stores the category from a DataBinding. The three getters
 * then switch on its runtime subtype: Experience, Expertise or Preparation. Any other value,
 * including null, gives an empty string. GetRequiredTypes declares the category type the binding
 * is expected to supply.
 */
using System;
using System.Collections.Generic;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipMarsReadinessCommonContext : TutorialTooltipCommonContext
	{
		/// <summary>
		/// Not serialised, so it holds only what the latest TryBindData call stored. Until then
		/// every getter takes its default branch.
		/// </summary>
		[NonSerialized] private Data.MarsReadiness.Catergory category;
		
		public override string GetHeaderTag(out bool localise, out object[] args)
		{
			args     = null;
			// The tags returned here are localisation keys that take no format arguments.
			localise = true;
			
			switch (category)
			{
				case Data.MarsReadiness.Experience _:
					return "Tooltip_Reward_MarsExperience_Header";
				case Data.MarsReadiness.Expertise _:
					return "Tooltip_Reward_MarsExpertise_Header";
				case Data.MarsReadiness.Preparation _:
					return "Tooltip_Reward_MarsPreparation_Header";
				default:
					return string.Empty;
			}
		}

		public override string GetSubheaderTag()
		{
			switch (category)
			{
				case Data.MarsReadiness.Experience _:
					return "Tooltip_Reward_MarsExperience_SubHeader";
				case Data.MarsReadiness.Expertise _:
					return "Tooltip_Reward_MarsExpertise_SubHeader";
				case Data.MarsReadiness.Preparation _:
					return "Tooltip_Reward_MarsPreparation_SubHeader";
				default:
					return string.Empty;
			}
		}

		public override string GetDescriptionTag(out object[] args)
		{
			args = null;
			
			switch (category)
			{
				case Data.MarsReadiness.Experience _:
					return "Tooltip_Reward_MarsExperience_Content";
				case Data.MarsReadiness.Expertise _:
					return "Tooltip_Reward_MarsExpertise_Content";
				case Data.MarsReadiness.Preparation _:
					return "Tooltip_Reward_MarsPreparation_Content";
				default:
					return string.Empty;
			}
		}


		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new[] { typeof(Data.MarsReadiness.Catergory) };
		}

		public override void TryBindData(DataBinding binding)
		{
			// A null binding returns early, so the previously bound category stays in place.
			if (binding == null)
			{
				return;
			}
			
			category = binding.TryGetValue<Data.MarsReadiness.Catergory>();
		}
	}
}
