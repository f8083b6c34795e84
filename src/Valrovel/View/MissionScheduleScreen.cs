/*
 * Displays a mission's schedule phase by phase: the title, the total duration, and for the
 * selected phase its offset from launch, its objectives, its rewards and its penalties. Open fills
 * the screen through SetMission, then switches the UI view state for the mission control tab it
 * came from, and OnBack later returns to that same tab using the stored missionControlState.
 * SetMission precomputes each phase's turn offset into turnsSinceLaunch. SetPhaseDetails reads
 * those offsets, first for phase 0 and then whenever the schedule view raises
 * OnActiveInstanceUpdate. The objective, reward and penalty pools are built in AstroInitialise,
 * which must run before SetMission.
 */
using Valrovel.Model.Modifiers;
using UnityEngine;
using UnityEngine.UI;
using static Valrovel.Data;

namespace Valrovel.View
{
	public class MissionScheduleScreen : AstroViewElement, IHeaderData, IFooterData
	{
		public MissionScheduleView ScheduleView => scheduleView;
		
		[Header("Containers")]
		[SerializeField]
		private GameObject phaseContainer;
		[SerializeField]
		private GameObject fatalWarning;
		
		[Header("Schedule")]
		[SerializeField]
		private MissionScheduleView scheduleView;
		
		[Header("Objective List")]
		[SerializeField]
		private RectTransform objectivesParent;
		[SerializeField]
		private ObjectiveListEntry objectiveTemplate;
		
		[Header("Text")]
		[SerializeField]
		private AutoLocalise missionTitle;
		[SerializeField]
		private LocalisationVariables missionDurationVariables;
		[SerializeField]
		private LocalisationVariables phaseVariables;
		[SerializeField]
		private AutoLocalise timeFromLaunchText;
		[SerializeField]
		private LocalisationVariables timeFromLaunchVariables;
		
		[Header("Phase Rewards")]
		[SerializeField]
		private GameObject[] penaltiesObjects;
		[SerializeField]
		private AutoLocalise rewardDescriptionText;
		[SerializeField]
		private MissionPlanOverviewReward rewardTemplate;
		[SerializeField]
		private AutoLocalise penaltyDescriptionText;
		[SerializeField]
		private TextSetter penaltyTemplate;

		[Header("Buttons")]
		[SerializeField]
		private Button backButton;
		
		/// <summary>
		/// SetMission runs before the view state changes, so the screen already has content when it
		/// is shown. For any state other than the two handled, the mission is set but no view state
		/// change happens.
		/// </summary>
		public static void Open(Mission mission, MissionControl.EState missionControlState)
		{
			Controller controller = Controller.Instance;

			MissionScheduleScreen overlay = ClientViewer.GetViewElement<MissionScheduleScreen>();
			overlay.SetMission(mission, missionControlState);

			switch(missionControlState)
			{
				case MissionControl.EState.MissionSelect :
				{
					controller.gameUI.SetViewState(controller.clientViewer.stateMissionControlMissionSelectMissionSchedule, true);	
				}
				break;
				case MissionControl.EState.PlannedMissions :
				{
					controller.gameUI.SetViewState(controller.clientViewer.stateMissionControlPlannedMissionsMissionSchedule, true);	
				}
				break;
			}
		}

		public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);

			// Each pooled objective entry is keyed by its task. The template is hidden once its
			// pool exists, so only pooled copies appear; the reward and penalty templates below
			// are handled the same way.
			objectivesPooler = new MonoBehaviourPooler<Data.MissionTemplate.Phase.Task, ObjectiveListEntry>(objectiveTemplate, objectivesParent);
			objectiveTemplate.gameObject.SetActive(false);

			rewardsPooler = new SimplePooler<MissionPlanOverviewReward>(rewardTemplate, rewardTemplate.transform.parent);
			rewardTemplate.gameObject.SetActive(false);

			penaltyPooler = new SimplePooler<TextSetter>(penaltyTemplate, penaltyTemplate.transform.parent);
			penaltyTemplate.gameObject.SetActive(false);
			
			// Phase details are rebuilt from this event rather than from the tab actions below.
			// PrevPhase and NextPhase only move the schedule view's active phase.
			scheduleView.OnActiveInstanceUpdate += SetPhaseDetails;
			backButton.onClick.AddListener(OnBack);
	
