/*
 * Gives a launch rating tooltip header a custom two-colour gradient. Binding reads the rating and
 * immediately caches the top and bottom colours from ViewData, so the colour getters reflect a
 * rating only after TryBindData has run.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// A header tooltip context for a Launch Rating.
    /// </summary>
    public class TutorialTooltipLaunchRatingHeaderContext : TutorialTooltipHeaderContext, IHeaderColour 
    {
        [NonSerialized] public Mission.LaunchResult.LaunchEvent.Rating rating;

        private Color topColor;
        private Color bottomColor;

        public Color GetTopColour()
        {
            return topColor;
        }

        public Color GetBottomColour()
        {
            return bottomColor;
        }

        public override EColour GetColour()
        {
            // Always Custom; the actual colours come from the IHeaderColour getters above.
            return EColour.Custom;
        }

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { typeof(Mission.LaunchResult.LaunchEvent.Rating) };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (binding == null)
                return;

            rating = binding.TryGetValue<Mission.LaunchResult.LaunchEvent.Rating>();

            var colors = ViewData.GetLaunchRatingGradientColors(rating);
            // When ViewData returns no tuple, the colours from the previous binding, or the
            // default zeroed colours, remain.
            if (colors != null)
            {
                topColor = colors.Item1;
                bottomColor = colors.Item2;
            }
        }
    }
}
