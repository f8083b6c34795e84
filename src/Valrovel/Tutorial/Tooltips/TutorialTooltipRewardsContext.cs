/*
 * Abstract base for reward contexts, the type that TutorialTooltipRewards.SetContent accepts.
 */
namespace Valrovel.Tutorial.Tooltips
{
	public abstract class TutorialTooltipRewardsContext : BaseTutorialTooltipContext
	{
	}
}
