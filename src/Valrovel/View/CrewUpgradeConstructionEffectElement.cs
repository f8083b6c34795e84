using UnityEngine;

namespace Valrovel.View
{
	public class CrewUpgradeConstructionEffectElement : UpgradeConstructionEffectElement
	{
		/// <summary>
		/// Only astronaut-related trait effects reach the base check; every other type is rejected
		/// before it.
		/// </summary>
		protected override bool IsValidConstructionTraitEffect(Client client, Mission mission, Model.ConstructionTraits.ConstructionTraitEffect effect)
		{
			switch (effect.Type)
			{
				case Model.ConstructionTraits.ConstructionTraitEffect.EType.Select_Astronaut:
				case Model.ConstructionTraits.ConstructionTraitEffect.EType.Astronaut_Training:
				case Model.ConstructionTraits.ConstructionTraitEffect.EType.Astronaut_Experience:
				case Model.ConstructionTraits.ConstructionTraitEffect.EType.Astronaut_Skill:
				case Model.ConstructionTraits.ConstructionTraitEffect.EType.Astronaut_Morale:
				case Model.ConstructionTraits.ConstructionTraitEffect.EType.Astronaut_Recovery:
					return base.IsValidConstructionTraitEffect(client, mission, effect);
				default: return false;
			}
		}

		/// <summary>
		/// Vehicle upgrade effects never count as crew effects, whatever their content.
		/// </summary>
		protected override bool IsValidVehicleUpgradeEffect(Client client, Mission mission, Data.VehicleUpgrade.Effect effect) => false;
	}
}
