/*
 * Fills the diplomacy details panel for one AI agency and runs the flow for proposing a joint
 * mission to it. SetAgency fills the bar, the status text, the stacked diplomatic effects, the
 * agency's research, its last milestone and its next launch, then refreshes the propose button.
 * That flow is: the button opens a first popup, confirming tries to create the request, and after
 * the first popup has closed a second popup offers to open mission selection. aiAgency is shared
 * by all of these steps, so SetAgency must run before any of them.
 */
using System.Linq;
using UnityEngine;

namespace Valrovel.View
{
	public class DiplomacyAgencyDetails : ScreenElement<DiplomacyScreen>
	{
		[SerializeField]
		private DiplomacyBar diplomacyBar;

		[SerializeField]
		private AutoLocalise diplomacyStatusText;

		[SerializeField]
		private AutoLocalise diplomacyStatusDescriptionText;

		[Space]
		[SerializeField]
		private AutoLocalise diplomacyEffectTitle;

		[SerializeField]
		private DiplomacyEffect diplomacyEffectTemplate;

		[SerializeField]
		private AutoLocalise noEffectsText;

		[Space]
		[SerializeField]
		private AutoLocalise researchText;

		[SerializeField]
		private AutoLocalise lastMilestoneText;

		[SerializeField]
		private AutoLocalise upcomingLaunchNameText;

		[SerializeField]
		private AutoLocalise upcomingLaunchDateText;

		[Space]
		public AutoLocaliseButton proposeJoinMissionButton;

		[SerializeField]
		private AutoLocalise proposeJoinMissionText;

		private Agency aiAgency;

		/// <summary>
		/// Holds one DiplomacyEffect copy per stacked effect; it is rebuilt on every SetAgency.
		/// </summary>
		private MonoBehaviourPooler<Data.Rules.DiplomaticEffects.AppliedEffect, DiplomacyEffect> diplomacyEffectsPooler;

		public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);

