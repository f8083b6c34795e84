/*
 * Shows one applied diplomatic effect as localised text, with the value as a signed percentage.
 * The text colour and the optional icons follow the sign of that value.
 */
using UnityEngine;

namespace Valrovel.View
{
	public class DiplomacyEffect : MonoBehaviour
	{
		[SerializeField]
		private TextSetter text;

		[SerializeField]
		private LocalisationVariables localise;

		[SerializeField]
		private GameObject positiveIcon;

		[SerializeField]
		private GameObject negativeIcon;

		[SerializeField]
		private Color positiveColor;

		[SerializeField]
		private Color negativeColor;

		public void Setup(Data.Rules.DiplomaticEffects.AppliedEffect effect)
		{
			localise.Set("value", StringifyValue(effect.appliedPercentage));
			text.text = ScriptableObjectSingleton<Localisation>.instance.Localise(Data.instance.GetDiplomaticEffectLocalisation(effect.effect), localise.variables);
			// A value of exactly 0 counts as not positive, so it gets the negative colour and
			// icon.
			bool isPositive = effect.appliedPercentage > 0;
			text.color = isPositive ? positiveColor : negativeColor;

			if (positiveIcon)
			{
				positiveIcon.SetActive(isPositive);
			}

			if (negativeIcon)
			{
				negativeIcon.SetActive(!isPositive);
			}
		}

		/// <summary>
		/// The 0% format multiplies by 100 and rounds: 0.25 becomes "+25%" and -0.1 becomes "-10%".
		/// Only values above 0 get a plus sign.
		/// </summary>
		private string StringifyValue(float val) => (val > 0 ? "+" : "") + string.Format("{0:0%}", val);
	}
}
