/*
 * One row of the trait summary: it picks the negative or positive sprite from isNegative and uses
 * the trait's title tag for the text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel
{
	namespace View
	{
		public class CustomiseAgencyTraitsEntry : MonoBehaviour
		{
			[SerializeField] private Image traitIcon = null;
			[SerializeField] private Sprite negativeSprite = null;
			[SerializeField] private Sprite positiveSprite = null;
			[SerializeField] private AutoLocalise traitText = null;

			public void Set(Data.AgencyTrait agencyTrait)
			{
				traitIcon.sprite = agencyTrait.isNegative ? negativeSprite : positiveSprite;
				traitText.tag = agencyTrait.LocalisationTitleTag;
			}
		}
	}
}
