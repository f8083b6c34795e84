/*
 * Runs the player-facing client. It listens on the controller's client stream and turns universe
 * events and agency notifications into popups, completion screens and launch screens, and it
 * switches the UI between view states, scenes and cinematics. Initialise registers debug cheats
 * and message handlers and opens the shared view-element lookup. SetClient and SetAgency then hand
 * the client and agency to every view element and popup. Update waits for loading to end, then
 * enters a mission already in progress or the default context. Each turn advance runs as a
 * coroutine that shows reviews and events, waits for popups to clear, then queues completion
 * notifications.
 */
using Valrovel.Autoresolve;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using static Valrovel.Data;
using Valrovel.View.Cinematics;
using Valrovel.View.MissionNotifications;
using NetMessages = Valrovel.View.NetMessages;
using CrewStatusScreen = Valrovel.View.CrewStatusScreen;
using Valrovel.Tutorial.Popups;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Cinemachine;
using Valrovel.Tutorial.Tooltips;

namespace Valrovel.View
{
    /// <summary>
    /// Nearly every method works through the inspector-assigned controller and compares the
    /// UIViewState assets below by reference against controller.gameUI.state. Because this is a
    /// MonoBehaviour, the coroutines it starts (turn advance, cleanup, autosave) run on this
    /// component.
    /// </summary>
    public class ClientViewer : MonoBehaviour
    {
        /// <summary>
        /// Serializable, so Unity can show and edit agency/sprite pairs in the inspector.
        /// </summary>
        [Serializable] public class AgencyFlag
        {
            public Agency.Type agency;
            public Sprite sprite;
        }

        /// <summary>
        /// Set in the inspector; the default initialiser only silences the unassigned-field
        /// warning. It supplies the UI (gameUI), scenes, debug menu and client stream, so it must
        /// be assigned before Initialise runs.
        /// </summary>
        [SerializeField] private Controller controller = default;
        /// <summary>
        /// Initialise clears it, and DoAutosave tweens it in and out around an autosave.
        /// </summary>
        public LoadingWidget loadingWidget;

        /// <summary>
        /// Prefabs handed to GetPopup or GetPopupImmediate, which ask controller.gameUI for an
        /// instance of the prefab and run AstroInitialise on it. spacepediaToast is set up directly
        /// in Initialise instead.
        /// </summary>
        [Header("Popups")]
        public GenericPopupElement genericPopupPrefab;
        public CountdownPopupElement countdownPopupElement;
        public FundingPopupElement fundingPopupElement;
        public EventPopupElement eventPopupPrefab;
        public NotificationPopupElement notificationPopupPrefab;
        public MarsPopupElement marsPopupPrefab;
        public IntroductionPopupElement introductionPopup;
        public ApprovalPopupElement missionPlanUpdatePopup;
        public MissionUpdatePopupElement missionUpdatePopup;
        public AbortPopupElement abortPopupElement;
        public MilestoneAwardPopupElement milestoneAwardPopup;
        public PopupNotification popupNotification;
        public SpacepediaToast spacepediaToast;

        /// <summary>
        /// Each state asset is a key that is compared by reference with controller.gameUI.state,
        /// for example in IsPaused, IsReady and Update's loading check. Two fields must not share
        /// one asset, or those checks cannot tell them apart.
        /// </summary>
        [Header("States")]
        public UIViewState stateLoadingScenario;
        public UIViewState stateTitleScreen;
        public UIViewState stateNewGameScreen;
        public UIViewState stateScenarioSelection;
        public UIViewState statePauseScreen;
        public UIViewState stateResearch;
        public UIViewState stateCalendar;
        /// <summary>
        /// FormerlySerializedAs makes Unity load data stored under the given name into the field
        /// below.
        /// </summary>
        [FormerlySerializedAs("stateCalendar")]
        public UIViewState stateCalendarLegacy;
        [FormerlySerializedAs("stateCalendarSchedule")]
        public UIViewState stateCalendarScheduleLegacy;
        public UIViewState stateRace;
        public UIViewState stateTurnWait;
        public UIViewState stateMissionGameplay;
        public UIViewState stateMissionBreadcrumb;
        public UIViewState stateMissionSelect;
        [FormerlySerializedAs("stateCrewSelect")]
        public UIViewState stateCrewSelectLegacy;
        [FormerlySerializedAs("stateCrewAssignment")]
        public UIViewState stateCrewAssignmentLegacy;
        public UIViewState stateCrew;
        public UIViewState stateCrewStatus;
        public UIViewState stateActiveMissions;
        public UIViewState stateLaunchEvents;
        public UIViewState stateMissionLandingPage;
        public UIViewState stateMissionBriefing;
        public UIViewState stateMissionSummary;
        public UIViewState stateTaskSummary;
        public UIViewState stateDiplomacy;
        public UIViewState stateAlphaMessage;
        public UIViewState stateMissionPlan;
        public UIViewState stateMissionControlMissionSelect;
        public UIViewState stateMissionControlPlannedMissions;
        public UIViewState stateMissionControlMissionSelectMissionSchedule;
        public UIViewState stateMissionControlPlannedMissionsMissionSchedule;
        public UIViewState stateMissionTraining;
        public UIViewState stateResources;
        public UIViewState stateSpacepedia;
        public UIViewState statePayloadComplete;
        public UIViewState stateVehicleComplete;
        public UIViewState stateMissionReady;
        public UIViewState stateGdpr;
        public UIViewState stateGameSummary;
        public UIViewState stateGameCredits;
        public UIViewState stateEmpty;

        /// <summary>
        /// Every clause is a state-reference comparison or a screen flag. The two GetViewElement
        /// lookups are reached only when none of the five states match. They need Initialise to
        /// have run, because GetViewElement returns null before then.
        /// </summary>
        public bool IsPaused
        {
            get
            {
                var state = controller.gameUI.state;
                return state == statePauseScreen || state == stateCrewStatus || state == stateMissionPlan ||
                       state == stateActiveMissions || state == stateMissionBriefing || GetViewElement<OptionsScreen>().IsOptionsStateActive || 
                       GetViewElement<LoadSaveGameScreen>().IsLoadSaveStateActive;
            }
        }

        /// <summary>
        /// Marks event occurrences that EvaluateEvents has already handled, so an occurrence still
        /// listed in currentEvents on a later pass is neither sent nor shown again. Membership
        /// depends on EventOccurance equality.
        /// </summary>
        private HashSet<NetMessages.EventOccurance> doneEvents = new HashSet<NetMessages.EventOccurance>();
        /// <summary>
        /// Reused scratch list. EvaluateEvents copies currentEvents into it and loops over the
        /// copy, so sending messages and opening popups inside the loop cannot alter the sequence
        /// being walked.
        /// </summary>
        private List<NetMessages.EventOccurance> evaluationList = new List<NetMessages.EventOccurance>();
        /// <summary>
        /// Maps controller.gameNumber to the last save number used for that game. GenerateSaveInfo
        /// reads it and, when asked to increment, writes back the new number.
        /// </summary>
        public Dictionary<int, int> savedGamesCounter = new Dictionary<int, int>();

        /// <summary>
        /// When set through SetAIVictoryMission, the next turn-advance coroutine shows the game
        /// summary for this mission and then clears it. Both universe-start paths reset it to null.
        /// </summary>
        private Mission aiVictoryMission;

        /// <summary>
        /// Assigned by SetClient. ReturnToTitle, CleanupExistingGame and the load path set it back
        /// to null, and Update does nothing while it is null.
        /// </summary>
        public Client client { get; private set; }
        public Agency agency { get; private set; }
        /// <summary>
        /// Created in EnterMissionGameplay and kept between tasks, so a later task of the same
        /// mission resumes it instead of picking a new track. ReturnToTitle stops it.
        /// </summary>
        public ResumableAudioClip MissionGameplayMusic { get; private set; }

        /// <summary>
        /// Static, so it is shared by all instances and outlives scene switches. Entries are keyed
        /// by the requested type T, not by the element's runtime type.
        /// </summary>
        private static readonly Dictionary<Type, AstroViewElement> viewElementCache = new Dictionary<Type, AstroViewElement>();
        /// <summary>
        /// Static gate for GetViewElement. It stays false until Initialise has registered cheats
        /// and listeners, so every earlier lookup yields null.
        /// </summary>
        private static bool canReturnViewElements = false;

        /// <summary>
        /// Reads through client on every access, so it follows whichever client SetClient stored
        /// last, and it needs a non-null client.
        /// </summary>
        private Simulation simulation { get { return client.simulation; } }

        #region Properties
        /// <summary>
        /// False when no SolarScreen is found, which includes every call before Initialise.
        /// </summary>
        public bool IsDefaultContext
        {
            get
            {
                SolarScreen solarScreen = GetViewElement<SolarScreen>();
                return solarScreen != null && solarScreen.IsNavigationState;
            }
        }

