/*
 * Lets the player choose a training for a planned mission. SetMission lists a toggle for each
 * training the simulation accepts as valid, then preselects one. A toggle turning on calls
 * SelectTraining, which derives the modified training and fills in the stats and the matching
 * construction trait effects. Confirm sends a schedule message only when a valid training of a
 * different type from the one at open time is chosen. It first shows a confirmation popup if the
 * agency's copy of the mission already has a training; otherwise it just returns to planned
 * missions.
 */
using Valrovel.Model;
using Valrovel.Model.ConstructionTraits;
using Valrovel.Model.Modifiers;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Valrovel.Data;

namespace Valrovel.View
{
	public class MissionTrainingScreen : AstroViewElement, IHeaderData, IFooterData
	{
		[Header("Training")]
		[SerializeField]
		private MissionTrainingScreenToggle trainingToggleTemplate;
		
		[Header("Stats")]
		[SerializeField]
		private AutoLocalise missionTrainingTitle;
		[SerializeField]
		private AutoLocalise missionTrainingDescription;
		[SerializeField]
		private AutoLocalise baseStatName;
		[SerializeField]
		private TextSetter baseStatValue;
		[SerializeField]
		private AutoLocalise monthBonusName;
		[SerializeField]
		private TextSetter monthBonusValue;
		[SerializeField]
		private Image monthBonusBoostedIcon;
		[SerializeField]
		private AutoLocalise maxMonthsName;
		[SerializeField]
		private TextSetter maxMonthsValue;
		[SerializeField]
		private Image maxMonthsBoostedIcon;

		[Header("Construction Traits")]
		[SerializeField]
		private MissionTrainingScreenConstructionTraitEffect constructionTraitEffectTemplate;
		
		[Header("Buttons")]
		[SerializeField]
		private Button backButton;
		[SerializeField]
		private Button confirmButton;
		
		/// <summary>
		/// The mission's training at the time the screen was opened. Confirm compares types against
		/// it to decide whether anything changed.
		/// </summary>
		private MissionTraining cachedMissionTraining;
		/// <summary>
		/// The current selection, already adjusted by GetModifiedTraining for the mission's
		/// vehicle, recommendation and astronauts.
		/// </summary>
		private MissionTraining missionTraining;
		private Mission mission;
		private List<MissionTraining> missionTrainingList = new List<MissionTraining>();
		private SimplePooler<MissionTrainingScreenToggle> trainingTogglePooler;
		private SimplePooler<MissionTrainingScreenConstructionTraitEffect> constructionTraitPooler;
		
		/// <summary>
		/// The mission is set before the view state switches, so toggles and stats are ready when
		/// the screen appears.
		/// </summary>
		public static void Open(Mission mission)
		{
			Controller controller = Controller.Instance;
			MissionTrainingScreen missionTrainingScreen = ClientViewer.GetViewElement<MissionTrainingScreen>();
			missionTrainingScreen.SetMission(mission);

			controller.gameUI.SetViewState(controller.clientViewer.stateMissionTraining, true);
		}
		
		public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);
			
			// Removing before adding keeps a single listener per button even if AstroInitialise
			// runs more than once.
			confirmButton.onClick.RemoveListener(Confirm);
			confirmButton.onClick.AddListener(Confirm);
		
			backButton.onClick.RemoveListener(Cancel);
			backButton.onClick.AddListener(Cancel);
			
			SetAction(UIAction.Navigate_Cancel, Cancel);
			SetAction(UIAction.Navigate_Additional_Action_1, Confirm);

			// Each toggle created by the pool gets Initialise, which hooks its value-changed
			// listener.
			trainingTogglePooler = new SimplePooler<MissionTrainingScreenToggle>(trainingToggleTemplate, trainingToggleTemplate.transform.parent, 0, i => i.Initialise());

