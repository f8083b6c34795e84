/*
 * Supplies header, subheader and description localisation tags for a tooltip about a vehicle
 * upgrade, which is bound at runtime from a data binding.
 */
using System;
using System.Collections.Generic;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipUpgradeCommonContext : TutorialTooltipCommonContext
    {
        #region Fields

        [NonSerialized]
        private Data.VehicleUpgrade upgrade;

        #endregion

        #region Methods

        /// <summary>
        /// localise is always true. When no upgrade is bound, this returns an empty string with
        /// null args.
        /// </summary>
        public override string GetHeaderTag(out bool localise, out object[] args)
        {
            args = null;
            localise = true;
            
            if (upgrade == null)
            {
                return string.Empty;
            }
            
            // The upgrade gives both the tag and its format arguments.
            return upgrade.GetLocalisationTag(out args);
        }

        public override string GetSubheaderTag()
        {
            // A fixed subheader tag, whether or not an upgrade is bound.
            return "Tooltip_Reward_Upgrade_Subheader";
        }

        /// <summary>
        /// The description never has format arguments, so args is always null.
        /// </summary>
        public override string GetDescriptionTag(out object[] args)
        {
            args = null;
            
            if (upgrade == null)
            {
                return string.Empty;
            }
            
            return upgrade.GetDescriptionTag();
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new[]
            {
                typeof(Data.VehicleUpgrade)
            };
        }

        /// <summary>
        /// A null binding keeps whatever upgrade was bound before.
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
