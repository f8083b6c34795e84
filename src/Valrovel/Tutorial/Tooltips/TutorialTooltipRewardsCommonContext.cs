/*
 * Gives reward tooltip keys from the bound reward type's enum name; e.g. Funds gives
 * "Tooltip_Reward_Funds_Header" and "Tooltip_Reward_Funds_Content". The bound string is passed as
 * the value argument. The subheader is fixed, and a null binding keeps the earlier values.
 */
using System;
using System.Collections.Generic;
using Valrovel.View;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipRewardsCommonContext : TutorialTooltipCommonContext
	{
		[NonSerialized]
		private ERewardType rewardType;

		[NonSerialized]
		private string rewardValue;

		public override string GetHeaderTag(out bool localise, out object[] args)
		{
			args = null;
			localise = true;
			return $"Tooltip_Reward_{rewardType}_Header";
		}

		public override string GetSubheaderTag()
		{
			return "Tooltip_Reward_MissionReward_Subheader";
		}

		public override string GetDescriptionTag(out object[] args)
		{
			args = new object[2]
			{
				"value",
				rewardValue
			};
			return $"Tooltip_Reward_{rewardType}_Content";
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new Type[2]
			{
				typeof(ERewardType),
				typeof(string)
			};
		}

		public override void TryBindData(DataBinding binding)
		{
			if (!(binding == null))
			{
				rewardType = binding.TryGetValue<ERewardType>();
				rewardValue = binding.TryGetValue<string>();
			}
		}
	}
}
