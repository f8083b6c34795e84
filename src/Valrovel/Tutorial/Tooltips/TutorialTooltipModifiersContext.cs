/*
 * Holds a bound list of value modifiers for a tooltip content section. Inspector flags control
 * percentage display, inverted icon polarity, and whether the modifier or the modified value is
 * shown. The section is valid only when the list is bound and non-empty.
 */
using System;
using System.Collections.Generic;
using Valrovel.Model.Modifiers;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipModifiersContext : TutorialTooltipContentContext
	{
		[Tooltip("If true, force show as a percentage. Should be used for Mars Readiness and Reliability")]
		public bool forcePercentage;
		[Tooltip("If true this will invert the polarity of the modifier icons")]
		public bool invertPolarity;
		[Tooltip("If true, show the modifier instead of the modified value")]
		public bool showModifier = true;

		/// <summary>
		/// Not serialised; it is filled only by TryBindData from a binding of type
		/// List&lt;ValueModifier&gt;.
		/// </summary>
		[NonSerialized] public List<ValueModifier> modifiers;
		
		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new[] { typeof(List<ValueModifier>) };
		}

		public override void TryBindData(DataBinding binding)
		{
			if (binding == null)
			{
				return;
			}
			
			modifiers = binding.TryGetValue<List<ValueModifier>>();
		}

		public override bool IsValid()
		{
			// An empty list counts as invalid, so a tooltip with no modifiers hides this section.
			return modifiers != null && modifiers.Count > 0;
		}
	}
}
