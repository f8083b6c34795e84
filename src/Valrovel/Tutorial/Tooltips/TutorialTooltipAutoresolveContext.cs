/*
 * Content context that exposes the bound AutoresolveMission. TryBindData leaves the value null
 * when the binding has none.
 */
using System;
using System.Collections.Generic;
using Valrovel.Autoresolve;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipAutoresolveContext : TutorialTooltipContentContext
	{
		[NonSerialized]
		public AutoresolveMission autoresolve;
		
		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new[]
			{
				typeof(AutoresolveMission)
			};
		}
		
		public override void TryBindData(DataBinding binding)
		{
			if (binding == null)
			{
				return;
			}
			
			autoresolve = binding.TryGetValue<AutoresolveMission>();
		}
	}
}
