/*
 * Shows one vehicle upgrade effect. The effect's polarity picks one of the serialized colour sets
 * for five images and a sprite for the icon, and its localised name fills the description. The
 * first Refresh sets agency and value variables; the second passes any variables through.
 */
using Valrovel.Tutorial.Tooltips;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class VehicleUpgradeEffect : MonoBehaviour
	{
		[Header("State")]
		[SerializeField]
		private Animator animator;
		[SerializeField]
		private Image icon;
		[SerializeField]
		private AutoLocalise description;

		[Header("Color Components")]
		[SerializeField]
		private Image background;
		[SerializeField]
		private Image animationBg;
		[SerializeField]
		private Image animationFlash;
		[SerializeField]
		private Image left;
		[SerializeField]
		private Image activeGradient;

		[Header("Colours")]
		[SerializeField]
		private EffectColors positiveColors = default;
		[SerializeField]
		private EffectColors neutralColors = default;
		[SerializeField]
		private EffectColors negativeColors = default;

		[System.Serializable]
		public struct EffectColors
		{
			public Color backgroundColor;
			public Color animationColor;
			public Color animationFlashColor;
			public Color leftColor;
			public Color activeGradientColor;
		}

		public void SetAnimator(RuntimeAnimatorController controller)
		{
			this.animator.runtimeAnimatorController = controller;
		}

		/// <summary>
		/// Returns without touching the view when effect is null.
		/// </summary>
		public void Refresh(Agency.Type agency, Data.VehicleUpgrade.Effect effect)
		{
			if (effect == null)
				return;

			ApplyTraitColors(effect);

			// The icon is hidden when no sprite exists for the polarity.
			if (ViewData.TryGetPolaritySprite(effect.polarity, out var sprite))
			{
				icon.gameObject.SetActive(true);
				icon.sprite = sprite;
			}
			else
			{
				icon.gameObject.SetActive(false);
			}

			this.description.tag = effect.NameLocalised;
			this.description.variables.Set("agency", agency, "value", effect.value);
		}

		/// <summary>
		/// With a null effect only the description variables change; colours, icon and tag keep
		/// their previous values.
		/// </summary>
		public void Refresh(Data.VehicleUpgrade.Effect effect, params object[] variables)
		{
			if (effect != null)
			{
				ApplyTraitColors(effect);

				if (ViewData.TryGetPolaritySprite(effect.polarity, out var sprite))
				{
					icon.gameObject.SetActive(true);
					icon.sprite = sprite;
				}
				else
				{
					icon.gameObject.SetActive(false);
				}

				this.description.tag = effect.NameLocalised;
			}
			this.description.variables.Set(variables);
		}

		/// <summary>
		/// Any polarity other than the three listed leaves the current colours unchanged.
		/// </summary>
		private void ApplyTraitColors(Data.VehicleUpgrade.Effect effect)
		{
			switch (effect.polarity)
			{
				case Data.VehicleUpgrade.Effect.EPolarity.Neutral:
					ApplyTraitColors(neutralColors);
					break;

				case Data.VehicleUpgrade.Effect.EPolarity.Positive:
					ApplyTraitColors(positiveColors);
					break;

				case Data.VehicleUpgrade.Effect.EPolarity.Negative:
					ApplyTraitColors(negativeColors);
					break;
			}
		}

		private void ApplyTraitColors(EffectColors colors)
		{
			this.background.color = colors.backgroundColor;
			this.animationBg.color = colors.animationColor;
			this.animationFlash.color = colors.animationFlashColor;
			this.left.color = colors.leftColor;
			this.activeGradient.color = colors.activeGradientColor;
		}
	}
}