			constructionTraitPooler = new SimplePooler<MissionTrainingScreenConstructionTraitEffect>(constructionTraitEffectTemplate, constructionTraitEffectTemplate.transform.parent);
			constructionTraitEffectTemplate.gameObject.SetActive(false);
		}
		
		private void SetMission(Mission mission)
		{
			this.mission = mission;
			
			cachedMissionTraining = mission.missionTraining;
			
			trainingTogglePooler.FreeAll();
			// The simulation's game data is used when present; otherwise the list falls back to
			// the loader's game data.
			missionTrainingList = (client.simulation.gamedata.missionTrainings ?? ScriptableObjectSingleton<GameDataLoader>.instance.GameData.missionTrainings).ToList();
			
			foreach(var training in missionTrainingList)
			{
				if(IsTrainingValid(training))
				{
					trainingTogglePooler.Get().Setup(this, training);	
				}
			}

			// Preselection order: the toggle matching the mission's existing training type (the
			// last match wins), else the first toggle. If there are no toggles at all,
			// SelectTraining is called directly so the stat panel still updates. Toggle selections
			// are deferred through Delay.
			if(mission.missionTraining.type != MissionTraining.EType.None)
			{
				MissionTrainingScreenToggle selectedToggle = null;
				
				trainingTogglePooler.ForEach(item =>
				{
					if(item.MissionTraining.type == mission.missionTraining.type)
					{
						selectedToggle = item;
					}
				});
					
				if(selectedToggle != null)
				{
					this.Delay(1, () => { selectedToggle.Select(); });
				}
				else if(trainingTogglePooler.Count > 0)
				{
					this.Delay(1, () => { trainingTogglePooler[0].Select(); });
				}
				else
				{
					SelectTraining(mission.missionTraining);
				}
			}
			else if(trainingTogglePooler.Count > 0)
			{
				this.Delay(1, () => { trainingTogglePooler[0].Select(); });
			}
			else
			{
				SelectTraining(mission.missionTraining);
			}
		}

		/// <summary>
		/// Returns false when no mission is set; otherwise the simulation decides for this agency
		/// and mission.
		/// </summary>
		private bool IsTrainingValid(MissionTraining missionTraining)
		{
			return mission != null && astroController.simulation.IsAgencyMissionTrainingValid(agency, mission, missionTraining);
		}
		
		/// <summary>
		/// The base stat uses the mission's total rewards. A None or invalid training disables
		/// confirm and hides every stat widget, but still shows a title. That title comes from the
		/// "no training" tags for None, or from the training's own tags otherwise, using the crewed
		/// description when the template needs crew.
		/// </summary>
		public void SelectTraining(MissionTraining training)
		{
			missionTraining = training.GetModifiedTraining(mission.vehicle, mission.launchRecommendation, mission.astronauts);
			UnifiedMissionRewards missionRewards = mission.GetTotalMissionRewards(agency, astroController.simulation);

			if(missionTraining.type == MissionTraining.EType.None || !IsTrainingValid(missionTraining))
			{
				confirmButton.interactable = false;

				if(missionTraining.type == MissionTraining.EType.None)
				{
					missionTrainingTitle.tag = "TrainingProfile_NoTrainingSelected_Title";
					missionTrainingDescription.tag = "TrainingProfile_NoTrainingSelected_Description";
				}
				else
				{
					missionTrainingTitle.tag = missionTraining.TitleTag;
					missionTrainingDescription.tag = mission.template.minCrew > 0 ? missionTraining.CrewedDescriptionTag : missionTraining.DescriptionTag;
				}

				baseStatName.gameObject.SetActive(false);
				baseStatValue.gameObject.SetActive(false);
				
				monthBonusName.gameObject.SetActive(false);
				monthBonusValue.gameObject.SetActive(false);
				monthBonusBoostedIcon.gameObject.SetActive(false);
				
				maxMonthsName.gameObject.SetActive(false);
				maxMonthsValue.gameObject.SetActive(false);
				maxMonthsBoostedIcon.gameObject.SetActive(false);
			}
			else
			{
				confirmButton.interactable = true;
				
				missionTrainingTitle.tag = missionTraining.TitleTag;
				missionTrainingDescription.tag = mission.template.minCrew > 0 ? missionTraining.CrewedDescriptionTag : missionTraining.DescriptionTag;

				baseStatName.gameObject.SetActive(true);
				baseStatValue.gameObject.SetActive(true);
				
				monthBonusName.gameObject.SetActive(true);
				monthBonusValue.gameObject.SetActive(true);
				
				maxMonthsName.gameObject.SetActive(true);
				maxMonthsValue.gameObject.SetActive(true);

				// Effects are gathered from the payload's and the vehicle's construction traits,
				// when either exists.
				List<ConstructionTrait> constructionTraits = new List<ConstructionTrait>();
				if(mission.Payload?.ConstructionTrait != null)
				{
					constructionTraits.Add(mission.Payload.ConstructionTrait);
				}
				if(mission.vehicle?.ConstructionTrait != null)
				{
					constructionTraits.Add(mission.vehicle.ConstructionTrait);
				}

				// The stat label tag is built from the enum name, for example
				// TrainingProfile_BaseStat_Science.
				baseStatName.tag = $"TrainingProfile_BaseStat_{missionTraining.type}";
				
				// Each type shows its own base value and keeps only the trait effects related to
				// that stat, plus the two crew-tier effect types shared by every case.
				switch(missionTraining.type)
				{
					case MissionTraining.EType.Science :
					{
						baseStatValue.text = Data.instance.FormatScience(missionRewards.Science);
						RefreshConstructionTraits(
							constructionTraits,
							ConstructionTraitEffect.EType.CrewXScience,
							ConstructionTraitEffect.EType.MissionTrainingScience,
							ConstructionTraitEffect.EType.CrewTiersSame,
							ConstructionTraitEffect.EType.CrewTiersDifferent);
					} break;
					case MissionTraining.EType.Support :
					{
						baseStatValue.text = Data.instance.FormatSupport(missionRewards.Support);
						RefreshConstructionTraits(
							constructionTraits,
							ConstructionTraitEffect.EType.CrewXSupport,
							ConstructionTraitEffect.EType.MissionTrainingSupport,
							ConstructionTraitEffect.EType.CrewTiersSame,
							ConstructionTraitEffect.EType.CrewTiersDifferent);
					} break;
					case MissionTraining.EType.Funds :
					{
						baseStatValue.text = Data.instance.FormatCost(missionRewards.Funds);
						RefreshConstructionTraits(
							constructionTraits,
							ConstructionTraitEffect.EType.MissionTrainingFunds,
							ConstructionTraitEffect.EType.CrewTiersSame,
							ConstructionTraitEffect.EType.CrewTiersDifferent);
					} break;
					case MissionTraining.EType.Diplomacy:
					{
						baseStatValue.text = Data.instance.FormatDiplomacy(missionRewards.Diplomacy, mission.templateInstance.jointMission.friendlyAgency);
						RefreshConstructionTraits(
							constructionTraits,
							ConstructionTraitEffect.EType.MissionTrainingDiplomacy,
							ConstructionTraitEffect.EType.CrewTiersSame,
							ConstructionTraitEffect.EType.CrewTiersDifferent);
					} break;
					case MissionTraining.EType.LaunchReliability :
					{
						// Launch reliability is computed with LaunchRecommendation.Optimal, not
						// the mission's own recommendation.
						baseStatValue.text = $"{Data.instance.FormatLaunchReliability(client.simulation.GetAgencyVehicleReliability(agency, mission.vehicle, LaunchRecommendation.Optimal, mission.vehicle?.contractor, mission.requestMissionType, mission.astronauts.ToArray(), mission.mutatorEffects, mission.Payload))}%";
						RefreshConstructionTraits(
							constructionTraits,
							ConstructionTraitEffect.EType.CrewXLaunchReliability,
							ConstructionTraitEffect.EType.MissionTrainingVehicle,
							ConstructionTraitEffect.EType.CrewTiersSame,
							ConstructionTraitEffect.EType.CrewTiersDifferent);
					} break;
					case MissionTraining.EType.PayloadReliability :
					{
						baseStatValue.text = $"{Data.instance.FormatPayloadReliability(client.simulation.GetAgencyPayloadReliability(agency, mission, mission.vehicle))}%";
						// These values are truncated to int before formatting. A MonthBonus of 2.5
						// shows as 2, and with MaxMonths 4 the maximum shows as (int)10.0 = 10.
						monthBonusValue.text = $"{Data.instance.FormatPayloadReliability((int)missionTraining.MonthBonus, true)}%";
						maxMonthsValue.text = $"{Data.instance.FormatPayloadReliability((int)(missionTraining.MonthBonus * missionTraining.MaxMonths), true)}%";

						RefreshConstructionTraits(
							constructionTraits,
							ConstructionTraitEffect.EType.CrewXPayloadReliability,
							ConstructionTraitEffect.EType.MissionTrainingPayload,
							ConstructionTraitEffect.EType.CrewTiersSame,
							ConstructionTraitEffect.EType.CrewTiersDifferent);
					} break;
				}
				
				if(missionTraining.type != MissionTraining.EType.PayloadReliability)
				{
					// For the other types, the maximum is MonthBonus times MaxMonths; for example,
					// 5 and 3 display as +15 with the localised percentage format.
					monthBonusValue.text = $"+{local.Localise("PercentageValue", "value", missionTraining.MonthBonus)}";
					maxMonthsValue.text = $"+{local.Localise("PercentageValue", "value", missionTraining.MonthBonus * missionTraining.MaxMonths)}";
				}
			}
		}

		/// <summary>
		/// The pool is cleared first, then one entry is added for each effect whose type is in
		/// validTypes. Null traits are skipped, and a trait with several matching effects adds
		/// several entries.
		/// </summary>
		private void RefreshConstructionTraits(IEnumerable<ConstructionTrait> constructionTraits, params ConstructionTraitEffect.EType[] validTypes)
		{
			constructionTraitPooler.FreeAll();

			foreach(var constructionTrait in constructionTraits)
			{
				if(constructionTrait == null)
				{
					continue;
				}

				foreach(var effect in constructionTrait.Effects)
				{
					if(validTypes.Contains(effect.Type))
					{
						constructionTraitPooler.Get().SetEffect(mission, constructionTrait, effect);
					}
				}
			}
		}

		private void Cancel()
		{
			// Goes back to the planned missions tab, focused on this mission.
			MissionControl.Open(MissionControl.EState.PlannedMissions, mission);
		}

		private void Confirm()
		{
			// The confirm sound only plays when the last input came from a controller.
			if(ActiveInputDeviceTracker.LastSourceWasController)
			{
				AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
			}
			
			// Only a valid training whose type differs from the one at open time leads to sending.
			// Both branches return, so Cancel below is skipped.
			if(IsTrainingValid(missionTraining) && cachedMissionTraining.type != missionTraining.type)
			{
				// Looks up the agency's own copy of this mission by guid; a popup is needed only
				// if that copy already has a training.
				Mission serverMission = agency.missions.Find(x => x.guid == mission.guid);

				if(serverMission != null && serverMission.missionTraining.type != MissionTraining.EType.None)
				{
					GenericPopupElement popup = clientViewer.GetPopup<GenericPopupElement>(clientViewer.genericPopupPrefab);

					// The cancel option only closes the popup; the confirm option runs OnConfirm.
					popup.Setup("MissionControl_CrewTrainingLaunch_Scrap_Message_Title",
								"MissionControl_CrewTrainingLaunch_Scrap_Message_Description", 
								false,
								new GenericPopupElement.Option("MissionControl_CrewTrainingLaunch_Scrap_Message_Cancel", UIAction.Navigate_Cancel),
								new GenericPopupElement.Option("MissionControl_CrewTrainingLaunch_Scrap_Message_Confirm", UIAction.Navigate_Additional_Action_1, OnConfirm));
					popup.variables.Set("name", local.Localise(mission.LocalisationTag()));
				}
				else
				{
					OnConfirm();
				}
				return;
			}
			
			void OnConfirm()
			{
				// The astronauts are sent as guids, and the launch turn and recommendation are
				// unchanged. The plan state is set to Editing.
				client.Send(new NetMessages.MissionScheduleOrReschedule()
				{
					agency = agency,
					missionGuid = mission.guid,
					astronauts = mission.astronauts.Select(c => c.guid).ToArray(),
					missionTraining = missionTraining,
					launchTurn = mission.launchTurn,
					launchRecommendation = mission.launchRecommendation,
					planState = Mission.EPlanState.Editing
				});
				
				// Reopens mission control on planned missions, with the plan screen in its
				// Training state.
				MissionControl.Open(MissionControl.EState.PlannedMissions, mission, MissionPlanScreen.EState.Training);
			}
			
			// Reached when the selection is invalid or has the same type as at open time; the
			// screen is left without sending anything.
			Cancel();
		}

		// IHeaderData
		string IHeaderData.GetTitle(out bool localise)
		{
			localise = true;
			// This is a tag; the header localises it because localise is true.
			return "missiontraining_title";
		}

		public bool ShowResources()
		{
			return true;
		}

		public System.Action BackAction()
		{
			return Cancel;
		}

		IFooterActionData IFooterData.ContinueAction()
		{
			// The footer's continue action goes through the same Confirm path as the button and
			// the input action.
			return new IFooterActionData
			{
				action = Confirm
			};
		}
	}
}