        /// <summary>
        /// All three conditions must hold: an agency is bound, the UI has left
        /// stateLoadingScenario, and the bundles are loaded. The history hook in Initialise polls
        /// this before running UniverseStart.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return agency != null && 
                    controller.gameUI.state != stateLoadingScenario &&
                    MonoBehaviourSingleton<Bundles>.instance.IsLoaded;
            }
        }
        #endregion

        #region Initialisation
        /// <summary>
        /// Expects controller and its debug, gameUI and clientStream members to be ready. It
        /// registers the cheats first, then the message listeners, then opens GetViewElement, then
        /// hooks the end of history replay and sets up the toast. The history hook is added with
        /// +=, so each call adds one more handler.
        /// </summary>
        public void Initialise()
        {
            loadingWidget.Clear();

            {
                // Each AddCheat entry becomes a one-shot debug action that records the cheat on
                // the local agency and then sends an AgencyCheat message. The menu offers it only
                // while an agency is bound.
                AddCheat("Complete All Research", Simulation.Cheat.CompleteAllResearch);
                AddCheat("Increase Funds", Simulation.Cheat.IncreaseFunds);
                AddCheat("Increase Funds Income", Simulation.Cheat.IncreaseFundsIncome);
                AddCheat("Increase Science Income", Simulation.Cheat.IncreaseScienceIncome);
                AddCheat("Increase Support", Simulation.Cheat.IncreaseSupport);
                AddCheat("Complete All Milestones Except Mars", Simulation.Cheat.CompleteAllMilestones);
                AddCheat("Fill Hiring Pools", Simulation.Cheat.FillHiringPools);
                AddCheat("Increase Part Level", Simulation.Cheat.IncreasePartLevel);
                AddCheat("Set All Player Diplomacies To Allied", Simulation.Cheat.SetAllPlayerDiplomaciesToAllied);
                AddCheat("Start Era 0", Simulation.Cheat.StartEra0);
                AddCheat("Start Era 1", Simulation.Cheat.StartEra1);
                AddCheat("Start Era 2", Simulation.Cheat.StartEra2);
                AddCheat("Start Era 3", Simulation.Cheat.StartEra3);

                AddCheat("Succeed turn missions", Simulation.Cheat.SucceedCurrentMissions);
                AddCheat("Succeed turn missions (Bonus)", Simulation.Cheat.SucceedCurrentMissionsBonus);
                AddCheat("Fail turn missions", Simulation.Cheat.FailCurrentMissions);
                
                AddCheat("Experience Threshold (Move Up)", Simulation.Cheat.ExperienceThresholdMoveUp);
                AddCheat("Experience Threshold (Move Down)", Simulation.Cheat.ExperienceThresholdMoveDown);

                AddCheat("Expertise Threshold (Move Up)", Simulation.Cheat.ExpertiseThresholdMoveUp);
                AddCheat("Expertise Threshold (Move Down)", Simulation.Cheat.ExpertiseThresholdMoveDown);

                AddCheat("Preparation Threshold (Move Up)", Simulation.Cheat.PreparationThresholdMoveUp);
                AddCheat("Preparation Threshold (Move Down)", Simulation.Cheat.PreparationThresholdMoveDown);

                AddCheat("Complete Mars Required Missions", Simulation.Cheat.CompleteMarsRequiredMissions);
                AddCheat("Schedule Mars Mission", Simulation.Cheat.ScheduleMarsMission);

                AddCheat("Increase Request Generation", Simulation.Cheat.IncreaseRequestGeneration);
                AddCheat("Increase Joint Generation", Simulation.Cheat.IncreaseJointGeneration);
                AddCheat("Increase Diplomatic Relations", Simulation.Cheat.IncreaseDiplomaticRelations);
                AddCheat("Decrease Diplomatic Relations", Simulation.Cheat.DecreaseDiplomaticRelations);

                AddCheat("Increase Payload Reliability", Simulation.Cheat.IncreasePayloadReliability);
                AddCheat("Decrease Payload Reliability", Simulation.Cheat.DecreasePayloadReliability);

                AddCheat("Complete Modular Space Station 1", Simulation.Cheat.ModularSpaceStation1);
                AddCheat("Complete Modular Space Station 2", Simulation.Cheat.ModularSpaceStation2);
                AddCheat("Complete Modular Space Station 3", Simulation.Cheat.ModularSpaceStation3);
                AddCheat("Seup Modular Space Station Final Mission", Simulation.Cheat.ModularSpaceStationFinalMission);

                // The succeed and fail launch toggles exclude each other. Switching one on drops
                // the other from the local agency's cheat list, so the menu offers that one's 'On'
                // entry again.
                AddToggleCheat("Succeed Launches On", "Succeed Launches Off", Simulation.Cheat.AlwaysSucceedLaunches,
                    isOn =>
                    {
                        if (isOn)
                        {
                            agency.RemoveCheat(Simulation.Cheat.AlwaysFailLaunches);
                        }
                    });
                AddToggleCheat("Fail Launches On", "Fail Launches Off", Simulation.Cheat.AlwaysFailLaunches,
                    isOn =>
                    {
                        if (isOn)
                        {
                            agency.RemoveCheat(Simulation.Cheat.AlwaysSucceedLaunches);
                        }
                    });
                AddToggleCheat("Clear Launches On", "Clear Launches Off", Simulation.Cheat.AlwaysClearLaunches);
                // Dawn, day and night launches form a three-way exclusive set. Switching on Day,
                // for example, drops Dawn and Night from the agency before Day is added.
                AddToggleCheat("Dawn Launches On", "Dawn Launches Off", Simulation.Cheat.AlwaysDawnLaunches,
                    isOn =>
                    {
                        if (isOn)
                        {
                            agency.RemoveCheat(Simulation.Cheat.AlwaysDayLaunches);
                            agency.RemoveCheat(Simulation.Cheat.AlwaysNightLaunches);
                        }
                    });
                AddToggleCheat("Day Launches On", "Day Launches Off", Simulation.Cheat.AlwaysDayLaunches,
                    isOn =>
                    {
                        if (isOn)
                        {
                            agency.RemoveCheat(Simulation.Cheat.AlwaysDawnLaunches);
                            agency.RemoveCheat(Simulation.Cheat.AlwaysNightLaunches);
                        }
                    });
                AddToggleCheat("Night Launches On", "Night Launches Off", Simulation.Cheat.AlwaysNightLaunches,
                    isOn =>
                    {
                        if (isOn)
                        {
                            agency.RemoveCheat(Simulation.Cheat.AlwaysDayLaunches);
                            agency.RemoveCheat(Simulation.Cheat.AlwaysDawnLaunches);
                        }
                    });

                // HideHUD is one of the special cases in AddToggleCheat. It only toggles the UI
                // through controller.UISetActive and sends no message to the simulation.
                AddToggleCheat("Hide HUD", "Show HUD", Simulation.Cheat.HideHUD);
                AddToggleCheat("Show Installation", "Hide Installation", Simulation.Cheat.ForceShowInstallationModel);
                AddToggleCheat("Unlock Upgrades", "Remove Unlock Upgrades", Simulation.Cheat.UnlockVehicleUpgrades);

                AddCheat("Finish Current Buildings", Simulation.Cheat.FinishCurrentBuildings);

                // A direct debug action rather than a cheat message: it asks the simulation to
                // place buildings, puts the base screen back in its main state, then hides the
                // debug panel so the result is visible.
                controller.debug.SetAction("Build Random Buildings", () =>
                {
                    simulation.TryBuildRandomBuildings(agency, 5);
                    GetViewElement<BaseScreen>().EnterMainState();
                    
                    controller.debug.gameObject.SetActive(false);
                    
                }, () => agency != null);
                // Builds the mission buildings through the simulation and closes the debug panel.
                // Like the other entries, the menu offers it only while an agency is bound.
                controller.debug.SetAction("Build Mission Buildings", () =>
                {
                    simulation.TryBuildMissionBuildings(agency);
                    controller.debug.gameObject.SetActive(false);
                    
                }, () => agency != null);
                AddCheat("Game Summary", Simulation.Cheat.GameSummary);

                AddToggleCheat("AI Missions Complete Game", "Remove AI Missions Complete Game", Simulation.Cheat.AIGameSummary);
            }

            // Network handlers. A universe start or turn advance drives event evaluation, a chosen
            // event option may open an effects popup, and an agency ending its turn may switch to
            // the wait state.
            controller.clientStream.Listen<NetMessages.UniverseStart>(OnUniverseStart);
            controller.clientStream.Listen<NetMessages.UniverseAdvanceTurn>(OnUniverseAdvanceTurn);
            controller.clientStream.Listen<NetMessages.EventOptionChosen>(GenerateEffectsPopup);
            // Reacts only to this viewer's own non-AI agency, and only while HUDAdvanceTime
            // reports that time is advancing. End-turn messages from other agencies and AI
            // agencies are ignored.
            controller.clientStream.Listen<NetMessages.AgencyEndTurn>(end =>
            {
                if (end.agency == agency && !agency.isAI && GetViewElement<HUDAdvanceTime>().TimeIsAdvancing)
                {
                    controller.gameUI.SetViewState(stateTurnWait, true);
                }
            });

            // From here on GetViewElement performs real lookups and fills its cache.
            canReturnViewElements = true;

            // After a history replay the agency or bundles may not be ready yet. DelayWhile holds
            // UniverseStart back until IsReady becomes true, so events are first evaluated against
            // a usable view.
            Host.onAfterHistory += () =>
            {
                this.DelayWhile(() => !IsReady, UniverseStart);
            };
            // The toast sits in the scene, so it is given the UI controller as GetPopup gives a
            // popup it makes.
            spacepediaToast.Initialise(controller.gameUI);
            // Mirrors the AstroInitialise call that GetPopup makes on each new popup instance.
            spacepediaToast.AstroInitialise(Controller.Instance);
        }
        
        /// <summary>
        /// Lookups are cached per type in a static dictionary. A cached entry that Unity has
        /// destroyed compares equal to null and is skipped here. That case falls through to the
        /// lookup, and the live element replaces the destroyed entry.
        /// </summary>
        public static T GetViewElement<T>() where T : AstroViewElement
        {
            // Before Initialise opens the gate every caller gets null, even if the element exists.
            if (!canReturnViewElements)
            {
                return null;
            }

            // A hit needs the key to be present and the stored element to still compare as
            // non-null.
            if (viewElementCache.ContainsKey(typeof(T)) && viewElementCache[typeof(T)] != null)
            {
                return (T)viewElementCache[typeof(T)];
            }
            // Nothing is cached when there is no controller, so a later call retries the lookup.
            if (Controller.Instance == null)
            {
                return null;
            }
            
            T element = Controller.Instance.gameUI.GetElement<T>();
            // Only found elements are cached. A type with no element is looked up again on every
            // call. For example, the first SolarScreen request queries gameUI and stores the
            // result, and later requests return it straight from the dictionary.
            if (element != null)
            {
                viewElementCache[typeof(T)] = element;
            }
            return element;
        }

        /// <summary>
        /// A debug helper that grants resources and research, frees every blocker the simulation
        /// accepts, then places one building per blueprint. Each placement is the valid random spot
        /// nearest the base origin found over a fixed number of tries.
        /// </summary>
        private void BuildRandomBuildingsLegacy()
        {
            //Cheat Resources To Increase Build Range
            client.Send(new NetMessages.AgencyCheat { agency = agency, cheat = Simulation.Cheat.IncreaseFunds }, true);
            // These three cheats are sent before any placement, so the validations below run
            // against the raised funds, income and completed research.
            client.Send(new NetMessages.AgencyCheat { agency = agency, cheat = Simulation.Cheat.IncreaseFundsIncome }, true);
            client.Send(new NetMessages.AgencyCheat { agency = agency, cheat = Simulation.Cheat.CompleteAllResearch }, true);

            // Each removal is validated first and sent with isFree set, so only blockers the
            // simulation accepts are cleared.
            for (var i = 0; i < agency.baseLayout.blockers.Count; i++)
            {
                var blocker = agency.baseLayout.blockers[i];
                var blockerRemove = new NetMessages.BlockerRemove { agency = agency, blocker = blocker, isFree = true };
                if (simulation.Validate(blockerRemove))
                {
                    client.Send(blockerRemove, true);
                }
            }

            for (var i = 0; i < simulation.gamedata.blueprints.Length; i++)
            {
                var blueprint = simulation.gamedata.blueprints[i];
                NetMessages.BuildingCreate closestBuildingCreate = null;
                // The starting bound sits above every reachable value. Positions span -16 to 15 on
                // each axis because Random.Range's integer maximum is exclusive, so the largest
                // squared magnitude is (-16)²+(-16)²=512, and any valid candidate can win.
                var lowestSqrMagnitude = 1000f;

                // A do-while, so the body runs for exactly 1024 random candidates per blueprint.
                var safetyLoop = 0;
                do
                {
                    safetyLoop++;
                    // Rotation is a random multiple of 90: 0, 90, 180 or 270.
                    var building = new Building
                    {
                        Blueprint = blueprint,
                        position = new IntVector2(UnityEngine.Random.Range(-16, 16), UnityEngine.Random.Range(-16, 16)),
                        rotation = UnityEngine.Random.Range(0, 4) * 90
                    };

                    var buildingCreate = new NetMessages.BuildingCreate
                    {
                        agency = agency,
                        building = building,
                        isImmediate = true
                    };

                    var position = building.position;
                    var sqrMagnitude = position.sqrMagnitude;
                    // A candidate is kept only if the simulation validates it and it is strictly
                    // closer to the origin. On a tie the earlier candidate stays.
                    if (simulation.Validate(buildingCreate) && sqrMagnitude < lowestSqrMagnitude)
                    {
                        closestBuildingCreate = buildingCreate;
                        lowestSqrMagnitude = sqrMagnitude;
                    }
                } while (safetyLoop < 1024);

                // If none of the 1024 candidates validated, this blueprint is skipped without a
                // message.
                if (closestBuildingCreate != null)
                {
                    client.Send(closestBuildingCreate, true);
                }
            }

            GetViewElement<BaseScreen>().EnterMainState();
        }

        /// <summary>
        /// Builds a fixed set of blueprints by id through the recursive helper, then returns the
        /// base screen to its main state.
        /// </summary>
        private void BuildMissionBuildingsLegacy()
        {
            string[] buildingsToBuildOnStartup =
            {
                    "Building_LaunchPad_Small",
                    "Building_LaunchPad_Medium",
                    "Building_LaunchPad_Large",
                    "Building_AstronautTraining",
            };

            BuildSelectedBuildingsLegacy(buildingsToBuildOnStartup);
            GetViewElement<BaseScreen>().EnterMainState();
        }

        /// <summary>
        /// Where is lazy, so the 'not yet built' test runs as the foreach reaches each blueprint,
        /// not once up front. A blueprint that appears in agency.buildings by then is skipped.
        /// </summary>
        private void BuildSelectedBuildingsLegacy(params string[] buildingIds)
        {
            var blueprints = simulation.gamedata.blueprints.Where(x => buildingIds.Contains(x.id) &&
                                                                       agency.buildings.All(b =>
                                                                           b.Blueprint.id != x.id));
            // With nothing left to build, the call returns without touching blockers. This also
            // ends the recursion once every dependency exists.
            if (blueprints.Any())
            {
                // Unlike the random placement helper, these removals leave isFree unset.
                for (var i = 0; i < agency.baseLayout.blockers.Count; i++)
                {
                    var blocker = agency.baseLayout.blockers[i];
                    var blockerRemove = new NetMessages.BlockerRemove { agency = agency, blocker = blocker };
                    if (simulation.Validate(blockerRemove))
                    {
                        client.Send(blockerRemove, true);
                    }
                }
                
                foreach (var blueprint in blueprints)
                {
                    // Dependencies are built first by recursing on their ids. A dependency that
                    // already exists drops out through the Where filter, so the recursion ends
                    // there.
                    BuildSelectedBuildingsLegacy(blueprint.dependencies);
                    Building building;
                    // The simulation chooses the placement. The new building is sent with age set
                    // to the agency's build time for the blueprint, and with isFree set.
                    if (simulation.GetAgencyPlaceableBuildingFromBlueprint(agency, blueprint, out building))
                    {
                        var buildDone = client.Send(new NetMessages.BuildingCreate
                        {
                            agency = agency,
                            building = building,
                            age = simulation.GetAgencyBuildingBuildTime(agency, building.Blueprint),
                            isFree = true
                        }, true);
                        // Send's boolean result decides the next step. On success the loop moves
                        // to the next blueprint.
                        if (buildDone) continue;
                    }
                    // A blueprint that could not be placed or sent is logged, and the break stops
                    // the remaining blueprints of this call only. A recursive caller goes on with
                    // its own loop.
                    Debug.LogErrorFormat("Failed to build {0}", blueprint);
                    break;
                }
            }
        }

        /// <summary>
        /// The local agency is updated before the message is sent. The enable predicate keeps the
        /// action hidden while no agency is bound, which also protects the agency dereference.
        /// </summary>
        private void AddCheat(string name, Simulation.Cheat cheat)
        {
            controller.debug.SetAction(name, () =>
            {
                UpdateAgencyCheats(cheat);
                client.Send(new NetMessages.AgencyCheat {agency = agency, cheat = cheat}, true);
            }, () => agency != null);
        }

        /// <summary>
        /// Registers two actions. The first label switches the cheat on and is offered only while
        /// the agency lacks it; the second switches it off and is offered only while the agency has
        /// it. onToggle runs before the local update, with true for on and false for off.
        /// </summary>
        private void AddToggleCheat(string nameOff, string nameOn, Simulation.Cheat cheat, Action<bool> onToggle = null)
        {
            // HideHUD stays on the client: it flips the UI's active state, and the simulation
            // never hears about it.
            if (cheat == Simulation.Cheat.HideHUD)
            {
                controller.debug.SetAction(nameOff, () =>
                {
                    onToggle?.Invoke(true);
                    UpdateAgencyCheats(cheat);
                    controller.UISetActive(false);
                }, () => agency != null && !agency.HasCheat(cheat));
                controller.debug.SetAction(nameOn, () =>
                {
                    onToggle?.Invoke(false);
                    UpdateAgencyCheats(cheat, false);
                    controller.UISetActive(true);
                }, () => agency != null && agency.HasCheat(cheat));
                
                return;
            }

            // ShowFPS is also client-only and toggles the FPS counter through gameUI.
            if (cheat == Simulation.Cheat.ShowFPS)
            {
                controller.debug.SetAction(nameOff, () =>
                {
                    onToggle?.Invoke(true);
                    UpdateAgencyCheats(cheat);
                    controller.gameUI.FpsSetActive(true);
                }, () => agency != null && !agency.HasCheat(cheat));
                controller.debug.SetAction(nameOn, () =>
                {
                    onToggle?.Invoke(false);
                    UpdateAgencyCheats(cheat, false);
                    controller.gameUI.FpsSetActive(false);
                }, () => agency != null && agency.HasCheat(cheat));
                
                return;
            }

            // Every other toggle records the change locally and sends an AgencyCheat message. The
            // off message carries isActive = false.
            controller.debug.SetAction(nameOff, () =>
            {
                onToggle?.Invoke(true);
                UpdateAgencyCheats(cheat);
                client.Send(new NetMessages.AgencyCheat {agency = agency, cheat = cheat}, true);
            }, () => agency != null && !agency.HasCheat(cheat));
            controller.debug.SetAction(nameOn, () =>
            {
                onToggle?.Invoke(false);
                UpdateAgencyCheats(cheat, false);
                client.Send(new NetMessages.AgencyCheat { agency = agency, cheat = cheat, isActive = false }, true);
            }, () => agency != null && agency.HasCheat(cheat));
        }

        /// <summary>
        /// Changes the local agency's cheat list directly, with no message. Callers reach it only
        /// through actions whose predicates require a bound agency.
        /// </summary>
        private void UpdateAgencyCheats(Simulation.Cheat cheat, bool isActive = true)
        {
            if (isActive)
            {
                agency.AddCheat(cheat);
            }
            else
            {
                agency.RemoveCheat(cheat);
            }
        }
        #endregion
        
        #region Soft Updates
        /// <summary>
        /// A null client is stored without touching the agency. A non-null client pushes its own
        /// agency through SetAgency.
        /// </summary>
        public void SetClient(Client client)
        {
            this.client = client;
            if (client != null)
            {
                SetAgency(client.agency);
            }
        }

        /// <summary>
        /// Pushes the pair to every view element and popup instance that derives from the Astro
        /// base types. Other instances are skipped by the as-cast. The closing log reads
        /// client.name and a.NameLocalised, so both must be non-null here.
        /// </summary>
        public void SetAgency(Agency a)
        {
            agency = a;

            foreach (UIViewElement i in controller.gameUI.elementInstances)
            {
                var element = i as AstroViewElement;
                if (element == null) continue;
                element.SetClientAndAgency(client, a);
            }

            foreach (var i in controller.gameUI.popupInstances)
            {
                var popup = i as AstroPopupElement;
                if (popup == null) continue;
                popup.SetClientAndAgency(client, a);
            }
            
            spacepediaToast.SetClientAndAgency(client, a);
            
            Debug.LogFormat("Client is {0}, Agency is {1}", client.name, a.NameLocalised);
        }

        /// <summary>
        /// Runs every frame but returns at once without a playing client. While the UI stays in
        /// stateLoadingScenario with bundles loaded and gameUI idle, the block below runs again on
        /// each frame.
        /// </summary>
        private void Update()
        {
            if (client == null || !client.playing) return;

            // Binds the client's agency lazily, covering clients whose agency was not yet
            // available when SetClient ran.
            if (agency == null)
                SetAgency(client.agency);
            if (agency != null && controller.gameUI.state == stateLoadingScenario &&
                     MonoBehaviourSingleton<Bundles>.instance.IsLoaded && !controller.gameUI.IsProcessing)
            {
                // Passing false resolves this turn's construction and launch notifications without
                // queueing them, so a freshly loaded game does not replay their screens.
                PreProcessMissionNotifications(false);
                // A mission that already has gameplay data is entered directly. The first such
                // mission wins.
                var loadInMission = agency.missions.FirstOrDefault(x => x.gameplayData != null);
                if (loadInMission != null)
                {
                    EnterMissionGameplay(loadInMission);
                }
                else
                {
                    EnterDefaultContext();
                }
            }
        }
        #endregion
        
        #region Events
        /// <summary>
        /// Walks a snapshot of currentEvents. AI events and occurrences already in doneEvents are
        /// skipped, and the rest are marked done before they are handled. For example, with
        /// [background A, B with two options, AI event C] it sends A, opens a popup for B and skips
        /// C; a second pass over the same list does nothing.
        /// </summary>
        private void EvaluateEvents()
        {
            evaluationList.Clear();
            evaluationList.AddRange(simulation.universe.currentEvents);

            for (var i = 0; i < evaluationList.Count; i++)
            {
                var eventOccurance = evaluationList[i];
                
                if (eventOccurance.@event.isAI || doneEvents.Contains(eventOccurance)) continue;
                doneEvents.Add(eventOccurance);

                // Background events are not shown. They are sent back to the simulation as
                // EventBackground with their context.
                if (eventOccurance.@event.background)
                {
                    client.Send(new NetMessages.EventBackground
                    {
                        @event = eventOccurance.@event,
                        context = eventOccurance.context
                    }, true);
                }
                
                // A foreground event with no options is marked done but produces nothing.
                if (!eventOccurance.@event.background && eventOccurance.@event.options.Count != 0)
                {
                    GenerateEventPopup(eventOccurance);
                }
            }

            // The end-of-game check needs a bound agency.
            if (agency == null) return;
            // The finish popup appears once, either when this agency has failed or when the
            // universe is finished. The flag is reset only by StartScenarioGame and
            // LoadAndEnterGame.
            if (agency.failed || agency.universe.IsFinished)
            {
                if (!universeFinishPopupDisplayed)
                {
                    DisplayUniverseFinishPopup();
                }
            }
        }

        public void LogHistory()
        {
            if (client != null)
                Debug.Log(client.history.ToLines(prefix: client.name + " history: "));
        }

        /// <summary>
        /// agency must be set: the log reads agency.type before the null-conditional send.
        /// </summary>
        public void EndTurn()
        {
            Debug.Log(string.Format("{0} is ending turn", agency.type));
            client?.Send(new NetMessages.AgencyEndTurn { agency = agency }, true);
        }

        /// <summary>
        /// The init callback runs AstroInitialise on the instance gameUI supplies. openNow and
        /// showBlur pass straight to OpenPopup, and callers pass openNow false to queue popups such
        /// as notifications and the funding review.
        /// </summary>
        public TPopup GetPopup<TPopup>(TPopup prefab, bool openNow = true, bool showBlur = true) where TPopup:AstroPopupElement
        {
            var popup = controller.gameUI.GetPopup(prefab, instance =>
            {
                (instance as AstroPopupElement).AstroInitialise(controller);
            });
            controller.gameUI.OpenPopup(popup, openNow, showBlur);
            return popup;
        }
        
        /// <summary>
        /// Closes whatever popup is active before opening this one, always with openNow true.
        /// </summary>
        public T GetPopupImmediate<T>(T prefab, bool showBlur = true) where T : AstroPopupElement
        {
            controller.gameUI.TryCloseActive();
            
            T popup = controller.gameUI.GetPopup(prefab, instance =>
            {
                (instance as AstroPopupElement).AstroInitialise(controller);
            });
            controller.gameUI.OpenPopup(popup, true, showBlur);
            return popup;
        }
        #endregion

        #region General
        /// <summary>
        /// Network path for a new universe. It clears any pending AI victory and evaluates the
        /// first events.
        /// </summary>
        private void OnUniverseStart(NetMessages.UniverseStart message)
        {
            Debug.Log("______ start");
            aiVictoryMission = null;
            
            EvaluateEvents();
        }

        /// <summary>
        /// Same steps as OnUniverseStart, run by the history-replay hook once IsReady holds.
        /// </summary>
        private void UniverseStart()
        {
            aiVictoryMission = null;
            EvaluateEvents();
        }

        /// <summary>
        /// Runs the handling as a coroutine on this component, so it can wait across frames for
        /// time to stop and popups to close.
        /// </summary>
        private void OnUniverseAdvanceTurn(NetMessages.UniverseAdvanceTurn message)
        {
            StartCoroutine(OnUniverseAdvanceTurnCo(message));
        }

        private IEnumerator OnUniverseAdvanceTurnCo(NetMessages.UniverseAdvanceTurn message)
        {
            // Does nothing for an inactive universe or while history is being replayed, so
            // replayed turns never show UI.
            if (!agency.universe.IsActive || Host.isReplayingHistory) yield break;

            var advanceTimeElement = GetViewElement<HUDAdvanceTime>();

            // With an AI victory pending, the coroutine waits until time stops advancing and shows
            // the summary. Continuing from the summary calls this handler again with the same
            // message. aiVictoryMission is cleared at once, so that second run takes the normal
            // path below.
            if (IsAIVictory())
            {
                while (advanceTimeElement.TimeIsAdvancing) yield return null;
                EnterGameSummaryContext(aiVictoryMission, onContinue:() => { OnUniverseAdvanceTurn(message); });
                aiVictoryMission = null;
                yield break;
            }

            // The review is queued on the turn whose counter reads zero.
            if (agency.turnsSinceLastFundingReview == 0)
            {
                ShowFundingReview();
            }

            //Debt warning
            if (agency.funds < 0 || simulation.GetAgencyIncomeFunds(agency) < 0)
            {
                // One GameStats key guards both warnings, so only the first of debt or negative
                // income to occur is ever shown.
                if (!GameStats.HasEntry(GetType().Name, "debtWarning"))
                {
                    // Negative funds take precedence: funds -5 with income +10 gives DebtWarning,
                    // and funds 100 with income -3 gives IncomeWarning.
                    string notificationType = agency.funds < 0 ? "DebtWarning" : "IncomeWarning";
                    
                    GenericPopupElement popup =
                        GetPopup(genericPopupPrefab, showBlur:true);
                
                    popup.Setup("Notification_Title_" + notificationType, 
                        "Notification_Content_" + notificationType,
                        true,
                        new GenericPopupElement.Option("Notification_Button_Dismiss", UIAction.Navigate_Confirm));
                
                    // Priority is one below the Mars-preparation notification's configured
                    // priority, or 3 when that setup is missing. A setup priority of 5 therefore
                    // gives 4.
                    ViewData.NotificationSetup setup = ViewData.GetNotificationSetup(Data.Notification.EType.MarsPreparationUnlocked);
                    popup.Priority = setup != null ? setup.priority - 1 : 3;
                
                    GameStats.Set(GetType().Name, "debtWarning");
                }
            }

            // Runs after the funding and debt popups are queued, so event popups join the same
            // queue.
            EvaluateEvents();

            yield return null;
            
            // Waits until every current event has been dealt with and no popup is open.
            // ShowMissionNotifications also refuses to run while events remain.
            while (simulation.universe.currentEvents.Count > 0 || Controller.Instance.gameUI.popupsActive)
            {
                yield return null;
            }
            
            // Queues this turn's payload, vehicle, refit and launch-day notifications for
            // ShowMissionNotifications to play.
            PreProcessMissionNotifications();

            // While time is still advancing the view is left alone. Otherwise the default context
            // opens and may play the queued notifications.
            if (!advanceTimeElement.TimeIsAdvancing)
            {
                EnterDefaultContext();
                GetViewElement<HUDScreenSelect>().Refresh();
            }
        }

        /// <summary>
        /// If a save is already running, the coroutine ends without saving. Any other busy state is
        /// waited out. The widget stays visible until Saves returns to idle after AutoSave.
        /// </summary>
        public IEnumerator DoAutosave()
        {
            while (Saves.State != Saves.EState.None)
            {
                if (Saves.State == Saves.EState.Saving) yield break;
                yield return null;
            }
            loadingWidget.TweenIn();

            AutoSave();

            while (Saves.State != Saves.EState.None)
            {
                yield return null;
            }

            loadingWidget.TweenOut();
        }
        
        public bool IsAIVictory()
        {
            return aiVictoryMission != null;
        }

        /// <summary>
        /// The stored mission is used by the next OnUniverseAdvanceTurnCo run, which opens the game
        /// summary for it.
        /// </summary>
        public void SetAIVictoryMission(Mission mission)
        {
            aiVictoryMission = mission;
        }
        
        #endregion

        /// <summary>
        /// Created lazily by PreProcessMissionNotifications, read by ShowMissionNotifications and
        /// emptied by ReturnToTitle.
        /// </summary>
        private NotificationCache missionNotifications;
        /// <summary>
        /// False both before the cache exists and when it has nothing left.
        /// </summary>
        public bool HasMissionNotifications()
        {
            return missionNotifications != null && missionNotifications.HasNext();
        }

        /// <summary>
        /// Handles only the four construction and launch types; other types wait for
        /// UpdateNotifications. For example, on turn 12 a VehicleComplete notification for turn 12
        /// whose vehicle still exists is resolved and its mission queued, while an unresolved one
        /// from turn 11 is left as it is.
        /// </summary>
        public void PreProcessMissionNotifications(bool addToCache = true)
        {
            int turn = simulation.universe.turn;

            if (missionNotifications == null)
            {
                missionNotifications = new NotificationCache();
            }
            
            foreach (Data.Notification notification in agency.notifications)
            {
                if (notification.type == Data.Notification.EType.PayloadComplete ||
                    notification.type == Data.Notification.EType.VehicleComplete ||
                    notification.type == Data.Notification.EType.VehicleRefitComplete ||
                    notification.type == Data.Notification.EType.LaunchDay)
                {
                    // Entries without a positive turn, or that fail validation, are resolved
                    // permanently and never shown.
                    if (notification.turn <= 0 || !ValidateNotification(notification))
                    {
                        notification.resolved = true;
                    }

                    if (!notification.resolved && notification.turn == turn)
                    {
                        if (notification.type == Data.Notification.EType.PayloadComplete)
                        {
                            // The mission is found by matching the payload guid against
                            // lookupString among incomplete missions. Find yields null when none
                            // matches, and that value is what gets queued.
                            Mission mission = agency.missions.Find(m => !m.IsComplete && m.Payload != null && m.Payload.guid == notification.lookupString);
                            
                            notification.resolved = true;
                            // With addToCache false the entry is still resolved, which is how
                            // Update consumes a loaded turn silently.
                            if (addToCache)
                            {
                                missionNotifications.AddPayload(mission);
                            }
                        }
                        else if (notification.type == Data.Notification.EType.VehicleComplete ||
                                 notification.type == Data.Notification.EType.VehicleRefitComplete)
                        {
                            Mission mission = agency.missions.Find(m => !m.IsComplete && m.vehicle != null && m.vehicle.guid == notification.lookupString);

                            notification.resolved = true;
                            if (addToCache)
                            {
                                missionNotifications.AddVehicle(mission);
                            }
                        }
                        else if (notification.type == Data.Notification.EType.LaunchDay)
                        {
                            // Launch-day entries match the mission guid itself and also require
                            // RequiresAttention.
                            Mission mission = agency.missions.Find(m => m.guid == notification.lookupString && m.RequiresAttention);
                            
                            notification.resolved = true;
                            if (addToCache)
                            {
                                missionNotifications.AddMission(mission);
                            }
                        }
                    }
                }
            }
        }

        public bool ShowMissionNotifications(bool bypassFade = false)
        {
            return ShowMissionNotifications(missionNotifications, bypassFade);
        }

        /// <summary>
        /// The parameter shadows the field, so the public overload passes the field in. The method
        /// returns false when there is no cache or events are still pending. Otherwise it takes the
        /// next queued mission and maps its type to a completion or launch-ready screen.
        /// </summary>
        private bool ShowMissionNotifications(NotificationCache missionNotifications, bool bypassFade = false)
        {
            if (missionNotifications == null || simulation.universe.currentEvents.Count > 0) return false;

            NotificationCache.EType type;
            Mission mission = missionNotifications.GetNext(out type);
            if (mission != null)
            {
                Action enterAction = null;
                switch (type)
                {
                    case NotificationCache.EType.Payload:
                        enterAction = () => { EnterPayloadCompleteContext(mission); };
                        break;
                    case NotificationCache.EType.Vehicle:
                        enterAction = () => { EnterVehicleCompleteContext(mission); };
                        break;
                    case NotificationCache.EType.Mission:
                        enterAction = () => { EnterMissionReadyContext(mission); };
                        break;
                }

                if (enterAction != null)
                {
                    if (bypassFade)
                    {
                        enterAction();
                    }
                    else
                    {
                        // By default the screen switch runs inside a blackout fade. bypassFade
                        // switches at once.
                        Blackout.instance.FadeInOut(enterAction.Invoke);
                    }
                }
            }
            // The result reflects only whether GetNext produced a mission.
            return mission != null;
            
        }

        /// <summary>
        /// Processes every notification type. When PreProcessMissionNotifications has already run
        /// for this turn, the construction and launch entries are resolved and only the remaining
        /// types reach MapNotification. It returns true when at least one popup was queued.
        /// </summary>
        private bool UpdateNotifications()
        {
            bool notificationFound = false;
            int turn = simulation.universe.turn;
            foreach (Data.Notification notification in agency.notifications)
            {
                if (notification.turn <= 0 || !ValidateNotification(notification))
                {
                    notification.resolved = true;
                }

                if (!notification.resolved && notification.turn == turn)
                {
                    notificationFound = true;
                    MapNotification(notification);
                    notification.resolved = true;
                }
            }

            return notificationFound;
        }

        /// <summary>
        /// Vehicle and payload entries are valid only if parameters[3] names a guid the agency
        /// still holds. If that lookup throws, for instance with fewer than four parameters, the
        /// entry counts as valid. Refit and launch-day entries are valid while the agency has
        /// current-turn missions, and any other type is valid.
        /// </summary>
        public bool ValidateNotification(Data.Notification notification)
        {
            switch (notification.type)
            {
                case Data.Notification.EType.VehicleComplete:
                    try
                    {
                        return agency.vehicles.Any(v => v.guid == notification.parameters[3]);
                    }
                    catch
                    {
                        return true;
                    }
                
                case Data.Notification.EType.VehicleRefitComplete:
                case Data.Notification.EType.LaunchDay:
                    return simulation.GetAgencyCurrentTurnMissions(agency).Length != 0;
                    
                case Data.Notification.EType.PayloadComplete:
                    try
                    {
                        return agency.payloads.Any(p => p.guid == notification.parameters[3]);
                    }
                    catch
                    {
                        return true;
                    }
            }

            return true;
        }

        /// <summary>
        /// Mars preparation gets its own popup; every other type uses the generic notification
        /// popup. Both are queued with openNow false and appear on the next RefreshPopups.
        /// </summary>
        private void MapNotification(Data.Notification notification)
        {
            if (notification.type == Data.Notification.EType.MarsPreparationUnlocked)
            {
                GetPopup(marsPopupPrefab, false).Setup();
            }
            else
            {
                GetPopup(notificationPopupPrefab, false).Setup(notification);
            }
        }

        /// <summary>
        /// Returns the state so callers can compare against it.
        /// </summary>
        public UIViewState EnterEmptyContext()
        {
            controller.gameUI.SetViewState(stateEmpty);

            return stateEmpty;
        }

        /// <summary>
        /// scenePlayable is filled inside the Switch callback, so Animate receives whatever the
        /// callback has stored by the time Switch returns.
        /// </summary>
        public void EnterPayloadCompleteContext(Mission mission)
        {
            PlayableDirector scenePlayable = null;

            controller.scenes.Switch<PayloadCompleteScene>(scene =>
            {
                scenePlayable = scene.GetScenePlayable;
                scene.SetPayloadModel(mission.Payload);
            });

            ConstructionCompleteScreen screen = GetViewElement<ConstructionCompleteScreen>();
            screen.Setup(mission, mission.Payload);

            controller.gameUI.SetViewState(statePayloadComplete);
            screen.Animate(1f, scenePlayable);
        }

        /// <summary>
        /// Same order as the payload screen. The scene is set up with the mission's vehicle,
        /// payload and template, and the preview rotator is turned off.
        /// </summary>
        public void EnterVehicleCompleteContext(Mission mission)
        {
            PlayableDirector scenePlayable = null;
            
            controller.scenes.Switch<VehicleHangarScene>(scene =>
            {
                scenePlayable = scene.GetScenePlayable;
                scene.SetBlueprintBackground(false, true);
                scene.SetVehicleModel(mission.vehicle, mission.Payload, mission.template, true);
                scene.SetPreviewRotatorActive(false);
            });

            ConstructionCompleteScreen screen = GetViewElement<ConstructionCompleteScreen>();
            screen.Setup(mission, mission.vehicle);

            controller.gameUI.SetViewState(stateVehicleComplete);
            screen.Animate(1f, scenePlayable);
        }

        /// <summary>
        /// The cinematic bindings are turned off before the launch-ready info is applied. Unlike
        /// the two construction screens, Animate is given 0f here.
        /// </summary>
        public void EnterMissionReadyContext(Mission mission)
        {
            PlayableDirector scenePlayable = null;
            controller.scenes.Switch<Valrovel.View.Cinematics.MissionControlCinematicScene>((scene) =>
            {
                scene.DisableCinematicBindings(); 
                scenePlayable = scene.GetScenePlayable;
                scene.SetLaunchReadyInfo(mission);
            });

            LaunchDayScreen screen = GetViewElement<LaunchDayScreen>();
            screen.Setup(mission);

            controller.gameUI.SetViewState(stateMissionReady);
            screen.Animate(0f, scenePlayable);
        }

        /// <summary>
        /// Queued rather than opened, so it waits behind any popup already showing.
        /// </summary>
        private void ShowFundingReview()
        {
            GetPopup(fundingPopupElement, false).SetupContent();
        }

        /// <summary>
        /// The three approval helpers share one prefab, open it immediately, and differ only in the
        /// EType and the image argument. The launch variant also passes isCrewed.
        /// </summary>
        public void ShowApprovalPopupPayload(string name, Texture2D tex, int currentTurn, int turnsToComplete,
            Action onBack = null, Action onContinue = null)
        {
            GetPopup(missionPlanUpdatePopup, true).SetupContent(ApprovalPopupElement.EType.Payload, name, tex,
                currentTurn, turnsToComplete, onBack, onContinue);
        }

        public void ShowApprovalPopupVehicle(string name, Texture2D tex, int currentTurn, int turnsToComplete,
            Action onBack = null, Action onContinue = null)
        {
            GetPopup(missionPlanUpdatePopup, true).SetupContent(ApprovalPopupElement.EType.Vehicle, name, tex,
                currentTurn, turnsToComplete, onBack, onContinue);
        }
        
        public void ShowApprovalPopupLaunch(string name, Sprite sprite, int currentTurn, int turnsToComplete, bool isCrewed,
            Action onBack = null, Action onContinue = null)
        {
            GetPopup(missionPlanUpdatePopup, true).SetupContent(ApprovalPopupElement.EType.Launch, name, sprite,
                currentTurn, turnsToComplete, isCrewed, onBack, onContinue);
        }
        
        /// <summary>
        /// The loading state is set first, so Update's loading check takes over once hosting brings
        /// a playing client. The finish-popup guard is reset for the new game.
        /// </summary>
        public void StartScenarioGame(Data.Scenario scenario, Data.Scenario.Modification scenarioModification, Action onReady = null)
        {
            EnterLoadGameContext();
            controller.HostScenario(scenario, scenarioModification, onReady);
            universeFinishPopupDisplayed = false;
        }

        #region UI Context Switches
        /// <summary>
        /// Title music starts only when no onBack is given; with a callback the current audio is
        /// left as is. The screen is set up before the state and scene change.
        /// </summary>
        public void EnterDataPrivacyContext(Action onBack = null)
        {
            if (onBack == null)
            {
                AudioManager.Instance.PlayIfNotPlaying(AudioClipId.Music_Title);
            }
            
            GetViewElement<GDPRScreen>().Setup(onBack);
            controller.gameUI.SetViewState(stateGdpr);
            controller.scenes.Switch<TitleScene>();
        }

        /// <summary>
        /// Yields a frame, clears bundles, unloads module views and the pool, empties the scene
        /// models, and cleans up the gameplay and solar scenes. After another frame it unloads
        /// scenes that are no longer needed. Each GetController may return nothing, and Unity's
        /// object bool test skips absent scenes.
        /// </summary>
        private IEnumerator CleanupBundleContent()
        {
            yield return null;
            
            yield return StartCoroutine(MonoBehaviourSingleton<Bundles>.instance.Clear());
            
            ModuleViewLoader.Unload();

            Singleton<Pooler>.instance.Clear();

            var hangar = controller.scenes.GetController<VehicleHangarScene>();
            if (hangar)
            {
                hangar.ClearModels();
            }

            var payloadComplete = controller.scenes.GetController<PayloadCompleteScene>();
            if (payloadComplete)
            {
                payloadComplete.ClearModels();
            }
            
            var gameplay = controller.scenes.GetController<MissionGameplayScene>();
            if (gameplay)
            {
                gameplay.CleanupScene();
            }
            
            var ss = controller.scenes.GetController<SolarSystemScene>();
            if (ss)
            {
                ss.CleanupScene();
            }
            
            yield return null;
            
            yield return StartCoroutine(controller.scenes.UnloadNotRequired());
            
            yield return null;
        }

        public void RefreshSaveCache()
        {
        }

        /// <summary>
        /// The loading blocker is used only when leaving a scene other than the title, or when a
        /// scene is loaded at all.
        /// </summary>
        public void EnterTitleContext()
        {
            if (controller.scenes.current == null || controller.scenes.current is TitleScene)
            {
                StartCoroutine(ReturnToTitle(false));
            }
            else
            {
                StartCoroutine(ReturnToTitle(true));
            }
        }

        /// <summary>
        /// The blocker gets a quarter second to show before the host and clients are reset. The
        /// game references are dropped before cleanup, and the title music and blocker removal wait
        /// for cleanup to finish. Music is stopped fully only when the blocker was shown.
        /// </summary>
        private IEnumerator ReturnToTitle(bool loadingBlocker)
        {
            if (loadingBlocker)
            {
                controller.SetLoadingBlocker(true);
                yield return new WaitForSeconds(0.25f);
            }
            controller.ResetHostAndClients();

            // Emptying the queue keeps old construction and launch screens from carrying into the
            // next game.
            missionNotifications?.Clear();
            
            AudioManager.Instance.Stop(AudioClipId.Music_SolarSystem, 2f);
            AudioManager.Instance.Stop(AudioClipId.Music_Mission, 2f);
            AudioManager.Instance.Stop(AudioClipId.Music_MissionFailure, 2f);
            AudioManager.Instance.Stop(AudioClipId.Music_MissionSuccess, 2f);
            AudioManager.Instance.Stop(AudioClipId.Ambience_MissionTension, 2f);
            AudioManager.Instance.Stop(AudioClipId.Payload_Frost, 2f);
            AudioManager.Instance.Stop(AudioClipId.Payload_Heat, 2f);

            MissionGameplayMusic?.Stop();

            agency = null;
            client = null;

            TutorialTooltipManager.Hide();
            TutorialPopupManager.CloseAllPopups();
            controller.gameUI.SetViewState(stateTitleScreen);
            controller.scenes.Switch<TitleScene>();
            CleanupExistingGame(() =>
            {
                AudioManager.Instance.PlayIfNotPlaying(AudioClipId.Music_Title);
                
                controller.SetLoadingBlocker(false);
            }, loadingBlocker);
        }

        /// <summary>
        /// A call with only a source binds here, because C# prefers the candidate that needs no
        /// omitted optional arguments over the three-parameter overload.
        /// </summary>
        public void EnterPauseContext(PauseScreen.Source source)
        {
            GetViewElement<PauseScreen>().SetSource(source, null, null);
            controller.gameUI.SetViewState(statePauseScreen);
        }
        
        public void EnterPauseContext(PauseScreen.Source source, Action onAbort = null, Action onContinue = null)
        {
            GetViewElement<PauseScreen>().SetSource(source, onAbort, onContinue);
            controller.gameUI.SetViewState(statePauseScreen);
        }

        public void EnterScenarioSelectionContext()
        {
            controller.gameUI.SetViewState(stateScenarioSelection);
            controller.scenes.Switch<TitleScene>();
        }

        /// <summary>
        /// The references are dropped at once, so Update goes idle while the cleanup coroutine
        /// runs. The callback fires after bundle content is cleared.
        /// </summary>
        public void CleanupExistingGame(Action callback, bool stopMusic)
        {
            agency = null;
            client = null;

            StartCoroutine(CleanupCoroutine(callback, stopMusic));
        }

        /// <summary>
        /// When music is stopped, half a second passes before bundle cleanup starts.
        /// </summary>
        private IEnumerator CleanupCoroutine(Action callback, bool stopMusic)
        {
            if (stopMusic)
            {
                Debug.Log("STOP MUSIC");
                AudioManager.Instance.StopAll();
                yield return new WaitForSeconds(0.5f);
            }
            yield return StartCoroutine(CleanupBundleContent());
            callback();
        }

        /// <summary>
        /// Cleanup runs only on machines reporting less than 8000 in SystemInfo.systemMemorySize,
        /// which Unity gives in megabytes. Elsewhere the callback runs in the same frame.
        /// </summary>
        public void CleanupCinematics(Action callback, bool stopAudio)
        {
            if (SystemInfo.systemMemorySize < 8000)
            {
                StartCoroutine(CleanupCinematicCoroutine(callback, stopAudio));
            }
            else
            {
                callback();
            }
        }

        /// <summary>
        /// Unloads module views, optionally stops all audio, and waits half a second. It then
        /// empties the hangar and payload models, cleans the gameplay scene and clears vehicle
        /// bundles before unloading scenes that are no longer needed. The callback comes last.
        /// </summary>
        private IEnumerator CleanupCinematicCoroutine(Action callback, bool stopAudio)
        {
            ModuleViewLoader.Unload();

            if (stopAudio)
            {
                AudioManager.Instance.StopAll();
            }

            yield return new WaitForSeconds(0.5f);

            var hangar = controller.scenes.GetController<VehicleHangarScene>();
            if (hangar)
            {
                hangar.ClearModels();
            }

            var payloadComplete = controller.scenes.GetController<PayloadCompleteScene>();
            if (payloadComplete)
            {
                payloadComplete.ClearModels();
            }
            
            var gameplay = controller.scenes.GetController<MissionGameplayScene>();
            if (gameplay)
            {
                gameplay.CleanupScene();
            }
            
            yield return StartCoroutine(MonoBehaviourSingleton<Bundles>.instance.ClearVehicles());
            yield return StartCoroutine(controller.scenes.UnloadNotRequired(true));
            yield return null;

            callback();
        }

        /// <summary>
        /// Enters the state that Update watches to decide when a load has finished.
        /// </summary>
        public void EnterLoadGameContext()
        {
            controller.gameUI.SetViewState(stateLoadingScenario);
            GetViewElement<LoadingScreen>().Reset();
        }

        /// <summary>
        /// Starts the era music, then shows the introduction once per GameStats on turn 0. Queued
        /// popups or new notifications take precedence. Because of the short-circuit,
        /// UpdateNotifications runs only when no popups are waiting. Only when nothing else shows
        /// are the cached construction and launch screens played, and failing those, the solar
        /// navigation view.
        /// </summary>
        public void EnterDefaultContext()
        {
            AudioManager.Instance.Stop(AudioClipId.Music_Title);
            controller.scenes.GetController<SolarSystemScene>().SolarSystemMusic.Play(ResumableAudioClip.GetEraMusic(agency.era));

            if (simulation.universe.turn == 0 && !GameStats.HasEntry("ClientViewer", "IntroPopup"))
            {
                GetPopup(introductionPopup).SetIntroText(agency.type);
                GameStats.Set("ClientViewer", "IntroPopup");
            }

            if (controller.gameUI.popupsWaiting || UpdateNotifications())
            {
                controller.gameUI.RefreshPopups();
            }
            else
            {
                if (!ShowMissionNotifications(missionNotifications))
                {
                    // The navigation view is entered with the hangar and payload scenes emptied of
                    // models.
                    var hangar = controller.scenes.GetController<VehicleHangarScene>();
                    if (hangar)
                    {
                        hangar.ClearModels();
                    }

                    var payloadComplete = controller.scenes.GetController<PayloadCompleteScene>();
                    if (payloadComplete)
                    {
                        payloadComplete.ClearModels();
                    }

                    GetViewElement<SolarScreen>().EnterNavigateState();
                    Controller.Instance.spacepedia.DisplayToast();
                    
                }
            }
        }

        /// <summary>
        /// The screen is set up and the state changed inside the fade, under the blackout.
        /// </summary>
        public void EnterSpacepediaContext(Action onBack = null)
        {
            Blackout.instance.FadeInOut(0.35f, () =>
            {
                GetViewElement<SpacepediaScreen>().SetupSpacepedia(onBack, SpacepediaScreen.Mode.BrowseArticles);
                controller.gameUI.SetViewState(stateSpacepedia);
            });
        }

        /// <summary>
        /// Sets the blackout to black and opens the flag-planting cinematic without autoplay or
        /// loading UI. On load it fades back, plays and jumps to the last frame, so a still of the
        /// final shot sits behind the summary. A missing setup gives a null controller, which the
        /// check below allows for.
        /// </summary>
        public void EnterGameSummaryContext(Mission mission, bool fadeIn = true, Action onContinue = null)
        {
            SolarSystemScene systemScene = controller.scenes.GetController<SolarSystemScene>();
            if (systemScene)
            {
                systemScene.SolarSystemMusic?.Stop();
            }
            
            CinematicData cinematicData = new CinematicData(
                CinematicSetup.ECategory.FlagPlanting,
                mission,
                null,
                null,
                MissionStateValidator.EType.Success,
                LaunchStateValidator.EType.None);

            if (Blackout.instance != null && fadeIn)
            {
                Blackout.instance.Set(true);
            }
            
            OpenCinematic(CinematicSetup.ECategory.FlagPlanting, cinematicData,
                (sceneController, cinematicSetup) =>
                {
                    if (Blackout.instance != null && fadeIn)
                    {
                        Blackout.instance.Fade(false);
                    }
                    if (sceneController != null)
                    {
                        sceneController.Play(cinematicSetup.Type, false);
                        sceneController.SkipToLastFrame();
                    }

                    // The summary lists the mission's agency, plus the friendly agency for a joint
                    // mission.
                    List<Agency> agencyList = new List<Agency>() { mission.agency };
                    if (mission.IsJointMission)
                    {
                        agencyList.Add(mission.templateInstance.jointMission.friendlyAgency);
                    }
                    GetViewElement<GameSummaryScreen>().Setup(agencyList.ToArray(), onContinue);

                    controller.gameUI.SetViewState(stateGameSummary);
                }, null, false, false);
        }

        public void EnterResourcesContext()
        {
            GetViewElement<ResourcesScreen>().Setup();
            controller.gameUI.SetViewState(stateResources);
        }
        
        /// <summary>
        /// A call without arguments binds to this overload rather than to the optional-onBack one
        /// below.
        /// </summary>
        public void EnterResearchContext()
        {
            GetViewElement<ResearchTreeScreen>().Setup();
            controller.gameUI.SetViewState(stateResearch);
        }

        public void EnterResearchContext(Action onBack = null)
        {
            GetViewElement<ResearchTreeScreen>().Setup(onBack);
            controller.gameUI.SetViewState(stateResearch);
        }

        public void EnterResearchContext(TechTrees.TechTree.Type type, Mission filteredMission = null, Action onBack = null)
        {
            GetViewElement<ResearchTreeScreen>().Setup(type, onBack, filteredMission);
            controller.gameUI.SetViewState(stateResearch);
        }

        public void EnterResearchContext(TechTrees.TechTree.Type type, TechTrees.Runtime.TechNodeData node, Action onBack = null)
        {
            GetViewElement<ResearchTreeScreen>().Setup(type, node, onBack);
            controller.gameUI.SetViewState(stateResearch);
        }

        public void EnterResearchContext(TechTrees.TechTree.Type type, TechTrees.Runtime.TechNodeData[] nodes, Action onBack = null)
        {
            GetViewElement<ResearchTreeScreen>().Setup(type, nodes, onBack);
            controller.gameUI.SetViewState(stateResearch);
        }

        /// <summary>
        /// Unlike the EnterMissionControl overloads, a null onBack is passed on unchanged.
        /// </summary>
        public void BeginCreatingNewMissionLegacy(MissionTemplateInstance template,
            MissionTemplate.RequestMissionContext requestMissionContext = null,
            MissionTemplate.RequestMissionType requestMissionType = null, Action onBack = null)
        {
            controller.scenes.Switch<SolarSystemScene>();
            MissionControl.Open(MissionControl.EState.MissionSelect, template, requestMissionContext, requestMissionType, onBack);
        }

        /// <summary>
        /// Every EnterMissionControl overload falls back to EnterDefaultContext when onBack is
        /// null.
        /// </summary>
        public void EnterMissionControl(MissionControl.EState state, Action onBack = null)
        {
            MissionControl.Open(state, onBack ?? EnterDefaultContext);
        }

        /// <summary>
        /// A null mission falls back to the mission-less overload.
        /// </summary>
        public void EnterMissionControl(MissionControl.EState state, Mission mission, Action onBack = null)
        {
            if (mission != null)
            {
                MissionControl.Open(state, mission, onBack ?? EnterDefaultContext);
                return;
            }
            
            EnterMissionControl(state, onBack);
        }

        public void EnterMissionControl(MissionControl.EState state, Mission mission, MissionPlanScreen.EState missionPlanState, Action onBack = null)
        {
            MissionControl.Open(state, mission, missionPlanState, onBack ?? EnterDefaultContext);
        }

        public void EnterMissionControl(MissionControl.EState state, MissionTemplateInstance missionTemplate,
            MissionTemplate.RequestMissionContext requestMissionContext,
            MissionTemplate.RequestMissionType requestMissionType, Action onBack = null)
        {
            MissionControl.Open(state, missionTemplate, requestMissionContext, requestMissionType, onBack ?? EnterDefaultContext);
        }

        public void EnterVehicleDesignerContext()
        {
            EnterVehicleDesignerContext(EnterDefaultContext);
        }
        
        public void EnterVehicleDesignerContext(Action onBack = null)
        {
            controller.scenes.Switch<VehicleHangarScene>();
            GetViewElement<MissionBreadcrumbBar>().EnterVehicleDesigner(VehicleDesignerScreen.Mode.MissionFlow, null, onBack: onBack);
        }
        
        public void PreloadCinematicSequence(CinematicSequence cinematicSequence, Action onFinished = null, Action<CinematicSceneController, CinematicSetup> onLoaded = null, Action onFailed = null)
        {
            PreloadCinematicSequence(cinematicSequence.Items, onFinished, onLoaded, onFailed);
        }
        
        /// <summary>
        /// Loads the items one after another. Each loaded scene is stopped and hidden before the
        /// next starts loading, and onFinished fires after the last. With three items the order is
        /// A, then B, then C, then onFinished. An empty sequence loads nothing and never calls
        /// onFinished, and a failed item stops the chain through onFailed.
        /// </summary>
        private void PreloadCinematicSequence(IEnumerable<CinematicSequence.Item> items, Action onFinished = null, Action<CinematicSceneController, CinematicSetup> onLoaded = null, Action onFailed = null)
        {
            List<CinematicSequence.Item> itemsCopy = items.ToList();
            if (itemsCopy.Count > 0)
            {
                PreloadCinematic(itemsCopy[0].category, itemsCopy[0].cinematicData,
                    (sceneController, cinematicSetup) =>
                    {
                        sceneController.Stop();
                        sceneController.SetActive(false);
                        onLoaded?.Invoke(sceneController, cinematicSetup);
                        // The list is a private copy, so removing the head does not touch the
                        // caller's sequence.
                        itemsCopy.RemoveAt(0);
                        if (itemsCopy.Count > 0)
                        {
                            PreloadCinematicSequence(itemsCopy, onFinished, onLoaded);
                        }
                        else
                        {
                            onFinished?.Invoke();
                        }
                    }, onFailed);
            }
        }
        
        public void PlayCinematicSequence(CinematicSequence cinematicSequence, Action<CinematicSetup> onFinished = null, Action<CinematicSceneController, CinematicSetup> onLoaded = null)
        {
            PlayCinematicSequence(cinematicSequence.Items, onFinished, onLoaded);
        }
        
        /// <summary>
        /// Hides the cursor for mouse users and plays the items in order, hiding each finished
        /// scene before opening the next. The UI camera, action blocking and cursor are restored,
        /// and the last scene's active state set, only in the onFinished branch.
        /// </summary>
        private void PlayCinematicSequence(IEnumerable<CinematicSequence.Item> items, Action<CinematicSetup> onFinished = null, Action<CinematicSceneController, CinematicSetup> onLoaded = null)
        {
            List<CinematicSequence.Item> itemsCopy = items.ToList();
            if (!ActiveInputDeviceTracker.LastSourceWasController)
            {
                Cursor.visible = false;   
            }
            if (itemsCopy.Count > 0)
            {
                OpenCinematic(itemsCopy[0].category, itemsCopy[0].cinematicData,
                    (sceneController, cinematicSetup) =>
                    {
                        // Stop runs inside onLoaded, before OpenCinematic starts autoplay.
                        if (sceneController != null) sceneController.Stop();
                        onLoaded?.Invoke(sceneController, cinematicSetup);
                    },
                    (sceneController, cinematicSetup) =>
                    {
                        itemsCopy.RemoveAt(0);
                        if (itemsCopy.Count > 0)
                        {
                            if (sceneController != null) sceneController.SetActive(false);
                            PlayCinematicSequence(itemsCopy, onFinished, onLoaded);
                        }
                        else
                        {

                            if (onFinished != null)
                            {
                                controller.gameUI.uICamera.gameObject.SetActive(true);
                                controller.gameUI.SetActionsBlocked(false);
                                if (!ActiveInputDeviceTracker.LastSourceWasController)
                                {
                                    Cursor.visible = true;
                                }
                                
                                if (sceneController != null)
                                {
                                    // The last scene stays visible unless its setup asks to be
                                    // hidden when finished.
                                    sceneController.SetActive(!cinematicSetup.SetInactiveOnFinish);
                                }
                                onFinished(cinematicSetup);
                            }
                        }
                    });
            }
        }
        
        /// <summary>
        /// With a null mission only an error is logged; neither callback runs.
        /// </summary>
        public void PreloadCinematic(CinematicSetup.ECategory category, Mission mission,
            Action<CinematicSceneController, CinematicSetup> onLoaded = null, Action onFailed = null)
        {
            if (mission == null)
            {
                Debug.LogError("[Try Preload Cinematic] mission is null");
                return;
            }
            
            PreloadCinematic(category, new CinematicData(
                category,
                mission,
                mission.currentPhaseIndex,
                mission.currentTaskIndex,
                MissionStateValidator.EType.None,
                LaunchStateValidator.EType.None), 
                    onLoaded, onFailed);
        }

        /// <summary>
        /// Preloads the scene named by the first valid setup for the category and data. When no
        /// setup is valid, the error reads cinematicData.mission, so the data must carry a mission,
        /// and onFailed is called.
        /// </summary>
        public void PreloadCinematic(CinematicSetup.ECategory category, CinematicData cinematicData,
            Action<CinematicSceneController, CinematicSetup> onLoaded = null, Action onFailed = null)
        {
            if (CinematicSetupCreator.TryGetValidSetup(category, cinematicData, out var cinematicSetup))
            {
                StartCoroutine(controller.scenes.PreloadScene<CinematicSceneController>(cinematicSetup.SceneName,
                    (sceneController) =>
                    {
                        onLoaded?.Invoke(sceneController, cinematicSetup);
                    }));
            }
            else
            {
                Debug.LogErrorFormat(
                    "Couldn't find valid Cinematic Setup for '{0}',  Mission: {1} - {2}:{3}",
                    category,
                    cinematicData.mission.template.id,
                    cinematicData.mission.currentPhaseIndex,
                    cinematicData.mission.currentTaskIndex
                );
                onFailed?.Invoke();
            }
        }
        
        
        /// <summary>
        /// Builds the data from the mission's current phase and task with neutral validator states.
        /// A null mission logs an error and runs no callbacks.
        /// </summary>
        public void OpenCinematic(CinematicSetup.ECategory category, Mission mission,
            Action<CinematicSceneController, CinematicSetup> onLoaded = null,
            Action<CinematicSceneController, CinematicSetup> onFinished = null)
        {
            if (mission == null)
            {
                Debug.LogError("[Try Open Cinematic] mission is null");
                return;
            }
            
            OpenCinematic(category, new CinematicData(
                category,
                mission,
                mission.currentPhaseIndex,
                mission.currentTaskIndex,
                MissionStateValidator.EType.None,
                LaunchStateValidator.EType.None),
                onLoaded,
                onFinished);
        }

        /// <summary>
        /// UI actions are blocked while the scene loads and unblocked in the load callback. Then
        /// come Setup, onLoaded and playback. With a blackout, the root stays hidden until the fade
        /// covers the screen, and the completion check stays false until the controller stops
        /// loading. Without a valid setup both callbacks run at once with a null controller.
        /// </summary>
        public void OpenCinematic(CinematicSetup.ECategory category, CinematicData cinematicData,
            Action<CinematicSceneController, CinematicSetup> onLoaded = null,
            Action<CinematicSceneController, CinematicSetup> onFinished = null, bool autoPlay = true,
            bool showLoading = true)
        {
            TutorialTooltipManager.Hide();
            if (CinematicSetupCreator.TryGetValidSetup(category, cinematicData, out var cinematicSetup))
            {
                controller.gameUI.SetActionsBlocked(true);
                controller.scenes.LoadAndSwitch<CinematicSceneController>(cinematicSetup.SceneName,
                    (sceneController) =>
                    {
                        controller.gameUI.SetActionsBlocked(false);
                        
                        sceneController.Setup(cinematicData, cinematicSetup);
                        onLoaded?.Invoke(sceneController, cinematicSetup);
                        if (autoPlay)
                        {
                            if (Blackout.instance != null && cinematicSetup.UseBlackout)
                            {
                                sceneController.Root.gameObject.SetActive(false);
                                bool isLoaded = false;
                                Blackout.instance.FadeInOut(() =>
                                {
                                    sceneController.Root.gameObject.SetActive(true);
                                    sceneController.Play(cinematicSetup.Type, cinematicSetup.HideUI,
                                        (skipped) => { onFinished?.Invoke(sceneController, cinematicSetup); });
                                    this.DelayWhile(() => sceneController.IsLoading, () => { isLoaded = true; });
                                }, () => isLoaded);
                            }
                            else
                            {
                                sceneController.Play(cinematicSetup.Type, cinematicSetup.HideUI,
                                    (skipped) => { onFinished?.Invoke(sceneController, cinematicSetup); });
                            }
                        }
                    }, cinematicSetup.UseAdditiveSceneLoading, showLoading);
            }
            else
            {
                onLoaded?.Invoke(null, cinematicSetup);
                onFinished?.Invoke(null, cinematicSetup);
                Debug.LogErrorFormat("Can't find valid cinematic setup for '{0}' with '{1}'", category,
                    cinematicData);
            }
        }

        public void EnterLaunchContext(Mission mission)
        {
            EnterLaunchContextNew(mission);
        }

        /// <summary>
        /// Launch data always targets phase 0 and task 0 with the intro launch state.
        /// </summary>
        private void EnterLaunchContextNew(Mission mission)
        {
            controller.scenes.GetController<SolarSystemScene>().SolarSystemMusic.Stop();

            CinematicData cinematicData = new CinematicData(
                CinematicSetup.ECategory.Launch,
                mission,
                0,
                0,
                MissionStateValidator.EType.None,
                LaunchStateValidator.EType.None);
            cinematicData.launchState = LaunchStateValidator.EType.Intro;
            // Size maps to the launch requirement: None and Small give Small, Medium gives Medium,
            // and Heavy gives Large. Any other size leaves the value the constructor set.
            switch (Simulation.GetVehicleSize(mission.vehicle))
            {
                case VehiclePart.Size.None:
                case VehiclePart.Size.Small:
                    cinematicData.launchRequirement = LaunchRequirementValidator.EType.Small;
                    break;
                case VehiclePart.Size.Medium:
                    cinematicData.launchRequirement = LaunchRequirementValidator.EType.Medium;
                    break;
                case VehiclePart.Size.Heavy:
                    cinematicData.launchRequirement = LaunchRequirementValidator.EType.Large;
                    break;
            }

            // The fade-out waits on this flag, which is set once the launch scene controller stops
            // loading or is null.
            bool isLoaded = false;
            Blackout.instance.FadeInOut(() =>
            {
                OpenCinematic(CinematicSetup.ECategory.Launch, cinematicData,
                    (sceneController, cinematicSetup) =>
                    {
                        GetViewElement<LaunchEventsScreen>()
                            .Setup(sceneController as LaunchCinematicSceneController, cinematicSetup, mission, cinematicData.launchRequirement);
                        controller.gameUI.SetViewState(stateLaunchEvents, false);
                        controller.gameUI.SetControllerUICursorActive(false);

                        this.DelayWhile(() => sceneController != null && sceneController.IsLoading, () => { isLoaded = true; });
                    },
                    (sceneController, cinematicSetup) =>
                    {

                        // When the intro ends, the controller cursor and the cinematics are reset
                        // before LaunchEventsScreen takes over.
                        controller.gameUI.ResetControllerUICursor();
                        if (sceneController != null)
                        {
                            sceneController.ResetCinematics();
                        }
                        GetViewElement<LaunchEventsScreen>()
                            .OnIntroFinished(sceneController as LaunchCinematicSceneController, cinematicSetup, mission);
                        
                        
                    });
            }, () => isLoaded);
        }
        
        /// <summary>
        /// Both the back and confirm defaults reopen Mission Control's planned-missions view for
        /// the mission.
        /// </summary>
        public void EnterCalendarScheduleState(Mission mission, Action onBack = null, Action onConfirm = null)
        {
            GetViewElement<CalendarScreen>().EnterScheduleState(mission, onBack ?? (() => { MissionControl.Open(MissionControl.EState.PlannedMissions, mission, null); }), 
                onConfirm ?? (() => { MissionControl.Open(MissionControl.EState.PlannedMissions, mission, null); }));
            controller.gameUI.SetViewState(stateCalendar, false);
        }

        public void EnterRaceToMarsContext()
        {
            controller.gameUI.SetViewState(stateRace);
        }

        public void EnterCrewContext()
        {
            GetViewElement<CrewScreen>().SetupContent();
            controller.gameUI.SetViewState(stateCrew);
        }

        public void EnterCrewContext(Mission mission)
        {
            GetViewElement<CrewScreen>().SetupContent(mission);
            controller.gameUI.SetViewState(stateCrew);
        }
        
        /// <summary>
        /// The solar music and navigation view are restored first, so they sit behind the crew
        /// status state, which IsPaused treats as paused.
        /// </summary>
        public void EnterCrewStatusContext(Mission mission)
        {
            AudioManager.Instance.Stop(AudioClipId.Music_Title);
            controller.scenes.GetController<SolarSystemScene>().SolarSystemMusic.Play(ResumableAudioClip.GetEraMusic(agency.era));
            GetViewElement<SolarScreen>().EnterNavigateState();

            GetViewElement<CrewStatusScreen>().SetupContent(mission);
            controller.gameUI.SetViewState(stateCrewStatus);
        }

        /// <summary>
        /// Success and failure sequences for the current task start preloading right away,
        /// alongside any intro. With an intro, the UI is emptied and held black until the intro is
        /// loaded, then the intro plays and gameplay follows. If the intro preload fails, gameplay
        /// starts straight away.
        /// </summary>
        public void EnterMissionGameplayContext(Mission mission, Action onMissionEnd = null, bool playTestMode = false)
        {
            Mission agencyMission = client?.agency.missions.Find(x => x.guid == mission.guid);
            if (agencyMission != null)
            {
                mission = agencyMission; // gameplay data not available for passed copy
            }
            
            SolarSystemScene solarSystemScene = controller.scenes.GetController<SolarSystemScene>();
            if (solarSystemScene != null)
            {
                solarSystemScene.SolarSystemMusic?.Stop();
            }

            if (mission.template.phases[mission.currentPhaseIndex].tasks[mission.currentTaskIndex].cinematicFailureSequence.Length > 0)
            {
                CinematicSequence failureSequence = CinematicSequence.CreateFromMission(mission, mission.template.phases[mission.currentPhaseIndex].tasks[mission.currentTaskIndex].cinematicFailureSequence,
                    mission.currentPhaseIndex, mission.currentTaskIndex, MissionStateValidator.EType.Failure,
                    LaunchStateValidator.EType.Success);
                
                PreloadCinematicSequence(failureSequence);
            }
            
            if (mission.template.phases[mission.currentPhaseIndex].tasks[mission.currentTaskIndex].cinematicSuccessSequence.Length > 0)
            {
                CinematicSequence successSequence = CinematicSequence.CreateFromMission(mission, mission.template.phases[mission.currentPhaseIndex].tasks[mission.currentTaskIndex].cinematicSuccessSequence,
                    mission.currentPhaseIndex, mission.currentTaskIndex, MissionStateValidator.EType.Success,
                    LaunchStateValidator.EType.Success);
                
                PreloadCinematicSequence(successSequence);
                
            }
            
            if (mission.template.phases[mission.currentPhaseIndex].tasks[mission.currentTaskIndex].cinematicIntroSequence.Length > 0)
            {
                controller.gameUI.SetViewState(stateEmpty);

                CinematicSequence introSequence = CinematicSequence.CreateFromMission(mission, mission.template.phases[mission.currentPhaseIndex].tasks[mission.currentTaskIndex].cinematicIntroSequence,
                    mission.currentPhaseIndex, mission.currentTaskIndex, MissionStateValidator.EType.Intro,
                    LaunchStateValidator.EType.Success);
                
                Blackout.instance.Set(true);
                PreloadCinematicSequence(introSequence, () =>
                    {
                        Blackout.instance.Set(false);

                        PlayCinematicSequence(introSequence, (cs) =>
                        {   
                            EnterMissionGameplay(mission, onMissionEnd, playTestMode);
                        });
                    }, null,
                    () =>
                    {
                        EnterMissionGameplay(mission, onMissionEnd, playTestMode);
                    });
                    
                return;
            }

            EnterMissionGameplay(mission, onMissionEnd, playTestMode);
        }

        /// <summary>
        /// The first task, or a missing clip, picks one of the three mission tracks at random;
        /// Random.Range's integer maximum is exclusive, so indices are 0 to 2. Later tasks resume
        /// the existing clip.
        /// </summary>
        private void EnterMissionGameplay(Mission mission, Action onMissionEnd = null, bool playTestMode = false)
        {
            AudioManager.Instance.Stop(AudioClipId.Music_Title);
            AudioManager.Instance.Stop(AudioClipId.Music_SolarSystem);
            if (MissionGameplayMusic == null || mission.currentTaskIndex == 0)
            {
                AudioClipId[] missionMusics =
                    {AudioClipId.Music_Mission, AudioClipId.Music_MissionB, AudioClipId.Music_MissionC};
                MissionGameplayMusic = new ResumableAudioClip(missionMusics[UnityEngine.Random.Range(0, missionMusics.Length)]);
                MissionGameplayMusic.Play();
            }
            else
            {
                MissionGameplayMusic.Play();
            }

            // Blackout handling applies only to missions without gameplay data. A fresh mission at
            // phase 0, task 0 sets up inside a fade; a later task sets up first and then fades
            // from black. Loaded mid-mission games switch at once.
            if (Blackout.instance != null && mission.gameplayData == null)
            {
                if (mission.currentPhaseIndex == 0 && mission.currentTaskIndex == 0)
                {
                    Blackout.instance.FadeInOut(() =>
                    {
                        GetViewElement<MissionGameplayScreen>().SetupMission(mission, onMissionEnd, playTestMode);
                        controller.gameUI.SetViewState(stateMissionGameplay);
                        controller.scenes.Switch<MissionGameplayScene>();
                    });
                }
                else
                {
                    GetViewElement<MissionGameplayScreen>().SetupMission(mission, onMissionEnd, playTestMode);
                    controller.gameUI.SetViewState(stateMissionGameplay); 
                    controller.scenes.Switch<MissionGameplayScene>();
                    Blackout.instance.Set(true);
                    Blackout.instance.Fade(false);
                }
            }
            else
            {
                GetViewElement<MissionGameplayScreen>().SetupMission(mission, onMissionEnd, playTestMode);
                controller.gameUI.SetViewState(stateMissionGameplay);
                controller.scenes.Switch<MissionGameplayScene>();
            }
        }
        
        public void EnterMissionGameplayViewState()
        {
            controller.gameUI.SetViewState(stateMissionGameplay);
        }

        public void EnterMissionSelectContext(PlanetaryBody planetaryBody, Action onBack = null)
        {
            MissionControl.Open(planetaryBody, onBack ?? EnterDefaultContext);
        }

        /// <summary>
        /// onEnter runs after the briefing state is active.
        /// </summary>
        public void EnterMissionBriefingContext(Mission mission, bool showContinue, Action onEnter, Action onBack)
        {
            GetViewElement<MissionBriefingScreen>().SetupContent(mission, showContinue, onBack);
            controller.gameUI.SetViewState(stateMissionBriefing);
            onEnter?.Invoke();
        }

        public void EnterMissionBriefingViewState(Mission mission, Action onBack = null)
        {
            GetViewElement<MissionBriefingScreen>().SetupContent(mission, false, onBack);
            controller.gameUI.SetViewState(stateMissionBriefing);
        }
        
        /// <summary>
        /// enterDefaultScene swaps in DefaultScene before the summary is set up.
        /// </summary>
        public void EnterTaskSummaryViewState(Mission mission, int phaseIndex, int taskIndex, MissionTemplate.Phase.Task.TaskReward[] taskRewards, int turnsRemaining, Action onContinue, bool enterDefaultScene = false)
        {
            if (enterDefaultScene)
            {
                controller.scenes.Switch<DefaultScene>();
            }
            GetViewElement<TaskSummary>().Setup(mission, phaseIndex, taskIndex, taskRewards, turnsRemaining, onContinue);
            controller.gameUI.SetViewState(stateTaskSummary, false);
        }
        
        public void EnterMissionResultsContext(Mission mission, bool success, int turnsRemaining, Action onContinue, bool isPlayTest, MissionTemplate.Phase.Task.TaskReward[] taskReward = null, bool enterDefaultScene = false, AutoresolveMission autoResolve = null)
        {
            if (enterDefaultScene)
            {
                controller.scenes.Switch<DefaultScene>();
            }

            GetViewElement<MissionSummary>().Setup(mission, success, turnsRemaining, onContinue, taskReward, isPlayTest, autoResolve);
            controller.gameUI.SetViewState(stateMissionSummary, false);
        }

        public void EnterDiplomacyContext()
        {
            GetViewElement<DiplomacyScreen>().SetupContent();
            controller.gameUI.SetViewState(stateDiplomacy);
        }

        public void EnterTitleCreditsContext(Action onBack = null, Action onContinue = null)
        {
            GetViewElement<CreditsScreen>().Setup(onBack, onContinue, CreditsScreen.EMode.MainMenu);
            controller.gameUI.SetViewState(stateGameCredits);
        }
        
        /// <summary>
        /// Inside the fade, the Mars credits cinematic plays only if the player won and has a
        /// successful mission with the milestone template id below. Every other case gets the
        /// standard endgame credits scene.
        /// </summary>
        public void EnterEndgameCreditsContext(bool isPlayerVictory, Action onBack = null, Action onContinue = null)
        {
            Blackout.instance.FadeInOut(() =>
            {
                bool AchievedMarsReadiness(string id)
                {
                    bool hasMilestone = false;
                    foreach (Mission mission in client.agency.missions)
                    {
                        if (mission.template.id == id && mission.IsSuccess)
                        {
                            hasMilestone = true;
                            break;
                        }
                    }
                    return hasMilestone;
                
                }
                if (AchievedMarsReadiness("milestone_martian_prep_rover") && isPlayerVictory)
                {
                    controller.scenes.LoadAndSwitch<CinematicSceneControllerMars>("CinematicScene_Mars", (marsScene) =>
                    {
                        marsScene.StartCredits();
                        GetViewElement<CreditsScreen>().Setup(onBack, onContinue, CreditsScreen.EMode.GameSummary, marsScene.DisableCreditsTimeline);
                        controller.gameUI.SetViewState(stateGameCredits);
                    }, false, true);
                }
                else
                {
                    controller.scenes.Switch<EndgameCreditsScene>(scene =>
                    {
                        scene.FadeIn();
                        GetViewElement<CreditsScreen>().Setup(onBack, onContinue, CreditsScreen.EMode.GameSummary);
                        controller.gameUI.SetViewState(stateGameCredits);
                    }); 
                }
                            
            });
        }
        #endregion
        
        #region Validation And Effect Choice

        /// <summary>
        /// Lets only the first option clicked on an event popup send a choice. GenerateEventPopup
        /// resets it for each new popup.
        /// </summary>
        private bool eventOptionChosen = false;

        /// <summary>
        /// Shows no popup for an inactive universe. Options map in order onto six extra navigation
        /// actions, and options past the sixth get UIAction.None. Localisation parameters are flat
        /// key/value pairs named option{n}_str{k} and option{n}_int{k}, with n counting options
        /// from 1 and k counting across all of that option's effects.
        /// </summary>
        private void GenerateEventPopup(NetMessages.EventOccurance message)
        {
            if (!agency.universe.IsActive)
            {
                return;
            }

            UIAction[] customActions =
            {
                UIAction.Navigate_Additional_Action_1, UIAction.Navigate_Additional_Action_2, UIAction.Navigate_Additional_Action_4, UIAction.Navigate_Additional_Action_5, UIAction.Navigate_Additional_Action_6, UIAction.Navigate_Additional_Action_7
            };

            List<string> @params = new List<string>();
            List<GenericPopupElement.Option> options = new List<GenericPopupElement.Option>();
            for (var j = 0; j < message.@event.options.Count; j++)
            {
                // The for variable is shared by every iteration in C#, so this copy gives each
                // option's lambda its own index.
                var i = j;
                var option = message.@event.options[i];

                UIAction action = UIAction.None;
                if (i < customActions.Length)
                {
                    action = customActions[i];
                }
                
                options.Add(new GenericPopupElement.Option(option.description,
                    action,
                    () => ChooseEventOption(message, i)));

                int intsCount = 1;
                int stringsCount = 1;
                foreach (Data.Event.Effect effect in option.effects)
                {
                    EffectTypes.Entry effectEntry = EffectTypes.entries.Find(e => e.type == effect.type);
                    string str;
                    
                    for (var idx1 = 0; idx1 < effect.strArguments.Length; idx1++)
                    {
                        str = effect.strArguments[idx1];
                        @params.Add(string.Format("option{0}_str{1}", i + 1, stringsCount));
                        @params.Add(str);

                        stringsCount += 1;
                    }

                    for (var idx = 0; idx < effect.intArguments.Length; idx++)
                    {
                        // Magnitudes are shown, and funds arguments go through FormatCost. For
                        // option 2 with a funds argument of -5000 and then a plain 3, option2_int1
                        // holds the formatted 5000 and option2_int2 holds "3".
                        int intArgument = Mathf.Abs(effect.GetIntArgument(agency.era, idx));
                        @params.Add(string.Format("option{0}_int{1}", i + 1, intsCount));
                        @params.Add(EffectTypeCheck(effectEntry, idx, "funds")
                            ? Data.instance.FormatCost(intArgument)
                            : string.Format("{0:N0}", intArgument));

                        intsCount += 1;
                    }
                }
            }

            // A missing image leaves the texture null after TryGetValue.
            EventImages.EImageType imageType = message.@event.imageType;
            ScriptableObjectSingleton<GameDataLoader>.instance.GameData.eventImages.eventImages.TryGetValue(imageType,
                out Texture image);
            ViewData.TryGetEventTypeSprite(imageType, out Sprite iconSprite);

            EventPopupElement.PopupEventSettings eventSettings = new EventPopupElement.PopupEventSettings()
            {
                titleTag = $"Name_{message.@event.id}",
                descriptionTag = $"Description_{message.@event.id}",
                eventIcon = iconSprite,
                eventImage = image,
                options = options.ToArray()
            };

            eventOptionChosen = false;
            
            EventPopupElement elementInstance = GetPopup(eventPopupPrefab);
            elementInstance.Setup(eventSettings);
            elementInstance.variables.Set(@params);
            
            SetContextVariables(elementInstance.variables, message.context);
        }

        /// <summary>
        /// True only when entry has an intNames slot at index that equals check, ignoring case.
        /// With intNames ["Funds","Turns"], index 0 and "funds" give true, while index 2 or a null
        /// entry give false.
        /// </summary>
        private bool EffectTypeCheck(EffectTypes.Entry entry, int index, string check)
        {
            return entry?.intNames != null && entry.intNames.Length > index && index >= 0 && string.Equals(entry.intNames[index], check, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Needs both context agencies to be non-null. The building, crew and mission lists are
        /// joined by ConvertArrayToStringList. Reliability, names and science income are added only
        /// when exactly one mission is scheduled.
        /// </summary>
        private void SetContextVariables(LocalisationVariables variables, Data.Event.Context context)
        {
            variables.Set("target1_agency", context.agency1.NameLocalised, "target2_agency",
                context.agency2.NameLocalised, "filter_building",
                ConvertArrayToStringList(context.buildings.Select(b => b.Blueprint.id).ToArray()), "filter_crew",
                ConvertArrayToStringList(context.crew.Select(c => c.Name).ToArray()), "filter_mission",
                ConvertArrayToStringList(context.scheduledMissions
                    .Select(m => ScriptableObjectSingleton<Localisation>.instance.Localise(m.LocalisationTag()))
                    .ToArray()));

            if (context.scheduledMissions.Length == 1)
            {
                Mission mission = context.scheduledMissions[0];

                variables.Set("payloadReliability",
                    simulation.GetAgencyPayloadReliability(context.agency1, mission, null));
                float reliability = simulation.GetAgencyVehicleReliability(context.agency1, mission);
                // F0 rounds to a whole number, so 72.6 becomes "73".
                variables.Set("vehicleReliability", reliability.ToString("F0"));

                string vehicleName = mission.vehicle?.Name ?? string.Empty;
                string payloadName = mission.PayloadLocalisationNameTag(null);

                variables.Set("missionVehicle", vehicleName);
                variables.Set("missionPayload", payloadName);

                Agency.EventIncome scienceIncome = Array.Find(context.scienceIncomes, si => si.missionGuid == mission.guid);
                if (scienceIncome != null)
                {
                    // The remaining count is endTurn minus the current turn, so 20 and 15 give 5.
                    variables.Set("scienceIncomeAmount", scienceIncome.value, "scienceIncomeRemaining",
                        (scienceIncome.endTurn - simulation.universe.turn));
                }
            }
        }

        /// <summary>
        /// Shows nothing for single-option events, empty effect lists, an AI viewer agency or
        /// options that hide the effect popup. message.effects holds indices into the chosen
        /// option's effects, as built by ChooseEventOption. Parameters here are str{k} and int{k},
        /// without the option prefix.
        /// </summary>
        private void GenerateEffectsPopup(NetMessages.EventOptionChosen message)
        {
            if (message.@event.options.Count == 1 || message.effects.Length == 0 || agency.isAI)
            {
                return;
            }
            
            Data.Event.Option option = message.@event.options[message.option];
            if (!option.showEffectPopup)
            {
                return;
            }

            int intsCount = 1;
            int stringsCount = 1;
            bool success = false;

            List<string> @params = new List<string>();
            string str;
            foreach (int effectIndex in message.effects)
            {
                Data.Event.Effect effect = option.effects[effectIndex];
                EffectTypes.Entry effectEntry = EffectTypes.entries.Find(e => e.type == effect.type);

                // Any applied effect flagged determinesSuccess switches the result to the success
                // tags.
                if (effect.determinesSuccess)
                {
                    success = true;
                }

                for (var idx1 = 0; idx1 < effect.strArguments.Length; idx1++)
                {
                    str = effect.strArguments[idx1];
                    @params.Add(string.Format("str{0}", stringsCount));
                    @params.Add(str);

                    stringsCount += 1;
                }

                for (var idx = 0; idx < effect.intArguments.Length; idx++)
                {
                    int intArgument = Mathf.Abs(effect.GetIntArgument(agency.era, idx));

                    @params.Add(string.Format("int{0}", intsCount));
                    @params.Add(EffectTypeCheck(effectEntry, idx, "funds")
                        ? Data.instance.FormatCost(intArgument)
                        : string.Format("{0:N0}", intArgument));

                    intsCount += 1;
                }
            }

            string titleTag = success ? option.successTag : option.failureTag;
            string descriptionTag = success ? option.successPromptTag : option.failurePromptTag;

            GenericPopupElement elementInstance = GetPopup(genericPopupPrefab);
            elementInstance.Setup(titleTag, descriptionTag, false,
                new GenericPopupElement.Option("button_ok", UIAction.Navigate_Confirm));

            // Closing this popup returns to the default context.
            elementInstance.enterDefaultContextOnClose = true;
            
            elementInstance.variables.Set(@params);
            SetContextVariables(elementInstance.variables, message.context);
        }

        /// <summary>
        /// Rolls each effect independently: it is applied when Random.value, which Unity draws from
        /// 0 to 1 inclusive, does not exceed its probability. With probability 0.25 a roll of 0.2
        /// applies and 0.3 does not, while probability 1 always applies.
        /// </summary>
        private void ChooseEventOption(NetMessages.EventOccurance @event, int option)
        {
            if (eventOptionChosen)
            {
                return;
            }
            eventOptionChosen = true;

            List<Data.Event.Effect> effects = @event.@event.options[option].effects;
            List<int> valid = new List<int>();

            for (var i = 0; i < effects.Count; i++)
            {
                Data.Event.Effect effect = effects[i];
                if (UnityEngine.Random.value > effect.probability) continue;

                valid.Add(i);
            }

            client.Send(new NetMessages.EventOptionChosen
            {
                @event = @event.@event,
                context = @event.context,
                option = option,
                effects = valid.ToArray()
            }, true);

            // Without an effects popup the view returns to the default context at once; otherwise
            // the effects popup does it when closed.
            if (!@event.@event.options[option].showEffectPopup)
            {
                EnterDefaultContext();
            }
        }
        #endregion

        /// <summary>
        /// A null info reports false right away. Otherwise the loading state is entered, the
        /// current game is cleaned up with music stopped, the finish guard is reset, and hosting
        /// from the save reports the outcome.
        /// </summary>
        public void LoadAndEnterGame(SaveInfo info, Action<bool> onOutcome)
        {
            if (info == null)
            {
                onOutcome(false);
                return;
            }

            EnterLoadGameContext();
            CleanupExistingGame(() => {
                Debug.LogFormat("[ClientViewer] Loading save game '{0}', turn {1}, saved at {2}", info.name, info.turn, info.time);
                
                agency = null;
                client = null;

                universeFinishPopupDisplayed = false;

                controller.HostFromSave(info, (success) => {
                    if (!success) {
                        onOutcome(false);
                        return;
                    }
                    onOutcome?.Invoke(true);
                });
            }, true);
        }

        /// <summary>
        /// A missing counter logs an error and uses 0. With increment, the next number is stored
        /// back, so a counter at 4 yields save number 5.
        /// </summary>
        public SaveInfo GenerateSaveInfo(SaveType type, bool increment = false)
        {
            DateTime time = DateTime.Now;

            IEnumerable<Agency> ai = agency.universe.agencies.Where(a => a != agency);

            int saveNumber = 0;
            if (!savedGamesCounter.TryGetValue(controller.gameNumber, out saveNumber))
            {
                saveNumber = 0;
                Debug.LogError("Not finding a saved game counter... this probably ain't right.. -> " + controller.gameNumber);
            }
            if (increment)
            {
                saveNumber++;
                savedGamesCounter[controller.gameNumber] = saveNumber;
            }

            string researchTag = "";
            string missionTag = "";
            string lastTag = "";
            int researchAmount = 0;
            int researchTarget = 0;
            int marsReadiness = 0;
            int[] milestones = new int[0];

            bool midMission = false;

            // The summary fields below are gathered inside the try. If any step throws, the ones
            // not yet set keep their defaults and a SaveInfo is still produced.
            try
            {
                researchTag = client.agency.activeResearch != null ? "Name_"+ client.agency.activeResearch.id : "";

                // Scheduled incomplete missions are sorted by their next mission turn, then
                // re-sorted to put missions with gameplay data first.
                List<Mission> scheduledMissions = client.agency.missions.FindAll(a => a.isScheduled && !a.IsComplete);
                scheduledMissions.Sort((a, b) =>
                    simulation.GetAgencyNextMissionTurn(agency, a).CompareTo(simulation.GetAgencyNextMissionTurn(agency, b)));
                scheduledMissions.Sort((a, b) => (b.gameplayData != null).CompareTo(a.gameplayData != null));
                Mission mission = scheduledMissions.FirstOrDefault();
                if (mission == null)
                {
                    // Without a scheduled mission, the fallbacks take the last incomplete mission
                    // with a ready vehicle, then with any vehicle, then with a ready payload, then
                    // with any payload, then any incomplete mission.
                    mission = client.agency.missions.LastOrDefault(m => !m.IsComplete && m.vehicle != null && m.vehicle.isReady);
                    if (mission == null)
                    {
                        mission = client.agency.missions.LastOrDefault(m => !m.IsComplete && m.vehicle != null) ??
                                  client.agency.missions.LastOrDefault(m => !m.IsComplete && m.Payload != null && m.Payload.IsReady) ??
                                  client.agency.missions.LastOrDefault(m => !m.IsComplete && m.Payload != null) ??
                                  client.agency.missions.LastOrDefault(m => !m.IsComplete); 
                    }
                }

                missionTag = mission != null ?  mission.LocalisationTag() : "";
                midMission = mission != null && mission.gameplayData != null;

                List<Mission> missionReportMissions =
                    client.agency.missions.FindAll(a =>
                        a.missionState == Mission.EState.Failed || a.missionState == Mission.EState.Successful);
                // Sorted by launch turn, newest first, so the head is the most recent finished
                // mission.
                missionReportMissions.Sort((a, b) => b.launchTurn.CompareTo(a.launchTurn));
                lastTag = (missionReportMissions.Count > 0) ? missionReportMissions[0].LocalisationTag() : "";

                // Progress is 0 when there is no active research or no progress entry for it.
                researchAmount = client.agency.activeResearch != null && agency.researchProgress.ContainsKey(client.agency.activeResearch.id)
                    ? agency.researchProgress[client.agency.activeResearch.id]
                    : 0;
                researchTarget = client.agency.activeResearch?.GetCost(client.agency, simulation, true) ?? 0;
                if (client.agency.marsReadinessCurrent != null) {
                    marsReadiness = client.agency.marsReadinessCurrent.GetPercentage();
                }
                // Records milestone ranks only for successful, complete missions that are not
                // requests.
                milestones = client.agency.missions.FindAll(a => a.IsComplete && a.IsSuccess && !a.IsRequestMission)
                    .Select(a => simulation.GetAgencyMilestoneRank(agency, a.template.id)).ToArray();

                Debug.Log("RES: " + researchTag);
                Debug.Log("MISS: " + missionTag);
                Debug.Log("LAST: " + lastTag);
                Debug.Log("RESEARCH: " + researchAmount +" /"+ researchTarget);
                Debug.Log("REASDINESS: " + marsReadiness);
                Debug.Log("MILESTONES: " + milestones.ToJoined());

            }
            catch (Exception e)
            {
                Debug.LogError("Problem generating save info: " + e);
            }

            // The name starts with the SaveType member name and a dash. AutoSave and QuickSave
            // filter files on that prefix. The hh specifier is a 12-hour clock, so 15:00 is
            // written as 03.
            SaveInfo saveInfo = new SaveInfo
            {
                name = $"{type}-{time:yyyy-MM-dd-hh-mm-ss}",
                type = type,
                turn = simulation.universe.turn,
                era = client.agency.era,
                scenario = simulation.universe.scenario.id,
                midMission = midMission,
                human = client.agency.type,
                time = time,
                count = controller.gameNumber,
                version = controller.version,
                ai = ai.Select(a => a.type).ToList(),
                aiMarsReadiness = ai.Select(a => simulation.HasAgencyUnlockedMarsPreparation(a) ? a.marsReadinessCurrent.GetPercentage() : -1).ToList(),
                customName = agency.customAgencyName,
                customSprite = agency.customSpriteName,
                funds = agency.funds,
                income = simulation.GetAgencyIncomeFunds(agency),
                support = agency.support,
                science = agency.science,
                scienceIncome = simulation.GetAgencyIncomeScience(agency),
                saveNumber = saveNumber,
                displayName = "",
                missionLocalisationTag = missionTag,
                lastLocalisationTag = lastTag,
                researchLocalisationTag = researchTag,
                researchAmount = researchAmount,
                targetResearchAmount = researchTarget,
                marsReadiness = marsReadiness,
                completedMilestonePositions = milestones
            };
            return saveInfo;
        }

        public void SaveGame(SaveInfo info, Action<SaveLoad.Outcome> OnOutcome = null)
        {
            // Without a callback the outcome is only logged.
            if (OnOutcome == null) OnOutcome = (SaveLoad.Outcome outcome) => { Debug.Log("Save outcome " + outcome); };

            Saves.Save(simulation, info, OnOutcome);
        }

        /// <summary>
        /// On failure the old autosaves are kept. After a successful save, the list entry is
        /// replaced, then every other save whose file contains "Autosave-" and whose type is
        /// Autosave is deleted. Only the newest autosave remains, and each deleted entry leaves the
        /// list only if its delete succeeded.
        /// </summary>
        public void AutoSave()
        {
            Debug.Log("Beginning Autosave");
            
            SaveInfo info = GenerateSaveInfo(SaveType.Autosave);
            LoadSaveGameScreen loadSave = controller.gameUI.GetElement<LoadSaveGameScreen>();

            Saves.Save(simulation, info, (saveOutcome) =>
            {
                if (saveOutcome == SaveLoad.Outcome.Failure)
                {
                    Debug.LogFormat("Create New Autosave {0}? {1}", info.name, saveOutcome);
                    return;
                }

                Debug.Log("Completed Autosave");
                
                if (loadSave)
                {
                    loadSave.RemoveSaveInfos(info.name);
                    loadSave.AddSaveInfo(info);
                }

                Saves.GetSaveInfos(
                    (previous) =>
                    {
                        if (previous.type == SaveType.Autosave && previous.name != info.name)
                        {
                            Saves.Delete(previous, (deleteOutcome) =>
                            {
                                if (deleteOutcome == SaveLoad.Outcome.Failure)
                                {
                                    Debug.LogFormat("Erase Old Autosave {0}? {1}", previous.name, deleteOutcome);
                                    return;
                                }

                                if (loadSave)
                                {
                                    loadSave.RemoveSaveInfo(previous);
                                }
                            });
                        }
                    },
                    file => file.Contains("Autosave-") && !file.Contains(info.name));
            });
        }


        public void QuickSave()
        {
            SaveInfo info = GenerateSaveInfo(SaveType.Quicksave);
            LoadSaveGameScreen loadSave = controller.gameUI.GetElement<LoadSaveGameScreen>();

            // As in AutoSave, the old quicksaves are only removed once this save has been written
            // successfully.
            Saves.Save(simulation, info, (outcome) =>
            {
                Debug.LogFormat("Create New Quicksave {0}? {1}", info.name, outcome);
                
                if (loadSave)
                {
                    loadSave.AddSaveInfo(info);
                }

                if (outcome == SaveLoad.Outcome.Failure)
                {
                    return;
                }

                // Only files that contain "Quicksave-" and not the new name are enumerated, and
                // the type check keeps other save types safe from deletion.
                Saves.GetSaveInfos(
                    (previous) =>
                    {
                        if (previous.type == SaveType.Quicksave && previous.name != info.name)
                        {
                            Saves.Delete(previous, (deleteOutcome) =>
                            {
                                Debug.LogFormat("Erase Old Quicksave {0}? {1}", previous.name, deleteOutcome);
                                
                                if (loadSave)
                                {
                                    loadSave.RemoveSaveInfo(previous);
                                }
                            });
                        }
                    },
                    file => file.Contains("Quicksave-") && !file.Contains(info.name));
            });
        }

        /// <summary>
        /// Yields history messages up to and including the UniverseAdvanceTurn that brings the
        /// count to one below the current turn. With startTurn 0 and turn 4, the count reaches 1, 2
        /// and then 3, and that third advance is the last message yielded. Nothing is yielded when
        /// the universe is within one turn of its start.
        /// </summary>
        private IEnumerable<NetMessages.Message> GetPreviousTurn(Simulation simulation)
        {
            int startTurn = simulation.universe.scenario.startTurn;

            if (simulation.universe.turn - startTurn <= 1)
            {
                yield break;
            }

            bool end = false;
            foreach (var message in simulation.history.history)
            {
                if (message is NetMessages.UniverseAdvanceTurn)
                {
                    if (++startTurn == simulation.universe.turn - 1)
                    {
                        end = true;
                    }
                }
                
                yield return message;

                if (end)
                    break;
            }
        }

        #region Universe & Specific Agency Victory/Defeat 
        /// <summary>
        /// Keeps the finish popup to one showing per game. StartScenarioGame and LoadAndEnterGame
        /// reset it.
        /// </summary>
        private bool universeFinishPopupDisplayed = false;

        /// <summary>
        /// Cases are checked in this order: more than one victor is a draw, then this agency won,
        /// then it was eliminated, then another single agency won, and with no victor at all the
        /// default win. The OK button returns to the title.
        /// </summary>
        public void DisplayUniverseFinishPopup()
        {
            GenericPopupElement popup = GetPopup(genericPopupPrefab);

            //Universe is over, check for victory/loss
            IEnumerable<Agency> victors = agency.universe.agencies.Where(a => a.victorious);

            string titleTag, descriptionTag;
            if (victors.Count() > 1)
            {
                titleTag = "Message_Game_Results_Draw_Title";
                descriptionTag = "Message_Game_Results_Draw_Description";

                // For each victor, the doubled braces write a literal braced tag,
                // Agency_Default_Name_ followed by the type name, and the tags are joined with
                // line breaks.
                string draw = string.Join("\n", victors.Select(a => $"{{Agency_Default_Name_{a.type.ToString()}}}").ToArray());
                popup.variables.Set("agencies", draw);
            }
            else
            {
                if (agency.victorious)
                {
                    titleTag = "Message_Game_Results_Win_Title";
                    descriptionTag = "Message_Game_Results_Win_Description";
                    popup.variables.Set("agency", agency.NameLocalised);
                }
                else if (agency.failed)
                {
                    titleTag = "Message_Game_Results_Eliminated_Title";
                    descriptionTag = "Message_Game_Results_Eliminated_Description";
                    popup.variables.Set("agency", agency.NameLocalised);
                }
                else if (victors.Count() > 0)
                {
                    titleTag = "Message_Game_Results_Loss_Title";
                    descriptionTag = "Message_Game_Results_Loss_Description";
                    popup.variables.Set("agency", victors.First().NameLocalised);
                }
                else
                {
                    titleTag = "Message_Game_Results_Win_Default_Title";
                    descriptionTag = "Message_Game_Results_Win_Default_Description";
                    popup.variables.Set("agency", agency.NameLocalised);
                }
            }

            popup.Setup(titleTag, descriptionTag,
                new GenericPopupElement.Option("button_ok", UIAction.Navigate_Confirm, EnterTitleContext));

            controller.gameUI.RefreshPopups();

            universeFinishPopupDisplayed = true;
        }

        #endregion

        /// <summary>
        /// The title tag is empty, and OK quits the application.
        /// </summary>
        public void SerialErrorPopup()
        { 
            GenericPopupElement popup = GetPopup(genericPopupPrefab);
            popup.Setup("", "Message_PC_Auth_Failure",
                new GenericPopupElement.Option("button_ok", UIAction.Navigate_Confirm, Application.Quit));
            controller.gameUI.RefreshPopups();
        }

        #region Localisation Helper Methods

        /// <summary>
        /// Lists the other agencies that completed the milestone, ordered by rank ascending. Each
        /// line holds the agency's ToString followed by its localised Position_{rank}, so ranks 2
        /// and 1 list the rank-1 agency first. Dictionary.Add throws on a repeated agency.
        /// </summary>
        public string FormatMilestoneAlsoAchievedByText(string milestoneID)
        {
            IEnumerable<Agency> achievers = simulation.GetAgenciesCompletedMilestone(milestoneID).Where(a => a != agency);

            Dictionary<Agency, int> rawDict = new Dictionary<Agency, int>();
            foreach (Agency achiever in achievers)
            {
                rawDict.Add(achiever, simulation.GetAgencyMilestoneRank(achiever, milestoneID));
            }

            List<KeyValuePair<Agency, int>> rawList = rawDict.ToList();
            rawList.Sort((s1, s2) => s1.Value.CompareTo(s2.Value));

            string formattedText = "";
            for (int i = 0; i < rawDict.Count; i++)
            {
                formattedText += $"{rawList[i].Key} ({ScriptableObjectSingleton<Localisation>.instance.Localise($"Position_{rawList[i].Value}")})\n";
            }
            
            return formattedText;
        }

        /// <summary>
        /// Null or empty gives an empty string, and one item is returned as is. Otherwise items are
        /// joined with commas, except the last, which is preceded by the localised General_And tag
        /// between spaces. ["A","B","C"] gives "A, B", then that word, then "C", and two items get
        /// the word alone between them.
        /// </summary>
        public static string ConvertArrayToStringList(string[] array)
        {
            if (array == null || array.Length == 0)
            {
                return string.Empty;
            }

            if (array.Length == 1)
            {
                return array[0];
            }

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < array.Length; i++)
            {
                if (i == array.Length - 1)
                {
                    sb.Append(" ");
                    sb.Append(ScriptableObjectSingleton<Localisation>.instance.Localise("General_And"));
                    sb.Append(" ");
                }
                else if (i > 0)
                {
                    sb.Append(", ");
                }

                sb.Append(array[i]);
            }

            return sb.ToString();
        }

        #endregion
    }
}
