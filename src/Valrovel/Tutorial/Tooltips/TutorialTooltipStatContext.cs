/*
 * Abstract, memberless base for stat contexts such as TutorialTooltipResearchStatContext.
 */
namespace Valrovel.Tutorial.Tooltips
{
	public abstract class TutorialTooltipStatContext : BaseTutorialTooltipContext
	{
	}
}
