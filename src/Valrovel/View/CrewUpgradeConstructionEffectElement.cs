/*
 * Limits an upgrade-effect display to crew-related construction trait effects. Each crew effect
 * type still has to pass the base class check, and vehicle upgrade effects are never shown here.
 */
using UnityEngine;

namespace Valrovel.View
{
	public class CrewUpgradeConstructionEffectElement : UpgradeConstructionEffectElement
	{
		protected override bool IsValidConstructionTraitEffect(Client client, Mission mission, Model.ConstructionTraits.ConstructionTraitEffect effect)
		{
			switch (effect.Type)
			{
				case Model.ConstructionTraits.ConstructionTraitEffect.EType.CrewTiersDifferent:
				case Model.ConstructionTraits.ConstructionTraitEffect.EType.CrewTiersSame:
				case Model.ConstructionTraits.ConstructionTraitEffect.EType.CrewXScience:
				case Model.ConstructionTraits.ConstructionTraitEffect.EType.CrewXSupport:
				case Model.ConstructionTraits.ConstructionTraitEffect.EType.CrewXLaunchReliability:
				case Model.ConstructionTraits.ConstructionTraitEffect.EType.CrewRecuperation:
				case Model.ConstructionTraits.ConstructionTraitEffect.EType.CrewXPayloadReliability:
					// Only the crew effect types reach the base check; every other construction
					// trait type is rejected outright.
					return base.IsValidConstructionTraitEffect(client, mission, effect);
				default: return false;
			}
		}

		/// <summary>
		/// Vehicle upgrade effects are always rejected, so this element lists only construction
		/// trait effects.
		/// </summary>
		protected override bool IsValidVehicleUpgradeEffect(Client client, Mission mission, Data.VehicleUpgrade.Effect effect) => false;
	}
}
