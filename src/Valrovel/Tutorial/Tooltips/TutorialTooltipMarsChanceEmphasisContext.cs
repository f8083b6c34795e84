/*
 * Shows a warning line in the Mars chance tooltip when the bound readiness scores fall short. It
 * compares the overall readiness percentage with 60 and the preparation percentage with 50.
 * IsValid and GetLocalisationTag apply the same three cases, so the tooltip is valid exactly when
 * a non-empty key is returned.
 */
using System;
using System.Collections.Generic;
using static Valrovel.Data;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// An Emphasis context for the Mars Chance of Success tooltip to display health warning Localisations.
    /// </summary>
    public class TutorialTooltipMarsChanceEmphasisContext : TutorialTooltipEmphasisContext
    {
        [NonSerialized] private MarsReadiness marsReadiness;

        public override string GetLocalisationTag(out object[] args)
        {
            args = null;

            if (marsReadiness == null)
                return string.Empty;

            int recPerc = marsReadiness.GetPercentage();
            int prepPerc = marsReadiness.preparation.GetPercentage();

            // Example: overall 70 with preparation 40 falls in Var C and gives the MinPrep key;
            // overall 60 with preparation 50 matches no case, so the result is empty.
            if (recPerc < 60 && prepPerc < 50) // Var A
                return "Tooltip_MarsReadiness_MinRecAndPrep";
            else if (recPerc < 60 && prepPerc >= 50) // Var B
                return "Tooltip_MarsReadiness_MinRec";
            else if (recPerc >= 60 && prepPerc < 50) // Var C
                return "Tooltip_MarsReadiness_MinPrep";

            // Default
            return string.Empty;
        }

        public override bool IsValid()
        {
            if (marsReadiness == null)
                return false;

            int recPerc = marsReadiness.GetPercentage();
            int prepPerc = marsReadiness.preparation.GetPercentage();

            // These conditions mirror GetLocalisationTag. Changing a threshold in one method but
            // not the other would mark the tooltip valid with an empty tag, or hide a warning that
            // has text.
            if (recPerc < 60 && prepPerc < 50) // Var A
                return true;
            else if (recPerc < 60 && prepPerc >= 50) // Var B
                return true;
            else if (recPerc >= 60 && prepPerc < 50) // Var C
                return true;

            // Default
            return false;
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[]
            {
                typeof(MarsReadiness)
            };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (binding == null)
                return;

            marsReadiness = binding.TryGetValue<MarsReadiness>();
        }
    }
}
