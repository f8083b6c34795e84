/*
 * Decides whether an objective list section appears on the mission gameplay screen, using the same
 * checks as the objective divider. IsValid needs a client viewer and a visible gameplay screen. It
 * then needs alwaysShow or a bound resource whose name matches a current target resource. The
 * section is hidden for bonus objectives on the final Mars mission.
 */
using System;
using System.Collections.Generic;
using static Valrovel.Data;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipMissionObjectiveListContext : TutorialTooltipContentContext
	{
		public bool                    bonusObjectives;
		public bool                    alwaysShow;
		[NonSerialized] public View.MissionGameplaySimulation gameplaySim;
		private                MissionResource                resource;
		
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
			// Guards against the controller not existing yet before its client viewer is read.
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
			// A gameplay screen that exists but has an inactive root counts as not shown.
			if (gameplay == null || !gameplay.root.activeSelf)
			{
				return false;
			}
			
			// Evaluated before alwaysShow, so bonus lists stay hidden on the final Mars mission
			// even when alwaysShow is set.
			if (gameplaySim.MissionTemplate.IsFinalMarsMission && bonusObjectives)
			{
				return false;
			}
			
			List<MissionResource> currentTargets = gameplay.ResourcesBar.TargetResources;

			// The lookup compares names only. For example, a bound resource whose name matches any
			// target's Name makes the list valid.
			return (resource != null && currentTargets.Find(r => r.Name == resource.name) != null) || alwaysShow;
		}
	}
}
