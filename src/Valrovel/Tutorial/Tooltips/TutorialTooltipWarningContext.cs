/*
 * Base for tooltip contexts that supply a warning localisation tag and its format arguments.
 */
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	public abstract class TutorialTooltipWarningContext : BaseTutorialTooltipContext
	{
		public abstract string GetWarningTag(out object[] args);
	}
}
