/*
 * Lists an agency's incomplete missions in pooled sections for planning and in-progress missions,
 * plus a section for started installations. It tracks the selected mission and lets the player
 * scrap it after a confirmation popup. AstroInitialise must run before Setup because it creates
 * the poolers. Setup frees and refills every section and picks a default selection. When a toggle
 * turns on, it calls back into SetSelectedMission, which updates SelectedMission and the scrap
 * button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using System;

namespace Valrovel.View
{
	public class PlannedMissionsScreen : AstroViewElement
	{
		#region Public Interface

		public Mission SelectedMission { get; private set; }

		#endregion // Public Interface

		#region Private

		/// <summary>
		/// Only missions that are not complete are listed.
		/// </summary>
		private IEnumerable<Mission> GetMissions() => agency.missions.Where(x => !x.IsComplete);

		#endregion // Private

		#region Serialized Data

		[Header("Poolers")]
		[SerializeField] private PlannedMissionsScreenToggle missionsButtonTemplate;
		[SerializeField] private RectTransform missionsInProgressParent;
		[SerializeField] private RectTransform missionPlansParent;
		[SerializeField] private RectTransform installationsParent;
		
		[Header("Headers")]
		[SerializeField] private AutoLocalise missionsInProgressText;
		[SerializeField] private AutoLocalise missionsInPlanningText;
		[SerializeField] private AutoLocalise installationsText;
		[SerializeField] private AutoLocalise availableMissionsText;

		[Header("Buttons")]
		[SerializeField] private Button missionSlotsButton;
		[SerializeField] private Button scrapMissionButton;

		private const string AvailableMissionsTag = "MissionControl_AvailableMissionSlots";

		private SimplePooler<PlannedMissionsScreenToggle> missionsInProgress;
		private SimplePooler<PlannedMissionsScreenToggle> missionPlans;
		private SimplePooler<PlannedMissionsScreenToggle> installations;

		#endregion // Serialized Data

		#region View Interface

		public override void AstroInitialise(Controller astroController)
		{
			#region Base

			base.AstroInitialise(astroController);

			#endregion // Base

			#region Poolers

			// All three poolers clone the same template, and each new toggle gets Initialise so
			// its value-changed listener is added.
			missionsInProgress = new(missionsButtonTemplate, missionsInProgressParent, 0, (i) =>
			{
				i.Initialise();
			});
			missionPlans = new(missionsButtonTemplate, missionPlansParent, 0, (i) =>
			{
				i.Initialise();
			});
			installations = new(missionsButtonTemplate, installationsParent, 0, (i) =>
			{
				i.Initialise();
			});

			#endregion // Poolers

			#region Template

			// The template itself is hidden after the poolers are built from it.
			missionsButtonTemplate.gameObject.SetActive(false);

			#endregion // Template

			#region Actions

			SetAction<int>(UIAction.Navigate_Tab_Prev, () =>
			{
				MissionControl.MissionPlan.PrevTab();
			});
			SetAction<int>(UIAction.Navigate_Tab_Next, () =>
			{
				MissionControl.MissionPlan.NextTab();
			});
			// The additional-action input routes to the scrap button through InvokeIfEnabled.
			SetAction<int>(UIAction.Navigate_Additional_Action_4, () =>
			{
				scrapMissionButton.InvokeIfEnabled();
			});

			#endregion // Actions
		}

		#endregion // View Interface

		#region Public Functions

		public void Setup(Mission mission = null, MissionPlanScreen.EState missionPlanState = MissionPlanScreen.EState.Overview)
		{
			// Set even when null, so a call with no argument clears the previous selection until a
			// default is chosen below.
			SelectedMission = mission;

			// Maps mission guid to its toggle so the selected mission's entry can be found; Add
			// throws if a guid appears twice.
			Dictionary<string, PlannedMissionsScreenToggle> missions = new();
			Dictionary<string, PlannedMissionsScreenToggle> installationsDict = new();
			
			// Freeing everything first keeps entries from an earlier Setup from lingering.
			missionsInProgress.FreeAll();
			missionPlans.FreeAll();
			installations.FreeAll();

			// Fill Missions
			foreach (var m in GetMissions())
			{
				// Missions in the Planning state go to the plans section, and every other state
				// goes to in-progress.
				var toggle = m.missionState == Mission.EState.Planning ? missionPlans.Get() : missionsInProgress.Get();
				toggle.SetMission(this, new(m), missionPlanState);
				missions.Add(m.guid, toggle);
			}
			
			// Fill Installations
			if(client.simulation.AgencyHasStartedInstallations(agency, out var installationIds))
			{
				foreach (var installationId in installationIds)
				{
					var toggle = installations.Get();
					
					// The listed mission for an installation is one with its installation id that
					// is either still running or succeeded.
					var m = agency.missions.Find(x => x.template.installationId == installationId && (!x.IsComplete || x.IsSuccess));
					if (m == null) continue;
					
					toggle.SetMission(this, new(m), MissionPlanScreen.EState.Installation);
					installationsDict.Add(m.guid, toggle);
				}
			}

			int availableMissionSlots = client.simulation.GetAgencyAvailableMissionSlots(agency);

			// Organise Spacing
			missionsInProgressParent.gameObject.SetActive(missionsInProgress.Count > 0);
			// The plans section stays visible while empty whenever a mission slot is free.
			missionPlansParent.gameObject.SetActive(missionPlans.Count > 0 || availableMissionSlots > 0);
			installationsParent.gameObject.SetActive(installations.Count > 0);

			// Set parents
			missionsInProgressText.variables.Set("value", missionsInProgress.Count);
			missionsInPlanningText.variables.Set("value", missionPlans.Count);
			installationsText.variables.Set("value", installations.Count);
			
			// Find appropriate button
			if (mission == null && missionPlans.Count > 0)
				mission = missionPlans[0].Mission;
			
			if (mission == null && installations.Count > 0)
				mission = installations[0].Mission;
			
			if(mission != null)
			{
				// The chosen mission is matched by guid in the agency's list, and its toggle is
				// searched among both missions and installations.
				var selectedMission = agency.missions.Find(x => x.guid == mission.guid);
				if(selectedMission != null)
				{
					if (missions.TryGetValue(selectedMission.guid, out PlannedMissionsScreenToggle selectedMissionToggle) ||
						installationsDict.TryGetValue(selectedMission.guid, out selectedMissionToggle)
						)
					{
						// Selection is deferred through Delay; the toggle's own handler then sets
						// the selection and sets up the plan and sidebar.
						this.Delay(1, () =>
						{
							selectedMissionToggle.Select();
						});
					}
				}
			}
				

			// Available missions counter
			availableMissionsText.tag = AvailableMissionsTag;
			availableMissionsText.variables.Set("value", availableMissionSlots);
			missionSlotsButton.gameObject.SetActive(availableMissionSlots > 0);

			// Old listeners are cleared so repeated Setup calls don't stack scrap handlers. The
			// handler reads SelectedMission when clicked, not the mission passed to Setup.
			scrapMissionButton.onClick.RemoveAllListeners();
			scrapMissionButton.onClick.AddListener(() =>
			{
				ScrapMission(SelectedMission);
			});
		}
		
		public void SetSelectedMission(Mission mission, bool isInstallation)
		{
			// Installations can't be scrapped, so the button is hidden for them and when nothing
			// is selected.
			scrapMissionButton.gameObject.SetActive(mission != null && !isInstallation);
			SelectedMission = mission;
		}

		private void ScrapMission(Mission mission)
		{
			var popup = astroController.clientViewer.GetPopup(astroController.clientViewer.abortPopupElement, true, true);
			popup.Setup(mission, null, () =>
			{
				client.Send(new NetMessages.MissionAbort() { agency = agency, missionGuid = mission.guid });

				// When PlanetaryBody is default, missions on any body count. If an incomplete
				// mission remains, planned missions reopens with BackAction; otherwise mission
				// select opens with EnterDefaultContext as its back action.
				bool missionsRemains = agency.missions.Any(x => (MissionControl.PlanetaryBody == default || x.template.planetaryBody == MissionControl.PlanetaryBody) && !x.IsComplete);
				MissionControl.Open(missionsRemains ? MissionControl.EState.PlannedMissions : MissionControl.EState.MissionSelect, missionsRemains ? (Action)MissionControl.BackAction : clientViewer.EnterDefaultContext);
			});
		}

		#endregion // Public Functions
	}
}
