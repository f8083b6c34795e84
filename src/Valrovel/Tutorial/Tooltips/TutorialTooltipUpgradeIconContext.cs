/*
 * Picks the icon sprite for a tooltip about a vehicle upgrade bound at runtime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipUpgradeIconContext : TutorialTooltipIconContext
    {
        #region Fields

        [NonSerialized]
        public Data.VehicleUpgrade upgrade;

        #endregion
        
        #region Methods

        /// <summary>
        /// Returns null when no upgrade is bound or the upgrade has no effect.
        /// </summary>
        public override Sprite GetSprite()
        {
            if (upgrade?.effect == null)
            {
                return null;
            }
            
            // When the effect names another agency (anything but None), the sprite is looked up by
            // the upgrade id and that agency; otherwise it is looked up from the upgrade itself.
            return upgrade.effect.otherAgency != Agency.Type.None ? 
                ViewData.GetVehicleUpgradeSprite(upgrade.id, upgrade.effect.otherAgency) : 
                ViewData.GetVehicleUpgradeSprite(upgrade);
        }
        
        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new[]
            {
                typeof(Data.VehicleUpgrade)
            };
        }

        /// <summary>
        /// A null binding keeps the previously bound upgrade.
        /// </summary>
        public override void TryBindData(DataBinding binding)
        {
            if (binding == null)
            {
                return;
            }
            
            upgrade = binding.TryGetValue<Data.VehicleUpgrade>();
        }
        
        #endregion
    }
}
