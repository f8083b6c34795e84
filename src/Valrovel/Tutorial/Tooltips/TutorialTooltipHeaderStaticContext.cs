/*
 * Returns a header colour fixed in the inspector through the colour field; it needs no bound data,
 * so GetRequiredTypes is empty and binding is ignored.
 */
using System;
using System.Collections.Generic;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// A static header tooltip context.
    /// </summary>
    public class TutorialTooltipHeaderStaticContext : TutorialTooltipHeaderContext
    {
        public EColour colour;

        public override EColour GetColour()
        {
            return colour;
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { };
        }

        public override void TryBindData(DataBinding binding)
        {
            return;
        }
    }
}
