using System;
using System.Collections.Generic;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// A value showing the chance of a launch event as a percentage.
    /// </summary>
    public class TutorialTooltipLaunchEventChanceContext : TutorialTooltipValueContext
    {
        [NonSerialized] public int chance;

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { typeof(int) };
        }

        /// <summary>
        /// Unlike most contexts here, this does not check for a null binding before reading from
        /// it.
        /// </summary>
        public override void TryBindData(DataBinding binding)
        {
            chance = binding.TryGetValue<int>();
        }

        public override string GetValue()
        {
            // Chance is a whole percent. Dividing by 100 feeds the "%" format, which multiplies
            // back by 100, so 25 gives 0.25 and displays as "25 %".
            return string.Format("{0:0 %}", chance / 100f);
        }
    }
}
