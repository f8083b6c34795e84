/*
 * Builds a resource warning from a bound MissionResourceModifier. TryBindData must set modifier
 * before GetWarningTag runs. The tag is made from the resource name, and the arguments come from
 * the modifier entries.
 */
using System;
using System.Collections.Generic;
using static Valrovel.Data;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipWarningResourceContext : TutorialTooltipWarningContext
	{
		[NonSerialized]
		public MissionResourceModifier modifier;

		public override string GetWarningTag(out object[] args)
		{
			List<object> argList = new List<object>();
			foreach (MissionResourceModifier.Modifier item in modifier.modifiers)
			{
				// Skips None and Output types. Each other entry adds a pair: the lower-cased type
				// name plus "_value", then its amount.
				if (item.type != MissionResourceModifier.Modifier.EType.None && item.type != MissionResourceModifier.Modifier.EType.Output)
				{
					argList.Add(item.type.ToString().ToLowerInvariant() + "_value");
					argList.Add(item.amount);
				}
			}
			args = argList.ToArray();
			// The tag is made from the resource name. For a resource named Fuel it is
			// "Tooltip_MissionGameplay_Resource_Fuel_Warning".
			return "Tooltip_MissionGameplay_Resource_" + modifier.resourceName + "_Warning";
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new Type[] { typeof(MissionResourceModifier) };
		}

		public override void TryBindData(DataBinding binding)
		{
			if (!(binding == null))
			{
				modifier = binding.TryGetValue<MissionResourceModifier>();
			}
		}
	}
}
