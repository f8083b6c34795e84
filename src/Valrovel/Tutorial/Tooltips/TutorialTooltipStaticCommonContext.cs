/*
 * Common tooltip context that returns its header, subheader and description tags straight from
 * public fields. It supplies no format arguments, declares no required data types, and its data
 * binding does nothing.
 */
using System;
using System.Collections.Generic;

namespace Valrovel.Tutorial.Tooltips
{
    public class TutorialTooltipStaticCommonContext : TutorialTooltipCommonContext
    {
        public string headerTag;
        public string subheaderTag;
        public string descriptionTag;

        public override string GetHeaderTag(out bool localise, out object[] args)
        {
            args = null;
            // The header tag is always reported as needing localisation.
            localise = true;
            return headerTag;
        }

        public override string GetSubheaderTag()
        {
            return subheaderTag;
        }

        public override string GetDescriptionTag(out object[] args)
        {
            args = null;
            return descriptionTag;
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
