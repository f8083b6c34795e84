/*
 * Produces the header and description keys for the Mars chance-of-success tooltip from a bound
 * EChanceOfSuccess value; the subheader is always empty.
 */
using System;
using System.Collections.Generic;

using Valrovel.View.RaceToMars;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// A context piece that handles the Mars Chance of Success tooltips.
    /// </summary>
    public class TutorialTooltipMarsChanceCommonContext : TutorialTooltipCommonContext
    {
        /// <summary>
        /// An enum field, so it is never null; before binding it holds the enum's default value.
        /// </summary>
        [NonSerialized] private MarsReadinessState.EChanceOfSuccess chanceOfSuccess;

        public override string GetHeaderTag(out bool localise, out object[] args)
        {
            args = null;
            localise = true;

            // The enum member's name is embedded in the key, so every member needs matching
            // Tooltip_MarsReadiness_<name>_Header and _Content entries. Renaming a member changes
            // which keys are looked up.
            return $"Tooltip_MarsReadiness_{chanceOfSuccess}_Header";
        }

        public override string GetSubheaderTag()
        {
            return string.Empty;
        }


        public override string GetDescriptionTag(out object[] args)
        {
            args = null;

            return $"Tooltip_MarsReadiness_{chanceOfSuccess}_Content";
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[]
            {
                typeof(MarsReadinessState.EChanceOfSuccess)
            };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (binding == null)
                return;

            chanceOfSuccess = binding.TryGetValue<MarsReadinessState.EChanceOfSuccess>();
        }
    }
}
