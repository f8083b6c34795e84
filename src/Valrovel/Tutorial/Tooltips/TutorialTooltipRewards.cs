/*
 * Fills a pooled list of reward entries for a tooltip. Initialise must run first to create the
 * pooler. After that, SetDirty resets the pool and the content flag, SetContent is called once per
 * context, and Clean finishes the pool and shows the object only if some context added content.
 */
using Valrovel.Model;
using Valrovel.View;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipRewards : MonoBehaviour
	{
		[SerializeField]
		private MissionPlanOverviewReward rewardTemplate;

		[SerializeField]
		private RectTransform rewardParent;

		[SerializeField]
		private TextSetter monthsText;

		[SerializeField]
		private AutoLocalise upkeepText;

		private ReusableSimplePooler<MissionPlanOverviewReward> rewardPooler;

		private bool hasContent;

		public void Initialise()
		{
			rewardPooler = new ReusableSimplePooler<MissionPlanOverviewReward>(rewardTemplate, rewardParent);
		}

		public void SetDirty()
		{
			rewardPooler.SetDirty();
			hasContent = false;
		}

		public void Clean()
		{
			rewardPooler.Clean();
			gameObject.SetActive(hasContent);
		}

		public void SetContent(TutorialTooltipRewardsContext context)
		{
			if (context == null)
			{
				return;
			}
			if (context != null && context is TutorialTooltipInstallationRewardsContext installationContext)
			{
				// Only installation contexts are handled, and others leave hasContent unchanged.
				// The OR keeps hasContent true once any context succeeds.
				hasContent |= SetContent(installationContext);
			}
		}

		private bool SetContent(TutorialTooltipInstallationRewardsContext context)
		{
			if (context == null || context.installation == null)
			{
				return false;
			}
			Installation.Data data = context.installation.data;
			// Zero or negative science and support add no entry.
			if (data.science > 0)
			{
				rewardPooler.Reuse().SetReward(data.science, ERewardType.Science, null);
			}
			if (data.support > 0)
			{
				rewardPooler.Reuse().SetReward(data.support, ERewardType.PR, null);
			}
			monthsText.text = $"x{data.lifetime}";
			upkeepText.tag = "Tooltip_Reward_Installation_Upkeep";
			// Reads context.agency, so installation contexts need an agency bound.
			upkeepText.variables.Set("installation", context.installation.LocalisationContext(context.agency.type), "upkeep", Data.instance.FormatCost(data.upkeep));
			return true;
		}
	}
}
