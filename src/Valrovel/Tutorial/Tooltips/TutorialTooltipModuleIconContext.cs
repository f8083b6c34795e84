/*
 * Returns the icon for a bound module's type from ViewData, or null when no module is bound.
 * TryBindData ignores a null binding and otherwise stores the module.
 */
using System;
using System.Collections.Generic;
using static Valrovel.Data.Payload;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipModuleIconContext : TutorialTooltipIconContext
	{
		[NonSerialized] public Module module;
		
		public override Sprite GetSprite()
		{
			if (module == null)
			{
				return null;
			}

			// The sprite from the out parameter is returned as is, whether or not the lookup
			// succeeded.
			ViewData.TryGetModuleTypeSprite(module.type, out var sprite);
			
			return sprite;
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new[] { typeof(Module) };
		}

		public override void TryBindData(DataBinding binding)
		{
			if (binding == null)
			{
				return;
			}
			
			module = binding.TryGetValue<Module>();
		}
	}
}
