/*
 * Renders one mission entry in the mission-select sidebar. SetMission binds a Mission, shows its
 * icon and the badge from GetState, and hooks the toggle so that turning it on runs OnClick.
 * OnClick marks a New mission as seen in GameStats, pushes the mission to the plan and sidebar
 * screens, and records this entry in the static selectedToggle, which all entries share and the
 * screen clears on each rebuild. Select forces that path without clearing the New badge, and a
 * left double-click continues in MissionSidebarScreen.
 */
using UnityEngine;
using UnityEngine.UI;
using Valrovel.TechTrees.Runtime;
using UnityEngine.EventSystems;

namespace Valrovel.View
{
    using static Valrovel.Data;

	public class MissionSelectSidebarToggle : ScreenElement<MissionSelectSidebarScreen>, IPointerClickHandler
	{
        public enum EState
		{
			None,
			Locked,
			New,
			Incomplete,
			Complete
		}

		[System.Serializable]
		private struct StateMapper
		{
			public EState state;
			public Image icon;
		}

		/// <summary>
		/// Shared by every entry. OnClick compares against it to skip setting up the screens again
		/// for an entry that is already selected.
		/// </summary>
		public static MissionSelectSidebarToggle selectedToggle;

		public Mission Mission { get; private set; }
		[SerializeField] private Image missionIcon;
		[SerializeField] private AutoLocalise missionNameText;
		[SerializeField] private Toggle toggle;
		[SerializeField] private StateMapper[] stateMappings;
		/// <summary>
		/// True only during Select, so a programmatic selection keeps the New badge.
		/// </summary>
		private bool ignoreNew;

		public bool IsNew
		{
			get
			{
				return GetState(Mission) == EState.New;
			}
		}

		public bool IsOn
		{
			get
			{
				return toggle.isOn;
			}
			set
			{
				toggle.isOn = value;
			}
		}

		/// <summary>
		/// Entries are pooled and reused, so the previous mission's listeners are removed before
		/// the new one is added. Once turned on, the entry runs OnClick and then switches off every
		/// other active toggle in its group.
		/// </summary>
		public void SetMission(Mission mission)
		{
			Mission = mission;
			missionIcon.sprite = ViewData.GetMilestoneSprite(mission.template.id);
			name = missionNameText.tag = mission.LocalisationTag();
			toggle.isOn = false;
			toggle.onValueChanged.RemoveAllListeners();
			toggle.onValueChanged.AddListener(delegate (bool isOn)
			{
				if (isOn)
				{
					OnClick(mission);
					foreach (Toggle allToggle in toggle.group.ActiveToggles())
					{
						if (allToggle != toggle)
							allToggle.isOn = false;
					}
				}
			});
			EState state = GetState(mission);
			SetMissionState(mission, state);
		}

		/// <summary>
		/// Switching off and then on makes onValueChanged fire with true even when the toggle was
		/// already on.
		/// </summary>
		public void Select()
		{
			ignoreNew = true;
			toggle.isOn = false;
			toggle.isOn = true;
			ignoreNew = false;
		}

		/// <summary>
		/// Matches on template id, request type and request context only; null never matches.
		/// </summary>
		public bool IsMissionMatch(Mission mission)
		{
			if (mission == null)
				return false;
			return Mission.template.id == mission.template.id && MissionTemplate.RequestMissionType.Match(Mission.requestMissionType, mission.requestMissionType) && MissionTemplate.RequestMissionContext.Match(Mission.requestMissionContext, mission.requestMissionContext);
		}

