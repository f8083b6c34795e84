/*
 * Picks the Mars readiness icon for an optional bound category. GetSprite switches on the
 * category's runtime type. No types are required, so the tooltip can be shown without a category.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Valrovel.Data;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// Stores a context for the Mars Readiness scores icons.
    /// </summary>
    public class TutorialTooltipMarsIconContext : TutorialTooltipIconContext
    {
        [NonSerialized] public MarsReadiness.Catergory category;

        public override Sprite GetSprite()
        {
            // Type patterns never match null, so an unbound or null category, like any other
            // subtype, falls through to the overall sprite.
            switch (category)
            {
                case MarsReadiness.Experience ex: return ViewData.GetMarsReadinessExperienceSprite;
                case MarsReadiness.Expertise ex: return ViewData.GetMarsReadinessExpertiseSprite;
                case MarsReadiness.Preparation prep: return ViewData.GetMarsReadinessPreparationSprite;
                default: return ViewData.GetMarsReadinessOverallSprite;
            }
        }

        public override IEnumerable<Type> GetOptionalTypes()
        {
            return new Type[]
            {
                typeof(MarsReadiness.Catergory)
            };
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (binding == null)
                return;
            category = binding.TryGetValue<MarsReadiness.Catergory>();
        }
    }
}
