/*
 * Action context whose action and localisation are plain fields. It declares no required types and
 * ignores data binding, so the fields stay as set.
 */
using Valrovel.View;
using System;
using System.Collections.Generic;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipStaticActionContext : TutorialTooltipActionContext
    {
        public UIAction action;
        public string actionLocalisation;

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[0];
        }

        public override void TryBindData(DataBinding binding)
        {
        }
    }
}
