/*
 * Drives the title menu. AstroInitialise wires each menu, credits and social button to its
 * handler, creates the pool that pairs carousel options with Toggles, and fills both version
 * labels; it must run before OnVisible, which uses that pool. Each time the screen becomes visible
 * it hides the mission buttons panel, sets Continue and Load from a callback-based save check, and
 * shows the carousel starting at its first option. Carousel toggles and their UIOnClicks both lead
 * to SetCarouselOption, and the carousel button opens the selected option's url. Most menu
 * handlers hand control to another context and give it EnterTitleContext as the way back.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using Valrovel.Tutorial;
using Valrovel.Model;

namespace Valrovel.View
{
	public class TitleScreen : AstroViewElement
	{
		/// <summary>
		/// One carousel entry: header and subheader are assigned as AutoLocalise tags, and a null
		/// or empty url makes the carousel button do nothing.
		/// </summary>
		[Serializable]
		public class CarouselOption
		{
			public Texture image;
			public string header;
			public string subheader;
			public string url;
		}

		public enum Mode
		{
			Default
		}

		[Header("UI View States")]
		[SerializeField] private UIViewState defaultState;

		[Header("Carousel")]
		[SerializeField] private Button carouselButton;
		[SerializeField] private RawImage carouselImage;
		[SerializeField] private AutoLocalise carouselHeaderText;
		[SerializeField] private AutoLocalise carouselSubHeaderText;
		[SerializeField] private Toggle togglePrefab;
		[SerializeField] private RectTransform toggleParent;
		/// <summary>
		/// Pool keyed by CarouselOption that creates Toggles from togglePrefab under toggleParent,
		/// with SetupCarouselToggle passed as its setup callback.
		/// </summary>
		MonoBehaviourPooler<CarouselOption, Toggle> toggles;

		[Header("Buttons")]
		[SerializeField] private Button continueButton;
		[SerializeField] private Button newGameButton;
		[SerializeField] private Button scenarioButton;
		[SerializeField] private Button loadGameButton;
		[SerializeField] private Button optionsButton;
		[SerializeField] private Button spacepediaButton;
		[SerializeField] private Button exitGameButton;

		[Header("Credits")]
		[SerializeField] private Button creditsButtonPC;
		[SerializeField] private Button credutsButtonConsole;

		[Header("Social")]
		[SerializeField] private Button discordButton;
		[SerializeField] private Button steamButton;

		[Header("Version Number")]
		[SerializeField] private TextSetter versionTextSetter;
		[SerializeField] private TextSetter versionTextSetterXbox;

		[Header("Temporary Mission Selector")]
		[HideInInspector, SerializeField] private Transform missionButtonsParent;

		[Header("Debug")]
		[SerializeField] private bool showDebugPrototype = default;
		[SerializeField] private List<CarouselOption> carouselOptions;
		/// <summary>
		/// Null until the first SetCarouselOption call; compared by reference to skip reselecting
		/// the same option.
		/// </summary>
		private CarouselOption selectedOption;
		private bool safeAreaShown = false;

		/// <summary>
		/// True when the last tracked input source was keyboard-and-mouse or mouse alone.
		/// </summary>
		private bool IsKBAMActive => MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.lastSource == ActiveInputDeviceTracker.SourceType.KeyboardAndMouse || MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.lastSource == ActiveInputDeviceTracker.SourceType.Mouse;

		public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);

			this.continueButton.onClick.AddListener(this.ContinueGame);
			this.newGameButton.onClick.AddListener(this.NewGame);
			this.scenarioButton.onClick.AddListener(this.Scenario);
			this.loadGameButton.onClick.AddListener(this.LoadGame);
			this.optionsButton.onClick.AddListener(this.Options);
			this.spacepediaButton.onClick.AddListener(this.Spacepedia);
			this.creditsButtonPC.onClick.AddListener(this.Credits);
			this.credutsButtonConsole.onClick.AddListener(this.Credits);
			this.exitGameButton.onClick.AddListener(this.ExitGame);
			this.discordButton.onClick.AddListener(OpenDiscordLink);
			this.steamButton.onClick.AddListener(OpenStorePage);

			// Carousel
			toggles = new MonoBehaviourPooler<CarouselOption, Toggle>(togglePrefab, toggleParent, SetupCarouselToggle);
			// selectedOption is read when the button is clicked, not when the listener is added,
			// so the link always follows the current carousel choice.
			carouselButton.onClick.AddListener(() => { if (!string.IsNullOrEmpty(selectedOption.url)) { Application.OpenURL(selectedOption.url); } });

			// Both the standard and Xbox version labels receive the same version string from the
			// controller.
			this.versionTextSetter.text = this.versionTextSetterXbox.text = astroController.version;
		}

		private void OpenDiscordLink()
		{
			Application.OpenURL("https://discord.gg/AMxZjVJ");
		}

		private void OpenStorePage()
		{
			// Any exception from the Steamworks overlay call falls back to opening the same page
			// through Application.OpenURL.
			try
			{
				Steamworks.SteamFriends.ActivateGameOverlayToWebPage("https://store.steampowered.com/app/765810/Mars_Horizon/");
			}
			catch
			{
				Application.OpenURL("https://store.steampowered.com/app/765810/Mars_Horizon/");
			}
		}

		private void SwitchXboxAccount()
		{
		}

		/// <summary>
		/// Existing listeners are removed before new ones are added, so running setup again on the
		/// same toggle does not stack handlers for an older option. The toggle path reacts only
		/// when switched on, while the UIOnClicks path reacts on every click.
		/// </summary>
		void SetupCarouselToggle(CarouselOption option, Toggle toggle)
		{
			// Setup
			var keys = toggle.GetComponent<UIOnClicks>();

			toggle.onValueChanged.RemoveAllListeners();
			toggle.onValueChanged.AddListener(active => { if (active) { SetCarouselOption(option); } });

			keys.onClick.RemoveAllListeners();
			keys.onClick.AddListener(() => { SetCarouselOption(option); });
		}

		void SetCarouselOption(CarouselOption option)
		{
			// Besides skipping needless work, this return ends the re-entrant call caused by
			// setting isOn below: isOn = true fires onValueChanged(true), which calls this method
			// again with the same option.
			if (option == selectedOption)
			{
				return;
			}

			// Assigned before isOn is set so that the re-entrant call from the toggle already sees
			// this option as selected and returns at once.
			selectedOption = option;

			carouselImage.texture = option.image;
			carouselHeaderText.tag = option.header;
			carouselSubHeaderText.tag = option.subheader;

			// Turns the option's toggle on, so a choice made through UIOnClicks is also shown on
			// the toggle row.
			toggles.Get(option).isOn = true;
		}

		/// <summary>
		/// Disables Continue and Load at once and re-enables them only if the save-check callback
		/// reports saves, so neither can be pressed while the check is pending.
		/// </summary>
		public void ResetProfileElements()
		{
			safeAreaShown = false;
			this.continueButton.interactable = false;
			this.loadGameButton.interactable = false;
			Saves.HasSaveInfo(hasSaves =>
			{
				this.continueButton.interactable = hasSaves;
				this.loadGameButton.interactable = hasSaves;
			});
		}

		protected override void OnVisible()
		{
			base.OnVisible();

			// Just making sure after a save happens, we close the mission buttons panel
			missionButtonsParent.gameObject.SetActive(false);

			// Unlike ResetProfileElements, the buttons are not disabled first, so they keep their
			// earlier state until this callback runs.
			Saves.HasSaveInfo(hasSaves =>
			{
				this.continueButton.interactable = hasSaves;
				this.loadGameButton.interactable = hasSaves;
			});

			// Each carousel option gets an active pooled toggle before the first one is selected,
			// since SetCarouselOption looks that toggle up with toggles.Get.
			toggles.SetActive(this.carouselOptions, true);
			// carouselOptions needs at least one entry, since element 0 is read here. If option 0
			// is still selected from an earlier showing, SetCarouselOption returns early and
			// nothing changes.
			SetCarouselOption(this.carouselOptions[0]);
		}


		/// <summary>
		/// Looks up the newest save through a callback, then starts the coroutine that loads it.
		/// </summary>
		public void ContinueGame()
		{
			Saves.GetNewestSave(info =>
			{
				this.StartCoroutine(this.ContinueGameCo(info));
			});
		}

		/// <summary>
		/// Enters the load-game context, waits half a second of scaled time, then loads the save.
		/// On failure it returns to the title context, sets up a load-error popup with a single OK
		/// option bound to Navigate_Confirm, and refreshes the popups.
		/// </summary>
		System.Collections.IEnumerator ContinueGameCo(SaveInfo save)
		{
			this.astroController.clientViewer.EnterLoadGameContext();

			yield return new WaitForSeconds(0.5f);

			this.astroController.clientViewer.LoadAndEnterGame(save, success =>
			{
				if (!success)
				{
					this.astroController.clientViewer.EnterTitleContext();

					this.astroController.clientViewer.GetPopup<GenericPopupElement>(this.astroController.clientViewer.genericPopupPrefab).Setup(
						"Load_Save_Title_LoadError",
						"Load_Save_Prompt_LoadError",
						new GenericPopupElement.Option("button_ok", UIAction.Navigate_Confirm));

					this.astroController.gameUI.RefreshPopups(true);
				}
			});
		}

		public void NewGame()
		{
			ClientViewer.GetViewElement<NewGameScreen>().EnterAgencySelect(null, this.astroController.clientViewer.EnterTitleContext);
		}

		public void Scenario()
		{
			this.astroController.clientViewer.EnterScenarioSelectionContext();
		}

		public void LoadGame()
		{
			LoadSaveGameScreen v = ClientViewer.GetViewElement<LoadSaveGameScreen>();
			v.EnterLoadContext(LoadSaveGameScreen.Origin.Title, PauseScreen.Source.Default);
		}

		public void Spacepedia()
		{
			this.astroController.clientViewer.EnterSpacepediaContext(() => {
				clientViewer.EnterTitleContext();
			});
		}

		public void Options()
		{
			ClientViewer.GetViewElement<OptionsScreen>().EnterDefaultState(true, false, this.astroController.clientViewer.EnterTitleContext);
		}

		public void Credits()
		{
			this.astroController.clientViewer.EnterTitleCreditsContext(this.astroController.clientViewer.EnterTitleContext);
		}

		public void ExitGame()
		{
			// Quitting happens only through the popup's Quit option; Cancel carries no callback
			// and just dismisses it.
			this.QuitWarningPopup(() => Application.Quit());
		}

		private void QuitWarningPopup(Action confirmCallback)
		{
			// Only the quit option, bound to Navigate_Additional_Action_1, receives
			// confirmCallback; the cancel option is bound to Navigate_Cancel.
			this.astroController.clientViewer.GetPopup<GenericPopupElement>(this.astroController.clientViewer.genericPopupPrefab).Setup(
				"Popup_ExitWarning_Title",
				"Popup_ExitWarning_Prompt",
				new GenericPopupElement.Option("General_Cancel", UIAction.Navigate_Cancel),
				new GenericPopupElement.Option("General_Quit", UIAction.Navigate_Additional_Action_1, confirmCallback));
		}

		Vector2 padding = new Vector2(50, 50);
		Vector2 spacing = new Vector2(10, 2);
		Vector2 titleSize = new Vector2(200, 36);
		Vector2 buttonSize = new Vector2(200, 36);
		int columns = 5;
		int maxScrollViewMaxAmountVisible = 6;
		Vector2 containerScrollPosition, missionScrollPosition, missionTypeScrollPosition, missionTaskScrollPosition, missionPayloadScrollPosition, missionLaunchEventsScrollPosition, marsReadinessScrollPosition;
		Data.MissionTemplateInstance[] templateInstances;
		Data.MissionTemplate.RequestMissionType[] requestMissionTypes;
		PhaseAndTask[] phasesAndTasks;
		Data.Payload[] payloads, marsMissionPayloads;
		Mission.LaunchResult.LaunchEvent[] launchEvents;
		Data.MarsReadiness.MarsReadinessThreshold[] marsReadinessThresholds;
		Data.MarsReadiness.MarsReadinessThreshold experienceThreshold, expertiseThreshold, preparationThreshold;
		Data.MarsReadiness marsReadiness;

		/// <summary>
		/// Pairs a mission template with a phase and task position held in one IntVector2.
		/// </summary>
		public class MissionTask
		{
			public Data.MissionTemplate mission;
			public IntVector2 phaseAndTask;

			public MissionTask(Data.MissionTemplate mission, IntVector2 phaseAndTask)
			{
				this.mission = mission;
				this.phaseAndTask = phaseAndTask;
			}
		}

		Data.MissionTemplateInstance selectedTemplateInstance;
		Data.MissionTemplate.RequestMissionType selectedRequestMissionType;
		/// <summary>
		/// Wrapped in Nullable so that "no selection" is null rather than a default struct with
		/// null phase and task and zero indices.
		/// </summary>
		PhaseAndTask? selectedPhaseAndTask;
		Data.Payload selectedPayload;
		Mission.LaunchResult.LaunchEvent selectedLaunchEvent;
		private bool showPayloadVariantsPrevious = false;
		private bool showPayloadVariantsCurrent = false;
		private bool isPrototypeActive = false;

		private GUIStyle buttonStyle;

		/// <summary>
		/// Holds a phase and one of its tasks together with their indices within the template.
		/// </summary>
		struct PhaseAndTask
		{
			public Data.MissionTemplate.Phase phase;
			public int phaseIndex;
			public Data.MissionTemplate.Phase.Task task;
			public int taskIndex;

			public PhaseAndTask(Data.MissionTemplate.Phase phase, int phaseIndex, Data.MissionTemplate.Phase.Task task, int taskIndex)
			{
				this.phase = phase;
				this.phaseIndex = phaseIndex;
				this.task = task;
				this.taskIndex = taskIndex;
			}
		}
	}
}