			InitialisePooler(ref diplomacyEffectsPooler, diplomacyEffectTemplate);
			proposeJoinMissionButton.Button.onClick.AddListener(ShowJointPromptPopup1);
		}

		/// <summary>
		/// Showing the panel refreshes the propose button again, because whether a proposal is
		/// allowed can change while the panel is hidden.
		/// </summary>
		public void SetActive(bool isActive)
		{
			gameObject.SetActive(isActive);

			if (isActive)
			{
				RefreshJointMissionPrompt();
			}
		}

		public void SetAgency(Agency aiAgency)
		{
			this.aiAgency = aiAgency;

			Data.Diplomacy diplomacy = Screen.Simulation.GetDiplomacy(Screen.agency.type, aiAgency.type);

			diplomacyBar.SetSlider(diplomacy);
			diplomacyStatusText.tag = "Diplomacy_Agency_Status_With_Points";
			diplomacyStatusText.variables.Set("status", ScriptableObjectSingleton<Localisation>.instance.Localise("Diplomacy_Agency_Status_" + diplomacy.status), "points", diplomacy.statusPoints);
			diplomacyStatusDescriptionText.tag = "Diplomacy_Agency_Status_Description_" + diplomacy.status;
			diplomacyStatusDescriptionText.variables.Set("agency", aiAgency.NameLocalised);

			var applicableEffects = Screen.Simulation.GetAgencyDiplomacyEffects(Screen.agency, diplomacy.status).effects;

			// The effects for the current status are combined for this pair of agencies, and the
			// panel shows that combined list rather than the raw list.
			var stacked = Screen.Simulation.StackDiplomacyEffects(Screen.agency, aiAgency, applicableEffects);
			// Clear runs first so effects from an earlier agency never remain. The title appears
			// only when at least one effect is present.
			diplomacyEffectsPooler.Clear();
			if (stacked.Count > 0)
			{
				diplomacyEffectsPooler.SetActive(stacked);
				diplomacyEffectsPooler.MapActive(MapDiplomaticEffect);
				diplomacyEffectTitle.gameObject.SetActive(true);
			}
			else
			{
				diplomacyEffectTitle.gameObject.SetActive(false);
			}

			// noEffectsText is optional, so it is checked before being toggled.
			if (noEffectsText)
			{
				noEffectsText.gameObject.SetActive(stacked.Count == 0);
			}

			Data.Research research = aiAgency.activeResearch;
			if (research != null)
			{
				researchText.tag = "Name_" + research.id;
			}
			else
			{
				researchText.tag = "Diplomacy_No_Research";
			}

			// The last milestone is the most recent successful mission that has no request mission
			// type.
			Mission lastMission =
				aiAgency.missions.LastOrDefault((x) => x.requestMissionType == null && x.IsSuccess);
			if (lastMission is Mission)
			{
				lastMilestoneText.tag = "Name_" + lastMission.template.id;
			}
			else
			{
				lastMilestoneText.tag = "Diplomacy_No_Milestone";
			}

			// The upcoming launch is the last entry that is scheduled but not yet begun.
			Mission upcomingLaunch =
				 aiAgency.missions.LastOrDefault((x) => x.isScheduled && !x.hasBegun);
			if (upcomingLaunch is Mission)
			{
				upcomingLaunchNameText.gameObject.SetActive(true);
				upcomingLaunchNameText.tag = "Name_" + upcomingLaunch.template.id;

				Data.Date launchDate = Screen.Simulation.gamedata.GetDate(upcomingLaunch.launchTurn);
				// Turns are counted as months here. For example, launchTurn 15 at turn 12 gives 3,
				// which uses the dated tag; a value of 0 or below uses the this-month tag.
				int monthsAway = upcomingLaunch.launchTurn - Screen.Simulation.universe.turn;

				upcomingLaunchDateText.gameObject.SetActive(true);
				if (monthsAway > 0)
				{
					upcomingLaunchDateText.tag = "UpcomingLaunch_Date";
					upcomingLaunchDateText.variables.Set("date", ScriptableObjectSingleton<Localisation>.instance.Localise("Month_" + launchDate.month) + " " + launchDate.year,
						"monthValue", monthsAway);
				}
				else
				{
					upcomingLaunchDateText.tag = "Diplomacy_Upcoming_ThisMonth";
					upcomingLaunchDateText.variables.Set("date", ScriptableObjectSingleton<Localisation>.instance.Localise("Month_" + launchDate.month) + " " + launchDate.year);
				}
			}
			else
			{
				upcomingLaunchNameText.tag = "Diplomacy_No_Upcoming";
				upcomingLaunchDateText.gameObject.SetActive(false);
			}

			RefreshJointMissionPrompt();
		}

		private void RefreshJointMissionPrompt()
		{
			Data.EJointPromptFailureType failureType;

			// The button is interactable only when the simulation allows a request. The failure
			// type reported alongside it chooses the button text.
			proposeJoinMissionButton.Button.interactable = Screen.Simulation.CanAgencyGenerateJointMissionRequest(Screen.agency, out failureType);
			switch (failureType)
			{
				case Data.EJointPromptFailureType.Locked:
					proposeJoinMissionText.tag = "Button_ProposeJointMission_Locked_Building";
					proposeJoinMissionText.variables.Set("building", ScriptableObjectSingleton<Localisation>.instance.Localise("Name_" + Screen.Simulation.gamedata.rules.jointMissionPromptUnlockBuildingId));
					break;

				case Data.EJointPromptFailureType.TurnTimer:
					// This is the number of turns until proposals open again. For example, 6
					// blocked turns, a previous prompt at turn 10 and the current turn 13 give 3.
					int monthsAway = Screen.Simulation.gamedata.rules.jointMissionPromptTurnsBlocked + Screen.agency.previousJointPromptTurn - Screen.Simulation.universe.turn;
					proposeJoinMissionText.tag = "Button_ProposeJointMission_Locked_AlreadyProposed";
					proposeJoinMissionText.variables.Set("turns", monthsAway);
					break;

				case Data.EJointPromptFailureType.NoValidMilestones:
					proposeJoinMissionText.tag = "Button_ProposeJointMission_Locked_NoMilestones";
					break;

				// This branch covers success and any failure type not listed above. It reads
				// aiAgency, so SetAgency must already have run.
				default:
					proposeJoinMissionText.tag = "Diplomacy_ProposeJointMission_Description";
					proposeJoinMissionText.variables.Set("agency", aiAgency.NameLocalised, "turns", Screen.Simulation.gamedata.rules.jointMissionPromptTurnsBlocked);
					break;
			}
		}

		private void ShowJointPromptPopup1()
		{
			var popup = astroController.clientViewer.GetPopup<GenericPopupElement>(astroController.clientViewer.genericPopupPrefab);
			popup.Setup("Prompt_ProposeJointMission_Popup_1_Title",
				"Prompt_ProposeJointMission_Popup_1_Description",
				false,
				new GenericPopupElement.Option("General_Cancel", Valrovel.View.UIAction.Navigate_Cancel),
				new GenericPopupElement.Option("General_Confirm", Valrovel.View.UIAction.Navigate_Additional_Action_1, ConfirmJointMissionProposal));
			popup.variables.Set("agency", aiAgency.NameLocalised);
		}

		private void ShowJointPromptPopup2(Data.RequestMissionData jointRequestData)
		{
			var popup = astroController.clientViewer.GetPopup<GenericPopupElement>(astroController.clientViewer.genericPopupPrefab);
			popup.Setup("Prompt_ProposeJointMission_Popup_2_Title",
				"Prompt_ProposeJointMission_Popup_2_Description",
				false,
				new GenericPopupElement.Option("Notification_Button_Dismiss", Valrovel.View.UIAction.Navigate_Cancel),
				new GenericPopupElement.Option("Prompt_ProposeJointMission_Popup_2_MissionSelectButton", Valrovel.View.UIAction.Navigate_Additional_Action_1, delegate { ViewJointMission(jointRequestData.templateInstance, jointRequestData.requestMissionContext, jointRequestData.requestMissionType); }));
			// The mission name and planetary body come from the newest entry in the agency's
			// jointMissionRequests, not from jointRequestData.
			popup.variables.Set("agency", aiAgency.NameLocalised,
				"mission", ScriptableObjectSingleton<Localisation>.instance.Localise(Screen.agency.jointMissionRequests.Last().requestMissionContext.localisationReference),
				"planetaryBody", ScriptableObjectSingleton<Localisation>.instance.Localise("Name_Body_" + Screen.agency.jointMissionRequests.Last().templateInstance.template.planetaryBody));
		}

		private void ConfirmJointMissionProposal()
		{
			Data.RequestMissionData jointRequestData;

			if (Screen.Simulation.AgencyTryGenerateJointMissionRequest(Screen.agency, aiAgency, out jointRequestData))
			{
				// The button is refreshed first so it reflects the new request's block timer.
				RefreshJointMissionPrompt();
				// The second popup waits until no popup is active or queued, so the first popup
				// has closed before it appears.
				DelayExtension.DelayWhile(this, () => astroController.gameUI.popupsActive || astroController.gameUI.popupsWaiting, delegate { ShowJointPromptPopup2(jointRequestData); });
			}
			else
			{
				Debug.LogErrorFormat("Failed to generate joint mission for '{0}' width '{1}'", Screen.agency.NameLocalised, aiAgency.NameLocalised);
			}
		}

		private void ViewJointMission(Data.MissionTemplateInstance templateInstance, Data.MissionTemplate.RequestMissionContext requestMissionContext = null, Data.MissionTemplate.RequestMissionType requestMissionType = null)
		{
			// The screen closes before the planet is selected and mission control opens in
			// mission-select state.
			Screen.ExitContext();
			astroController.scenes.GetController<SolarSystemScene>().SetPlanetSelected(Screen.agency.jointMissionRequests.Last().templateInstance.template.planetaryBody);
			MissionControl.Open(MissionControl.EState.MissionSelect, templateInstance, requestMissionContext, requestMissionType);
		}

		private void MapDiplomaticEffect(Data.Rules.DiplomaticEffects.AppliedEffect shortcut, DiplomacyEffect instance)
		{
			instance.Setup(shortcut);
			instance.gameObject.SetActive(true);
		}

		/// <summary>
		/// The pooler is parented to the template's own parent unless a parent is given. The
		/// template is then hidden, so only pooled copies are ever visible.
		/// </summary>
		private void InitialisePooler<S, T>(ref MonoBehaviourPooler<S, T> pooler, T template, Transform parent = null) where T : MonoBehaviour
		{
			pooler = new MonoBehaviourPooler<S, T>(template, parent ?? template.transform.parent);
			template.gameObject.SetActive(false);
		}
	}
}
