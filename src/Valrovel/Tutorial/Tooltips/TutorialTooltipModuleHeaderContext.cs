/*
 * Colours a module tooltip header from its module type's background sprite. TryBindData stores the
 * module, looks up that sprite in ViewData and caches its texture size. GetColour reports Custom,
 * and the IHeaderColour methods supply the colours by sampling the texture's horizontal centre at
 * the top and bottom rows. Without a sprite both colours are white.
 */
using System;
using System.Collections.Generic;
using static Valrovel.Data.Payload;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipModuleHeaderContext : TutorialTooltipHeaderContext, IHeaderColour
	{
		[NonSerialized] public Module module;
		private                Sprite moduleSprite;
		/// <summary>
		/// Cached at bind time so the colour getters need not re-read the texture size.
		/// </summary>
		private                int    width;
		private                int    height;

		public Color GetTopColour()
		{
			if (moduleSprite != null)
			{
				// width / 2 picks the centre column, for example 128 for a 256-pixel-wide texture.
				return moduleSprite.texture.GetPixel(width / 2, height);
			}

			return Color.white;
		}

		public Color GetBottomColour()
		{
			if (moduleSprite != null)
			{
				return moduleSprite.texture.GetPixel(width / 2, 0);
			}

			return Color.white;
		}

		public override EColour GetColour()
		{
			return EColour.Custom;
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new [] { typeof(Module) };
		}

		public override void TryBindData(DataBinding binding)
		{
			if (binding == null)
			{
				return;
			}
			
			module = binding.TryGetValue<Module>();
            
			// If the lookup yields no sprite, the colour getters fall back to white, and width and
			// height keep their earlier values.
			ViewData.TryGetModuleTypeBackgroundSprite(module.type, out moduleSprite);

			if (moduleSprite != null)
			{
				width  = moduleSprite.texture.width;
				height = moduleSprite.texture.height;
			}
		}
	}
}
