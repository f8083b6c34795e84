/*
 * Fills one description line for a construction trait effect: the effect's localisation tag with
 * the agency name, effect value, joint agency type (None when absent) and crew name (empty when
 * none).
 */
using Valrovel.Model.ConstructionTraits;
using UnityEngine;

namespace Valrovel.View
{
	public class MissionTrainingScreenConstructionTraitEffect : MonoBehaviour
	{
		[SerializeField]
		private AutoLocalise descriptionText;
		
		public void SetEffect(Mission mission, ConstructionTrait trait, ConstructionTraitEffect constructionTraitEffect)
		{
			descriptionText.tag = constructionTraitEffect.LocalisationTag;
			descriptionText.variables.Set
			(
				"agency", mission.agency.NameLocalised,
				"value", constructionTraitEffect.GetValueString(),
				"otherAgency", trait.JointAgency?.type ?? Agency.Type.None,
				"crew", trait.CrewMember != null ? trait.CrewMember.Name : string.Empty
			);
		}
	}
}
