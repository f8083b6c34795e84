using static Valrovel.Data;
using Valrovel.Model.ConstructionTraits;

namespace Valrovel.View
{
    /// <summary>
    /// Launch-view variant of the effect row that accepts every construction trait effect and every
    /// upgrade effect.
    /// </summary>
    public class LaunchUpgradeConstructionEffectElement : UpgradeConstructionEffectElement
    {
        protected override bool IsValidConstructionTraitEffect(Client client, Mission mission, ConstructionTraitEffect effect)
        {
            // All Effects are valid for launch view
            return true;
        }

        protected override bool IsValidVehicleUpgradeEffect(Client client, Mission mission, VehicleUpgrade.Effect effect)
        {
            // All Effects are valid for launch view
            return true;
        }
    }
}
