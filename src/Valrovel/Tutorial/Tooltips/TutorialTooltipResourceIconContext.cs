/*
 * Supplies the sprite for the bound mission resource by looking it up by name, or null when no
 * resource is bound.
 */
using System;
using System.Collections.Generic;
using Valrovel.View;
using static Valrovel.Data;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipResourceIconContext : TutorialTooltipIconContext
	{
		[NonSerialized]
		public MissionResource missionResource;

		public override Sprite GetSprite()
		{
			if (missionResource == null)
			{
				return null;
			}
			// The lookup's boolean result is ignored, and whatever it writes to the out value is
			// returned.
			ViewData.TryGetResourceSprite(missionResource.Name, out var spr);
			return spr;
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new Type[1] { typeof(MissionResource) };
		}

		public override void TryBindData(DataBinding binding)
		{
			if (!(binding == null))
			{
				missionResource = binding.TryGetValue<MissionResource>();
			}
		}
	}
}
