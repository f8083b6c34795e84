/*
 * Drives the HUD control that sends the player to research, to planned missions, or advances time,
 * and it shows only one of these choices at a time. Time is advanced by a coroutine on
 * CoroutineSingleton. The coroutine speeds up Time.timeScale and autosaves. It then repeatedly
 * ends the turn, waits for the UniverseAdvanceTurn message and animates progress through
 * OnTimeMoveForward. The loop runs while TurnAdvanceIsValid holds, until a turn cap is reached, or
 * until a stop request arrives after at least one turn. The listener, Update and the coroutine
 * coordinate through the waitingForAdvanceTurn, requestGracefulStop and minTurnAdvanced flags.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Control;


using Valrovel.Tutorial;
using Valrovel.Tutorial.Popups;

namespace Valrovel.View
{
	public class HUDAdvanceTime : AstroViewElement
	{
        public enum Mode { Default, AdvancingTime }

        /// <summary>
        /// Static, so listeners get progress from any instance. The argument is the share of the
        /// current turn's animation already played, clamped to 0..1.
        /// </summary>
        public delegate void TimeMoveForward(float t);
        public static TimeMoveForward OnTimeMoveForward;

        public delegate void TimeAdvanceComplete();
        /// <summary>
        /// Raised from CleanupNextEventCoroutine once an advance run ends. The empty default
        /// delegate lets it be invoked without a null check.
        /// </summary>
        public TimeAdvanceComplete onTimeAdvanceComplete = delegate { };

        /// <summary>
        /// True from the start of AdvanceToNextEventCo until CleanupNextEventCoroutine. While it is
        /// true, a second advance request becomes a stop request instead of starting a new run.
        /// </summary>
        public bool TimeIsAdvancing { get; private set; }
        private Simulation Simulation => client.simulation;

        [Header("Buttons")]
        [SerializeField]
        private Toggle nextEvent;
        [SerializeField]
        private Button nextMonth;
        [SerializeField]
        private Button researchButton;
        [SerializeField]
        private Button missionsButton;
        [SerializeField]
        private ButtonAudio nextEventAudio;
        [SerializeField]
        private UIInputDeviceDisable[] glyphs;
        [Header("Localisation")]
        [SerializeField]
        private LocalisationVariables dateVariables;
        [SerializeField]
        private LocalisationVariables missionsVariables;
        [SerializeField]
        private AutoLocalise nextEventAutoLocalise;
        /// <summary>
        /// Time.timeScale used during an advance run. The progress animation reads unscaled time,
        /// so this value does not shorten it.
        /// </summary>
        [SerializeField]
        private float advancingTimeScale = 50f;

        /// <summary>
        /// Handle of the advance coroutine, kept so a leftover run can be stopped before a new one
        /// starts.
        /// </summary>
        private IEnumerator advanceTimeCo;
        /// <summary>
        /// Set before each EndTurn and cleared by the UniverseAdvanceTurn listener. The coroutine
        /// yields every frame until it is cleared.
        /// </summary>
        private bool waitingForAdvanceTurn;
        private bool nextEventFailsafeActive;
        /// <summary>
        /// Asks the advance loop to finish after its current turn. TurnAdvanceIsValid only honours
        /// it once minTurnAdvanced is true, so at least one turn passes first.
        /// </summary>
        private bool requestGracefulStop;

        /// <summary>
        /// First of the current turn's missions, picked in RefreshButtonStates and handed to
        /// mission control by both the missions button and the bound action.
        /// </summary>
        Mission currentMission;
        private bool minTurnAdvanced;
        /// <summary>
        /// Last state pushed to the glyphs, so Update only calls ForceDisabled when the blocking
        /// state changes.
        /// </summary>
        private bool glyphsEnabled = true;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            // Refresh on any notifications etc
			astroController.clientStream.Listen<NetMessages.MissionFinish>((NetMessages.MissionFinish _) => Refresh());
            astroController.clientStream.Listen<NetMessages.UniverseStart>(_ => Refresh());
			astroController.clientStream.Listen<NetMessages.AgencyCheat>(_ => Refresh());
			
			// Besides updating the date, this releases the coroutine waiting on
			// waitingForAdvanceTurn. Buttons are not refreshed during a run because the run locks
			// them and refreshes them when it ends.
			astroController.clientStream.Listen<NetMessages.UniverseAdvanceTurn>((message) =>
            {
				var date = Data.instance.GetDate(Simulation.universe.turn);
				dateVariables.Set("turn", date.turn, "month", date.month, "year", date.year);
				waitingForAdvanceTurn = false;
				if (!TimeIsAdvancing)
				{
					RefreshButtonStates();
				}
			});

            // Both actions of each pair map to the same handler, registered for Mode.Default.
            SetAction(UIAction.Navigate_Additional_Action_1, NextEventAction, Mode.Default);
            SetAction(UIAction.Solar_System_Next_Month, NextEventAction, Mode.Default);
            SetAction(UIAction.Navigate_Additional_Action_2, ToggleNextEvent, Mode.Default);
            SetAction(UIAction.Solar_System_Next_Event, ToggleNextEvent, Mode.Default);

            controller.OnPopupClosed += (a) => Refresh();

            ClientViewer bigCV = astroController.clientViewer;

			nextMonth.onClick.AddListener(AdvanceMonth);
			// Fires on every change of the toggle, on or off. A change during a run becomes a stop
			// request, so the one toggle both starts and stops. The full interval is the per-turn
			// animation length, and stopping is allowed.
			nextEvent.onValueChanged.AddListener((bool _) => AdvanceToNextEvent(ScriptableObjectSingleton<ViewData>.instance.advanceToNextEventInterval, true));
			researchButton.onClick.AddListener(bigCV.EnterResearchContext);
			missionsButton.onClick.AddListener(() => bigCV.EnterMissionControl(MissionControl.EState.PlannedMissions, currentMission));
			nextEventAudio.selectClipPositive = AudioClipId.SFX_AdvanceTime;
			HUDEventsLog.OnEventHistoryToggled += OnEventHistoryToggled;
        }

        /// <summary>
        /// Unsubscribes from the static event so it does not keep calling into a destroyed element.
        /// </summary>
        private void OnDestroy()
        {
			HUDEventsLog.OnEventHistoryToggled -= OnEventHistoryToggled;
        }

        /// <summary>
        /// Dims the whole element to half opacity while the event history is open.
        /// </summary>
        private void OnEventHistoryToggled(bool isOn)
        {
			var cg = GetComponent<CanvasGroup>();
			if (cg)
			{
				cg.alpha = isOn ? 0.5f : 1f;
			}
        }

        /// <summary>
        /// Flipping isOn raises onValueChanged, so this takes the same start/stop path as clicking
        /// the toggle.
        /// </summary>
        private void ToggleNextEvent()
        {
			if (HUDScreenSelect.MenuOpen)
			{
				return;
			}
            nextEvent.isOn = !nextEvent.isOn;
        }

        /// <summary>
        /// Picks the same target that RefreshButtonStates displays: research first, then planned
        /// missions, otherwise one month of time. Which button is active decides the choice.
        /// </summary>
        private void NextEventAction()
        {
            if (HUDScreenSelect.MenuOpen)
            {
                return;
            }

            ClientViewer clientViewer = astroController.clientViewer;

            ClientViewer.GetViewElement<HUDEventsLog>().EnsureHistoryClosed();

            if (researchButton.gameObject.activeInHierarchy)
            {
                if(!ActiveInputDeviceTracker.LastSourceWasMouse)
                {
                    AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
                }
                clientViewer.EnterResearchContext();
            }
            else if (missionsButton.gameObject.activeInHierarchy)
            {
                if(!ActiveInputDeviceTracker.LastSourceWasMouse)
                {
                    AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
                }
                // Falls back to the plain entry when no mission was remembered.
                if (currentMission != null)
                {
                    clientViewer.EnterMissionControl(MissionControl.EState.PlannedMissions, currentMission);
                }
                else
                {
                    clientViewer.EnterMissionControl(MissionControl.EState.PlannedMissions);
                }
            }
            else
            {
                AdvanceMonth();
            }
        }


        protected override void OnVisible()
        {
            base.OnVisible();
            // Resets the toggle label to its idle text each time the element is shown.
            nextEventAutoLocalise.tag = "HUD_Next_Event";
        }

        protected override void _Refresh()
        {
            RefreshButtonStates();
            var date = Data.instance.GetDate(Simulation.universe.turn);
            dateVariables.Set("turn", date.turn, "month", date.month, "year", date.year);
        }

        /// <summary>
        /// Hides all four controls, then shows exactly one group. Research shows when no research
        /// is active and some remains. Otherwise the missions button shows when the current turn
        /// has missions. Otherwise the month and next-event pair shows.
        /// </summary>
        private void RefreshButtonStates()
        {
            var missions = Simulation.GetAgencyCurrentTurnMissions(agency, true);

            bool researchAvailable = agency.activeResearch == null && !agency.HasCompletedAllResearch();

            missionsButton.gameObject.SetActive(false);
            researchButton.gameObject.SetActive(false);
            nextMonth.gameObject.SetActive(false);
            nextEvent.gameObject.SetActive(false);
            // Clears the toggle without raising onValueChanged, which would otherwise start or
            // stop an advance.
            nextEvent.SetIsOnWithoutNotify(false);

            if (researchAvailable)
            {
                researchButton.gameObject.SetActive(true);
                researchButton.interactable = true;
            }
            else if (missions != null && missions.Length != 0)
            {
                currentMission = missions[0];
                // Example: three missions this turn set missionsToPlay to 3 and remember
                // missions[0].
                missionsVariables.Set("missionsToPlay", missions.Length);
                missionsButton.gameObject.SetActive(true);
                missionsButton.interactable = true;
            }
            else
            {
                nextMonth.gameObject.SetActive(true);
                nextEvent.gameObject.SetActive(true);

                nextEvent.interactable = !controller.popupsActive && !nextEventFailsafeActive;
                // The month button stays locked for the whole run, while the toggle stays usable
                // so it can request a stop.
                nextMonth.interactable = !controller.popupsActive && !TimeIsAdvancing;
            }
        }

        /// <summary>
        /// A month is an advance capped at the next turn, with half the usual per-turn animation
        /// and no stopping. For example, at turn 10 the run ends once the turn reaches 11. The
        /// month button must be interactable, and AdvanceToNextEvent also requires the toggle to
        /// be.
        /// </summary>
        private void AdvanceMonth()
        {
            if (HUDScreenSelect.MenuOpen) { return; }
            if(nextMonth.interactable == false) { return; }
            if (!ActiveInputDeviceTracker.LastSourceWasMouse)
            {
                AudioManager.Instance.Play(AudioClipId.SFX_AdvanceMonth);
            }
            AdvanceToNextEvent(ScriptableObjectSingleton<ViewData>.instance.advanceToNextEventInterval * .5f, false, (Simulation.universe.turn + 1));
        }

        private void AdvanceToNextEvent(float target, bool allowStop, long maxTurn = long.MaxValue)
        {
            if (HUDScreenSelect.MenuOpen) { return; }
            if (nextEvent.interactable == false) { return; }
            // Refuses while research is available to pick, the same state in which
            // RefreshButtonStates shows the research button.
            if (client.agency.activeResearch == null && !agency.HasCompletedAllResearch()) { return; }

            // The rest of the work is passed to MissionControl.EvaluateTurn as a callback.
            MissionControl.EvaluateTurn(() =>
            {
                ClientViewer.GetViewElement<HUDEventsLog>().EnsureHistoryClosed();
                if (allowStop && !ActiveInputDeviceTracker.LastSourceWasMouse)
                {
                    nextEventAudio.Select();
                }

                // A request during a run only asks the loop to stop gracefully, and it locks the
                // toggle until the run cleans up.
                if (TimeIsAdvancing)
                {
                    requestGracefulStop = true;
                    nextEvent.interactable = false;
                    // The toggle's select clip is swapped through this.Delay rather than at once.
                    // It becomes the stop sound while a run is active and returns to the start
                    // sound otherwise.
                    this.Delay(1, () => nextEventAudio.selectClipPositive = AudioClipId.SFX_AdvanceTime);
                }
                else
                {
                    // Stops a leftover run before starting a new one. requestGracefulStop is reset
                    // so an old stop request cannot end the new run early.
                    if (advanceTimeCo != null)
                    {
                        CoroutineSingleton.instance.StopCoroutine(advanceTimeCo);
                    }

                    requestGracefulStop = false;
                    advanceTimeCo = AdvanceToNextEventCo(maxTurn, target, allowStop);
                    CoroutineSingleton.instance.StartCoroutine(advanceTimeCo);

                    this.Delay(1, () => nextEventAudio.selectClipPositive = AudioClipId.SFX_AdvanceTimeStop);
                }
            });
        }

        /// <summary>
        /// target is the per-turn animation length in unscaled seconds. maxTurn is the turn at
        /// which the run ends. allowStop says whether the toggle stays usable to stop the run.
        /// </summary>
        private IEnumerator AdvanceToNextEventCo(long maxTurn, float target, bool allowStop)
        {
            TimeIsAdvancing = true;
            Time.timeScale = advancingTimeScale;

            ClientViewer.GetViewElement<SolarScreen>().EnterAdvancingTimeState();

            if (allowStop)
            {

                // A stoppable run switches the toggle label to its stop text, while a run that
                // cannot be stopped locks the toggle instead.
                nextEventAutoLocalise.tag = "HUD_Next_Event_Stop";
            }
            else
            {
                nextEvent.interactable = false;
            }
            nextMonth.interactable = false;

            // Save before progressing for most of the situations we require
            yield return StartCoroutine(astroController.clientViewer.DoAutosave());

            // Reset so a stop request cannot end the run before its first turn has passed.
            minTurnAdvanced = false;

            while (TurnAdvanceIsValid())
            {
                // Advance this month
                waitingForAdvanceTurn = true;
                astroController.clientViewer.EndTurn();

                // Yields frame by frame until the UniverseAdvanceTurn listener clears the flag.
                while (waitingForAdvanceTurn)
                {
                    yield return null;
                }

                minTurnAdvanced = true;

                // After advancing a turn, wait for animation that we might still get more notifications
                float timer = 0;
                // Uses unscaled time because Time.timeScale is sped up during the run. Example
                // with target 2: this first half runs until timer reaches 1, reporting progress up
                // to about 0.5.
                while (timer < target * .5f)
                {                   
                    timer += Time.unscaledDeltaTime;
                    var t = Mathf.Clamp01(timer / target);
                    OnTimeMoveForward?.Invoke(t);
                    yield return null;
                }

                // If the run must end here, DOTween carries timer on to target over half of target
                // (1 second in the example) so listeners still reach 1. The loop exits without
                // waiting for that tween.
                if (TurnAdvanceIsValid() == false)
                {
                    // Animation might have been cut short so complete it quickly
                    DOTween.To(() => timer, x =>
                    {
                        timer = x;
                        var t = Mathf.Clamp01(timer / target);
                        OnTimeMoveForward?.Invoke(t);

                    }, target, target * .5f);
                    break;
                }
                // Finish the rest of the animation
                while (timer < target)
                {
                    timer += Time.unscaledDeltaTime;
                    var t = Mathf.Clamp01(timer / target);
                    OnTimeMoveForward?.Invoke(t);
                    yield return null;
                }

                // Exit the coroutine if we've reached max turn
                if (Simulation.universe.turn >= maxTurn)
                {
                    break;
                }
            }
            // Cleanup locks every button, and the refresh right after it re-enables whichever
            // group now applies.
            CleanupNextEventCoroutine();
            RefreshButtonStates();
        }

        /// <summary>
        /// Ends a run: it restores the normal time scale and raises onTimeAdvanceComplete. Unless
        /// the AI has won, it also processes mission notifications and returns to the default
        /// context.
        /// </summary>
        private void CleanupNextEventCoroutine()
        {
            TimeIsAdvancing = false;

            Time.timeScale = 1f;
            
            onTimeAdvanceComplete();

            if (!clientViewer.IsAIVictory())
            {
                astroController.clientViewer.PreProcessMissionNotifications(true);
                astroController.clientViewer.EnterDefaultContext();
            }
            
            nextEventAutoLocalise.tag = "HUD_Next_Event";
            nextEvent.interactable = false;

            nextMonth.interactable = false;
            researchButton.interactable = false;
            missionsButton.interactable = false;

            this.Delay(1, () => nextEventAudio.selectClipPositive = AudioClipId.SFX_AdvanceTime);
        }

        /// <summary>
        /// A turn may only be ended while nothing needs the player. That means no waiting popups,
        /// no mission or pending notifications, research chosen or all done, no missions this turn,
        /// no AI victory, and no stop request once a turn has already passed.
        /// </summary>
        private bool TurnAdvanceIsValid()
        {
			return
				controller.popupsWaiting == false
				&& astroController.clientViewer.HasMissionNotifications() == false
				&& Simulation.AreNotificationsPending(agency) == false
				&& (agency.activeResearch != null || agency.HasCompletedAllResearch())
				&& Simulation.GetAgencyCurrentTurnMissions(agency, true).Length == 0
				&& clientViewer.IsAIVictory() == false
				&& !(requestGracefulStop && minTurnAdvanced);
		}

        private void Update()
		{
			// Glyphs are forced off while a menu is open or a tutorial popup blocks, and are
			// restored once neither holds.
			if (HUDScreenSelect.MenuOpen || TutorialPopupManager.IsBlocking())
			{
				if (glyphsEnabled)
				{
					glyphsEnabled = false;
					for (int i = 0; i < glyphs.Length; i++)
					{
						glyphs[i].ForceDisabled(true);
					}
				}
			}
			else
			{
				if (!glyphsEnabled)
				{
					glyphsEnabled = true;
					for (int i = 0; i < glyphs.Length; i++)
					{
						glyphs[i].ForceDisabled(false);
					}
				}
			}

			if (TimeIsAdvancing)
			{
				// During a run, cancel, or a click released away from any UI element, requests a
				// graceful stop, and the stop sound plays at once.
				if (astroController.gameUI.actionSet.WasPressed(UIAction.Navigate_Cancel) || 
					(!EventSystem.current.IsPointerOverGameObject() && astroController.gameUI.actionSet.WasReleased(UIAction.Navigate_Click)))
				{
					requestGracefulStop = true;
					AudioManager.Instance.Play(AudioClipId.SFX_AdvanceTimeStop);
					this.Delay(1, () => nextEventAudio.selectClipPositive = AudioClipId.SFX_AdvanceTime);
				}
			}
		}
	}
}
