/*
 * Runs the in-mission play screen. A Mission is set up and the phase and task intro timelines
 * play. During ActionSelect the player queues payload module actions. End Turn switches to
 * ActionResolution, where each queued action goes through setup, a reliability roll, an event
 * popup and resource swoosh animations before control returns to ActionSelect. A
 * MissionGameplaySimulation holds the game state; the screen assigns its callbacks and pushes
 * values into the resources bar, the heat and drift dials and the action queue. Coroutines chain
 * the steps, and the static SkipRequested flag, raised in Update while IsSkippable is true, cuts
 * every WaitForSecondsSkippable wait short.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Valrovel.Model.AstronautTraits;
using Valrovel.Tutorial;
using Valrovel.View.Cinematics;
using Valrovel.View.Elements.MissionGameplay;
using Valrovel.View.MissionGameplay;
using Valrovel.Common.Utilities;

namespace Valrovel.View
{
	/// <summary>
	/// Implements ITutorialBackground so tutorial popups can ask for a background colour that suits
	/// the current task backdrop. The base class stores the current mode as an int, which is why
	/// every comparison below casts a Mode value to int, while GetMode&lt;Mode&gt;() reads it back
	/// as the enum.
	/// </summary>
	public class MissionGameplayScreen : AstroViewElement, ITutorialBackground
	{
		/// <summary>
		/// Each value is passed to SetMode, and SetAction binds inputs per mode. The same UIAction
		/// can therefore end the turn in ActionSelect, ignore an event in ActionResolution and
		/// continue past the task card in TaskMessage.
		/// </summary>
		public enum Mode
		{
			ActionSelect,
			ActionResolution,
			MissionSummary,
			IntroSequence,
			TaskMessage
		}

		/// <summary>
		/// Cast to int and sent to Scene.SetPayloadLightAnimation. Declaration order fixes the
		/// numbers the scene receives: Off 0, Positive 1, Primed 2, Negative 3. Reordering these
		/// members changes what the scene is told.
		/// </summary>
		private enum PayloadLightState
		{
			Off,
			Positive,
			Primed,
			Negative
		}

		/// <summary>
		/// One lit payload light. lightName is Light1, Light2 and so on, numbered from the list
		/// length at the moment the light was added.
		/// </summary>
		private struct LightState
		{
			public string lightName;

			public PayloadLightState state;
		}

		/// <summary>
		/// Chooses where a swoosh starts and ends in AnimateResources. In SwooshComplete only
		/// SpaceToTask and CurrentActionToTask can bump a counter; TaskToSpace, PayloadToSpace and
		/// AdditionalTaskToSpace instead reveal the payload icon the swoosh landed on.
		/// </summary>
		public enum ResourceTransition
		{
			TaskToSpace,
			SpaceToPayload,
			PayloadToSpace,
			SpaceToTask,
			AdditionalTaskToSpace,
			CurrentActionToTask
		}

		[Header("Interaction")]
		[SerializeField] private Button menuButton = null;
		[SerializeField] private Button restartButton = null;

		[Header("Objective")]
		[SerializeField]
		private Button openMissionBriefing = null;

		[Header("Resources")]
		[SerializeField]
		private MissionGameplayResourcesBar resourcesBar = null;
		[SerializeField] private MissionGameplayResourceElement resourceTemplate = null;
		/// <summary>
		/// FormerlySerializedAs lets Unity load values saved under the name heatBar into this
		/// field, so scenes and prefabs keep their reference.
		/// </summary>
		[FormerlySerializedAs("heatBar")]
		[SerializeField]
		private MissionGameplayHeatBar heatDial = null;
		[SerializeField]
		private MissionGameplayDriftDial driftDial = null;
		[SerializeField]
		private MissionGameplayRadiationElement radiationElement = null;
		[SerializeField]
		private MissionGameplayBonusObjectiveElement bonusObjectiveElement = null;

		[Header("Turn Info Bar")]
		[SerializeField]
		private GameObject turnRemaingParent = null;

		[SerializeField] private LocalisationVariables turnsRemaining = null;

		[SerializeField] private TextMeshProUGUI turnsRemainingText = null;

		[SerializeField] private LocalisationVariables actionsRemaining = null;

		[Space]
		[SerializeField]
		private GameObject lastTurnParent = null;

		[SerializeField]
		private Transform lastTurnIcon = null;

		[SerializeField]
		private Image lastTurnGlow = null;

		[Space]
		[SerializeField]
		private float fromScaleIcon = 0;

		[SerializeField]
		private float toScaleIcon = 0;

		[Space]
		[SerializeField]
		private float fromAlphaGlow = 0;

		/// <summary>
		/// PulseTurnsRemaining tweens the last-turn glow alpha and icon scale to toAlphaGlow and
		/// toScaleIcon over one second, then yoyos back, looping.
		/// </summary>
		[SerializeField]
		private float toAlphaGlow = 0;

		[Header("Modules")]
		[SerializeField]
		private MissionGameplayModuleElement moduleTemplate = null;

		[SerializeField] private Transform modulesParent = null;

		[SerializeField] private CanvasGroup modulesCanvasGroup = null;

		[SerializeField]
		private MissionGameplayPowerModuleElement powerModule = null;

		[Header("Systems Check")]
		[SerializeField] private Animator systemsCheckAnimator = null;

		[SerializeField] private Animator systemsCheckPopupAnimator = null;

		[SerializeField] private AutoLocalise systemsCheckTitle = null;

		[SerializeField] private AutoLocalise systemsCheckDesc = null;

		[Header("Actions Queue")]
		[SerializeField]
		private MissionGameplayActionQueue actionQueue = null;

		[SerializeField] private Button resetQueueButton = null;

		[SerializeField] private Button undoLastButton = null;

		[SerializeField] private Button endTurnButton = null;

		[SerializeField] private CanvasGroup endTurnButtonCg = null;

		[SerializeField]
		private CanvasGroup previewIgnoreCg = null;

		[SerializeField]
		private Button completeTaskButton = null;

		[Header("Events Popup")]
		[SerializeField]
		private Animator eventAnimator = null;

		[SerializeField] private AutoLocalise eventTitle = null;

		[SerializeField] private AutoLocalise eventDescription = null;

		[SerializeField]
		private MissionGameplayActionElement eventActionPreview = null;

		[SerializeField] private Button ignoreButton = null;

		[SerializeField] private UIOnClicks ignoreOnClicks = null;

		[SerializeField]
		private Button resistButton = null;

		[SerializeField] private UIOnClicks resistOnClicks = null;

		[SerializeField] private MissionGameplayCostElement costTemplate = null;

		[SerializeField] private Transform negativeEventIcon = null;

		[SerializeField] private Transform positiveEventIcon = null;

		[SerializeField] private Color resistExplanationTextColor = default;

		[SerializeField] private Color costExplanationTextColor = default;

		[SerializeField]
		private Color positiveExplanationTextColor = default;

		[Header("Reliability")]
		[SerializeField]
		private Image ReliabilityBar = null;

		[SerializeField] private TextSetter positivePercentageText = null;

		[SerializeField] private TextSetter criticalPercentageText = null;

		[SerializeField] private RectTransform NeutralMarker = null;

		[SerializeField] private RectTransform PositiveMarker = null;

		[SerializeField] private RectTransform rollArea = null;
		/// <summary>
		/// Lerp rates per second for the roll marker in ReliabilityRollAnim. Each frame closes
		/// Time.deltaTime times the rate of the remaining gap, so 1.5 at 60 fps closes 2.5% of the
		/// gap per frame. The skipped rate replaces it once SkipRequested is set.
		/// </summary>
		[Space]
		public float baseReliabilityRollSpeed = 1.5f;

		public float skippedReliabilityRollSpeed = 5.5f;

		[SerializeField] private TextSetter reliabilityText = null;

		/// <summary>
		/// The point on the 0..1 reliability bar where the roll stops. SetupReliabilityBar picks it
		/// at random inside the band matching the event's attribute, and ReliabilityRollAnim reads
		/// it, so the setup has to run first for each action.
		/// </summary>
		private float reliabilityResultTargetValue = 0;

		[Header("Payload Resources")]
		[SerializeField]
		private Transform payloadResourcesInParent = null;

		[SerializeField] private Transform payloadResourcesOutParent = null;

		[SerializeField]
		private MissionGameplayPayloadResourceElement payloadResourceTemplate = null;

		[Header("Swooshes")]
		[SerializeField]
		private float swooshDelay = 0.1f;

		[Header("Skip Behaviour")]
		[SerializeField]
		private GameObject skipPromptObject = null;

		/// <summary>
		/// Speed-up used when skipping. SkipCurrentTimeline plays the remaining timeline in
		/// remaining/factor seconds; with the default 5, ten seconds left takes two. Update also
		/// sets it as the current action tween's timeScale.
		/// </summary>
		[SerializeField] private float timelineSkipSpeedup = 5f;

		/// <summary>
		/// Used like a stack during ActionSelect: each queued action adds a light and undo pops the
		/// newest. During resolution, index 0 is the light of the action being resolved.
		/// </summary>
		private List<LightState> payloadLightStates = new List<LightState>();

		/// <summary>
		/// Cost icons placed under the resist button for the current event.
		/// ActionResolutionEventPopup returns them to Pooler.instance before it fills the next
		/// popup, so icons do not pile up across events.
		/// </summary>
		private List<MissionGameplayCostElement> spawnedCostElements = new List<MissionGameplayCostElement>();

		[Header("Intro Timelines Control")]
		[SerializeField] private CanvasGroup rootCanvasGroup = null;

		/// <summary>
		/// The groups that SetMainUI fades together. They are hidden while the intro cards play and
		/// fade back in when the task outro stops.
		/// </summary>
		[SerializeField] private CanvasGroup[] mainCanvasGroups = null;

		[SerializeField] private PlayableDirector phaseIntroTimeline = null;

		[SerializeField] private PlayableDirector taskIntroTimeline = null;

		[SerializeField] private PlayableDirector taskOutroTimeline = null;

		[SerializeField] private GameObject phaseCard = null;

		[SerializeField] private GameObject taskCard = null;

		[Header("Phase Intro Card")]
		[SerializeField]
		private AutoLocalise phaseBodyText = null;
		[SerializeField] private AutoLocalise phaseMissionText = null;

		[SerializeField] private AutoLocalise phaseDateText = null;

		[Header("Task Intro Card")]
		[SerializeField]
		private AutoLocalise taskNameText = null;

		[SerializeField] private RectTransform taskCardResourceParent = null;

		[SerializeField] private RectTransform taskCardMechanicParent = null;

		[SerializeField] private MissionGameplayMechanic taskCardMechanicTemplate = null;

		[SerializeField] private CanvasGroup taskCardCg = null;

		[Header("Dark Mode Targets")]
		[SerializeField] private UIDarkMode[] darkModeImages = null;

		[Header("Tutorial Backgrounds")]
		[SerializeField]
		private Color defaultBackgroundColor = default;

		[FormerlySerializedAs("jupiterBackgroundColor")]
		[SerializeField]
		private Color saturnBackgroundColor = default;

		/// <summary>
		/// Animator parameter hashes cached once, so setting a trigger does not hash the string on
		/// every call.
		/// </summary>
		private static readonly int @in = Animator.StringToHash("In");

		private static readonly int @out = Animator.StringToHash("Out");

		/// <summary>
		/// Static so the static WaitForSecondsSkippable can read it without an instance. Update
		/// sets it when the scene reports a skip press, and each skippable step clears it before it
		/// starts waiting.
		/// </summary>
		public static bool SkipRequested { get; private set; }

		private Camera uICam = null;

		/// <summary>
		/// Each pooler maps a data key to a spawned UI element. Callers pass the keys to show to
		/// SetActive, configure each pair through MapActive, and look an element up again with
		/// Get(key).
		/// </summary>
		private MonoBehaviourPooler<Data.MissionResourceModifier, MissionGameplayMechanic> taskCardMechanicPooler = null;

		private MonoBehaviourPooler<Data.MissionResource, MissionGameplayResourceElement> taskCardResourcesPooler =
			null;

		private MonoBehaviourPooler<Data.Payload.Module, MissionGameplayModuleElement> modulesPooler = null;

		/// <summary>
		/// Input icons gathered at the payload while an action resolves. The out pooler holds the
		/// action's output icons and the radiation check's icons. The modified pooler holds extra
		/// input icons an event adds; it shares payloadResourcesInParent with this one.
		/// </summary>
		private MonoBehaviourPooler<MissionGameplayScene.SwooshParameters, MissionGameplayPayloadResourceElement>
			payloadResourcesInPooler = null;

		private MonoBehaviourPooler<MissionGameplayScene.SwooshParameters, MissionGameplayPayloadResourceElement>
			payloadResourcesOutPooler = null;

		private MonoBehaviourPooler<MissionGameplayScene.SwooshParameters, MissionGameplayPayloadResourceElement>
			payloadResourcesInModifiedPooler = null;

		/// <summary>
		/// Fetched from MissionSim in SetupMission. RefreshModules builds module elements from this
		/// list, and RefreshModuleAvailability looks each of them up in the pooler.
		/// </summary>
		private List<Data.Payload.Module> activeModules = null;

		/// <summary>
		/// Queued actions still affordable under the outcome currently previewed in the event
		/// popup. SpawnEventPopup sets it, the resist hover handlers swap it, and IsActionValid
		/// reads it. It stays null until the first popup.
		/// </summary>
		private List<Data.MissionAction> validActions = null;

		private List<Data.MissionAction> allActions = null;

		/// <summary>
		/// Maps every action of every active module to that module's element. RefreshModules clears
		/// and rebuilds it together with allActions.
		/// </summary>
		private IDictionary<Data.MissionAction, MissionGameplayModuleElement> actionModuleCache = null;

		private int selectedActionIndex = 0;

		private int selectedQueuedActionIndex = 0;

		private Action onMissionEnd = null;

		private bool isSkippable = false;

		private bool playTestMode = false;

		public MissionGameplaySimulation MissionSim { get; private set; }

		public Simulation GameSim
		{
			get { return astroController.simulation; }
		}

		public Mission Mission { get; private set; }

		public bool IsSkippable
		{
			get { return isSkippable; }
			set { skipPromptObject.SetActive(isSkippable = value); }
		}

		public MissionGameplayResourceElement ResourceTemplate
		{
			get { return resourceTemplate; }
		}

		public MissionGameplayScene Scene { get; private set; }

		public MissionGameplayResourcesBar ResourcesBar
		{
			get { return resourcesBar; }
		}

		private PlayableDirector activePlayable = null;

		private bool skippingIntroTimeline = false;

		/// <summary>
		/// Action slots resolved this turn. Power_Generation adds its Power output instead of one.
		/// ActionResolutionEventAnimationsOut compares it with MaxActionCount -
		/// CurrentUnusedActions to detect the last action before running the systems check.
		/// </summary>
		private int actionCounter = 0;

		/// <summary>
		/// True from the start of RunMissionIntroductions until the delayed Play call, so
		/// SkipCurrentTimeline ignores presses before the timeline is running.
		/// </summary>
		private bool initialWait = false;

		/// <summary>
		/// Written by AnimateSystemCheckHeat. When it is true, AnimateSystemsCheck leaves out the
		/// radiation check.
		/// </summary>
		private bool willHeatCheckFail = false;

		/// <summary>
		/// True while an event popup waits for Ignore or Resist. CheckControllerCursor uses it to
		/// keep the controller cursor on during ActionResolution, and OnSourceSwitched uses it to
		/// drop a resist preview.
		/// </summary>
		private bool eventPopupActive = false;

		/// <summary>
		/// The tween that moves the next queued action into the current slot. Update raises its
		/// timeScale when the player skips.
		/// </summary>
		private Tween currentActionTween;

		private float missionStartTime = 0;

		/// <summary>
		/// Template id. Playing this mission, or having completed it as a milestone, lets positive
		/// crew events use the EVA screen effect.
		/// </summary>
		private const string MultiCrewEvaMissionId = "milestone_multicrew_eva";

		/// <summary>
		/// Resource names that get special handling. Heat and Drift have their own dials instead of
		/// bar entries, and Heat and Radiation special actions trigger the systems check.
		/// </summary>
		private const string Heat = "Heat";

		private const string Radiation = "Radiation";

		private const string Drift = "Drift";

		/// <summary>
		/// One-time wiring. It creates the poolers from template elements and hides the templates
		/// so only pooled copies show. It adds button listeners, binds inputs per Mode and
		/// subscribes to timeline stop events. SetupMission depends on the poolers created here.
		/// </summary>
		public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);
			uICam = controller.uICamera;
			resourcesBar.Initialise(this);
			actionQueue.Initialise(this);
			if (bonusObjectiveElement != null)
				bonusObjectiveElement.Initialise(this);

			taskCardResourcesPooler =
				new MonoBehaviourPooler<Data.MissionResource, MissionGameplayResourceElement>(resourceTemplate,
					taskCardResourceParent);
			resourceTemplate.gameObject.SetActive(false);
			costTemplate.gameObject.SetActive(false);

			// ModulesCleanup is handed to the modules pooler here; it clears a module element's
			// inner pooler.
			modulesPooler = new MonoBehaviourPooler<Data.Payload.Module, MissionGameplayModuleElement>(moduleTemplate,
				modulesParent, null, ModulesCleanup);
			moduleTemplate.gameObject.SetActive(false);

			payloadResourcesInPooler = new MonoBehaviourPooler<MissionGameplayScene.SwooshParameters,
				MissionGameplayPayloadResourceElement>(payloadResourceTemplate, payloadResourcesInParent);
			payloadResourcesOutPooler = new MonoBehaviourPooler<MissionGameplayScene.SwooshParameters,
				MissionGameplayPayloadResourceElement>(payloadResourceTemplate, payloadResourcesOutParent);
			payloadResourcesInModifiedPooler = new MonoBehaviourPooler<MissionGameplayScene.SwooshParameters,
				MissionGameplayPayloadResourceElement>(payloadResourceTemplate, payloadResourcesInParent);
			payloadResourceTemplate.gameObject.SetActive(false);

			taskCardMechanicPooler =
				new MonoBehaviourPooler<Data.MissionResourceModifier, MissionGameplayMechanic>(
					taskCardMechanicTemplate,
					taskCardMechanicParent);
			taskCardMechanicTemplate.gameObject.SetActive(false);

			endTurnButton.onClick.AddListener(OnEndTurnPressed);
			undoLastButton.onClick.AddListener(RemoveLastAction);
			resetQueueButton.onClick.AddListener(ResetActionQueue);
			if (completeTaskButton != null)
				completeTaskButton.onClick.AddListener(TryCompleteTask);
			if (openMissionBriefing != null)
				openMissionBriefing.onClick.AddListener(OpenMissionBriefing);
			menuButton.onClick.AddListener(OpenPauseMenu);
			restartButton.onClick.AddListener(TryRestartTask);

			// Additional_Action_1 and Additional_Action_2 are bound twice, once per mode, so one
			// press acts only for the mode the screen is in.
			SetAction(UIAction.Navigate_Additional_Action_1, () => { InvokeIfEnabled(endTurnButton, true); },
				Mode.ActionSelect);
			SetAction(UIAction.Navigate_Additional_Action_2, () => { InvokeIfEnabled(resetQueueButton, true); },
				Mode.ActionSelect);
			SetAction(UIAction.Navigate_Additional_Action_2, () => { InvokeIfEnabled(resistButton, true); },
				Mode.ActionResolution);
			SetAction(UIAction.Navigate_Additional_Action_1, () => { InvokeIfEnabled(ignoreButton, true); },
				Mode.ActionResolution);
			SetAction(UIAction.Navigate_Cancel_2, () => { InvokeIfEnabled(undoLastButton, true); },
				Mode.ActionSelect);
			SetAction(UIAction.Navigate_Additional_Action_4, OpenMissionBriefing, Mode.ActionSelect);
			SetAction(UIAction.Navigate_Open_Menu, OpenPauseMenu, Mode.ActionSelect);

			// In TaskMessage the skip binding and the two controller bindings all continue the
			// game, but each handler checks the last input device. Only the handler matching that
			// device acts, so one press plays the outro once.
			SetAction(UIAction.Mission_Gameplay_Skip, SkipCurrentTimeline, Mode.IntroSequence);
			SetAction(UIAction.Mission_Gameplay_Skip, ContinueToGameplayKBAM, Mode.TaskMessage);
			SetAction(UIAction.Navigate_Additional_Action_1, ContinueToGameplayController, Mode.TaskMessage);
			SetAction(UIAction.Navigate_Click, ContinueToGameplayController, Mode.TaskMessage);

			actionQueue.HideActionPreview();

			// These stop events chain the intro. The phase intro leads to the task intro, the task
			// intro leads to TaskMessage, and the task outro leads to ActionSelect.
			phaseIntroTimeline.stopped += OnPhaseIntroCompleted;
			taskIntroTimeline.stopped += OnTaskIntroCompleted;
			taskOutroTimeline.stopped += OnTaskOutroCompleted;

			// Static event subscription. CheckControllerCursor returns early while root is
			// inactive, so a cursor reset has no effect when this screen is hidden.
			UIStateController.onControllerCursorReset += CheckControllerCursor;
		}

		/// <summary>
		/// Restores the controller cursor after a reset. It is on in every mode except
		/// ActionResolution and IntroSequence, and in ActionResolution it is also on while an event
		/// popup waits for a choice.
		/// </summary>
		private void CheckControllerCursor()
		{
			if (root.activeSelf)
			{
				astroController.gameUI.SetControllerUICursorActive(
					eventPopupActive || (mode != (int) Mode.ActionResolution && mode != (int) Mode.IntroSequence));
			}
		}

		/// <summary>
		/// Unlike CheckControllerCursor, this ignores eventPopupActive. SpawnEventPopup turns the
		/// cursor on itself after the mode has been set.
		/// </summary>
		protected override void OnModeSet(int mode)
		{
			base.OnModeSet(mode);

			astroController.gameUI.SetControllerUICursorActive(mode != (int) Mode.ActionResolution &&
			                                                   mode != (int) Mode.IntroSequence);
		}

		/// <summary>
		/// Rebuilds the screen for the mission's current task. It creates a fresh
		/// MissionGameplaySimulation, assigns its callbacks and resets the bar, dials, lights and
		/// poolers. It sets up the heat and drift dials only if the task uses them, then starts the
		/// intro. RestartTask calls it again with ignoreInitialDeploy true, which skips the deploy
		/// animation and the phase card.
		/// </summary>
		public void SetupMission(Mission mission, Action onMissionEnd = null, bool playTestMode = false,
			bool ignoreInitialDeploy = false)
		{
			Mission = mission;
			this.playTestMode = playTestMode;
			this.onMissionEnd = onMissionEnd;
			actionCounter = 0;

			missionStartTime = Time.time;

			mission.SetupModules();

			if (mode != (int) Mode.ActionSelect)
				SetMode(Mode.ActionSelect);
			Scene = astroController.scenes.GetController<MissionGameplayScene>();
			// The deploy animation plays only on task 0 of phase 0: phase 0 task 0 plays it, phase
			// 1 task 0 does not, and a restart never does.
			bool isInitialDeploy = Mission.currentPhaseIndex == 0 && Mission.currentTaskIndex == 0 &&
                                  !ignoreInitialDeploy;
			// The current task may override the payload model; without an override, the payload's
			// own model name is used.
			if (!Mission.currentTask.TryGetPayloadModelNameOverride(mission.Payload.modelName,
				out string payloadModelName))
				payloadModelName = mission.Payload.modelName;
			Scene.SetPayload(mission.Payload, isInitialDeploy, payloadModelName, ForcePayloadAnimationUpdate);

			Scene.SetMissionBackground(Mission.currentTask.backgroundId);
			Scene.SetMissionBackgroundElements(GameSim, Mission, Mission.vehicle);
			SetUIDarkMode();

			allActions = new List<Data.MissionAction>();
			actionModuleCache = new Dictionary<Data.MissionAction, MissionGameplayModuleElement>();
			// A new simulation is made on each setup, which is why all of its callbacks are
			// assigned again below.
			MissionSim = new MissionGameplaySimulation(GameSim, Mission, client, playTestMode);

			// Kills the endless last-turn pulse left over from a previous task; FinalTurnEffects
			// tags its sequence with this id. The turn text colours are reset to white for the
			// same reason.
			if (DG.Tweening.DOTween.IsTweening("finalturnseq")) { DOTween.Kill("finalturnseq"); }

			turnsRemaining.gameObject.GetComponent<TextMeshProUGUI>().color = Color.white;
			turnsRemainingText.color = Color.white;

			eventAnimator.gameObject.SetActive(true);

			resourcesBar.Setup();
			// The final Mars mission shows no bonus objective, so its element is hidden and
			// cleared rather than set up.
			if (bonusObjectiveElement != null)
			{
				if (mission.template.IsFinalMarsMission)
				{
					bonusObjectiveElement.gameObject.SetActive(false);
					bonusObjectiveElement.ClearSetup();
				}
				else
				{
					bonusObjectiveElement.gameObject.SetActive(true);
					bonusObjectiveElement.Setup();
					bonusObjectiveElement.DisplayBonusElement();
				}
			}

			RefreshTurnsRemaining();
			RefreshActionsRemaining();

			RefreshQueueButtons();

			activeModules = MissionSim.GetActivePayloadModules();
			RefreshModules(true);

			// Plain assignments, so they replace the handlers of any earlier simulation instead of
			// adding to them.
			MissionSim.onActionQueueChange = OnActionQueueChange;
			MissionSim.onMissionActionEvent = OnActionEvent;
			MissionSim.onMissionActionAuto = OnActionEventAuto;
			MissionSim.onMissionActionsResolved = EnterActionSelect;
			MissionSim.onActionsListUpdate = actionQueue.Refresh;
			// Only ActionSelect reacts here. During resolution, ActionResolutionActionSetup and
			// SwooshComplete update the bar and dials as the animations reach them.
			MissionSim.onResourcesChanged = (() =>
			{
				if (GetMode<Mode>() == Mode.ActionSelect)
				{
					resourcesBar.Refresh();
					heatDial.SetValue(resourcesBar.GetCurrentResourceValue(Heat));
					driftDial.SetValue(resourcesBar.GetCurrentResourceValue(Drift));
				}
			});

			// onTaskEnded is static. Removing the handler before adding it stops repeated setups
			// from stacking duplicate OnTaskEnd calls.
			MissionGameplaySimulation.onTaskEnded -= OnTaskEnd;
			MissionGameplaySimulation.onTaskEnded += OnTaskEnd;

			// Clears leftover swooshes and routes each finished swoosh to SwooshComplete for
			// counter updates and icon reveals.
			Scene.CleanupSwooshes();
			Scene.onSwooshEffectComplete = SwooshComplete;

			actionQueue.Setup(mission.gameplayData);

			ClearPayloadResourcePoolers();
			RemoveAllPayloadLightAnimations();

			SetObjectiveActive(true);
			// Chained assignment: the IsSkippable setter also hides the skip prompt.
			SkipRequested = IsSkippable = false;
			// The first Heat modifier found among the task's rules supplies the dial's thresholds.
			// FirstOrDefault yields null when no rule has one.
			if (resourcesBar.ActiveResources.Contains(Heat))
			{
				Data.MissionResourceModifier heatModifier = mission.currentTask.GetMissionRules(mission)
					.SelectMany(r => r.resourceModifiers)
					.FirstOrDefault(m => m.resourceName == Heat);
				Data.MissionResource heatResource = resourcesBar.GetCurrentResource(Heat);
				heatDial.Setup(resourcesBar, Scene, heatResource, heatModifier,
					resourcesBar.GetCurrentResourceValue(Heat));
			}
			else
			{
				heatDial.Hide();
			}

			if (resourcesBar.ActiveResources.Contains(Drift))
			{
				Data.MissionResourceModifier driftModifier = mission.currentTask.GetMissionRules(mission)
					.SelectMany(r => r.resourceModifiers)
					.FirstOrDefault(m => m.resourceName == Drift);
				Data.MissionResource driftResource = resourcesBar.GetCurrentResource(Drift);
				driftDial.Setup(this, driftResource, driftModifier, driftResource.amount);
			}
			else
			{
				driftDial.Hide();
			}

			radiationElement.Hide();
			taskCardCg.alpha = 0;
			RunMissionIntroductions(ignoreInitialDeploy);

			// Removing before setting keeps exactly one debug entry bound to this screen. Passing
			// false restarts locally without sending the restart message.
			astroController.debug.RemoveAction("Restart Task");
			astroController.debug.SetAction("Restart Task", () => { RestartTask(false); });

			menuButton.gameObject.SetActive(true);
			// Complete Task only appears once the simulation reports that the basic objective is
			// met.
			restartButton.gameObject.SetActive(CanRestartTask());
			completeTaskButton.gameObject.SetActive(MissionSim.basicObjectiveMet);
		}

		/// <summary>
		/// Hides the main UI and disables the screen animator. After a delay it switches to
		/// IntroSequence and plays either the phase intro or the task intro. The chosen timeline is
		/// rewound and evaluated at time 0 straight away, so its first frame is applied while the
		/// card is still inactive. initialWait blocks skipping until Play.
		/// </summary>
		private void RunMissionIntroductions(bool ignoreInitialDeploy = false)
		{
			activePlayable = null;
			phaseCard.SetActive(false);
			taskCard.SetActive(false);
			skippingIntroTimeline = false;
			animator.enabled = false;

			ToggleMainUI(false);

			initialWait = true;
			this.Delay(1, () =>
			{
				SetMode(Mode.IntroSequence);
				rootCanvasGroup.alpha = 1;
			});
			// Task 0 of a phase gets the phase card first, and OnPhaseIntroCompleted then chains
			// into the task card. Restarts pass ignoreInitialDeploy and go straight to the task
			// card.
			if (Mission.currentTaskIndex == 0 && !ignoreInitialDeploy)
			{
				SetPhaseIntroCard();
				phaseIntroTimeline.time = 0;
				phaseIntroTimeline.DeferredEvaluate();
				activePlayable = phaseIntroTimeline;
				
				this.Delay(1, () =>
				{
					initialWait = false;
					phaseCard.SetActive(true);
					phaseIntroTimeline.Play();
				});
			}
			else
			{
				SetTaskIntroCard();
				taskIntroTimeline.time = 0;
				taskIntroTimeline.DeferredEvaluate();
				activePlayable = taskIntroTimeline;

				this.Delay(1, () =>
				{
					initialWait = false;
					taskCard.SetActive(true);
					taskIntroTimeline.Play();
				});
			}
		}

        /// <summary>
        /// Callback passed to Scene.SetPayload. After a delay it sets the heat dial again with true
        /// as the second argument, the same flag ActionResolutionActionSetup passes for every
        /// action after the first.
        /// </summary>
        private void ForcePayloadAnimationUpdate()
        {
			this.Delay(3, () =>
			{
				heatDial.SetValue(resourcesBar.GetCurrentResourceValue(Heat), true);
			});
        }

        /// <summary>
        /// Fills the phase card with the mission name, the date and the 1-based phase number, a
        /// single- or multi-phase heading, and the body. When the phase's first task has no
        /// background, the body names the next location found, or is hidden if there is none.
        /// </summary>
        private void SetPhaseIntroCard()
		{
			phaseMissionText.tag = Mission.LocalisationTag();
			phaseDateText.variables.Set("date", Data.instance.FormatDate(astroController.simulation.universe.turn),
				"phase", Mission.currentPhaseIndex + 1);
			phaseDateText.tag = Mission.template.phases.Length > 1 ? "Mission_Gameplay_MultiPhase_Intro" : "Mission_Gameplay_SinglePhase_Intro";
			phaseBodyText.gameObject.SetActive(true);
			string backgroundId = Mission.currentPhase.tasks[0].backgroundId;

			if (string.IsNullOrEmpty(backgroundId) || backgroundId == "None")
			{
				if (TryGetNextLocation(out string nextLocation))
				{
					phaseBodyText.tag = "Mission_Gameplay_OnRoute";
					phaseBodyText.variables.Set("body", nextLocation);
				}
				else
				{
					phaseBodyText.gameObject.SetActive(false);
				}
			}
			else
			{
				// Strips _Close and _Far so both distance variants share one name tag; Mars_Close
				// becomes Mars, giving the tag Name_Body_Mars.
				string location = Mission.currentPhase.tasks[0].backgroundId.Replace("_Close", "").Replace("_Far", "");
				phaseBodyText.tag = "Name_Body_" + location;
			}
		}

		/// <summary>
		/// Scans phases from the current one and, within each phase, tasks from currentTaskIndex
		/// onward. It returns the first background that is not empty and not None, with distance
		/// suffixes removed.
		/// </summary>
		private bool TryGetNextLocation(out string body)
		{
			body = null;

			int phaseCount = Mission.template.phases.Length;
			for (int p = Mission.currentPhaseIndex; p < phaseCount; ++p)
			{
				Data.MissionTemplate.Phase phase = Mission.template.phases[p];
				int taskCount = phase.tasks.Length;
				for (int t = Mission.currentTaskIndex; t < taskCount; ++t)
				{
					string backgroundId = phase.tasks[t].backgroundId;
					if (!string.IsNullOrEmpty(backgroundId) && backgroundId != "None")
					{
						body = backgroundId.Replace("_Close", "").Replace("_Far", "");
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Shows the task's name, its target resources with positive amounts, and its rule
		/// mechanics.
		/// </summary>
		private void SetTaskIntroCard()
		{
			taskNameText.tag = Mission.currentTask.name;

			List<Data.MissionResource> targetResources = MissionSim.GetTargetResources().ToList();
			// i steps back after RemoveAt so the element that shifted into slot i is checked too;
			// amounts [0, 0, 3] leave only [3].
			for (int i = 0; i < targetResources.Count; i++)
			{
				if (targetResources[i].amount <= 0)
				{
					targetResources.RemoveAt(i);
					i--;
				}
			}

			taskCardResourcesPooler.SetActive(targetResources);
			taskCardResourcesPooler.MapActive((r, i) =>
			{
				i.Setup(MissionGameplayResourceElement.State.NoTotal, MissionSim, resourcesBar, r, r.amount);
			});

			taskCardMechanicPooler.SetActive(GetMissionRules());
			taskCardMechanicPooler.MapActive((rule, instance) => { instance.Set(rule); });
		}

		/// <summary>
		/// Builds the modifiers shown on the task card. It copies every modifier of the task's
		/// rules, then adds the modifiers of each custom resource that is a target or additional
		/// resource of this task. A custom resource with a matching copied entry has its modifiers
		/// appended to that entry's array; otherwise it becomes a new entry.
		/// </summary>
		private List<Data.MissionResourceModifier> GetMissionRules()
		{
			Data.MissionRule[] availableRules =
				Mission.currentTask.GetMissionRules(Mission).ToArray();

			List<Data.CustomMissionResource> relevantCustomResources = new List<Data.CustomMissionResource>();
			foreach (Data.CustomMissionResource customResource in astroController.simulation.gamedata.customResources)
			{
				if (customResource.modifiers != null && customResource.modifiers.Length > 0 &&
				    (resourcesBar.TargetResources.Any(r => r.Name == customResource.Name) ||
				     resourcesBar.AdditionalResources.Any(r => r.Name == customResource.Name)))
				{
					relevantCustomResources.Add(customResource);
				}
			}

			// With no task rules and no relevant custom resources, an empty list is returned.
			if ((availableRules == null || availableRules.Length == 0) && (relevantCustomResources.Count == 0))
			{
				return new List<Data.MissionResourceModifier>();
			}

			List<Data.MissionResourceModifier> rules = new List<Data.MissionResourceModifier>();
			foreach (Data.MissionRule rule in availableRules)
			{
				foreach (Data.MissionResourceModifier modifier in rule.resourceModifiers)
				{
					rules.Add(modifier.Copy());
				}
			}

			foreach (Data.CustomMissionResource customResource in relevantCustomResources)
			{
				Data.MissionResourceModifier existingRule =
					rules.Find(rm => rm.resourceName == customResource.Name);
				if (existingRule != null)
				{
					List<Data.MissionResourceModifier.Modifier> newModifiers =
						new List<Data.MissionResourceModifier.Modifier>();
					newModifiers.AddRange(existingRule.modifiers);
					newModifiers.AddRange(customResource.modifiers);
					existingRule.modifiers = newModifiers.ToArray();
				}
				else
				{
					rules.Add(new Data.MissionResourceModifier(customResource.Name, customResource.modifiers));
				}
			}

			return rules;
		}

		/// <summary>
		/// Stop handler of the phase timeline. It swaps the phase card for the task card and plays
		/// the task intro from time 0, keeping activePlayable pointed at the running timeline so
		/// skipping still works.
		/// </summary>
		private void OnPhaseIntroCompleted(PlayableDirector pd)
		{
			SetTaskIntroCard();
			phaseCard.SetActive(false);
			taskCard.SetActive(true);
			taskIntroTimeline.time = 0;
			taskIntroTimeline.DeferredEvaluate();
			taskIntroTimeline.Play();
			activePlayable = taskIntroTimeline;
		}

		/// <summary>
		/// The task intro has finished, so no timeline is active. The screen waits in TaskMessage
		/// until the player continues.
		/// </summary>
		private void OnTaskIntroCompleted(PlayableDirector pd)
		{
			activePlayable = null;
			SetMode(Mode.TaskMessage);
		}

		/// <summary>
		/// The outro has stopped and gameplay begins. The main UI fades back in over half a second,
		/// the animator is re-enabled and tutorial popups are checked.
		/// </summary>
		private void OnTaskOutroCompleted(PlayableDirector pd)
		{
			phaseCard.SetActive(false);
			taskCard.SetActive(false);
			SetMode(Mode.ActionSelect);
			ToggleMainUI(true);
			animator.enabled = true;

			RefreshTutorialPopups();
		}

		/// <summary>
		/// Pauses the active timeline and tweens its time to the end at timelineSkipSpeedup times
		/// normal speed; 4 seconds left at 5x takes 0.8 seconds. At the end it sets time to
		/// duration, then plays and stops, so the director's stopped event fires and the usual
		/// completion handler runs. skippingIntroTimeline ignores further presses meanwhile.
		/// </summary>
		private void SkipCurrentTimeline()
		{
			if (activePlayable == null || skippingIntroTimeline || initialWait)
				return;

			AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
			activePlayable.Pause();
			skippingIntroTimeline = true;
			DOPlay(activePlayable, (float) (activePlayable.duration - activePlayable.time) /
			                       timelineSkipSpeedup).onComplete += () =>
			{
				activePlayable.time = activePlayable.duration;
				activePlayable.Play();
				activePlayable.Stop();
				skippingIntroTimeline = false;
			};
		}

		/// <summary>
		/// Both this and the controller version are bound in TaskMessage, and the device check lets
		/// only the matching one act. Entering IntroSequence lets a skip press speed up the outro,
		/// whose stop handler enters ActionSelect.
		/// </summary>
		private void ContinueToGameplayKBAM()
		{
			if (ActiveInputDeviceTracker.LastSourceWasController)
				return;

			AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
			SetMode(Mode.IntroSequence);
			taskOutroTimeline.time = 0;
			taskOutroTimeline.DeferredEvaluate();
			taskOutroTimeline.Play();
			activePlayable = taskOutroTimeline;
		}

		private void ContinueToGameplayController()
		{
			if (!ActiveInputDeviceTracker.LastSourceWasController)
				return;

			AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
			SetMode(Mode.IntroSequence);
			taskOutroTimeline.time = 0;
			taskOutroTimeline.DeferredEvaluate();
			taskOutroTimeline.Play();
			activePlayable = taskOutroTimeline;
		}

		/// <summary>
		/// Tweens the director's time linearly from its current time to its duration, evaluating at
		/// each step so the timeline visibly scrubs forward. SetUpdate(true) runs it independent of
		/// Time.timeScale.
		/// </summary>
		private Tween DOPlay(PlayableDirector director, float duration)
		{
			float start = (float) director.duration;
			return DOTween.To(() => director.time, t =>
			{
				director.time = t;
				director.DeferredEvaluate();
			}, (double) start, duration).SetEase(Ease.Linear).SetUpdate(true);
		}

		/// <summary>
		/// Hiding is instant (time 0), while showing fades over 0.5 seconds.
		/// </summary>
		private void ToggleMainUI(bool display, params CanvasGroup[] ignore)
		{
			float value = display ? 1 : 0;
			float time = display ? 0.5f : 0;
			SetMainUI(value, time, ignore);
		}

		/// <summary>
		/// Fades each main group not listed in ignore. Raycasts and interaction switch at once to
		/// match the target value, on only above 0.01, so a group being hidden stops taking clicks
		/// before its fade ends.
		/// </summary>
		private void SetMainUI(float value, float time, params CanvasGroup[] ignore)
		{
			Sequence sequence = DOTween.Sequence();
			foreach (CanvasGroup canvasGroup in mainCanvasGroups)
			{
				if (!ignore.Contains(canvasGroup))
				{
					canvasGroup.blocksRaycasts = value > 0.01f;
					canvasGroup.interactable = value > 0.01f;
					sequence.Join(canvasGroup.DOFade(value, time));
				}
			}
		}
		
		/// <summary>
		/// Only works in ActionSelect. A missing launch result is set to Success before the
		/// briefing view opens. When the briefing closes, the gameplay view state returns and the
		/// modules, bar and dials are refreshed.
		/// </summary>
		private void OpenMissionBriefing()
		{
			if (openMissionBriefing == null)
				return;
			if (GetMode<Mode>() != Mode.ActionSelect)
				return;

			if (!ActiveInputDeviceTracker.LastSourceWasMouse)
			{
				AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
			}

			if (Mission.launchResult == null)
				Mission.launchResult = new Mission.LaunchResult() { state = Mission.LaunchResult.State.Success };
			
			astroController.clientViewer.EnterMissionBriefingViewState(Mission, () =>
			{
				astroController.clientViewer.EnterMissionGameplayViewState();
				RefreshModules();
				resourcesBar.Refresh();
				heatDial.SetValue(resourcesBar.GetCurrentResourceValue(Heat));
				driftDial.SetValue(resourcesBar.GetCurrentResourceValue(Drift));
			});
		}

		/// <summary>
		/// Only works in ActionSelect. MissionSim.AbortMission is passed as the pause screen's
		/// abort handler. The resume callback restores the view the same way the briefing return
		/// does.
		/// </summary>
		private void OpenPauseMenu()
		{
			if (GetMode<Mode>() != Mode.ActionSelect)
				return;

			astroController.clientViewer.EnterPauseContext(PauseScreen.Source.Mission, MissionSim.AbortMission,
				() =>
				{
					astroController.clientViewer.EnterMissionGameplayViewState();
					RefreshModules();
					resourcesBar.Refresh();
					heatDial.SetValue(resourcesBar.GetCurrentResourceValue(Heat));
					driftDial.SetValue(resourcesBar.GetCurrentResourceValue(Drift));
				});
		}

		/// <summary>
		/// If the input device changes while an event popup is open, the unhover handler runs, so
		/// the display returns to the Ignore outcome until Resist is hovered or selected again.
		/// </summary>
		protected override void OnSourceSwitched(ActiveInputDeviceTracker.SourceType source)
		{
			base.OnSourceSwitched(source);

			if (GetMode<Mode>() == Mode.ActionResolution && eventPopupActive)
			{
				resistOnClicks.onUnhover.Invoke();
			}
		}

		protected override void OnVisible()
		{
			RefreshGlyphs();
			RefreshModuleAvailability();
		}

        protected override Mission GetTutorialPopupMission()
        {
	        return Mission;
        }

        #region Action Queue

        /// <summary>
        /// Called by the simulation with the queued actions as a stack. In ActionSelect it
        /// refreshes the bar, dials, resource highlights, module availability and bonus objective.
        /// The queue display, undo and reset buttons and the action count update in every mode.
        /// </summary>
        private void OnActionQueueChange(Stack<Data.MissionAction> actionHistory)
		{
			if (GetMode<Mode>() == Mode.ActionSelect)
			{
				resourcesBar.Refresh();
				heatDial.SetValue(resourcesBar.GetCurrentResourceValue(Heat));
				driftDial.SetValue(resourcesBar.GetCurrentResourceValue(Drift));
				RefreshPotentialResourcesTextAnimations(actionHistory);
				RefreshModuleAvailability();

				if (bonusObjectiveElement != null && !Mission.template.IsFinalMarsMission)
				{
					bonusObjectiveElement.DisplayBonusElement();
					bonusObjectiveElement.Refresh();
				}
			}

			RefreshActionQueue(actionHistory);
			RefreshQueueButtons();
			RefreshActionsRemaining();
		}

		/// <summary>
		/// modulesPooler.Get expects an element for each active module, so this must run after
		/// RefreshModules has built them.
		/// </summary>
		private void RefreshModuleAvailability()
		{
			foreach (Data.Payload.Module module in activeModules)
			{
				modulesPooler.Get(module).RefreshActions();
			}

			powerModule.RefreshAction();
		}

		/// <summary>
		/// Rebuilds every module element from activeModules, then fills allActions and the
		/// action-to-element cache. The power module is re-initialised and moved to the end of its
		/// parent's children. An empty or missing list only logs, leaving earlier elements in
		/// place.
		/// </summary>
		private void RefreshModules(bool refreshPooler = false)
		{
			if (activeModules == null || activeModules.Count == 0)
			{
				Debug.Log("[Mission Gameplay] Error: Modules list empty!");
				return;
			}

			modulesPooler.Clear();
			modulesPooler.SetActive(activeModules);
			allActions.Clear();
			actionModuleCache.Clear();
			modulesPooler.MapActive(SetupModules);

			foreach (Data.Payload.Module module in activeModules)
			{
				allActions.AddRange(module.actions);
				foreach (Data.MissionAction action in module.actions)
				{
					actionModuleCache[action] = modulesPooler.Get(module);
				}
			}

			powerModule.Initialise(this);
			powerModule.RefreshAction();
			powerModule.transform.SetAsLastSibling();
		}

		/// <summary>
		/// With a network client, reliability comes from the simulation; without one, it comes from
		/// the payload at the mission's Mars readiness. Both are percentages scaled to 0..1, so 85
		/// becomes 0.85. Missing sprites only log.
		/// </summary>
		private void SetupModules(Data.Payload.Module module, MissionGameplayModuleElement element)
		{
			element.name = "Module: " + module.id;
			element.NameModule = $"Module_Type_{module.type}_short";

			if (client != null)
			{
				element.ReliabilityPercentage = MissionSim.GetPayloadReliability() / 100f;
			}
			else
			{
				element.ReliabilityPercentage = Mission.Payload.GetReliability(Mission.marsReadiness) / 100f;
			}

			if (ViewData.TryGetModuleTypeSprite(module.type, out Sprite moduleSprite))
			{
				element.Icon = moduleSprite;
			}
			else
			{
				Debug.Log("[Mission Gameplay Screen] Module Type sprite not found!");
			}

			if (ViewData.TryGetModuleTypeBackgroundSprite(module.type, out Sprite backgroundColor))
			{
				element.IconBackgroundSprite = backgroundColor;
			}
			else
			{
				Debug.Log("[Mission Gameplay Screen] Module Background color not found!");
			}

			element.SetupModule(module, module.actions);
			element.SetReliabilityBar();
		}


		/// <summary>
		/// Refuses while the module group is not interactable or below 0.95 alpha, for example
		/// mid-fade, unless bypassUICheck is set. After that the simulation decides.
		/// </summary>
		public bool CanQueueAction(Data.MissionAction action, bool bypassUICheck = false)
		{
			if (!modulesCanvasGroup.interactable || modulesCanvasGroup.alpha < 0.95f)
			{
				if (!bypassUICheck)
					return false;
			}

			return MissionSim.CanQueueAction(action);
		}

		/// <summary>
		/// With one turn left it starts FinalTurnEffects and shows the last-turn badge in place of
		/// the turn counter.
		/// </summary>
		private void RefreshTurnsRemaining()
		{
			turnsRemaining.Set("value", MissionSim.TurnRemaining);
			bool isFinalTurn = MissionSim.TurnRemaining == 1;

			if (isFinalTurn)
			{
				FinalTurnEffects();
			}

			lastTurnParent.SetActive(isFinalTurn);
			turnRemaingParent.SetActive(!isFinalTurn);
		}

		/// <summary>
		/// Resource elements pulse only on the final turn; the count shows remaining of max.
		/// </summary>
		private void RefreshActionsRemaining()
		{
			RefreshResourceElementsPulseState();
			actionsRemaining.Set("remaining", MissionSim.CurrentActionCount, "max", MissionSim.MaxActionCount);
		}

		/// <summary>
		/// A queue the simulation accepts lights the next payload light as Primed. A refused one
		/// changes nothing.
		/// </summary>
		public void AddAction(Data.MissionAction action)
		{
			if (MissionSim == null)
				return;

			if (MissionSim.TryQueueAction(action))
			{
				AddPayloadLightAnimation(PayloadLightState.Primed);
			}
		}

		/// <summary>
		/// Undo. On success it hides the action preview, re-applies hover to whatever is under the
		/// mouse and turns off the newest light.
		/// </summary>
		public void RemoveLastAction()
		{
			if (MissionSim == null) return;

			if (MissionSim.TryDequeueAction())
			{
				actionQueue.HideActionPreview();
				TryRehighlightObject();
				RemoveLastPayloadLightAnimation();
			}
		}

		/// <summary>
		/// After a delay, raycasts the UI at the mouse position and invokes onHover on the
		/// UIOnClicks parent of every hit. Hover visuals are re-applied without the pointer moving.
		/// Controller input is skipped because it has no pointer position.
		/// </summary>
		private void TryRehighlightObject()
		{
			if (ActiveInputDeviceTracker.LastSourceWasController)
				return;
			
			this.Delay(1, () =>
			{
				PointerEventData print = new PointerEventData(EventSystem.current);
				print.position = Input.mousePosition;
				List<RaycastResult> results = new List<RaycastResult>();
				EventSystem.current.RaycastAll(print, results);

				if (results.Count > 0)
				{
					for (int i = 0; i < results.Count; i++)
					{
						GameObject hit = results[i].gameObject;
						if (hit == null)
							continue;

						UIOnClicks hoverTarget = hit.GetComponentInParent<UIOnClicks>();
						if (hoverTarget != null)
						{
							hoverTarget.onHover.Invoke();
						}
					}
				}
			});
		}

		/// <summary>
		/// Dequeues one action at a time until CanDequeueAction is false, then turns off every
		/// payload light.
		/// </summary>
		public void ResetActionQueue()
		{
			if (MissionSim == null) return;
			
			while (MissionSim.CanDequeueAction())
			{
				MissionSim.TryDequeueAction();
			}
			RemoveAllPayloadLightAnimations();
		}

		/// <summary>
		/// Collects each distinct resource name used as input or output by any queued action and
		/// highlights those on the bar. Queued actions A-&gt;B and A-&gt;C highlight A, B and C; an
		/// empty queue resets the highlight.
		/// </summary>
		private void RefreshPotentialResourcesTextAnimations(Stack<Data.MissionAction> actionHistory)
		{
			if (GetMode<Mode>() != Mode.ActionSelect) return;
			
			List<string> resourceName = new List<string>();
			foreach (Data.MissionAction action in actionHistory)
			{
				foreach (Data.MissionResource resourceFrom in action.resourcesFrom)
				{
					if (!resourceName.Contains(resourceFrom.name))
					{
						resourceName.Add(resourceFrom.name);
					}
				}

				foreach (Data.MissionResource resourceTo in action.resourcesTo)
				{
					if (!resourceName.Contains(resourceTo.name))
					{
						resourceName.Add(resourceTo.name);
					}
				}
			}

			if (resourceName.Count == 0)
			{
				resourcesBar.ResetResourcePotentialAnimation();
			}
			else
			{
				resourcesBar.SetResourceTextPotentialActive(resourceName);
			}
		}

		/// <summary>
		/// Names lights by position, so with two already lit the next one is Light3.
		/// </summary>
		private void AddPayloadLightAnimation(PayloadLightState state)
		{
			string lightName = $"Light{payloadLightStates.Count + 1}";
			payloadLightStates.Add(new LightState()
			{
				lightName = lightName,
				state = state
			});
			Scene.SetPayloadLightAnimation(lightName, (int) state);
		}

		/// <summary>
		/// Turns off and removes the newest light, matching the undo order of the queue.
		/// </summary>
		private void RemoveLastPayloadLightAnimation()
		{
			if (payloadLightStates == null)
				return;

			if (payloadLightStates.Count > 0)
			{
				string lightName = payloadLightStates[payloadLightStates.Count - 1].lightName;
				Scene.SetPayloadLightAnimation(lightName, (int) PayloadLightState.Off);
				payloadLightStates.RemoveAt(payloadLightStates.Count - 1);
			}
		}

		/// <summary>
		/// Without isResist, the oldest light (index 0) is re-coloured and moved to the end, so the
		/// next action's light becomes index 0; [L1, L2, L3] becomes [L2, L3, L1]. With isResist
		/// the last entry is re-coloured and stays last. That entry is the light
		/// ActionResolutionEventAnimationsIn just moved for the current action.
		/// </summary>
		private void ReplaceCurrentPayloadLightInResolutionMode(PayloadLightState state, bool isResist = false)
		{
			if (payloadLightStates == null || payloadLightStates.Count == 0)
				return;

			int index = isResist ? payloadLightStates.Count - 1 : 0;
			string lightName = payloadLightStates[index].lightName;
			Scene.SetPayloadLightAnimation(lightName, (int) state);
			payloadLightStates.RemoveAt(index);

			payloadLightStates.Add(new LightState()
			{
				lightName = lightName,
				state = state
			});
		}

		/// <summary>
		/// The null-conditional count also ends the loop when the list is null.
		/// </summary>
		private void RemoveAllPayloadLightAnimations()
		{
			while (payloadLightStates?.Count > 0)
			{
				RemoveLastPayloadLightAnimation();
			}
		}

		/// <summary>
		/// Plays the positive sound and payload animation for a module type. It returns false for a
		/// negative result, when payload particles are disabled, or for Crew, and throws for any
		/// type not listed. Callers use the result to decide whether to wait for the animation.
		/// </summary>
		private bool TrySetPayloadAnimation(Data.Payload.Module.EType moduleType, bool isPositive, int rating)
		{
			if (!isPositive || astroController.settings.general.disablePayloadParticles)
				return false;

			switch (moduleType)
			{
				case Data.Payload.Module.EType.ShortRangeComms:
				case Data.Payload.Module.EType.LongRangeComms:
					AudioManager.Instance.Play(AudioClipId.SFX_CommsSendPositive);
					MissionGameplayScene.PayloadAnimationTrigger commsAnimationTrigger = GetAnimationTrigger(
						rating, new[]
						{
							MissionGameplayScene.PayloadAnimationTrigger.Data1,
							MissionGameplayScene.PayloadAnimationTrigger.Data2,
							MissionGameplayScene.PayloadAnimationTrigger.Data3
						});
					Scene.SetPayloadAnimationTrigger(commsAnimationTrigger);
					return true;
				// All three rating slots hold Thrusters1, so every rating gives the same
				// navigation trigger.
				case Data.Payload.Module.EType.OrbitalNavigation:
				case Data.Payload.Module.EType.TransferNavigation:
				case Data.Payload.Module.EType.MarsFinal:
					AudioManager.Instance.Play(AudioClipId.SFX_NavigationPositive);
					MissionGameplayScene.PayloadAnimationTrigger navigationAnimationTrigger = GetAnimationTrigger(
						rating, new[]
						{
							MissionGameplayScene.PayloadAnimationTrigger.Thrusters1,
							MissionGameplayScene.PayloadAnimationTrigger.Thrusters1,
							MissionGameplayScene.PayloadAnimationTrigger.Thrusters1
						});
					Scene.SetPayloadAnimationTrigger(navigationAnimationTrigger);
					return true;
				case Data.Payload.Module.EType.PlanetaryObservation:
				case Data.Payload.Module.EType.StellarObservation:
					AudioManager.Instance.Play(AudioClipId.SFX_ObservationPositive);
					MissionGameplayScene.PayloadAnimationTrigger photoAnimationTrigger = GetAnimationTrigger(
						rating, new[]
						{
							MissionGameplayScene.PayloadAnimationTrigger.Photo1,
							MissionGameplayScene.PayloadAnimationTrigger.Photo2,
							MissionGameplayScene.PayloadAnimationTrigger.Photo3
						});
					Scene.SetPayloadAnimationTrigger(photoAnimationTrigger);
					return true;
				case Data.Payload.Module.EType.Crew:
					return false;
				default:
					throw new ArgumentOutOfRangeException(nameof(moduleType), moduleType, null);
			}
		}

		/// <summary>
		/// A rating of 2 or less picks slot 0, 5 or more picks slot 2, and 3 or 4 picks slot 1;
		/// rating 4 gives the middle trigger.
		/// </summary>
		private MissionGameplayScene.PayloadAnimationTrigger GetAnimationTrigger(int rating,
			MissionGameplayScene.PayloadAnimationTrigger[] triggers)
		{
			if (rating <= 2)
			{
				return triggers[0];
			}

			if (rating >= 5)
			{
				return triggers[2];
			}

			return triggers[1];
		}

		/// <summary>
		/// Marks an event's extra input icon as potential, not yet taken. Show is called only when
		/// a payload sprite exists for the resource.
		/// </summary>
		private void SetupPayloadResourcePotential(MissionGameplayScene.SwooshParameters swooshParameters,
			MissionGameplayPayloadResourceElement element)
		{
			element.RemoveResource = false;
			element.PotentialResource = true;

			if (ViewData.TryGetPayloadResourceSprite(swooshParameters.resource.name, out Sprite sprite))
			{
				element.Show(sprite);
			}
		}

		/// <summary>
		/// Called by the scene as each swoosh finishes. Swooshes that land on the task area with
		/// incrementOnComplete bump the matching dial or bar counter by one, so the display counts
		/// up icon by icon. AdditionalTaskToSpace reveals every icon in the modified pooler, and
		/// TaskToSpace and PayloadToSpace reveal their own icon.
		/// </summary>
		private void SwooshComplete(MissionGameplayScene.SwooshParameters swooshParameters)
		{
			if (swooshParameters.incrementOnComplete)
			{
				if (swooshParameters.transition == ResourceTransition.SpaceToTask ||
				    swooshParameters.transition == ResourceTransition.CurrentActionToTask)
				{
					switch (swooshParameters.resource.name)
					{
						case Heat:
							heatDial.IncrementValue();
							break;
						case Drift:
							driftDial.IncrementValue();
							break;
						default:
							resourcesBar.IncrementResourceValue(swooshParameters.resource.name);
							break;
					}
				}
			}

			switch (swooshParameters.transition)
			{
				case ResourceTransition.AdditionalTaskToSpace:
					payloadResourcesInModifiedPooler.MapActive((_, element) =>
					{
						element.RemoveResource = false;
						element.PotentialResource = false;
						swooshParameters.element = element;

						if (ViewData.TryGetPayloadResourceSprite(swooshParameters.resource.name, out Sprite sprite))
						{
							element.Show(sprite);
						}
					});
					break;
				case ResourceTransition.TaskToSpace:
				case ResourceTransition.PayloadToSpace:
					swooshParameters.element.Show();
					break;
			}
		}

		/// <summary>
		/// The null-conditional calls allow this before the poolers exist.
		/// </summary>
		private void ClearPayloadResourcePoolers()
		{
			payloadResourcesInPooler?.Clear();
			payloadResourcesOutPooler?.Clear();
			payloadResourcesInModifiedPooler?.Clear();
		}

		/// <summary>
		/// A Stack enumerates newest first; reversing gives queue order, oldest first, for the
		/// queue display.
		/// </summary>
		private void RefreshActionQueue(IEnumerable<Data.MissionAction> actionHistory)
		{
			List<Data.MissionAction> sortedHistory = actionHistory.ToList();
			sortedHistory.Reverse();
			actionQueue.Refresh(sortedHistory);
		}

		/// <summary> Checks whether the action is still valid
		/// Takes into account the queued actions as well
		/// </summary>
		public bool IsActionValid(Data.MissionAction action)
		{
			return validActions.Contains(action);
		}

		/// <summary>
		/// canDequeue is read now but applied after a delay, so the captured value is used even if
		/// the queue changes in between.
		/// </summary>
		private void RefreshQueueButtons()
		{
			if (MissionSim == null) return;
			
			bool canDequeue = MissionSim.CanDequeueAction();
			this.Delay(1, () =>
			{
				resetQueueButton.interactable = canDequeue;
				undoLastButton.interactable = canDequeue;
			});
		}

		/// <summary>
		/// Ignored while the end-turn group is not interactable, which happens with an empty queue.
		/// With the warning setting on and unused actions left, a popup asks first. Checking its
		/// toggle saves the warning as off.
		/// </summary>
		private void OnEndTurnPressed()
		{
			if (!endTurnButtonCg.interactable)
			{
				return;
			}
			if (astroController.settings.general.gameplayTurnWarning && MissionSim.CurrentUnusedActions > 0)
			{
				ClientViewer clientViewer = astroController.clientViewer;
				GenericPopupElement popup = clientViewer.GetPopup<GenericPopupElement>(
					clientViewer.genericPopupPrefab);
				popup.Setup("Mission_Gameplay_Unused_Actions_Title", "Mission_Gameplay_Unused_Actions_Message",
					false, new GenericPopupElement.PopupToggleField(
						"Mission_Gameplay_Unused_Actions_Toggle_Message", UIAction.Navigate_Additional_Action_2,
						isOn => astroController.settings.SetGameTurnWarning(!isOn, save: true)),
					new GenericPopupElement.Option("Mission_Gameplay_Unused_Actions_Button_Cancel",
						UIAction.Navigate_Cancel, RefreshGlyphs),
					new GenericPopupElement.Option("Mission_Gameplay_Unused_Actions_Button_Confirm",
						UIAction.Navigate_Additional_Action_1, () =>
						{
							EnterActionResolution();
							RefreshGlyphs();
						}));
			}
			else
			{
				EnterActionResolution();
			}
		}
		
		/// <summary>
		/// The mode guard makes a second press do nothing. If no action was used, the task is
		/// evaluated and the turn ends with no animation. Otherwise the menu, restart, systems
		/// check, objective and module UI are hidden, the camera moves and MissionSim.EndTurn is
		/// called. Half a second later skipping is allowed and the first queued action tweens into
		/// the current slot.
		/// </summary>
		private void EnterActionResolution()
		{
			if (GetMode<Mode>() == Mode.ActionResolution)
				return;
			if (completeTaskButton != null && completeTaskButton.isActiveAndEnabled)
			{
				completeTaskButton.gameObject.SetActive(false);
			}

			eventPopupActive = false;
			SetMode(Mode.ActionResolution);

			// Player has done no actions this turn - jump ahead.
			if (MissionSim.CurrentUnusedActions == MissionSim.MaxActionCount)
			{
				MissionSim.EvaluateTask();
				MissionSim.EndTurn();
				return;
			}
			
			menuButton.gameObject.SetActive(false);
			restartButton.gameObject.SetActive(false);
			systemsCheckAnimator.gameObject.SetActive(false);
			systemsCheckPopupAnimator.gameObject.SetActive(false);

			SetObjectiveActive(false);
			Scene.SetPayloadCamPosition(false, false);
			resourcesBar.PopulateResourceTaskbarPositions();
			resourcesBar.ResetResourcePotentialAnimation();

			modulesPooler.Clear();
			actionQueue.HideActionPreview();

			MissionSim.EndTurn();
			IsSkippable = false;

			this.Delay(0.5f, () =>
			{
				IsSkippable = true;
				currentActionTween = actionQueue.MoveActionToCurrentAction();
			});

			RefreshResourceElementsPulseState(true);
		}

		/// <summary>
		/// End Turn needs at least one queued action.
		/// </summary>
		public void RefreshEndTurnInteraction()
		{
			bool interactable = actionQueue.QueuedActions.Count > 0;
			endTurnButtonCg.interactable = interactable;
		}

		#endregion

		#region MissionSim

		/// <summary>
		/// Handler for onMissionActionsResolved; bonuses is not read here. The mode guard ignores a
		/// call while already in ActionSelect.
		/// </summary>
		private void EnterActionSelect(Data.MissionTemplate.Phase.Task.TurnBonus[] bonuses)
		{
			if (GetMode<Mode>() == Mode.ActionSelect)
			{
				return;
			}

			MissionSim.EvaluateTask();
			RefreshEndTurnInteraction();
			RefreshTutorialPopups();

			StartCoroutine(EnterActionSelectCo());
		}

		/// <summary>
		/// Asks for confirmation first. Confirming calls RestartTask(), which sends the restart
		/// message before setting up again.
		/// </summary>
		private void TryRestartTask()
		{
			if (CanRestartTask())
			{
				ClientViewer clientViewer = astroController.clientViewer;
				GenericPopupElement popup = clientViewer.GetPopup<GenericPopupElement>(
					clientViewer.genericPopupPrefab);
				popup.Setup("Mission_Gameplay_RestartTask", "Mission_Gameplay_RestartTask_Message",
					new GenericPopupElement.Option("Mission_Gameplay_RestartTask_Cancel", UIAction.Navigate_Cancel),
					new GenericPopupElement.Option("Mission_Gameplay_RestartTask_Confirm",
						UIAction.Navigate_Additional_Action_1, RestartTask));
			}
		}

		private bool CanRestartTask()
		{
			return Mission.canRestartTask;
		}

		/// <summary>
		/// Plays any special actions first. Then it resets the counter and skip state, restores the
		/// menu and restart buttons, moves the camera back and clears leftover icons and lights.
		/// Finally it rebuilds the bar, dials, modules and queue for the next turn.
		/// </summary>
		private IEnumerator EnterActionSelectCo()
		{
			if (actionQueue.SpecialActions.Count > 0)
			{
				yield return AnimateSpecialActions();
			}

			actionCounter = 0;
			SkipRequested = IsSkippable = false;
			menuButton.gameObject.SetActive(true);
			restartButton.gameObject.SetActive(CanRestartTask());
			SetMode(Mode.ActionSelect);
			SetObjectiveActive(true);
			Scene.SetPayloadCamPosition(true, false);
			ClearPayloadResourcePoolers();
			RemoveAllPayloadLightAnimations();
			actionQueue.HideActionPreview();
			RefreshTurnsRemaining();
			RefreshActionsRemaining();
			resourcesBar.Refresh();

            if (bonusObjectiveElement != null && !Mission.template.IsFinalMarsMission)
            {
				bonusObjectiveElement.DisplayBonusElement();
				bonusObjectiveElement.Refresh();
            }
			
			heatDial.SetValue(resourcesBar.GetCurrentResourceValue(Heat));
			driftDial.SetValue(resourcesBar.GetCurrentResourceValue(Drift));
			RefreshModules();
			
			actionQueue.PrepareForTurn();
			if (completeTaskButton != null)
			{
				completeTaskButton.gameObject.SetActive(MissionSim.basicObjectiveMet);
			}

			if (completeTaskButton.isActiveAndEnabled)
			{
				completeTaskButton.interactable = true;
			}
			
			if (bonusObjectiveElement && !Mission.template.IsFinalMarsMission)
	        {
				bonusObjectiveElement.Refresh();
	        }

			// Hack to force layout group to re-position all the queue elements correctly.
			// Only seems to have minor effect when the player completes a task, but still needed for that though...
			yield return null;
			actionQueue.RefreshQueuePositions();
		}

		/// <summary>
		/// Runs after the last action of a turn when a Heat or Radiation special action is queued.
		/// Heat is checked first, and a failed heat check skips radiation. When both run, radiation
		/// waits one more second. It ends by asking the simulation to resolve the next action.
		/// </summary>
		private IEnumerator AnimateSystemsCheck()
		{
			actionQueue.HideRecharge();
			ClearPayloadResourcePoolers();
			systemsCheckAnimator.gameObject.SetActive(true);
			systemsCheckAnimator.SetTrigger(@in);
			IsSkippable = true;
			SkipRequested = false;
			
			yield return WaitForSecondsSkippable(1);
			float radiationDelay = 0;

			willHeatCheckFail = false;
			if (actionQueue.SpecialActions.Find(a => a.resourceName == Heat) is Data.MissionResourceModifier heatMod)
			{
				yield return AnimateSystemCheckHeat(heatMod);
				radiationDelay = 1;
			}

			if (!willHeatCheckFail)
			{
				if (actionQueue.SpecialActions.Find(a => a.resourceName == Radiation) is Data.MissionResourceModifier
					radMod)
				{
					yield return WaitForSecondsSkippable(radiationDelay);

					yield return AnimateSystemCheckRadiation(radMod);
				}
			}

			if (bonusObjectiveElement != null && !Mission.template.IsFinalMarsMission)
				bonusObjectiveElement.Refresh();
			yield return WaitForSecondsSkippable(1);

			systemsCheckAnimator.SetTrigger(@out);
			radiationElement.Hide();
			MissionSim.TryResolveNextAction();
		}

		/// <summary>
		/// Reads the Critical less-or-equal and greater-or-equal modifiers of the heat rule. With
		/// both bounds, heat must lie strictly between them: min 2 and max 8 fail at 2 or 8 and
		/// pass at 3 to 7. With one bound, only that side is checked. A failure starts the
		/// payload's Heat or Frost animation and its looping sound.
		/// </summary>
		private IEnumerator AnimateSystemCheckHeat(Data.MissionResourceModifier mod)
		{
			IsSkippable = true;
			SkipRequested = false;

			Data.MissionResourceModifier.Modifier crit1Mod = Array.Find(mod.modifiers, m => m.type ==
				Data.MissionResourceModifier.Modifier.EType.Critical_LessThanOrEqualTo);
			Data.MissionResourceModifier.Modifier crit2Mod = Array.Find(mod.modifiers, m => m.type ==
				Data.MissionResourceModifier.Modifier.EType.Critical_GreaterThanOrEqualTo);

			int value = resourcesBar.GetCurrentResourceValue(Heat);

			bool isMoreThan = false;
			bool isLessThan = false;
			if (crit1Mod != null && crit2Mod != null)
			{
				systemsCheckDesc.tag = "Mission_Gameplay_SystemCheck_Heat_Range";
				systemsCheckDesc.variables.Set("min", crit1Mod.amount, "max", crit2Mod.amount);
				willHeatCheckFail |= (value <= crit1Mod.amount || value >= crit2Mod.amount);
				isMoreThan = value >= crit2Mod.amount;
				isLessThan = value <= crit1Mod.amount;
			}
			else
			{
				systemsCheckDesc.tag = "Mission_Gameplay_SystemCheck_Heat_Single";
				int localisedValue =
					crit1Mod != null ? crit1Mod.amount
					: crit2Mod.amount;
				systemsCheckDesc.variables.Set("value", localisedValue);
				// willHeatCheckFail was reset to false by the caller, so the |= result equals this
				// comparison, and it also sets isLessThan or isMoreThan.
				if (crit1Mod != null)
					isLessThan = willHeatCheckFail |= (value <= crit1Mod.amount);
				else
					isMoreThan = willHeatCheckFail |= value >= crit2Mod.amount;
			}

			systemsCheckTitle.tag = "Mission_Gameplay_SystemCheck_Heat";
			systemsCheckPopupAnimator.gameObject.SetActive(true);
			systemsCheckPopupAnimator.SetTrigger("In");

			if (willHeatCheckFail)
			{
				if (isMoreThan)
				{
					Scene.SetPayloadAnimationFloat(Heat, 1);
					AudioManager.Instance.PlayIfNotPlaying(AudioClipId.Payload_Heat, 2);
				}
				else if (isLessThan)
				{
					Scene.SetPayloadAnimationFloat("Frost", 1);
					AudioManager.Instance.PlayIfNotPlaying(AudioClipId.Payload_Frost, 2);
				}

				AudioManager.Instance.DOSetExposedParam("_Payload_Heat_Loops_Lowpass_Freq", 22000f, 2);
			}
			
			yield return WaitForSecondsSkippable(2);
			systemsCheckPopupAnimator.SetTrigger("Out");
		}

		/// <summary>
		/// Shows the Volatile modifier amount, or 0 if there is none, then flies the current
		/// Radiation count from its task position to space and back. With radiation above zero, the
		/// stability gauge animates by |volatile * count| percent; volatile -5 with 3 radiation
		/// gives 15, passed as 0.15.
		/// </summary>
		private IEnumerator AnimateSystemCheckRadiation(Data.MissionResourceModifier mod)
		{
			IsSkippable = true;
			SkipRequested = false;

			systemsCheckTitle.tag = "Mission_Gameplay_SystemCheck_Radiation";
			systemsCheckDesc.tag = "Mission_Gameplay_SystemCheck_Radiation_Desc";
			int value = 0;
			if (Array.Find(mod.modifiers, m => m.type ==
			                                   Data.MissionResourceModifier.Modifier.EType.Volatile) is Data
				.MissionResourceModifier.Modifier volatileMod)
			{
				value = volatileMod.amount;
			}

			systemsCheckDesc.variables.Set("value", value);
			systemsCheckPopupAnimator.gameObject.SetActive(true);
			systemsCheckPopupAnimator.SetTrigger("In");

			yield return WaitForSecondsSkippable(1);
			radiationElement.Setup(MissionSim.GetPayloadReliability() / 100f);
			yield return WaitForSecondsSkippable(1);

			int currentValue = resourcesBar.GetCurrentResourceValue(Radiation);
			yield return AnimateResources(ResourceTransition.TaskToSpace, payloadResourcesOutPooler,
				new List<Data.MissionResource>() {new Data.MissionResource(Radiation, currentValue)});

			if (currentValue > 0)
			{
				int softenedValue = Mathf.Abs(value * currentValue);
				radiationElement.AnimateStability(softenedValue / 100f);

				AudioManager.Instance.Play(AudioClipId.Payload_Radiation);
				this.Delay(0.1f, () => { Scene.SetPayloadAnimationTrigger(MissionGameplayScene.PayloadAnimationTrigger.Radiation); });
			}

			yield return WaitForSecondsSkippable(2);

			// incrementOnComplete is false, so the icons return without adding to any counter.
			yield return AnimateResources(ResourceTransition.SpaceToTask, payloadResourcesOutPooler,
				incrementOnComplete: false);
			yield return WaitForSecondsSkippable(0.5f);
			radiationElement.PlayOut();
			systemsCheckPopupAnimator.SetTrigger("Out");
		}

		/// <summary>
		/// Walks each special action in the queue. One with a recorded change to its resource first
		/// moves into the current slot. A gain then flies from the slot to the task area; a loss
		/// flies from the task area into the payload, is marked removed and hides after a second.
		/// Between items the current special action is cleared, and the skip flag resets per item.
		/// </summary>
		private IEnumerator AnimateSpecialActions()
		{
			SkipRequested = false;
			int count = actionQueue.SpecialActions.Count;
			for (int i = 0; i < count; i++)
			{
				Data.MissionResourceModifier modifier = actionQueue.SpecialActions[i];
				if (actionQueue.ModifiedResources.ContainsKey(modifier.resourceName))
				{
					int resourcesModified = actionQueue.ModifiedResources[modifier.resourceName];
					currentActionTween = actionQueue.MoveActionToCurrentAction();
					yield return currentActionTween.WaitForCompletion(true);
					if (resourcesModified > 0)
					{
						yield return AnimateResources(ResourceTransition.CurrentActionToTask,
							resources: new List<Data.MissionResource>()
								{new Data.MissionResource(modifier.resourceName, resourcesModified)});
					}
					else if (resourcesModified < 0)
					{
						// Shows this resource's current value on its dial or bar entry before its
						// icons leave.
						RefreshTargetResource(modifier.resourceName);

						yield return AnimateResources(ResourceTransition.TaskToSpace, payloadResourcesInPooler,
							new List<Data.MissionResource>()
								{new Data.MissionResource(modifier.resourceName, Mathf.Abs(resourcesModified))});
						foreach (MissionGameplayPayloadResourceElement element in payloadResourcesInPooler.Instances)
						{
							element.RemoveResource = true;
						}

						yield return WaitForSecondsSkippable(1);
						foreach (MissionGameplayPayloadResourceElement element in payloadResourcesInPooler.Instances)
						{
							element.Hide();
						}
					}
				}
				else
				{
					currentActionTween = actionQueue.MoveActionToCurrentAction();
					yield return currentActionTween.WaitForCompletion();
				}

				if (i < count - 1)
				{
					yield return WaitForSecondsSkippable(0.75f);
					actionQueue.ClearCurrentSpecialAction();
				}

				SkipRequested = false;
			}

			yield return WaitForSecondsSkippable(1);
		}

		/// <summary>
		/// Static onTaskEnded handler. On success it plays task or mission music, then either a
		/// success cinematic, if the task has one, or the task summary, or the mission summary for
		/// the last task. On failure it builds failMission, which runs an optional failure
		/// cinematic and then the mission summary. If restarting is allowed, a popup offers a
		/// restart first.
		/// </summary>
		private void OnTaskEnd(Mission mission, Data.MissionTemplate.Phase.Task task,
			Data.MissionTemplate.Phase.Task.TaskReward[] rewards, bool success, bool isLastTask, bool isLastPhase,
			int taskIndex, int phaseIndex, int turnCount, bool bonusObjectiveMet)
		{
			if (success)
			{
				if (isLastTask)
				{
					clientViewer.MissionGameplayMusic.Stop();
					AudioManager.Instance.Play(AudioClipId.Music_MissionSuccess);
				}
				else
				{
					AudioManager.Instance.Play(AudioClipId.SFX_TaskComplete);
				}
			}
			else
			{
				clientViewer.MissionGameplayMusic.Stop();
				AudioManager.Instance.Play(AudioClipId.Music_MissionFailure);
			}

			Scene.CleanupSwooshes();

			// The task is read by the mission's current indices, and it supplies the cinematic
			// sequences used below.
			Data.MissionTemplate.Phase phase = Mission.template.phases[Mission.currentPhaseIndex];
			Data.MissionTemplate.Phase.Task phaseTask = phase.tasks[Mission.currentTaskIndex];

			if (success)
			{
				AudioManager.Instance.Stop(AudioClipId.Payload_Frost, 2);
				AudioManager.Instance.Stop(AudioClipId.Payload_Heat, 2);

				if (phaseTask.cinematicSuccessSequence.Length != 0)
				{
					clientViewer.MissionGameplayMusic.Stop();
					astroController.clientViewer.EnterEmptyContext();
					// Runs when the cinematic ends. inactive carries the setup's
					// SetInactiveOnFinish into the summaries' enterDefaultScene flag.
					Action<CinematicSetup> callback = cinematicSetup =>
					{
						bool inactive = cinematicSetup != null && cinematicSetup.SetInactiveOnFinish;
						if (!isLastTask)
						{
							clientViewer.MissionGameplayMusic.Play();
							EnterTaskSummary(phaseIndex, taskIndex, turnCount, rewards, inactive);
						}
						else
						{
							EnterMissionSummary(task, rewards, true, true, isLastPhase, taskIndex, phaseIndex,
								turnCount, inactive);
						}
					};

					CinematicSequence sequence = CinematicSequence.CreateFromMission(Mission,
						phaseTask.cinematicSuccessSequence, phaseIndex, taskIndex,
						MissionStateValidator.EType.Success, LaunchStateValidator.EType.Success);
					// Only the mission control success cinematics get the scene's render-texture
					// cameras bound.
					Action<CinematicSceneController, CinematicSetup> bindCameras = (sceneController, cinematicSetup) =>
					{
						if (sceneController != null && cinematicSetup != null)
						{
							if (cinematicSetup.Type == CinematicBinding.Type.MissionControl_Success_Milestone ||
							    cinematicSetup.Type == CinematicBinding.Type.MissionControl_Success_Generic)
							{
								(sceneController as MissionControlCinematicScene)
									?.BindCameras(Scene.RenderTextureCameras);
							}
						}
					};
					astroController.clientViewer.PlayCinematicSequence(sequence, callback, bindCameras);
					return;
				}

				if (!isLastTask)
				{
					EnterTaskSummary(phaseIndex, taskIndex, turnCount, rewards);
					return;
				}
				else
				{
					EnterMissionSummary(task, rewards, true, true, isLastPhase, taskIndex, phaseIndex, turnCount);
					return;
				}
			}

			// else - Mission failed
			Action failMission = () =>
			{
				if (phaseTask.cinematicFailureSequence.Length != 0)
				{
					this.clientViewer.MissionGameplayMusic.Stop();
					astroController.clientViewer.EnterEmptyContext();
					Blackout.instance.FadeInOut(0.4f, () =>
					{
						CinematicSequence sequence = CinematicSequence.CreateFromMission(Mission,
							phaseTask.cinematicFailureSequence, phaseIndex, taskIndex,
							MissionStateValidator.EType.Failure, LaunchStateValidator.EType.Success);
						astroController.clientViewer.PlayCinematicSequence(sequence, cinematicSetup =>
						{
							bool inactive = cinematicSetup != null &&
							                cinematicSetup.SetInactiveOnFinish;
							EnterMissionSummary(task, rewards, false, isLastTask,
								isLastPhase, taskIndex, phaseIndex, turnCount, inactive);
						});
					});
				}
				else
				{
					EnterMissionSummary(task, rewards, false, isLastTask,
						isLastPhase,
						taskIndex, phaseIndex, turnCount);
				}
			};

			if (Mission.canRestartTask)
			{
				ClientViewer clientViewer = astroController.clientViewer;
				var popup = clientViewer.GetPopup<GenericPopupElement>(clientViewer.genericPopupPrefab);
				popup.Setup("Mission_Gameplay_RestartTask", "Mission_Gameplay_RestartTask_Message_Fail",
					new GenericPopupElement.Option("Mission_Gameplay_RestartTask_FailMission", UIAction.Navigate_Cancel,
						failMission),
					new GenericPopupElement.Option("Mission_Gameplay_RestartTask_Confirm",
						UIAction.Navigate_Additional_Action_1,
						RestartTask));
			}
			else
			{
				failMission();
			}
		}

		/// <summary>
		/// Shows the results screen and, when it closes, cleans up and picks the next context. In
		/// playtest mode, a successful last task of a non-final phase loops into the next phase,
		/// final Mars success goes to the game summary and then the title, and anything else goes
		/// to the title. In normal play, final Mars success goes to the game summary and then crew
		/// status. Other successes before the last phase, or no astronauts, go to the default
		/// context; the rest go to crew status.
		/// </summary>
		private void EnterMissionSummary(Data.MissionTemplate.Phase.Task task,
			Data.MissionTemplate.Phase.Task.TaskReward[] rewards,
			bool success, bool isLastTask, bool isLastPhase, int taskIndex, int phaseIndex, int turnCount,
			bool enterDefaultScene = false)
		{
			Scene.CleanupSwooshes();
			AudioManager.Instance.Stop(AudioClipId.Payload_Heat, 2);
			AudioManager.Instance.Stop(AudioClipId.Payload_Frost, 2);
			astroController.clientViewer.EnterMissionResultsContext(MissionSim.Mission, success, turnCount,
				() =>
				{
					MissionCleanup();

					if (playTestMode)
					{
						if (!isLastPhase && isLastTask && success)
						{
							// Moves on to the next phase's first task before re-entering gameplay.
							MissionSim.Mission.currentTaskIndex = 0;
							MissionSim.Mission.currentPhaseIndex++;
							astroController.clientViewer.EnterMissionGameplayContext(MissionSim.Mission, onMissionEnd,
								playTestMode);
						}
						else if (MissionSim.Mission.template.IsFinalMarsMission && isLastPhase && success)
						{
							astroController.clientViewer.EnterGameSummaryContext(MissionSim.Mission, false,
								astroController.clientViewer.EnterTitleContext);
						}
						else
						{
							astroController.clientViewer.EnterTitleContext();
						}
					}
					else
					{
						if (MissionSim.Mission.template.IsFinalMarsMission && isLastPhase && success)
						{
							astroController.clientViewer.EnterGameSummaryContext(MissionSim.Mission, false,
								() => { astroController.clientViewer.EnterCrewStatusContext(MissionSim.Mission); });
						}
						else if (!isLastPhase && success || Mission.AstronautCount <= 0)
						{
							astroController.clientViewer.EnterDefaultContext();
						}
						else
						{
							astroController.clientViewer.EnterCrewStatusContext(MissionSim.Mission);
						}
					}
				}, playTestMode, rewards, enterDefaultScene);
		}

		/// <summary>
		/// After the task summary closes, the mission is cleaned up and the gameplay context is
		/// entered again with the same end callback and playtest flag.
		/// </summary>
		private void EnterTaskSummary(int phaseIndex, int taskIndex, int turnCount,
			Data.MissionTemplate.Phase.Task.TaskReward[] rewards, bool enterDefaultScene = false)
		{
			Scene.CleanupSwooshes();
			astroController.clientViewer.EnterTaskSummaryViewState(MissionSim.Mission, phaseIndex, taskIndex,
				rewards, turnCount, () =>
				{
					MissionCleanup();
					astroController.clientViewer.EnterMissionGameplayContext(MissionSim.Mission, onMissionEnd,
						playTestMode);
				}, enterDefaultScene);
		}

		/// <summary>
		/// Auto-resolved actions: success resolves with no event, and failure passes the event with
		/// isAutoFailure set.
		/// </summary>
		private void OnActionEventAuto(Data.MissionAction action, Data.MissionEvent @event, bool success)
		{
			if (success)
			{
				ResolveAction(action, null);
			}
			else
			{
				ResolveAction(action, @event, true);
			}
		}

		private void OnActionEvent(Data.MissionAction action, Data.MissionEvent @event)
		{
			ResolveAction(action, @event);
		}

		/// <summary>
		/// Starts one action's resolution. Skipping is allowed from here until the event popup
		/// appears.
		/// </summary>
		private void ResolveAction(Data.MissionAction action, Data.MissionEvent @event = null, bool isAutoFailure = false)
		{
			IsSkippable = true;
			SkipRequested = false;

			StartCoroutine(ResolveActionCo(action, @event, isAutoFailure));
		}

		/// <summary>
		/// After setup, Power_Generation completes at once with no roll and no popup. Every other
		/// action rolls reliability, unless it auto-failed, which skips both the roll and the event
		/// animations, and then shows the popup.
		/// </summary>
		private IEnumerator ResolveActionCo(Data.MissionAction action, Data.MissionEvent @event = null,
			bool isAutoFailure = false)
		{
			yield return ActionResolutionActionSetup(action, @event, isAutoFailure);
			if (action.name == "Power_Generation")
			{
				this.Delay(0.25f, actionQueue.DecrementRechargeValue);
				MissionSim.CompleteUnmodifiedAction(action);
				ResolveActionEnd(action);
				yield break;
			}
			if (!isAutoFailure)
			{
				yield return StartCoroutine(ReliabilityRollAnim(action:action, @event:@event));
			}
			
			ActionResolutionEventPopup(action, @event, isAutoFailure);
		}

		/// <summary>
		/// From the second action on, the next queued action tweens into the current slot; the
		/// first was moved by EnterActionResolution. Power_Generation adds its Power output to
		/// actionCounter and other actions add 1, so a Power_Generation yielding 2 Power counts as
		/// two slots. Other actions open the event panel and reliability bar and refresh the
		/// displays. Unless auto-failed, the predicted resources show and input icons fly toward
		/// the payload.
		/// </summary>
		private IEnumerator ActionResolutionActionSetup(Data.MissionAction action, Data.MissionEvent @event = null,
			bool isAutoFailure = false)
		{
			if (actionCounter > 0)
			{
				currentActionTween = actionQueue.MoveActionToCurrentAction();
			}

			if (action.name == "Power_Generation")
			{
				foreach (Data.MissionResource resource in action.resourcesTo)
				{
					if (resource.Name == "Power")
					{
						actionCounter += resource.amount;
					}
				}
			}
			else
			{
				actionCounter++;
			}
			
			eventActionPreview.Name = "Mission_Gameplay_Action_" + action.name;
			if (action.name != "Power_Generation")
			{
				eventAnimator.SetTrigger(@in);
                SetupReliabilityBar(@event);
				Data.Payload.Module module = Mission.GetModuleFromAction(action);
				if (ViewData.TryGetModuleTypeSprite(module.type, out Sprite moduleSprite))
				{
					eventActionPreview.ModuleIcon = moduleSprite;
				}
				else
				{
					Debug.Log("[Mission Gameplay Screen] Module Type sprite not found!");
				}

				if (ViewData.TryGetModuleTypeBackgroundColor(module.type, out Color backGroundColor))
				{
					eventActionPreview.ModuleIconBackgroundColor = backGroundColor;
				}
				else
				{
					Debug.Log("[Mission Gameplay Screen] Module Background color not found!");
				}

				resourcesBar.Refresh();
				heatDial.SetValue(resourcesBar.GetCurrentResourceValue(Heat), actionCounter > 1);
				driftDial.SetValue(resourcesBar.GetCurrentResourceValue(Drift), actionCounter > 1);

				if (bonusObjectiveElement && !Mission.template.IsFinalMarsMission)
				{
					bonusObjectiveElement.DisplayBonusElement();
					bonusObjectiveElement.Refresh();
				}

			}

			if (!isAutoFailure)
			{
				UpdatePredictedTaskResources(action);
				yield return AnimateResources(ResourceTransition.TaskToSpace, payloadResourcesInPooler,
					action.resourcesFrom.ToList());
				yield return WaitForSecondsSkippable(1);
			}
		}

		/// <summary>
		/// Positive comes from the event's attribute or, with no event, from not auto-failing. The
		/// action's light is re-coloured first. TrySetPayloadAnimation already runs before the
		/// branches, so non-crew positives animate here, and its result only adds the final
		/// two-second wait. Crew positives instead use a comms animation or, once multi-crew EVA
		/// applies, the EVA screen effect.
		/// </summary>
		private IEnumerator ActionResolutionEventAnimationsIn(Data.MissionAction action, Data.MissionEvent @event = null,
			bool isAutoFailure = false)
		{
			bool isPositive = @event == null ? !isAutoFailure : @event.eventAttribute == Data.MissionEvent.EAttribute.Positive;
			ReplaceCurrentPayloadLightInResolutionMode(isPositive ? PayloadLightState.Positive : PayloadLightState.Negative);

			Data.Payload.Module module = MissionSim.Mission.GetModuleFromAction(action);
			bool success = TrySetPayloadAnimation(module.type, isPositive, module.rating);
			if (module.type == Data.Payload.Module.EType.Crew && isPositive)
			{
				// Crew do not show the event window - we harcode this special case.
				if (@event == null)
				{
					if (TrySetPayloadAnimation(Data.Payload.Module.EType.ShortRangeComms, true, module.rating))
					{
						yield return WaitForSecondsSkippable(2);
					}
				}
				else
				{
					if (Scene.TryGetEVAScreenEffect(out MissionGameplayScreenEffect effect))
					{
						if (Mission.template.id == MultiCrewEvaMissionId ||
						    agency.HasCompletedMilestone(MultiCrewEvaMissionId))
						{
							if (astroController.settings.general.disableScreenEffects)
								yield break;
							
							IsSkippable = true;
							SkipRequested = false;
							yield return Scene.PlayScreenEffect(effect, @event);
							Scene.StopCurrentScreenEffect();
							yield break;
						}
					}

					if (Scene.TryGetScreenEffect(Data.MissionEvent.EScreenEffectType.Comms, out effect))
					{
						if (TrySetPayloadAnimation(Data.Payload.Module.EType.ShortRangeComms, true, module.rating))
						{
							yield return WaitForSecondsSkippable(2);
						}
					}
				}
			}
			else if (@event?.screenEffectType == Data.MissionEvent.EScreenEffectType.ThrustPositive && isPositive)
			{
				if (astroController.settings.general.disablePayloadParticles)
					yield break;

				Scene.SetPayloadAnimationTrigger(MissionGameplayScene.PayloadAnimationTrigger.ThrustersPositive);
				AudioManager.Instance.Play(AudioClipId.Payload_ThrustPositive);
				yield return WaitForSecondsSkippable(2);
			}
			else if (Scene.TryGetScreenEffect(@event, out MissionGameplayScreenEffect effect) && !isPositive)
			{
				if (astroController.settings.general.disableScreenEffects)
					yield break;

				IsSkippable = true;
				SkipRequested = false;
				yield return Scene.PlayScreenEffect(effect, @event);
				Scene.StopCurrentScreenEffect();
			}
			else if (success)
			{
				yield return WaitForSecondsSkippable(2);
			}
		}

		/// <summary>
		/// Fills the event popup. With no event, or on auto-failure, it shows an auto-resolve title
		/// and text without Resist. Accepting then completes the action unmodified, or ends it as
		/// failed. A real event shows its name, explanation, affected resources and resist cost,
		/// and spawns one cost icon per resist resource; accepting executes the event.
		/// </summary>
		private void ActionResolutionEventPopup(Data.MissionAction action,
			Data.MissionEvent @event = null, bool isAutoFailure = false)
		{
			SkipRequested = IsSkippable = false;

			foreach (MissionGameplayCostElement costElement in spawnedCostElements)
			{
				Pooler.instance.Free(costElement);
			}

			spawnedCostElements.Clear();

			if (isAutoFailure)
			{
				foreach (MissionGameplayPayloadResourceElement element in payloadResourcesInPooler.Instances)
				{
					element.RemoveResource = true;
				}
			}

			if (@event == null || isAutoFailure)
			{
				eventTitle.variables.Set("actionName", action.name);
				eventTitle.tag = isAutoFailure
					? "Mission_Gameplay_ActionAutoResolve_Failure"
					: "Mission_Gameplay_ActionAutoResolve_Success";
				eventDescription.variables.Set("actionName", action.name);
				eventDescription.tag = isAutoFailure
					? "Mission_Gameplay_ActionAutoResolve_Failure_Desc"
					: "Mission_Gameplay_ActionAutoResolve_Success_Desc";
				resistButton.gameObject.SetActive(false);
				if (isAutoFailure)
				{
					SpawnEventPopup(action, null, () => { ResolveActionEnd(action, @event, true); }, true);
				}
				else
				{
					SpawnEventPopup(action, null, () =>
					{
						MissionSim.CompleteUnmodifiedAction(action);
						ResolveActionEnd(action);
					});
				}
			}
			else
			{
				bool canResist = MissionSim.CanResistEvent(@event);

				eventTitle.tag = "Mission_Gameplay_" + @event.name;
				eventDescription.tag = "Mission_Gameplay_" + @event.name + "_Desc";
				eventDescription.variables.Set("eventExplanation", GetEventExplanationTag(@event, canResist));
				eventDescription.variables.Set("resourceList",
					GetRichTextResourceList(@event.IsInputModifier ? @event.inputChanges : @event.outputChanges,
						@event.eventAttribute == Data.MissionEvent.EAttribute.Positive
							? positiveExplanationTextColor
							: costExplanationTextColor, true, true));
				eventDescription.variables.Set("resistList", GetRichTextResourceList(@event.resistCost,
					resistExplanationTextColor, true, canResist));

				// Resist is visible only for negative events and clickable only when the
				// simulation says the cost can be paid.
				resistButton.gameObject.SetActive(@event.eventAttribute == Data.MissionEvent.EAttribute.Negative);
				resistButton.interactable = canResist;
				foreach (Data.MissionResource resourceCost in @event.resistCost)
				{
					MissionGameplayCostElement costElement =
						Pooler.instance.Get(costTemplate, resistButton.transform);
					costElement.Set(resourceCost.Name, Mathf.Abs(resourceCost.amount));
					spawnedCostElements.Add(costElement);
				}

				SpawnEventPopup(action, @event, () =>
				{
					MissionSim.ExecuteEvent(@event);
					ResolveActionEnd(action, @event);
				});
			}
		}

		/// <summary>
		/// Builds TextMeshPro rich text in which each resource is a coloured amount followed by an
		/// empty style tag named after the resource, joined by commas. With useAbsValues, amounts
		/// -2 and 1 give 2 and 1; with includeValues false, only the colour and style tags remain.
		/// </summary>
		private string GetRichTextResourceList(Data.MissionResource[] resources, Color color, bool useAbsValues,
			bool includeValues)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			if (resources != null && resources.Length > 0)
			{
				Data.MissionResource resurce = resources[0];
				string s = ColorUtility.ToHtmlStringRGB(color);
				stringBuilder.Append("<color=#").Append(s).Append('>')
					.Append(includeValues ? (useAbsValues ? Mathf.Abs(resurce.amount) : resurce.amount).ToString() :
						string.Empty)
					.Append("</color><style=\"").Append(resurce.Name)
					.Append("\"></style>");
				for (int i = 1; i < resources.Length; i++)
				{
					resurce = resources[i];
					stringBuilder.Append(", <color=#").Append(s).Append('>')
						.Append(includeValues ? (useAbsValues ? Mathf.Abs(resurce.amount) : resurce.amount).ToString() :
							string.Empty)
						.Append("</color><style=\"").Append(resurce.Name).Append("\"></style>");
				}
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Negative events split four ways, by whether they change input or output and whether
		/// resisting is affordable. Every other attribute uses the positive tag.
		/// </summary>
		private string GetEventExplanationTag(Data.MissionEvent @event, bool canResist)
		{
			if (@event.eventAttribute == Data.MissionEvent.EAttribute.Negative)
			{
				if (@event.IsInputModifier)
				{
					if (!canResist)
					{
						return "Mission_Gameplay_Negative_CannotResist_Input";
					}
					else
					{
						return "Mission_Gameplay_Negative_CanResist_Input";
					}
				}
				else
				{
					if (!canResist)
					{
						return "Mission_Gameplay_Negative_CannotResist_Output";
					}
					else
					{
						return "Mission_Gameplay_Negative_CanResist_Output";
					}
				}
			}
			else
			{
				return "Mission_Gameplay_Positive_Addition";
			}
		}

		/// <summary>
		/// Shows the popup and wires its buttons. Predicted resources are fetched for both
		/// outcomes; an auto-failure uses the current resources instead. validActions, the queue
		/// states and the extra payload icons follow the Ignore outcome; hovering Resist switches
		/// them to the Resist outcome and unhovering switches back. Listeners are cleared before
		/// wiring and on each press, so no handler survives from an earlier popup.
		/// </summary>
		private void SpawnEventPopup(Data.MissionAction action, Data.MissionEvent @event = null,
			System.Action actionOnAccept = null, bool actionFails = false)
		{
			eventPopupActive = true;
			if (@event != null && @event.eventAttribute == Data.MissionEvent.EAttribute.Negative || actionFails)
			{
				SetEventWarningIcon(false);
			}
			else
			{
				SetEventWarningIcon(true);
			}

			eventAnimator.SetTrigger("Expand");

			if (@event != null)
			{
				if (@event.eventAttribute == Data.MissionEvent.EAttribute.Negative)
					AudioManager.Instance.Play(AudioClipId.SFX_WarningBeeps03);
				else
					AudioManager.Instance.Play(AudioClipId.SFX_Resist);
			}
			else
			{
				if (actionFails)
					AudioManager.Instance.Play(AudioClipId.SFX_WarningBeeps03);
				else
					AudioManager.Instance.Play(AudioClipId.SFX_Resist);
			}

			// The two calls differ only in the final false argument; the results feed the Resist
			// and Ignore outcomes respectively.
			MissionSim.TryGetPredictedResources(action, out Data.MissionResource[] resistResources);
			MissionSim.TryGetPredictedResources(action, out Data.MissionResource[] acceptResources, false);
			if (actionFails)
			{
				acceptResources = MissionSim.GetCurrentResources(true).ToArray();
			}

			// Kept for the resist hover preview, which sets up the popup from this action.
			Data.MissionAction originalAction = action; 
			if (@event != null)
			{
				MissionSim.GetModifiedAction(action, @event);
			}
			eventActionPreview.SetupActionResources(action, @event, false);

			if (actionFails)
			{
				eventActionPreview.SetAllResourcesToRemoved();
				actionQueue.SetCurrentActionToFailing();
			}

			List<Data.MissionAction> validActionsOnAccept = GetPotentialValidActions(acceptResources);
			validActions = new List<Data.MissionAction>();
			RemoveEventButtonListeners();

			if (actionOnAccept != null)
			{
				ignoreButton.onClick.AddListener(() =>
				{
					astroController.gameUI.SetControllerUICursorActive(false);

					if (!actionFails)
					{
						UpdatePredictedTaskResources(action, @event);
					}

					eventAnimator.SetTrigger("Out");
					actionOnAccept();
					if (bonusObjectiveElement != null && !Mission.template.IsFinalMarsMission)
					{
						bonusObjectiveElement.Refresh();
					}

					RemoveEventButtonListeners();
					eventPopupActive = false;
				});
			}

			validActions = validActionsOnAccept.ToList();
			actionQueue.RefreshQueuedActionStates();
			UpdatePredictedPayloadResources(action, @event);

			if (resistButton.interactable && @event != null)
			{
				List<Data.MissionAction> validActionsOnResist = GetPotentialValidActions(resistResources);
				resistButton.onClick.AddListener(() =>
				{
					astroController.gameUI.SetControllerUICursorActive(false);

					UpdatePredictedTaskResources(action, @event, true);

					eventAnimator.SetTrigger("Out");
					ResistEventPressed(action, @event);
					if (bonusObjectiveElement != null && !Mission.template.IsFinalMarsMission)
						bonusObjectiveElement.Refresh();

					RemoveEventButtonListeners();
					eventPopupActive = false;
				});
				resistOnClicks.onHover.AddListener(() =>
				{
					validActions = validActionsOnResist.ToList(); // copy
					eventActionPreview.SetupActionResources(originalAction, @event, true);
					actionQueue.RefreshQueuedActionStates();
					UpdatePredictedPayloadResources(action, @event, true);
				});
				resistOnClicks.onUnhover.AddListener(() =>
				{
					validActions = validActionsOnAccept.ToList(); // copy
					eventActionPreview.SetupActionResources(action, @event);
					actionQueue.RefreshQueuedActionStates();
					UpdatePredictedPayloadResources(action, @event);
				});

				TryRehighlightObject();
			}

			astroController.gameUI.SetControllerUICursorActive(true);
		}

		private void UpdateEventResistDisplay()
		{
			if (GetMode<Mode>() != Mode.ActionResolution || !resistButton.isActiveAndEnabled || !resistButton.IsInteractable())
				return;

			if (EventSystem.current.currentSelectedGameObject == resistButton.gameObject)
			{
				resistOnClicks.onHover.Invoke();
			}
			else
			{
				resistOnClicks.onUnhover.Invoke();
			}
		}

		private void ResolveActionEnd(Data.MissionAction action, Data.MissionEvent @event = null,
			bool isAutoFailure = false, bool isResisted = false)
		{
			IsSkippable = true;
			SkipRequested = false;

			actionQueue.HideActionPreview();
			StartCoroutine(ActionResolutionEventAnimationsOut(action, @event, isAutoFailure, isResisted));
		}

		/// <summary>
		/// actionCounterTarget is the number of slots used this turn; a max of 3 with 1 unused
		/// gives 2. Auto-failures wait and move straight on. Otherwise extra event inputs fly in,
		/// all inputs fly into the payload, then outputs (event-modified unless resisted) fly out
		/// and on to the task area; Power_Generation sends output from the current slot. After the
		/// last slot, a queued Heat or Radiation special action triggers the systems check.
		/// </summary>
		private IEnumerator ActionResolutionEventAnimationsOut(Data.MissionAction action,
			Data.MissionEvent @event = null, bool isAutoFailure = false, bool isResisted = false)
		{
			int actionCounterTarget = MissionSim.MaxActionCount - MissionSim.CurrentUnusedActions;
			if (isAutoFailure)
			{
				yield return WaitForSecondsSkippable(1);
				SkipRequested = IsSkippable = false;
				if (actionCounter == actionCounterTarget &&
				    actionQueue.SpecialActions.Any(a => a.resourceName == Heat || a.resourceName == Radiation))
				{
					MissionSim.ClearAction();
					yield return AnimateSystemsCheck();
				}
				else
				{
					MissionSim.TryResolveNextAction();
				}

				yield break;
			}
			
			// Shortcuts lists the keys of the active elements, so any entry means an event added
			// extra inputs.
			if (payloadResourcesInModifiedPooler != null &&
			    payloadResourcesInModifiedPooler.Shortcuts.Any())
			{
				yield return AnimateResources(ResourceTransition.AdditionalTaskToSpace,
					payloadResourcesInModifiedPooler, null, true, true);
				yield return WaitForSecondsSkippable(0.5f);
			}

			yield return AnimateResources(ResourceTransition.SpaceToPayload, payloadResourcesInPooler);
			yield return AnimateResources(ResourceTransition.SpaceToPayload, payloadResourcesInModifiedPooler,
				isBonusResource: true);
			payloadResourcesInModifiedPooler.Clear();
			payloadResourcesInPooler.Clear();

			yield return WaitForSecondsSkippable(0.2f);
			Data.MissionResource[] resourcesTo = action.resourcesTo;
			if (@event != null)
			{
				resourcesTo = isResisted ? action.resourcesTo : MissionSim.GetModifiedAction(action, @event).resourcesTo;
			}

			if (action.name == "Power_Generation")
			{
				yield return AnimateResources(ResourceTransition.CurrentActionToTask,
					resources: resourcesTo.ToList(), incrementOnComplete: true);
				yield return WaitForSecondsSkippable(1);
			}
			else
			{
				yield return AnimateResources(ResourceTransition.PayloadToSpace, payloadResourcesOutPooler,
					resourcesTo.ToList(), incrementOnComplete: true);
				yield return WaitForSecondsSkippable(1);
				yield return AnimateResources(ResourceTransition.SpaceToTask, payloadResourcesOutPooler);
				payloadResourcesOutPooler.Clear();
				yield return WaitForSecondsSkippable(1);
			}

			SkipRequested = IsSkippable = false;

			if (actionCounter == actionCounterTarget &&
			    actionQueue.SpecialActions.Any(a => a.resourceName == Heat || a.resourceName == Radiation))
			{
				MissionSim.ClearAction();
				yield return AnimateSystemsCheck();
			}
			else
			{
				MissionSim.TryResolveNextAction();
			}
		}

		/// <summary>
		/// The original inputs are copied and negated, then passed with the modified inputs to
		/// ModifyActionResources. In the result, a negative amount adds that many extra incoming
		/// icons; -2 runs the loop for i = 0 and -1, adding two. A positive amount marks that many
		/// not-yet-removed input icons of the same name as removed.
		/// </summary>
		private void UpdatePredictedPayloadResources(Data.MissionAction action, Data.MissionEvent @event,
			bool isResisted = false)
		{
			payloadResourcesInModifiedPooler.Clear();
			if (@event == null)
				return;

			List<Data.MissionResource> oldPositiveResources = new Data.MissionResource[action.resourcesFrom.Length].ToList();
			for (int i = 0; i < action.resourcesFrom.Length; i++)
			{
				oldPositiveResources[i] = action.resourcesFrom[i].Copy();
			}

			Data.MissionResource[] modifiedResources = isResisted
				? MissionSim.ModifyActionResources(action.resourcesFrom, @event.resistCost, false)
				: MissionSim.GetModifiedAction(action, @event).resourcesFrom;

			for (int i = 0; i < oldPositiveResources.Count; i++)
			{
				oldPositiveResources[i].amount *= -1;
			}

			Data.MissionResource[] additionalResources = MissionSim.ModifyActionResources(modifiedResources,
				oldPositiveResources.ToArray(),
				false);

			List<MissionGameplayScene.SwooshParameters> swooshes = new List<MissionGameplayScene.SwooshParameters>();
			foreach (Data.MissionResource additionalResource in additionalResources)
			{
				if (additionalResource.amount < 0)
				{
					// Add positive swoosh
					for (int i = 0; i > additionalResource.amount; i--)
					{
						swooshes.Add(new MissionGameplayScene.SwooshParameters()
						{
							guid = System.Guid.NewGuid(),
							startPos = default,
							endPos = default,
							resource = additionalResource,
							transition = ResourceTransition.AdditionalTaskToSpace
						});
					}
				}

				if (additionalResource.amount > 0)
				{
					// Find resource swoosh and set as negative
					for (int i = 0; i < additionalResource.amount; i++)
					{
						for (int ii = 0; ii < payloadResourcesInPooler.Shortcuts.Count; ii++)
						{
							MissionGameplayScene.SwooshParameters swoosh = payloadResourcesInPooler.Shortcuts[ii];
							if (swoosh.resource.name == additionalResource.name &&
							    !payloadResourcesInPooler.Get(swoosh).RemoveResource)
							{
								payloadResourcesInPooler.Get(swoosh).RemoveResource = true;
								break;
							}
						}
					}
				}
			}

			payloadResourcesInModifiedPooler.SetActive(swooshes);
			payloadResourcesInModifiedPooler.MapActive(SetupPayloadResourcePotential);
		}

		/// <summary>
		/// Applies the action's inputs to the current resources and shows the result as both target
		/// and additional resources on the bar. Events use their modified inputs, or the resist
		/// cost when resisted. The heat and drift dials update only when those resources are
		/// present.
		/// </summary>
		private void UpdatePredictedTaskResources(Data.MissionAction action, Data.MissionEvent @event = null,
			bool isResisted = false)
		{
			Data.MissionResource[] resourcesFrom = action.resourcesFrom;
			if (@event != null)
			{
				resourcesFrom = isResisted
					? MissionSim.ModifyActionResources(action.resourcesFrom, @event.resistCost, false)
					: MissionSim.GetModifiedAction(action, @event).resourcesFrom;
			}

			Data.MissionResource[] modifiedResourcesWithoutJustQueued =
				MissionSim.ModifyActionResources(MissionSim.GetCurrentResources(false).ToArray(), resourcesFrom, false);

			resourcesBar.SetTargetResources(modifiedResourcesWithoutJustQueued);
			resourcesBar.SetAdditionalResources(modifiedResourcesWithoutJustQueued);

			Data.MissionResource heat = Array.Find(modifiedResourcesWithoutJustQueued, r => r.Name == Heat);
			if (heat != null)
			{
				heatDial.SetValue(heat.amount);
			}

			Data.MissionResource drift = Array.Find(modifiedResourcesWithoutJustQueued, r => r.Name == Drift);
			if (drift != null)
			{
				driftDial.SetValue(drift.amount);
			}
		}

		/// <summary>
		/// Shows one resource's current value. The dials read the bar's value, and the bar then
		/// gets that resource from the simulation.
		/// </summary>
		private void RefreshTargetResource(string resourceName)
		{
			if (resourceName == Heat)
			{
				heatDial.SetValue(resourcesBar.GetCurrentResourceValue(resourceName));
			}

			if (resourceName == Drift)
			{
				driftDial.SetValue(resourcesBar.GetCurrentResourceValue(resourceName));
			}

			Data.MissionResource[] updatedResource = MissionSim.GetCurrentResources(false)
				.Where(r => r.name == resourceName)
				.ToArray();
			resourcesBar.SetTargetResources(updatedResource);
			resourcesBar.SetAdditionalResources(updatedResource);
		}

		/// <summary>
		/// Builds one SwooshParameters per icon and plays them through the scene. TaskToSpace and
		/// PayloadToSpace create icons per unit of |amount|, fill the pooler, wait a frame and use
		/// each icon's position as its end point. SpaceToPayload and SpaceToTask reuse the pooler's
		/// icons. AdditionalTaskToSpace sends the modified icons from the task area, and
		/// CurrentActionToTask flies from the queue's current slot.
		/// </summary>
		private IEnumerator AnimateResources(ResourceTransition resourceTransition,
			MonoBehaviourPooler<MissionGameplayScene.SwooshParameters, MissionGameplayPayloadResourceElement> pooler =
				null, List<Data.MissionResource> resources = null, bool isBonusResource = false, bool incrementOnComplete = true)
		{
			List<MissionGameplayScene.SwooshParameters> swooshes =
				new List<MissionGameplayScene.SwooshParameters>();

			switch (resourceTransition)
			{
				case ResourceTransition.TaskToSpace:
				case ResourceTransition.PayloadToSpace:
					if (resources == null)
						yield break;
					foreach (Data.MissionResource resource in resources)
					{
						Vector2 startPos;
						Vector3 endPos;
						if (resourceTransition == ResourceTransition.TaskToSpace)
						{
							if (!TryGetResourceTaskPosition(resource, out Vector3 resourcePosition))
								continue;
							resourcePosition = uICam.WorldToScreenPoint(resourcePosition);
							startPos = new Vector2(resourcePosition.x, resourcePosition.y);
						}
						else
						{
							startPos = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
						}

						endPos = resourceTransition == ResourceTransition.TaskToSpace
							? uICam.WorldToScreenPoint(payloadResourcesInParent.position)
							: uICam.WorldToScreenPoint(payloadResourcesOutParent.position);

						// Amount -3 gives three swooshes delayed 0, 1 and 2 times swooshDelay,
						// which is 0, 0.1 and 0.2 seconds with the default.
						for (int i = 0; i < Mathf.Abs(resource.amount); i++)
						{
							PopulateSwooshesList(swooshes, System.Guid.NewGuid(), startPos, endPos, resource, null,
								resourceTransition, i, incrementOnComplete);
						}
					}

					break;
				case ResourceTransition.SpaceToPayload:
				case ResourceTransition.SpaceToTask:
				{
					if (pooler == null)
						yield break;
					List<MissionGameplayScene.SwooshParameters> shortcuts = pooler.Shortcuts;
					for (int i = 0; i < shortcuts.Count; i++)
					{
						MissionGameplayPayloadResourceElement element = pooler.Get(shortcuts[i]);
						// Icons marked removed do not continue to the task area.
						if (element.RemoveResource && resourceTransition == ResourceTransition.SpaceToTask)
							continue;

						Vector2 endPos = shortcuts[i].endPos, startPos;
						if (resourceTransition == ResourceTransition.SpaceToPayload)
						{
							if (element.RemoveResource)
							{
								if (!TryGetResourceTaskPosition(shortcuts[i].resource, out Vector3 resourcePosition))
									continue;
								resourcePosition = uICam.WorldToScreenPoint(resourcePosition);
								startPos = new Vector2(resourcePosition.x, resourcePosition.y);
							}
							else
							{
								startPos = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
							}
						}
						else
						{
							if (!TryGetResourceTaskPosition(shortcuts[i].resource, out Vector3 resourcePosition))
								continue;
							resourcePosition = uICam.WorldToScreenPoint(resourcePosition);
							startPos = new Vector2(resourcePosition.x, resourcePosition.y);
						}

						// The parameters are start then end, so the icon's stored end point
						// becomes this swoosh's start and the computed point its end.
						// SpaceToPayload goes from the icon to the screen centre, or back to the
						// task area for removed icons. SpaceToTask goes from the icon to the task
						// area.
						PopulateSwooshesList(swooshes, shortcuts[i].guid, endPos, startPos,
							shortcuts[i].resource, element, resourceTransition, i, incrementOnComplete);
					}
				}
					break;
				case ResourceTransition.AdditionalTaskToSpace:
				{
					if (pooler == null)
						yield break;
					List<MissionGameplayScene.SwooshParameters> shortcuts = pooler.Shortcuts;
					for (int i = 0; i < shortcuts.Count; i++)
					{
						if (!TryGetResourceTaskPosition(shortcuts[i].resource, out Vector3 resourcePosition))
							continue;
						resourcePosition = uICam.WorldToScreenPoint(resourcePosition);
						Vector2 startPos = new Vector2(resourcePosition.x, resourcePosition.y);

						Vector3 endPos = uICam.WorldToScreenPoint(payloadResourcesInParent.position);

						PopulateSwooshesList(swooshes, shortcuts[i].guid, startPos, endPos,
							shortcuts[i].resource,
							null, resourceTransition, i, incrementOnComplete);
					}
				}
					break;
				case ResourceTransition.CurrentActionToTask:
					foreach (Data.MissionResource resource in resources)
					{
						Vector3 startPos = uICam.WorldToScreenPoint(actionQueue.CurrentActionPosition);
						if (TryGetResourceTaskPosition(resource, out Vector3 resourcePosition))
						{
							resourcePosition = uICam.WorldToScreenPoint(resourcePosition);
							Vector3 endPos = new Vector2(resourcePosition.x, resourcePosition.y);
							for (int i = 0; i < Mathf.Abs(resource.amount); i++)
							{
								PopulateSwooshesList(swooshes, Guid.NewGuid(), startPos, endPos, resource, null,
									resourceTransition, i, incrementOnComplete);
							}
						}
					}

					break;
			}

			// A fresh random seed for the parent's ScatterLayoutGroup before icons are placed.
			if (pooler != null && pooler.Parent != null)
			{
				ScatterLayoutGroup scatter = pooler.Parent.GetComponent<ScatterLayoutGroup>();
				if (scatter != null)
				{
					scatter.seed = UnityEngine.Random.Range(0, int.MaxValue);
				}
			}

			if (resourceTransition == ResourceTransition.TaskToSpace ||
			    resourceTransition == ResourceTransition.PayloadToSpace)
			{
				pooler.Clear();
				pooler.SetActive(swooshes);
				pooler.MapActive((swoosh, element) =>
				{
					element.RemoveResource = false;
					element.PotentialResource = false;
					swoosh.element = element;

					if (ViewData.TryGetPayloadResourceSprite(swoosh.resource.name, out Sprite sprite))
					{
						element.SetSprite(sprite);
					}

					element.transform.localScale = Vector3.zero;
					element.gameObject.SetActive(true);
				});

				yield return null;
				UpdateSwooshEndPositions(swooshes, pooler);
			}

			if (resourceTransition == ResourceTransition.AdditionalTaskToSpace)
			{
				UpdateSwooshEndPositions(swooshes, pooler);
			}

			// Bonus icons already sit in the modified pooler, so their current screen positions
			// become the start points.
			if (isBonusResource && resourceTransition == ResourceTransition.SpaceToPayload)
			{
				UpdateSwooshStartPositions(swooshes, pooler);
			}

			yield return Scene.AnimateSwooshEffects(swooshes, isBonusResource);
		}

		/// <summary>
		/// Heat and Drift land on their dials. Other resources ask the bar, which can report
		/// failure; callers then skip that swoosh.
		/// </summary>
		public bool TryGetResourceTaskPosition(Data.MissionResource resource, out Vector3 resourcePosition)
		{
			resourcePosition = default;
			if (resource == null)
				return false;

			switch (resource.Name)
			{
				case Heat:
					resourcePosition = heatDial.Target;
					return true;
				case Drift:
					resourcePosition = driftDial.Target;
					return true;
				default:
					return resourcesBar.TryGetResourceTaskPosition(resource, out resourcePosition);
			}
		}
		
		/// <summary>
		/// Resources without a payload sprite get no swoosh. delay staggers the icons by index.
		/// </summary>
		private void PopulateSwooshesList(List<MissionGameplayScene.SwooshParameters> swooshes,
			System.Guid guid, Vector2 startPos, Vector2 endPos, Data.MissionResource resource,
			MissionGameplayActionResourceElement element,
			ResourceTransition transition, int index, bool incrementOnComplete)
		{
			if (ViewData.TryGetPayloadResourceSprite(resource.name, out _))
			{
				swooshes.Add(new MissionGameplayScene.SwooshParameters()
				{
					guid = guid,
					startPos = new Vector2(startPos.x, startPos.y),
					endPos = new Vector2(endPos.x, endPos.y),
					resource = resource,
					element = element,
					transition = transition,
					delay = index * swooshDelay,
					incrementOnComplete = incrementOnComplete
				});
			}
		}

		/// <summary>
		/// Matches each pooled key to its swoosh by guid and sets the swoosh's end to that icon's
		/// screen position.
		/// </summary>
		private void UpdateSwooshEndPositions(List<MissionGameplayScene.SwooshParameters> swooshes,
			MonoBehaviourPooler<MissionGameplayScene.SwooshParameters, MissionGameplayPayloadResourceElement> pooler)
		{
			foreach (MissionGameplayScene.SwooshParameters shortcut in pooler.Shortcuts)
			{
				for (int i = 0; i < swooshes.Count; i++)
				{
					if (swooshes[i].guid != shortcut.guid)
						continue;

					Vector3 endPos = pooler.Get(shortcut).gameObject.transform.position;
					endPos = uICam.WorldToScreenPoint(endPos);
					swooshes[i].endPos = new Vector2(endPos.x, endPos.y);
					break;
				}
			}
		}

		/// <summary>
		/// Same matching as UpdateSwooshEndPositions, but the icon's screen position becomes the
		/// start.
		/// </summary>
		private void UpdateSwooshStartPositions(List<MissionGameplayScene.SwooshParameters> swooshes,
			MonoBehaviourPooler<MissionGameplayScene.SwooshParameters, MissionGameplayPayloadResourceElement> pooler)
		{
			foreach (MissionGameplayScene.SwooshParameters shortcut in pooler.Shortcuts)
			{
				for (int i = 0; i < swooshes.Count; i++)
				{
					if (swooshes[i].guid != shortcut.guid)
						continue;

					Vector3 endPos = pooler.Get(shortcut).gameObject.transform.position;
					endPos = uICam.WorldToScreenPoint(endPos);
					swooshes[i].startPos = new Vector2(endPos.x, endPos.y);
					break;
				}
			}
		}
		
		/// <summary>
		/// Checks queued actions in order against a running total. Each action the simulation
		/// accepts is kept, and its input and output amounts are added to the total before the next
		/// check; rejected actions leave the total unchanged. With 3 Power and two actions costing
		/// -2 each, the first is kept, 1 remains and the second is rejected. The amounts change on
		/// the passed array's own elements.
		/// </summary>
		private List<Data.MissionAction> GetPotentialValidActions(Data.MissionResource[] startingResources)
		{
			Data.MissionResource[] tempResources = startingResources;
			List<Data.MissionAction> actionValid = new List<Data.MissionAction>();
			for (int i = 0; i < actionQueue.QueuedActions.Count; i++)
			{
				Data.MissionAction action = actionQueue.QueuedActions[i].action;
				if (MissionSim.CanQueueActionPredicted(action, tempResources))
				{
					actionValid.Add(action);
					for (int r = 0; r < tempResources.Length; r++)
					{
						foreach (Data.MissionResource from in action.resourcesFrom)
						{
							if (tempResources[r].Name == from.Name)
							{
								tempResources[r].amount += from.amount;
							}
						}

						foreach (Data.MissionResource to in action.resourcesTo)
						{
							if (tempResources[r].Name == to.Name)
							{
								tempResources[r].amount += to.amount;
							}
						}
					}
				}
			}

			return actionValid;
		}

		/// <summary>
		/// Resisting turns the action's light positive, tells the simulation, and ends with
		/// isResisted, so the unmodified outputs are animated.
		/// </summary>
		private void ResistEventPressed(Data.MissionAction action, Data.MissionEvent @event)
		{
			ReplaceCurrentPayloadLightInResolutionMode(PayloadLightState.Positive, true);
			
			MissionSim.ResistEvent(@event);
			ResolveActionEnd(action, @event, false, true);
		}

		private void RemoveEventButtonListeners()
		{
			ignoreButton.onClick.RemoveAllListeners();
			resistButton.onClick.RemoveAllListeners();
			ignoreOnClicks.onHover.RemoveAllListeners();
			resistOnClicks.onHover.RemoveAllListeners();
			ignoreOnClicks.onUnhover.RemoveAllListeners();
			resistOnClicks.onUnhover.RemoveAllListeners();
		}

		private void ModulesCleanup(Data.Payload.Module module, MissionGameplayModuleElement element)
		{
			element.ClearPooler();
		}

		#endregion

		private void SetEventWarningIcon(bool isPositive)
		{
			negativeEventIcon.gameObject.SetActive(!isPositive);
			positiveEventIcon.gameObject.SetActive(isPositive);
		}

		private void SetObjectiveActive(bool active)
		{
			if (openMissionBriefing)
				openMissionBriefing.interactable = active;
		}

		#region Player Interaction

		/// <summary>
		/// Clears icons, swooshes, music and tension ambience, then unbinds and unloads the mission
		/// control cinematic scene.
		/// </summary>
		public void MissionCleanup()
		{
			ClearPayloadResourcePoolers();
			Scene.CleanupSwooshes();
			clientViewer.MissionGameplayMusic.Stop();
			AudioManager.Instance.Stop(AudioClipId.Ambience_MissionTension, 2);
			MissionControlCinematicScene missionControl =
				astroController.scenes.GetController<MissionControlCinematicScene>();
			missionControl.UnbindCameras();
			astroController.scenes.Unload(missionControl);
			SkipRequested = IsSkippable = false;
		}

		/// <summary>
		/// Skip presses count only while IsSkippable is true and the pointer is not over UI. The
		/// first press sets SkipRequested and speeds up the current action tween; later presses do
		/// nothing until a step clears the flag.
		/// </summary>
		public void Update()
		{
			if (!IsSkippable || EventSystem.current.IsPointerOverGameObject())
				return;

			if (Scene.SkipPressed() && !SkipRequested)
			{
				SkipRequested = true;
				if (currentActionTween != null)
				{
					currentActionTween.timeScale = timelineSkipSpeedup;
				}
			}
		}

		/// <summary>
		/// Adds scaled frame time until the duration passes and stops early once SkipRequested is
		/// set. The check comes before each frame, so a flag already raised ends the wait at once;
		/// so does a duration of 0 or less.
		/// </summary>
		public static IEnumerator WaitForSecondsSkippable(float seconds)
		{
			float current = 0;
			while (current < seconds)
			{
				if (SkipRequested)
					break;
				current += Time.deltaTime;
				yield return null;
			}
		}

		private void RestartTask()
		{
			RestartTask(true);
		}

		/// <summary>
		/// true comes from the restart popups and sends the restart message with the agency and
		/// mission guid; the debug action passes false. Either way setup reruns without the deploy
		/// animation or phase card.
		/// </summary>
		private void RestartTask(bool disableRestartOnExecution)
		{
			if (disableRestartOnExecution)
			{
				client.Send(new NetMessages.MissionTaskRestart() {agency = agency, missionGuid = Mission.guid}, true);
			}

			// The task starts afresh: a null gameplayData is seeded again by the new MissionSim.
			Mission.gameplayData = null;
			SetupMission(Mission, onMissionEnd, playTestMode, ignoreInitialDeploy:true);
		}

		/// <summary>
		/// Tagged finalturnseq so SetupMission can kill it. Tension audio starts at 0.5 seconds and
		/// the endless pulse at 1.5 seconds.
		/// </summary>
		public Tween FinalTurnEffects()
		{
		    Sequence sequence = DOTween.Sequence();
		    sequence.SetId("finalturnseq");
		    sequence.Insert(1.5f, PulseTurnsRemaining());
		    sequence.InsertCallback(0.5f, () => { TensionAudio(); });
		    return sequence;
		}

		/// <summary>
		/// Resource elements pulse only when one turn remains; the flag tells the bar whether
		/// resolution is under way.
		/// </summary>
		public void RefreshResourceElementsPulseState(bool isResolutionPhase = false)
		{
			if (MissionSim.TurnRemaining == 1)
			{
				resourcesBar.FinalTurnPulse(isResolutionPhase);
			}
		}
		
		/// <summary>
		/// Lowers whichever mission music track is playing to 0.7 and starts the tension ambience,
		/// each over 2.
		/// </summary>
		private void TensionAudio()
		{
			AudioManager.Instance.AdjustVolumeIfPlaying(AudioClipId.Music_Mission, 0.7f, 2);
			AudioManager.Instance.AdjustVolumeIfPlaying(AudioClipId.Music_MissionB, 0.7f, 2);
			AudioManager.Instance.AdjustVolumeIfPlaying(AudioClipId.Music_MissionC, 0.7f, 2);
			AudioManager.Instance.PlayIfNotPlaying(AudioClipId.Ambience_MissionTension, 2);
		}

		/// <summary>
		/// The glow fade and icon scale run together and yoyo, looping int.MaxValue times, so the
		/// pulse keeps going until killed by id.
		/// </summary>
		private Tween PulseTurnsRemaining()
		{
			Sequence pulseSequence = DOTween.Sequence();
			pulseSequence.Join(lastTurnGlow.DOFade(toAlphaGlow , 1))
				.Join(lastTurnIcon.DOScale(toScaleIcon, 1))
				.SetEase(Ease.InOutQuad).SetLoops(int.MaxValue, LoopType.Yoyo);
			return pulseSequence;
		}
		
		/// <summary>
		/// Splits the 0..1 bar into critical below c, neutral, and positive above n. The positive
		/// chance is the base rule plus agency trait values plus crew trait values divided by 100;
		/// n = 1 - positive and c = 1 - reliability/100. With reliability 80 and positive 0.25, c
		/// is 0.2 and n is 0.75. A negative event then stops in 0.01..0.21, no event in 0.22..0.75,
		/// and a positive event in 0.76..1.
		/// </summary>
		private void SetupReliabilityBar(Data.MissionEvent @event, Data.MissionAction action = null)
		{
			float positiveOccurence = Data.instance.rules.missionGameplayRules.positiveEventOccurrence;

			foreach (Data.AgencyTrait trait in agency.GetAgencyTraits(Data.AgencyTrait.EAgencyTrait
				         .PositiveMissionEventChance))
				positiveOccurence += trait.value;

			foreach (CrewMember crew in MissionSim.Mission.astronauts)
			{
				if (crew.Trait.Type == AstronautTrait.EffectType.PositiveEvents)
				{
					positiveOccurence += crew.Trait.Value / 100f;
				}
			}

			rollArea.anchorMax = new Vector2(.01f, 1);

			float neutralRange = Mathf.Clamp01(1 - positiveOccurence);
			float criticalEventChance = Mathf.Clamp01(1 - MissionSim.GetPayloadReliability() / 100f);
			
			if (@event == null || @event.eventAttribute == Data.MissionEvent.EAttribute.None)
			{
				reliabilityResultTargetValue = UnityEngine.Random.Range(criticalEventChance + 0.02f, neutralRange);
			}
			else if (@event.eventAttribute == Data.MissionEvent.EAttribute.Negative)
			{
				reliabilityResultTargetValue = UnityEngine.Random.Range(.01f, criticalEventChance + .01f);
			}
			else if (@event.eventAttribute == Data.MissionEvent.EAttribute.Positive)
			{
				reliabilityResultTargetValue = UnityEngine.Random.Range(neutralRange + .01f, 1f);
			}

			// When the critical band reaches past the positive boundary, the shown positive chance
			// is cut to what is left; c 0.7 and n 0.6 show 30%. The markers and shader ranges use
			// max(n, c) for the same reason.
			if (criticalEventChance > neutralRange)
			{
				positiveOccurence = 1f - criticalEventChance;
				Debug.Log(positiveOccurence);
			}
			
			Vector2 neutralMarkerMin = new Vector2(criticalEventChance, 0);
			Vector2 neutralMarkerMax = new Vector2(criticalEventChance, 1);
			NeutralMarker.anchorMin = neutralMarkerMin;
			NeutralMarker.anchorMax = neutralMarkerMax;
			NeutralMarker.pivot = new Vector2(0, 0);

			Vector2 positiveMarkerMin = new Vector2(Mathf.Max(neutralRange, criticalEventChance), 0);
			Vector2 positiveMarkerMax = new Vector2(Mathf.Max(neutralRange, criticalEventChance), 1);
			PositiveMarker.anchorMin = positiveMarkerMin;
			PositiveMarker.anchorMax = positiveMarkerMax;
			PositiveMarker.pivot = new Vector2(0, 0);
			
			ReliabilityBar.material.SetFloat("_Range2", criticalEventChance);
			ReliabilityBar.material.SetFloat("_Range3", Mathf.Max(neutralRange, criticalEventChance));

			ReliabilityBar.gameObject.SetActive(false);
			ReliabilityBar.gameObject.SetActive(true);

			positivePercentageText.text = string.Format("{0:0%}", Mathf.Clamp01(positiveOccurence));
			criticalPercentageText.text = string.Format("{0:0%}", Mathf.Clamp01(criticalEventChance));
			reliabilityText.text = "<sprite name=\"PayloadReliability\"> 0%";
		}

		/// <summary>
		/// Eases rollArea's right edge from 0.01 toward the target each frame, showing the
		/// percentage, until it is within 0.01. The rate switches to the skipped rate once a skip
		/// is requested. The event-in animations follow.
		/// </summary>
		private IEnumerator ReliabilityRollAnim(Data.MissionAction action = null,Data.MissionEvent @event = null, bool isAutoFailure = false)
		{
			reliabilityText.text = "<sprite name=\"PayloadReliability\"> 0%";
			
			while (!(Mathf.Abs(rollArea.anchorMax.x - reliabilityResultTargetValue) < 0.01f))
			{
				float animSpeed = baseReliabilityRollSpeed;
				
				if (MissionGameplayScreen.SkipRequested)
				{
					animSpeed = skippedReliabilityRollSpeed;
				}
				
				Vector2 moveTarget = new Vector2(reliabilityResultTargetValue, 1);
				rollArea.anchorMax = Vector2.Lerp(rollArea.anchorMax, moveTarget, Time.deltaTime * animSpeed);
				reliabilityText.text = $"<sprite name=\"PayloadReliability\"> {MathUtility.RoundToInt(rollArea.anchorMax.x * 100f)}%";

				yield return null;
			}
			yield return ActionResolutionEventAnimationsIn(action, @event, isAutoFailure);
		}

		/// <summary>
		/// Completes the task early. With the warning setting on, a popup confirms first, and
		/// checking its toggle saves the warning as off.
		/// </summary>
		private void TryCompleteTask()
		{
			if (astroController.settings.general.completeTaskWarning)
			{
				ClientViewer clientViewer = astroController.clientViewer;
				GenericPopupElement popup = clientViewer.GetPopup<GenericPopupElement>(
					clientViewer.genericPopupPrefab);
				popup.Setup("Mission_Gameplay_Abort_Popup_Title", "Mission_Gameplay_Abort_Popup_Prompt", false,
					new GenericPopupElement.PopupToggleField(
						"Mission_Gameplay_Unused_Actions_Toggle_Message", UIAction.Navigate_Additional_Action_2,
						isOn => astroController.settings.SetCompleteTaskWarning(!isOn, save: true)),
					new GenericPopupElement.Option("Mission_Gameplay_Abort_Popup_Cancel",
						UIAction.Navigate_Cancel, RefreshGlyphs),
					new GenericPopupElement.Option("Mission_Gameplay_Abort_Popup_Confirm",
						UIAction.Navigate_Additional_Action_1, () =>
						{
							MissionSim.EarlyCompleteTask();
							RefreshGlyphs();
						}));
			}
			else
				MissionSim.EarlyCompleteTask();
		}
		
		#endregion

		/// <summary>
		/// Backgrounds whose id contains one of these names use the alternative colour; every other
		/// id uses the default.
		/// </summary>
		Color ITutorialBackground.GetBackgroundColor()
		{
			string id = Mission.currentTask.backgroundId;
			if (id.Contains("Saturn") || id.Contains("Jupiter") || id.Contains("Venus") || id.Contains("Mercury") ||
			    id.Contains("Neptune") || id.Contains("Uranus") || id.Contains("Mars_Close"))
				return saturnBackgroundColor;
			return defaultBackgroundColor;
		}
		
		/// <summary>
		/// Dark mode applies to Mercury backgrounds. It is false before any mission is set.
		/// </summary>
		public bool EnableDarkMode()
		{
			if (Mission == null)
				return false;

			return Mission.currentTask.backgroundId.Contains("Mercury");
		}

		/// <summary>
		/// Every target gets the same flag, and null entries in the array are skipped.
		/// </summary>
		private void SetUIDarkMode()
		{
			foreach (UIDarkMode target in darkModeImages)
			{
				target?.SetDarkMode(EnableDarkMode());
			}
		}
	}
}
