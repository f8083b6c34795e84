/*
 * Builds the localised effect line for a request mission: it passes the mission's positive and
 * negative values as named arguments and picks the key from the request type. Without a bound
 * request mission it returns an empty string with null args.
 */
using System;
using System.Collections.Generic;
using Valrovel.Common.Utilities;
using static Valrovel.Data;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipRequestEffectContext : TutorialTooltipEmphasisContext
	{
		[NonSerialized]
		public Mission mission;

		public override string GetLocalisationTag(out object[] args)
		{
			args = null;
			if (mission == null || !mission.IsRequestMission)
			{
				return string.Empty;
			}
			float positiveValue = mission.requestMissionType.GetValue(true, out var positiveValueType);
			// Percentage values are scaled to whole percents, then made positive before rounding;
			// e.g. 0.15 becomes 15 and -0.25 becomes 25.
			if (positiveValueType == MissionTemplate.RequestMissionType.EValueType.Percentage)
			{
				positiveValue *= 100f;
			}
			float negativeValue = mission.requestMissionType.GetValue(false, out var negativeValueType);
			if (negativeValueType == MissionTemplate.RequestMissionType.EValueType.Percentage)
			{
				negativeValue *= 100f;
			}
			// Arguments alternate between a name and its value.
			args = new object[4]
			{
				"positiveValue",
				MathUtility.RoundToInt(Mathf.Abs(positiveValue)),
				"negativeValue",
				MathUtility.RoundToInt(Mathf.Abs(negativeValue))
			};
			return $"Request_Type_{mission.requestMissionType.type}_Desc";
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new Type[1] { typeof(Mission) };
		}

		public override void TryBindData(DataBinding binding)
		{
			if (!(binding == null))
			{
				mission = binding.TryGetValue<Mission>();
			}
		}
	}
}
