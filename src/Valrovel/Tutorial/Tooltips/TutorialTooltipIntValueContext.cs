/*
 * Formats an integer taken from the binding as tooltip value text, optionally followed by a
 * percent sign.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// Stores an Int value.
    /// </summary>
    public class TutorialTooltipIntValueContext : TutorialTooltipValueContext
    {
        [Tooltip("If true, this will display the int value as a percentage... {value}%")]
        public bool showAsPercentage;

        private int value;

        public override IEnumerable<Type> GetRequiredTypes()
        {
            return new Type[] { typeof(int) };
        }

        public override void TryBindData(DataBinding binding)
        {
            if (binding == null)
                return;

            value = binding.TryGetValue<int>();
        }

        /// <summary>
        /// Gets the Int value as in it's String representation.
        /// </summary>
        public override string GetValue()
        {
            // N0 gives no decimals and the culture's group separators, e.g. 12345 becomes "12,345"
            // in an English culture. With showAsPercentage the value is not scaled, so 75 becomes
            // "75%".
            if (!showAsPercentage)
                return value.ToString("N0");
            else
                return string.Format("{0:N0}%", value);
        }
    }
}
