/*
 * Provides the mission modifier sprite that matches a bound request mission's type, or null when
 * no request mission is bound. Binding reads the Mission from the data binding and ignores a null
 * binding.
 */
using System;
using System.Collections.Generic;
using Valrovel.View;
using static Valrovel.Data;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipRequestIconContext : TutorialTooltipIconContext
	{
		[NonSerialized]
		public Mission mission;

		public override Sprite GetSprite()
		{
			if (mission == null || !mission.IsRequestMission)
			{
				return null;
			}
			return ViewData.GetMissionModifierSprite(mission.requestMissionType.type);
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new Type[1] { typeof(Mission) };
		}

		public override void TryBindData(DataBinding binding)
		{
			if (!(binding == null))
			{
				mission = binding.TryGetValue<Mission>();
			}
		}
	}
}
