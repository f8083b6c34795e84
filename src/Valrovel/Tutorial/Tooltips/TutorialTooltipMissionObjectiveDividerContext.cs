/*
 * Decides whether an objective divider appears on the mission gameplay screen. TryBindData stores
 * the gameplay simulation and an optional mission resource. IsValid requires a client viewer and
 * an active gameplay screen. It then needs either alwaysShow or a bound resource that matches one
 * of the current target resources by name. Bonus-objective dividers are hidden on the final Mars
 * mission.
 */
using System;
using System.Collections.Generic;
using static Valrovel.Data;
using UnityEngine.UI;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipMissionObjectiveDividerContext : TutorialTooltipContentDividerContext
	{
		public bool                    bonusObjectives;
		public bool                    alwaysShow;
		private MissionResource        resource;
		private View.MissionGameplaySimulation gameplaySim;
		
		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new []{ typeof(View.MissionGameplaySimulation) };
		}
		
		public override IEnumerable<Type> GetOptionalTypes()
		{
			return new[] { typeof(Data.MissionResource) };
		}

		public override void TryBindData(DataBinding binding)
		{
			resource    = binding.TryGetValue<MissionResource>();
			gameplaySim = binding.TryGetValue<View.MissionGameplaySimulation>();
		}
		
		public override bool IsValid()
		{
			// The controller may not exist yet, so its client viewer is read only when the
			// instance is present.
			View.ClientViewer clientViewer = null;
			if (View.Controller.Instance != null)
			{
				clientViewer = View.Controller.Instance.clientViewer;
			}
			
			if (clientViewer == null)
			{
				return false;
			}

			var gameplay = View.ClientViewer.GetViewElement<View.MissionGameplayScreen>();
			// An inactive root means the screen exists but is hidden, so the divider is not shown.
			if (gameplay == null || !gameplay.root.activeSelf)
			{
				return false;
			}

			// This check runs before alwaysShow is considered, so a bonus divider stays hidden on
			// the final Mars mission even with alwaysShow set.
			if (gameplaySim.MissionTemplate.IsFinalMarsMission && bonusObjectives)
			{
				return false;
			}
			
			List<MissionResource> currentTargets = gameplay.ResourcesBar.TargetResources;

			// Matching compares each target's Name with the bound resource's name. alwaysShow
			// makes the result true even when no resource is bound.
			return (resource != null && currentTargets.Find(r => r.Name == resource.name) != null) || alwaysShow;
		}
	}
}
