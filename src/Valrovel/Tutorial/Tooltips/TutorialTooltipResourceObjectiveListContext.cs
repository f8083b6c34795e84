/*
 * Binds a resource modifier and the resources bar for an objective list tooltip; the class
 * declares no content logic of its own.
 */
using System;
using System.Collections.Generic;
using Valrovel.View.Elements.MissionGameplay;
using static Valrovel.Data;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipResourceObjectiveListContext : TutorialTooltipContentContext
	{
		[NonSerialized]
		public MissionResourceModifier modifier;

		[NonSerialized]
		public MissionGameplayResourcesBar resources;

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new Type[2]
			{
				typeof(MissionResourceModifier),
				typeof(MissionGameplayResourcesBar)
			};
		}

		public override void TryBindData(DataBinding binding)
		{
			// Expects a non-null binding, unlike sibling contexts that skip a null one.
			modifier = binding.TryGetValue<MissionResourceModifier>();
			resources = binding.TryGetValue<MissionGameplayResourcesBar>();
		}
	}
}
