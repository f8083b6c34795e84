/*
 * Holds the agency bound from a DataBinding for a funds and income content section.
 */
using System;
using System.Collections.Generic;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipFundsIncomeContext : TutorialTooltipContentContext
    {
        /// <summary>
        /// NonSerialized: set at runtime by binding and not saved in the asset.
        /// </summary>
        [NonSerialized]
        public Agency agency;

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { typeof(Agency) };
        }

        public override void TryBindData(DataBinding binding)
        {
            this.agency = binding.TryGetValue<Agency>();
        }
    }
}
