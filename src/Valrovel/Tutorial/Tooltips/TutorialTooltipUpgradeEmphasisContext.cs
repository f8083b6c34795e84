/*
 * Supplies the emphasis text tag for a tooltip from the effect of a vehicle upgrade bound at
 * runtime.
 */
using System;
using System.Collections.Generic;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipUpgradeEmphasisContext : TutorialTooltipEmphasisContext
    {
        #region Fields

        [NonSerialized]
        public Data.VehicleUpgrade upgrade;

        #endregion

        #region Methods

        public override string GetLocalisationTag(out object[] args)
        {
            args = null;
            
            // Returns an empty string with null args when the upgrade or its effect is missing.
            // Otherwise the effect gives both the tag and the arguments.
            return (upgrade?.effect != null) ? upgrade.effect.LocalisationTag(out args) : string.Empty;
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
