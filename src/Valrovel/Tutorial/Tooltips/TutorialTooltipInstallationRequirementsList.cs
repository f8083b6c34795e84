using System;
using System.Collections.Generic;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// A common portion of text for when a Agency has the option of construct an Installation.
    /// </summary>
    public class TutorialTooltipInstallationRequirementsList : TutorialTooltipContentContext
    {
        [NonSerialized] public Agency agency;
        [NonSerialized] public Installation installation;

        /// <summary>
        /// Only stores the agency and installation. How they are rendered is handled elsewhere.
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
