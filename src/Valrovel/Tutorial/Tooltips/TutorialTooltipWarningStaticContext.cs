/*
 * A warning context that returns a fixed localisation tag with null arguments and needs no bound
 * data.
 */
using System;
using System.Collections.Generic;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipWarningStaticContext : TutorialTooltipWarningContext
	{
		public string localisationTag;

		public override string GetWarningTag(out object[] args)
		{
			args = null;
			return localisationTag;
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new Type[0];
		}

		/// <summary>
		/// Intentionally empty: this context has no data to bind.
		/// </summary>
		public override void TryBindData(DataBinding binding)
		{
		}
	}
}
