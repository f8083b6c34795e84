namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// The base context for a tooltip header.
    /// </summary>
    public abstract class TutorialTooltipHeaderContext : BaseTutorialTooltipContext
    {
        /// <summary>
        /// Custom tells the renderer to take its colours from elsewhere, as
        /// TutorialTooltipLaunchRatingHeaderContext does through IHeaderColour.
        /// </summary>
        public enum EColour
        {
            Default,
            Alternate,
            Custom,
        }

        public abstract EColour GetColour();
    }
}