		/// <summary>
		/// The first check that hits wins. A request mission gives None and a completed milestone
		/// gives Complete. A mission in progress, unless InstallationActive, gives Incomplete.
		/// Unmet final-Mars gates or research give Locked. A mission GameStats has already recorded
		/// under "MissionSelect" gives None, and anything else gives New. Example: a final Mars
		/// mission while agency.era is 3 is Locked even if its research is met.
		/// </summary>
		public static EState GetState(Mission mission)
		{
			Simulation simulation = Controller.Instance.simulation;
			Agency agency = Controller.Instance.activeClient.agency;
			if (mission.IsRequestMission)
			{
				return EState.None;
			}
			if (agency.HasCompletedMilestone(mission.template.id))
			{
				return EState.Complete;
			}
			Mission.EState inProgressMissionState;
			if (simulation.GetAgencyMissionInProgress(agency, mission.templateInstance, out inProgressMissionState, mission.requestMissionType, mission.requestMissionContext) && inProgressMissionState != Mission.EState.InstallationActive)
			{
				return EState.Incomplete;
			}
			if (mission.template.IsFinalMarsMission)
			{
				if (agency.era < 4)
					return EState.Locked;

				if (!simulation.HasAgencyUnlockedFinalMarsMission(agency))
					return EState.Locked;

				if (mission.IsJointMission)
				{
					if (!simulation.CanAgencyAttemptJointFinalMarsMission(agency, mission.templateInstance.jointMission.friendlyAgency))
						return EState.Locked;
				}

				Mission existingScheduledMission;
				// A scheduled final Mars mission locks the other variants: one of a different
				// solo/joint kind, or a joint one with a different friendly agency.
				bool scheduledMissionExists = MissionControl.IsMissionScheduled(mission.templateInstance, null, null, out existingScheduledMission, ignoreJointMissionMatch: true);
				if (scheduledMissionExists)
				{
					if (mission.IsJointMission != existingScheduledMission.IsJointMission)
						return EState.Locked;

					if (mission.IsJointMission && mission.templateInstance.jointMission.friendlyAgency != existingScheduledMission.templateInstance.jointMission.friendlyAgency)
						return EState.Locked;
				}
			}
			if (!simulation.AgencyMeetMissionResearchRequirements(agency, mission.template))
			{
				return EState.Locked;
			}
			if (GameStats.HasEntry("MissionSelect", mission.GetStatsId()))
			{
				return EState.None;
			}
			return EState.New;
		}

		/// <summary>
		/// Only the icons mapped to state are shown. The Complete icon's sprite is refreshed from
		/// the milestone rank whether or not that icon is visible.
		/// </summary>
		private void SetMissionState(Mission mission, EState state)
		{
			foreach (StateMapper mapping in stateMappings)
			{
				mapping.icon.gameObject.SetActive(state == mapping.state);
				if (mapping.state == EState.Complete)
				{
					int milestoneRank = client.simulation.GetAgencyMilestoneRank(agency, mission.template.id);
					mapping.icon.sprite = ViewData.GetMilestoneAwardSprite(milestoneRank);
				}
			}
		}

        private void OnClick(Mission mission)
		{
			// Only a non-ignored click on a New mission records it. The badge then clears and the
			// screen's tab badges are recomputed.
			if (GetState(mission) == EState.New)
			{
				if (!ignoreNew)
				{
					GameStats.Set("MissionSelect", mission.GetStatsId());
					SetMissionState(mission, EState.None);
					Screen.RefreshCategories();
				}
			}
			if (selectedToggle == this)
				return;
			MissionControl.MissionPlan.Setup(MissionControl.EState.MissionSelect, Mission, MissionPlanScreen.EState.Overview);
			MissionControl.MissionSidebar.Setup(MissionControl.EState.MissionSelect, Mission, MissionPlanScreen.EState.Overview);
			Screen.SetSelectedMission(mission);
			selectedToggle = this;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// Only a left-button double click acts here.
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			if (eventData.clickCount == 2)
			{
				MissionSidebarScreen screen = ClientViewer.GetViewElement<MissionSidebarScreen>();
				if (screen != null)
				{
					screen.TryContinue();
				}
			}
		}

		public void DoSelectToggle()
		{
			OnClick(Mission);
		}
	}
}
