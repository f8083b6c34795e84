/*
 * Shows the agency's sprite on every listed image, or hides all of them when the agency has no
 * sprite; a null agency leaves the images untouched, and because Reset does nothing, they keep the
 * last state set.
 */
using System.Collections.Generic;
using Valrovel.View;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.Cinematics
{	
	public class CinematicSetSpriteEffect : CinematicEffect
	{
		public override ETag Tag { get { return ETag.SetSprite; } }

		protected override IEnumerable<object> GetValidEventReferences()
		{
			yield return CinematicValidator.ETag.Agency;
		}

		public override bool IsLoading { get; protected set; }

		[SerializeField]
		private Image[] images;

		public override void Reset()
		{
		}

		public override void Execute(CinematicData data, CinematicBinding cinematicBinding, bool forceDeployPayloads = false)
		{
			if (data.agency == null)
			{
				return;
			}
			// The sprite is read once and used for all images.
			data.agency.TryGetSprite(out Sprite sprite, true, false);
			for (int i = 0; i < images.Length; i++)
			{
				if (sprite)
				{
					images[i].enabled = true;
					images[i].sprite = sprite;
				}
				else
				{
					images[i].enabled = false;
				}
			}
		}
	}
}
