using System;
using System.Collections.Generic;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// A common portion of text for when a Agency has to pay some upkeep.
    /// </summary>
    public class TutorialTooltipFundsUpkeepContext : TutorialTooltipContentContext
    {
        [NonSerialized] public Agency agency;

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { typeof(Agency) };
        }

        /// <summary>
        /// Unlike most contexts here, this does not check for a null binding before reading from
        /// it.
        /// </summary>
        public override void TryBindData(DataBinding binding)
        {
            agency = binding.TryGetValue<Agency>();
        }
    }
}
