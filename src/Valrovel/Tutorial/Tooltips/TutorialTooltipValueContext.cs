/*
 * Base for tooltip contexts that give TutorialTooltipValue one string to display.
 */
namespace Valrovel.Tutorial.Tooltips
{
    public abstract class TutorialTooltipValueContext : BaseTutorialTooltipContext
    {
        public abstract string GetValue();
    }
}
