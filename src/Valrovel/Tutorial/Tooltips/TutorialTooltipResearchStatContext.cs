/*
 * Holds the agency and research from the data binding for a stat tooltip. A null binding leaves
 * both fields as they were, and the class declares no other members.
 */
using System;
using System.Collections.Generic;
using Valrovel.View;
using static Valrovel.Data;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipResearchStatContext : TutorialTooltipStatContext
	{
		[NonSerialized]
		public Agency agency;

		[NonSerialized]
		public Research research;

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new Type[2]
			{
				typeof(Agency),
				typeof(Research)
			};
		}

		public override void TryBindData(DataBinding binding)
		{
			if (!(binding == null))
			{
				agency = binding.TryGetValue<Agency>();
				research = binding.TryGetValue<Research>();
			}
		}
	}
}