			SetAction(UIAction.Navigate_Tab_Prev, PrevPhase);
			SetAction(UIAction.Navigate_Tab_Next, NextPhase);
		}
		
		private void PrevPhase()
		{
			scheduleView.DecrementActive();
		}
		
		private void NextPhase()
		{
			scheduleView.IncrementActive();
		}

		/// <summary>
		/// Turns from launch to the start of each phase, indexed by phase. It is sized to the phase
		/// count in SetMission and is empty for a mission with no phases.
		/// </summary>
		private int[] turnsSinceLaunch;
		
		private Mission mission;
		private MissionControl.EState missionControlState;
		private MonoBehaviourPooler<Data.MissionTemplate.Phase.Task, ObjectiveListEntry> objectivesPooler;
		public void SetMission(Mission mission, MissionControl.EState missionControlState)
		{
			this.mission = mission;
			this.missionControlState = missionControlState;
			
			missionTitle.tag = mission.LocalisationTag();
			
			int phases = mission.template.phases.Length;
			turnsSinceLaunch = new int[phases];
			
			// Offsets accumulate from turn 1. For turnDelays [0, 3, 2], launchTurn goes 1, 4, 6,
			// giving turnsSinceLaunch [0, 3, 5] and a displayed duration of 6 turns, which is the
			// launch turn plus all the delays.
			int launchTurn = 1;
			for(int i = 0; i < phases; ++i)
			{
				Data.MissionTemplate.Phase phase = mission.template.phases[i];
				launchTurn += phase.turnDelay;
				turnsSinceLaunch[i] = launchTurn - 1;
			}

			// Without an assigned duration widget, the duration text is skipped.
			if(missionDurationVariables)
			{
				missionDurationVariables.Set("duration", Data.instance.FormatTurnDuration(launchTurn));
			}
			
			scheduleView.Set(mission);
			// Starts on the first phase; SetPhaseDetails also copes with a mission that has zero
			// phases.
			SetPhaseDetails(0);
		}

		private void SetPhaseDetails(int currentPhase)
		{
			// With no phases, the whole phase panel is hidden and nothing below indexes into the
			// arrays.
			if(turnsSinceLaunch.Length == 0)
			{
				phaseContainer.SetActive(false);
				return;
			}
			
			// Phases are shown 1-based: index 0 displays as phase 1.
			int phaseNumber = currentPhase + 1;
			phaseVariables.Set("phase", phaseNumber, "phaseName", mission.PhaseLocalisationTag(currentPhase));

			SetRewards(mission, currentPhase);
			SetPenalties(mission, currentPhase);
			
			int turnsFromLaunch = turnsSinceLaunch[currentPhase];
			// A phase with offset 0 uses the "on launch" wording; any later phase shows its
			// duration from launch.
			timeFromLaunchText.tag = turnsFromLaunch > 0 ? "MissionBriefing_MonthsFromLaunch" : "MissionBriefing_OnLaunch";
			timeFromLaunchVariables.Set("duration", Data.instance.FormatTurnDuration(turnsFromLaunch));

			MissionTemplate.Phase phaseData = mission.template.phases[currentPhase];

			// Shortcuts[i] holds the task that Instances[i] was activated for, so the loop pairs
			// each entry with its own task.
			objectivesPooler.Clear();
			objectivesPooler.SetActive(phaseData.tasks);

			// The fatal warning shows if at least one task in this phase is fatal.
			bool fataTask = false;
			for(int i = 0; i < objectivesPooler.Instances.Count; ++i)
			{
				MissionTemplate.Phase.Task task = objectivesPooler.Shortcuts[i];
				objectivesPooler.Instances[i].Set(mission, task);
				fataTask |= task.isFatal;
			}

			fatalWarning.SetActive(fataTask);
			
			phaseContainer.SetActive(true);
		}

		private SimplePooler<MissionPlanOverviewReward> rewardsPooler;
		private void SetRewards(Mission mission, int phase)
		{
			// Every phase counts as final when the template IsSoundingRocking; otherwise only the
			// last index does. A phase counts as complete once the mission has moved past it or
			// has succeeded.
			bool isFinalPhase = mission.template.IsSoundingRocking || phase == (mission.template.phases.Length - 1);
			bool isComplete = mission.currentPhaseIndex > phase || mission.IsSuccess;

			rewardDescriptionText.tag = isComplete ? "MissionSchedule_StageRewards_Complete_Description" : "MissionSchedule_StageRewards_Description";
			
			// Entries from the previously shown phase are released before this phase's entries are
			// added.
			rewardsPooler.FreeAll();
			
			// Entries are added in a fixed order: Support, Science, Diplomacy (joint missions
			// only), Funds, then any final-phase extras. A reward that is zero or negative adds no
			// entry.
			UnifiedMissionRewards rewards = mission.GetMissionPhaseRewards(agency, astroController.simulation, phase);

			if(rewards.Support > 0)
			{
				rewardsPooler.Get().SetReward(agency, rewards, ERewardType.PR, rewards.SupportModifiers);
			}
			
			if(rewards.Science > 0)
			{
				rewardsPooler.Get().SetReward(agency, rewards, ERewardType.Science, rewards.ScienceModifiers);
			}

			if(mission.IsJointMission && rewards.Diplomacy > 0)
			{
				rewardsPooler.Get().SetReward(agency, rewards, ERewardType.Diplomacy, rewards.DiplomacyModifiers, mission.templateInstance.jointMission.friendlyAgency);
			}

			if(rewards.Funds > 0)
			{
				rewardsPooler.Get().SetReward(agency, rewards, ERewardType.Funds, rewards.FundsModifiers);
			}

			if(isFinalPhase)
			{
				// Non-request missions get a milestone entry only for agency ranks 1 to 3, plus a
				// space station entry when the mission is an installation mission. Request
				// missions can instead show a vehicle upgrade.
				if(!mission.IsRequestMission)
				{
					int agencyRank = MissionProgress.GetAgencyRank(agency, mission);
					if(agencyRank <= 3)
					{
						rewardsPooler.Get().SetMilestoneRank(agency, mission, agencyRank);
					}

					if(mission.template.IsInstallationMission)
					{
						rewardsPooler.Get().SetSpaceStation(agency, mission.template.installationId);
					}
				}
				else if(mission.templateInstance.HasVehicleUpgradeReward)
				{
					// The upgrade is looked up by id in the game data; if no upgrade has that id,
					// no entry is added.
					VehicleUpgrade vehicleUpgrade = System.Array.Find(astroController.simulation.gamedata.vehicleUpgrades, (VehicleUpgrade upgrade) => upgrade.id == mission.templateInstance.vehicleUpgradeRewardId);

					if(vehicleUpgrade != null)
					{
						// The upgrade entry is tagged with the friendly agency's type on joint
						// missions, and with None otherwise.
						rewardsPooler.Get().SetVehicleUpgrade(vehicleUpgrade, mission.IsJointMission ? mission.templateInstance.jointMission.friendlyAgency.type : Agency.Type.None);
					}
				}
			}
		}

		/// <summary>
		/// Null slots in penaltiesObjects are skipped, so the array may contain gaps.
		/// </summary>
		private void SetPenaltyObjects(bool active)
		{
			foreach(GameObject obj in penaltiesObjects)
			{
				if(obj == null)
					continue;
				
				obj.SetActive(active);
			}
		}

		private SimplePooler<TextSetter> penaltyPooler;
		private void SetPenalties(Mission mission, int phase)
		{
			// This matches the "complete" test in SetRewards: once the phase is passed or the
			// mission has succeeded, the penalty section is hidden.
			if(mission.currentPhaseIndex > phase || mission.IsSuccess)
			{
				SetPenaltyObjects(false);		
				return;
			}
			
			SetPenaltyObjects(true);
			
			MissionTemplate.MissionPenalty penalty = mission.template.missionPenalty;
			// Penalty amounts come from the simulation with the agency's modifiers applied. Only
			// Support and, for joint missions, Diplomacy are listed, each only when positive, as a
			// text line with an inline sprite tag.
			ModifiedMissionRewards modifiedMissionRewards = client.simulation.GetModifiedAgencyMissionPenalties(agency, mission, penalty);
			
			penaltyPooler.FreeAll();
			
			bool noPenalty = true;

			if(0 < modifiedMissionRewards.Support)
			{
				penaltyPooler.Get().text = $"-  <sprite name=Support>  {modifiedMissionRewards.Support}";
				noPenalty = false;
			}

			if(mission.IsJointMission && 0 < modifiedMissionRewards.Diplomacy)
			{
				penaltyPooler.Get().text = $"-  <sprite name={mission.templateInstance.jointMission.friendlyAgency.IconName}> {modifiedMissionRewards.Diplomacy}";
				noPenalty = false;
			}

			// The description switches to its "empty" variant when neither penalty line was added.
			if(penaltyDescriptionText)
			{
				penaltyDescriptionText.tag = noPenalty ? "MissionSchedule_Penalties_Description_Empty" : "MissionSchedule_Penalties_Description";
			}
		}

		// IHeaderData
		string IHeaderData.GetTitle(out bool localise)
		{
			localise = false; //Localised manually just below

			// The localised screen title is wrapped in a rich-text style tag, then joined to the
			// localised mission name with a single space.
			string missionScheduleTitle = "<style=\"EmphasisScheduleTitle\">" + local.Localise("missionschedule_title") + "</style>";
			
			string missionTitle = local.Localise(mission.LocalisationTag());
			
			return string.Join(" ", missionScheduleTitle, missionTitle);
		}

		public bool ShowResources()
		{
			return true;
		}

		public System.Action BackAction()
		{
			return OnBack;
		}

		/// <summary>
		/// Returns the default IFooterActionData, so this screen does not build a continue action.
		/// </summary>
		public IFooterActionData ContinueAction()
		{
			return default;
		}
		
		/// <summary>
		/// Returns to whichever mission control tab SetMission recorded. Any other state does
		/// nothing.
		/// </summary>
		private void OnBack()
		{
			switch(missionControlState)
			{
				case MissionControl.EState.MissionSelect :
				{
					astroController.gameUI.SetViewState(astroController.clientViewer.stateMissionControlMissionSelect, true);
				}
				break;
				case MissionControl.EState.PlannedMissions :
				{
					astroController.gameUI.SetViewState(astroController.clientViewer.stateMissionControlPlannedMissions, true);
				}
				break;
			}
		}
	}
}
