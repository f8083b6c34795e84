/*
 * Binds an agency and a mission template for a rank breakdown tooltip section and declares both as
 * required types. No validation or derived values are added here. The fields hold whatever the
 * latest binding supplied.
 */
using System;
using System.Collections.Generic;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipRankBreakdownContext : TutorialTooltipContentContext
	{
		[NonSerialized] public Agency                    agency;
		[NonSerialized] public Data.MissionTemplate      missionTemplate;
		
		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new[] { typeof(Agency), typeof(Data.MissionTemplate) };
		}

		/// <summary>
		/// A null binding returns early, keeping previously bound values.
		/// </summary>
		public override void TryBindData(DataBinding binding)
		{
			if (binding == null)
			{
				return;
			}
			
			agency          = binding.TryGetValue<Agency>();
			missionTemplate = binding.TryGetValue<Data.MissionTemplate>();
		}
	}
}
