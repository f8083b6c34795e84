/*
 * Drives the mission sidebar's launch button for the mission-select and planned-missions views of
 * mission control. Setup rebinds the click handler and asks GetState to classify the mission as
 * Disabled, Active or Hidden. It then sets up the button, the two texts, the glyph and the locked
 * icon, picks a localisation tag that explains the state, and toggles the objects listed in
 * stateMapper. GetState and the disabled-reason chain in Setup test similar conditions, so a
 * change to one usually needs the matching change in the other. OnClick, bound in Setup, moves on
 * to planning, launch or in-flight gameplay, and Continue lets other code press the button.
 */
using Valrovel.Model.Modifiers;
using InControl;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class MissionSidebarLaunchButton : ScreenElement<MissionSidebarScreen>
	{
		[SerializeField]
		private AutoLocalise	activeText;
		[SerializeField]
		private AutoLocalise	disabledText;
		[SerializeField]
		private UIInputDeviceDisable	glyph;
		[SerializeField]
		private	Image	lockedIcon;

		[SerializeField]
		private	Button	button;
		
		/// <summary>
		/// Each entry names a state and the objects to show only in that state; Setup deactivates
		/// them in every other state.
		/// </summary>
		[SerializeField]
		private	StateMapping[]	stateMapper;
		
		public Simulation simulation
		{
			get	
			{
				return astroController.simulation;
			}
		}		

		/// <summary>
		/// The click fires only when the button is interactable and active in the hierarchy. The
		/// audio step is independent of that check, so it also runs for a disabled button, and
		/// Select receives the interactable flag as read after any click has run.
		/// </summary>
		public void Continue(bool tryPlayButtonAudio = false)
		{
			if (button.interactable && button.isActiveAndEnabled) {
				button.onClick.Invoke ();
			}
			if (tryPlayButtonAudio && TryGetButtonAudio (button, out ButtonAudio audio)) {
				audio.Select (button.interactable);
			}
		}
		
		/// <summary>
		/// Only components that were found are stored, so a button without ButtonAudio repeats the
		/// GetComponent lookup on every call.
		/// </summary>
		private readonly Dictionary<Button, ButtonAudio>	cachedButtonAudio = new Dictionary<Button, ButtonAudio>();
		
		private bool TryGetButtonAudio(Button button, out ButtonAudio audio) 
		{
			if (cachedButtonAudio.ContainsKey (button)) {
				audio = cachedButtonAudio [button];
			} else {
				audio = button.GetComponent<ButtonAudio> ();
				if (audio != null) {
					cachedButtonAudio.Add (button, audio);
				}
			}
			return audio != null;
		}

		public bool IsInteractable()
		{
			return button.interactable;
		}
	
		/// <summary>
		/// Clearing the listeners first stops repeated Setup calls from stacking handlers; the
		/// lambda keeps the state and mission passed to this call.
		/// </summary>
		public void Setup(MissionControl.EState missionControlState, Mission mission, MissionSidebarScreen.EState missionSidebarState)
		{
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => OnClick(missionControlState, mission));
			
			EState state = GetState(missionControlState, mission, missionSidebarState);

			switch(state)
			{
				case EState.Disabled:
				button.gameObject.SetActive(true);
				button.interactable = false;
				disabledText.gameObject.SetActive(true);
				activeText.gameObject.SetActive(false);
				glyph.ForceDisabled	(true);
				lockedIcon.gameObject.SetActive(true);

				// The reasons are checked in a fixed order and the first match wins. For example,
				// a completed milestone with no free mission slots shows the milestone text. If no
				// branch matches, the tag keeps its previous value.
				switch(missionControlState)
				{
					case MissionControl.EState.MissionSelect:
					{
						// The payload is chosen for the mission's own marsReadiness when it has
						// one, otherwise for the agency's current readiness.
						Data.Payload payload = mission.template.GetDefaultPayload(agency, mission.marsReadiness ?? agency.marsReadinessCurrent);

						if (agency.HasCompletedMilestone(mission.template) && !mission.IsRequestMission)
						{
							disabledText.tag = "MissionControl_MilestoneComplete_Button";
						}
						else if (mission.template.IsFinalMarsMission && MissionControl.IsMissionScheduled(mission.templateInstance, mission.requestMissionContext, mission.requestMissionType, true))
						{
							disabledText.tag = "MissionControl_FinalJointMission_Underway";
						}
						else if(!simulation.HasAgencyCompletedResearch(agency, mission.template.id) || (payload != null && !simulation.HasAgencyCompletedResearch(agency, payload.ResearchId)) )
						{
							disabledText.tag = "MissionControl_ResearchRequirements_PlanMissionLocked";
						}
						else if(simulation.GetAgencyAvailableMissionSlots(agency) <= 0)
						{
							disabledText.tag = "MissionControl_ResearchRequirements_MaxMissionSlots";
						}
						else if(mission.template.IsFinalMarsMission && !simulation.HasAgencyUnlockedFinalMarsMission(agency))
						{
							disabledText.tag = "MissionControl_FinalJointMission_RequiredMissions";
						}
						else if(mission.template.IsFinalMarsMission && mission.IsJointMission && !simulation.CanAgencyAttemptJointFinalMarsMission(agency, mission.templateInstance.jointMission.friendlyAgency, out bool isSameTeam))
						{
							// isSameTeam, set by the check above, decides between the unavailable
							// and not-allied message; the friendly agency's name fills the text.
							disabledText.tag = (isSameTeam) ? "MissionControl_FinalJointMission_AgencyUnavailable" : "MissionControl_FinalJointMission_NotAllied";
							disabledText.variables.Set("agency", mission.templateInstance.jointMission.friendlyAgency.NameLocalised);
						}
						break;
					}
					case MissionControl.EState.PlannedMissions:
					{
						// A phase index above zero means the mission has already launched and is
						// waiting for its next phase. The wait is that phase's turn minus the
						// current turn: phase turn 14 at turn 11 shows 3 turns.
						if(mission.currentPhaseIndex > 0)
						{
							int turn = mission.GetPhaseTurn(mission.currentPhaseIndex);
							
							disabledText.tag = "MissionControl_LaunchInfo_PhaseWaiting";
							disabledText.variables.Set("duration", Data.instance.FormatTurnDuration(turn - simulation.universe.turn));
						}
						else if(mission.isScheduled)
						{
							disabledText.tag = "MissionControl_LaunchInfo_LaunchWaiting";
							disabledText.variables.Set("duration", Data.instance.FormatTurnDuration(mission.launchTurn - simulation.universe.turn));
						}
						else
						{
							disabledText.tag = "MissionControl_LaunchInfo_TodoWaiting";
						}
						break;
					}
				}
				break;
				
				case EState.Active:
				button.gameObject.SetActive(true);
				button.interactable = true;
				disabledText.gameObject.SetActive(false);
				activeText.gameObject.SetActive(true);
				glyph.ForceDisabled	(false);
				lockedIcon.gameObject.SetActive(false);

				switch(missionControlState)
				{
					case MissionControl.EState.MissionSelect:
					Data.Payload payload = mission.template.GetDefaultPayload(agency, mission.marsReadiness ?? agency.marsReadinessCurrent);

						// Called without the extra flag used in the disabled branch, this check
						// decides between editing an existing plan and starting a new one.
						if (MissionControl.IsMissionScheduled(mission.templateInstance, mission.requestMissionContext, mission.requestMissionType))
						{
						activeText.tag = "MissionControl_EditPlan_Button";
					}
					else
					{
						activeText.tag = "MissionControl_ResearchRequirements_StartMissionPlan";
					}
					break;
					
					case MissionControl.EState.PlannedMissions:
					if(mission.currentPhaseIndex > 0)
					{
						activeText.tag = "MissionControl_LaunchInfo_ContinueMission";
					}
					else
					{
						activeText.tag = "MissionControl_LaunchInfo_ReadyToLaunch";
					}
					break;
				}

				break;
				
				// Only the button object is deactivated; the texts and icons keep their last
				// settings.
				case EState.Hidden:
				button.gameObject.SetActive(false);
				break;
			}

			// Runs for every state, including Hidden, so mapped objects always follow the current
			// state.
			foreach(StateMapping mapping in stateMapper)
			{
				foreach(GameObject g in mapping.objects)
				{
					g.SetActive(state == mapping.state);
				}
			}
		}
		
		/// <summary>
		/// Returns Hidden when there is no mission, when the sidebar is in Installation, or when
		/// the mission-control state is neither case below. In MissionSelect an already scheduled
		/// mission is always Active. A final Mars mission that is not unlocked, or is scheduled
		/// under the extra flag, is Disabled. Otherwise Active requires the research, a free slot,
		/// a milestone that is not yet completed (request missions are exempt) and, for a joint
		/// final mission, the friendly agency check. Anything else is Disabled.
		/// </summary>
		public EState GetState(MissionControl.EState missionControlState, Mission mission, MissionSidebarScreen.EState missionSidebarState)
		{
			if(mission != null && 
			   missionSidebarState != MissionSidebarScreen.EState.Installation)
			{
				switch(missionControlState)
				{
					case MissionControl.EState.MissionSelect:
					{
						if (MissionControl.IsMissionScheduled(mission.templateInstance, mission.requestMissionContext, mission.requestMissionType))
						{
							return EState.Active;
						}
						else if(mission.template.IsFinalMarsMission)
						{
							if(!client.simulation.HasAgencyUnlockedFinalMarsMission(agency) || MissionControl.IsMissionScheduled(mission.templateInstance, mission.requestMissionContext, mission.requestMissionType, true))
							{
								return EState.Disabled;
							}
						}

						Data.Payload payload  = mission.template.GetDefaultPayload(agency, mission.marsReadiness ?? agency.marsReadinessCurrent);
						

							if (simulation.HasAgencyCompletedResearch(agency, mission.template.id) && (payload == null || simulation.HasAgencyCompletedResearch(agency, payload.ResearchId)))
						{
							if(simulation.GetAgencyAvailableMissionSlots(agency) > 0)
							{
								if(!agency.HasCompletedMilestone(mission.template) ||mission.IsRequestMission)
								{
									if (!mission.template.IsFinalMarsMission || !mission.IsJointMission || simulation.CanAgencyAttemptJointFinalMarsMission(agency, mission.templateInstance.jointMission.friendlyAgency))
									{
										return EState.Active;
									}
								}
							}
						}

						return EState.Disabled;
					}
					
					case MissionControl.EState.PlannedMissions:
					{
						// Planned missions are clickable only when scheduled and needing
						// attention.
						if(mission.isScheduled && mission.RequiresAttention)
						{
							return EState.Active;
						}
						else
						{
							return EState.Disabled;
						}
					}
				}
			}
			
			return EState.Hidden;
		}

		/// <summary>
		/// In MissionSelect the click records the mission's stats id and opens mission control in
		/// PlannedMissions, passing a callback that re-enters mission select with the selected
		/// planned mission. In PlannedMissions a launched mission (phase index above zero) enters
		/// gameplay, and any other mission enters the launch context. A null mission does nothing.
		/// </summary>
		private void OnClick(MissionControl.EState missionControlState, Mission mission)
		{
			if(mission != null)
			{
				switch(missionControlState)
				{
					case MissionControl.EState.MissionSelect:
						GameStats.Set("MissionSelect", mission.GetStatsId());
						MissionControl.Open(MissionControl.EState.PlannedMissions, mission.templateInstance, mission.requestMissionContext, mission.requestMissionType, () =>
							{
							astroController.clientViewer.EnterMissionControl(MissionControl.EState.MissionSelect, MissionControl.PlannedMissions.SelectedMission);
							});
						break;
					
					case MissionControl.EState.PlannedMissions:
					if(mission.currentPhaseIndex > 0)
					{
						astroController.clientViewer.EnterMissionGameplayContext(mission);
					}
						else
						{ 
							astroController.clientViewer.EnterLaunchContext(mission);
							}
					break;
				}
			}
		}
		
		public enum EState
		{
			Disabled,
			Active,
			Hidden
		}

		/// <summary>
		/// Serializable so the mappings can be set up as array entries in the inspector.
		/// </summary>
		[Serializable]
		public struct StateMapping
		{
			public EState state;
			public GameObject[] objects;
		}
	}
}
