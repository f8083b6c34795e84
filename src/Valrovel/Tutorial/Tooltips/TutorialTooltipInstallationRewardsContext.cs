using System;
using System.Collections.Generic;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// A common portion of text for when a Agency has gained a reward from a challenge.
    /// </summary>
    public class TutorialTooltipInstallationRewardsContext : TutorialTooltipRewardsContext
    {
        [NonSerialized] public Agency agency;
        [NonSerialized] public Installation installation;

        /// <summary>
        /// Binds the agency and installation for the rewards text. Either can be null if the
        /// binding lacks that type.
        /// </summary>
        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { typeof(Agency), typeof(Installation) };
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
