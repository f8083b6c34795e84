/*
 * Emphasis context that returns its localisation tag from a public field with null arguments. It
 * declares no required data types, and its data binding does nothing.
 */
using System;
using System.Collections.Generic;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipStaticEmphasisContext : TutorialTooltipEmphasisContext
    {
        public string localisationTag;

        public override string GetLocalisationTag(out object[] args)
        {
            args = null;
            return localisationTag;
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[0];
        }

        public override void TryBindData(DataBinding binding)
        {

        }
    }
}
