/*
 * Fills the header, subheader and description for an installation tooltip. The header key is built
 * from the bound installation and the agency's type. The subheader and description are fixed keys
 * that do not depend on bound data.
 */
using System;
using System.Collections.Generic;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// A common portion of text for a common Installation.
    /// </summary>
    public class TutorialTooltipInstallationCommonContext : TutorialTooltipCommonContext
    {
        [NonSerialized] Agency agency;
        [NonSerialized] Installation installation;

        public override string GetHeaderTag(out bool localise, out object[] args)
        {
            args = null;
            localise = true;

            // Both bindings are needed to build the key, so a missing agency or installation
            // yields an empty header while the subheader and description still return their fixed
            // keys.
            if (installation == null || agency == null)
                return string.Empty;

            return "Installation_" + installation.LocalisationContext(agency.type);
        }

        public override string GetSubheaderTag()
        {
            return "Tooltip_Reward_ModularSpaceStation_SubHeader";
        }

        public override string GetDescriptionTag(out object[] args)
        {
            args = null;
            return "Tooltip_Reward_ModularSpaceStation_Content";
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[]
            {
                typeof(Agency),
                typeof(Installation)
            };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (binding == null)
                return;

            agency = binding.TryGetValue<Agency>();
            installation = binding.TryGetValue<Installation>();
        }
    }
}
