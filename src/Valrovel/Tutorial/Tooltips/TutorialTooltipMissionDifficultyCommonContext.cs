/*
 * Builds difficulty-specific localisation keys for a mission tooltip. TryBindData stores the
 * mission and asks the simulation for its difficulty, falling back to 1 when no simulation is
 * available. The header and description then insert that number into a key pattern, and both
 * return empty strings while no mission is bound.
 */
using System;
using System.Collections.Generic;
using Valrovel.View;
using UnityEngine.UI;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipMissionDifficultyCommonContext : TutorialTooltipCommonContext
	{
		[NonSerialized] private Mission mission;
		               /// <summary>
		               /// Cached at bind time, so it reflects the difficulty when TryBindData last
		               /// ran, not any later change.
		               /// </summary>
		               private int     difficulty;
		
		public override string GetHeaderTag(out bool localise, out object[] args)
		{
			args     = null;
			localise = true;

			if (mission != null)
			{
				// For example, a difficulty of 3 produces
				// "Tooltip_MissionDifficultyRating_3_Header".
				return string.Format("Tooltip_MissionDifficultyRating_{0}_Header", difficulty);
			}
			
			return string.Empty;
		}

		public override string GetSubheaderTag()
		{
			return string.Empty;
		}

		public override string GetDescriptionTag(out object[] args)
		{
			args = null;
			
			if (mission != null)
			{
				return string.Format("Tooltip_MissionDifficultyRating_{0}_Content", difficulty);
			}
			
			return string.Empty;
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new[] { typeof(Mission) };
		}

		public override void TryBindData(DataBinding binding)
		{
			if (binding == null)
			{
				return;
			}
			
			mission = binding.TryGetValue<Mission>();

			difficulty = TryGetSimulation(out var sim) ? sim.GetMissionDifficulty(mission) : 1;
		}
	}
}
