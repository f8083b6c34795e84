/*
 * Base type the action prompt accepts and dispatches on by concrete subclass.
 */
namespace Valrovel.Tutorial.Tooltips
{
	public abstract class TutorialTooltipActionContext : BaseTutorialTooltipContext
	{
	}
}
