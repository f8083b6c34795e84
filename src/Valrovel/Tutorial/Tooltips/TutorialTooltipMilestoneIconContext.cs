/*
 * Chooses a milestone award icon for a mission. The bound mission's agency and template id are
 * passed to the simulation to get the agency's milestone rank, and ViewData turns that rank into a
 * sprite. Without a mission, an agency or a simulation, the icon is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipMilestoneIconContext : TutorialTooltipIconContext
	{
		[NonSerialized] public Valrovel.Mission mission;
		
		public override Sprite GetSprite()
		{
			// The null-conditional covers both a missing mission and a mission without an agency.
			if (mission?.agency == null)
			{
				return null;
			}

			if (TryGetSimulation(out var sim))
			{
				return ViewData.GetMilestoneAwardSprite(sim.GetAgencyMilestoneRank(mission.agency, mission.template.id));
			}
			
			return null;
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new[] { typeof(Valrovel.Mission) };
		}

		public override void TryBindData(DataBinding binding)
		{
			if (binding == null)
			{
				return;
			}
			
			mission = binding.TryGetValue<Valrovel.Mission>();
		}
	}
}
