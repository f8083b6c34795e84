/*
 * Shows a mission's milestone icon, looked up in ViewData by the bound mission's template id. With
 * no mission bound the sprite is null. TryBindData ignores a null binding and otherwise replaces
 * the stored mission.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipMissionIconContext : TutorialTooltipIconContext
	{
		[NonSerialized] public Valrovel.Mission mission;
		
		public override Sprite GetSprite()
		{
			if (mission != null)
			{
				return ViewData.GetMilestoneSprite(mission.template.id);
			}
			
			return null;
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new[] { typeof(Valrovel.Mission) };
		}

		public override void TryBindData(DataBinding binding)
		{
			if (binding == null)
			{
				return;
			}
			
			mission = binding.TryGetValue<Valrovel.Mission>();
		}
	}
}
