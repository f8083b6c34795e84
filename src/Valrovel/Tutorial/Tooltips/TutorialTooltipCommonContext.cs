/*
 * Contract for tooltip text: header, subheader and description tags, where the header may be raw
 * text.
 */
namespace Valrovel.Tutorial.Tooltips
{
	public abstract class TutorialTooltipCommonContext : BaseTutorialTooltipContext
	{
		public abstract string GetHeaderTag(out bool localise, out object[] args);
		public abstract string GetSubheaderTag();
		public abstract string GetDescriptionTag(out object[] args);
	}
}
