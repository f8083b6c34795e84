/*
 * Drives the solar system strategy view. At start-up it fills a lookup of planetary body views.
 * Each frame it reads keyboard, mouse or controller input to move the camera along a path,
 * highlight a body and raise events when a body is highlighted or confirmed. The Navigate and
 * Focus states decide which input handler runs and whether mission paths, highlights and name tags
 * show. Each refresh rebuilds per-body mission marker data from the simulation and the agency,
 * publishes it and uses it to set name tag state. The agency's era picks an unlock tier, which
 * chooses the camera path and the bodies shown, while history stream messages create, redraw and
 * remove pooled mission path lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valrovel;
using static Valrovel.Data;
using Valrovel.SolarSystemNav;
using Valrovel.Tutorial;
using Valrovel.Tutorial.Popups;
using Valrovel.View;
using DG.Tweening;
using static Valrovel.View.NetMessages;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Message = Valrovel.View.NetMessages.Message;

namespace Valrovel.View
{
	public class SolarSystemScene : SceneController
	{
		/// <summary>
		/// Mission marker summary for one body. Equals compares all four fields, and GetHashCode
		/// hashes a tuple of the same four, so equal values hash alike.
		/// </summary>
		public struct PlanetaryBodyData : IEquatable<PlanetaryBodyData>
		{
			/// <summary>
			/// Declaration order matters: states are combined with Mathf.Max on their integer
			/// values, so New outranks Available and Available outranks None.
			/// </summary>
			public enum MissionState
			{
				None,
				Available,
				New,
			}
			public PlanetaryBody body;
			public Transform markerAnchor;
			public MissionState missionState;
			/// <summary>
			/// Counts the missions offered at the body. Entries left at zero are never published.
			/// </summary>
			public int missionCount;
			public bool Equals(PlanetaryBodyData other)
			{
				return body == other.body && markerAnchor == other.markerAnchor && missionState == other.missionState && missionCount == other.missionCount;
			}
			public override int GetHashCode()
			{
				return (body, markerAnchor, missionState, missionCount).GetHashCode();
			}
		}
		/// <summary>
		/// The integer value of each tier is used directly as an index into cameraPaths, so Earth
		/// is 0 and OuterPlanets is 3.
		/// </summary>
		public enum SolarSystemUnlockState
		{
			Earth,
			EarthAndMoon,
			InnerPlanets,
			OuterPlanets,
		}
		public enum State
		{
			Navigate,
			Focus,
		}

		[HeaderAttribute("Solar Scene")]
		public Camera camera;

		[SerializeField]
		private SolarSystemPlanetarySystemView[] planetarySystemViews;

		[SerializeField]
		private SolarSystemScene.NameTags nameTags;

		[SerializeField]
		private SolarSystemScene.PlanetaryBodyRotation[] planetaryBodiesToRotate;

		[HeaderAttribute("Solar System Navigation")]
		[SerializeField]
		private CameraPathFollower pathFollower;

		[SerializeField]
		private CameraPath[] cameraPaths;

		[HeaderAttribute("Kim's Solar System Lines")]
		[SerializeField]
		private MissionPath pathTemplate;

		[SerializeField]
		private Transform pathParent;

		[HeaderAttribute("Misc")]
		[SerializeField]
		private Vector2 mouseEdgeScrollRegion = new Vector2(0.005f, 0.005f);

		/// <summary>
		/// Scales the summed mouse drag and pan x deltas before any keyboard steps of plus or minus
		/// one are added.
		/// </summary>
		[SerializeField]
		private float mouseDragMultiplier = 1f;

		/// <summary>
		/// Preference seeded from nameTags.enabledByDefault and read when entering Navigate. The
		/// visible state is tracked separately in nameTagsActive.
		/// </summary>
		private bool nameTagsEnabled;

		/// <summary>
		/// Pool of name tag views keyed by body. Each new view is set up by
		/// InitialisePlanetaryBodyNameTag.
		/// </summary>
		private MonoBehaviourPooler<PlanetaryBody, SolarSystemNameTagView> planetaryBodyNameTagViews;

		/// <summary>
		/// Its lines are shown on entering Navigate and hidden when focusing with a selected view.
		/// </summary>
		private SolarSystemPlanetarySystemView intersectingPlanetarySystemView;

		/// <summary>
		/// View that highlight, hover sound and confirm act on. It may be a body or a space station
		/// view.
		/// </summary>
		private SolarSystemSelectableView currentSelectableView;

		private SolarSystemScene.SolarSystemUnlockState unlockState;

		/// <summary>
		/// At most one drawn path per mission. CreatePathForMission refuses duplicates.
		/// </summary>
		private Dictionary<Mission, MissionPath> missionPaths;

		/// <summary>
		/// Camera path for the current unlock tier. A null value makes the next
		/// UpdateCameraUnlockedState activate a path and pass true to Activate.
		/// </summary>
		private CameraPath activePath;

		/// <summary>
		/// Null whenever there is no controller or active client, and callers such as
		/// UpdateCameraUnlockedState bail out on null.
		/// </summary>
		private Simulation simulation
		{
			get
			{
				if (astroController == null || astroController.activeClient == null)
				{
					return null;
				}
				return astroController.activeClient.simulation;
			}
		}
		public ResumableAudioClip SolarSystemMusic { get; private set; }

		public static SolarSystemScene instance { get; private set; }

		/// <summary>
		/// Events start with empty handlers, so they can be raised without a null check.
		/// </summary>
		public event Action<SolarSystemSelectableView> OnSelectableHighlighted = (a) => { };

		public event Action<PlanetaryBody, bool> OnPlanetaryBodyConfirmed = (a, b) => { };

		public event Action<List<PlanetaryBodyData>> OnUpdatePlanetaryBodyData = (a) => { };

		public event Action<bool> OnCameraMoveToDarkUIRange = (a) => { };

		public State state { get; private set; }

		public bool nameTagsActive { get; private set; }

		public Dictionary<PlanetaryBody, SolarSystemPlanetaryBodyView> planetaryBodyViews = new Dictionary<PlanetaryBody, SolarSystemPlanetaryBodyView>();

		private List<SolarSystemSelectableView> systemPrimarySelectableViews = new List<SolarSystemSelectableView>();

		/// <summary>
		/// Body the controller selection follows. It is taken from the current camera waypoint, or
		/// falls back to Earth when there is none.
		/// </summary>
		private PlanetaryBody currentBody = PlanetaryBody.Earth;

		/// <summary>
		/// Property id resolved once so the per-frame global shader write avoids a string lookup.
		/// </summary>
		private int shaderTimeID = Shader.PropertyToID("_UnscaledTime");

		/// <summary>
		/// planetaryBodyViews is filled before name tags are requested, because the tag initialiser
		/// looks bodies up in it. Every selectable view is initialised before the first refresh or
		/// history replay.
		/// </summary>
		protected override void PostInitialise()
		{
			base.PostInitialise();
			SolarSystemScene.instance = this;

			// Confirming a body puts the camera follower into its focused state.
			OnPlanetaryBodyConfirmed += pathFollower.EnterFocusedState;
			missionPaths = new Dictionary<Mission, MissionPath>();
			planetaryBodyNameTagViews = new MonoBehaviourPooler<PlanetaryBody, SolarSystemNameTagView>(nameTags.viewPrefab, nameTags.viewParent, InitialisePlanetaryBodyNameTag);
			// Hides the template instance so only pooled copies show.
			nameTags.viewPrefab.gameObject.SetActive(false);

			MapToSelectableViews<SolarSystemPlanetaryBodyView>((v) => { planetaryBodyViews[v.planetaryBody] = v; });

			MapToPlanetarySystemViews((s) => { systemPrimarySelectableViews.Add(s.primaryPlanetaryBodyView); }, null);

			MapToSelectableViews<SolarSystemSelectableView>(v => v.Initialise(astroController));

			planetaryBodyNameTagViews.SetActive(GetSelectableViews<SolarSystemPlanetaryBodyView>().Select(v => v.planetaryBody), false);
			nameTagsEnabled = nameTags.enabledByDefault;

			ListenUpdate<UniverseAdvanceTurn>((_) => Refresh());
			ListenUpdate<AgencyCheat>((_) => Refresh(updateCamera: true));
			MapToPlanetarySystemViews((s) => { s.Reset(); });

			// Before a history stream is replayed, all mission paths are returned to the pool and
			// handlers are attached so paths are rebuilt as messages arrive. isReplayingHistory is
			// passed as skipAnimation, so replayed paths change without fades.
			Host.onBeforeHistory += (stream) =>
			{
				// Forces the next camera update to activate a path again.
				activePath = null;

				foreach (MissionPath mp in missionPaths.Values)
				{
					Singleton<Pooler>.instance.Free(mp, forceDestroy: false);
				}
				missionPaths.Clear();

				stream.Listen<CreateMissionPath>((message) =>
				{
					// If no mission has the GUID, Find yields null and CreatePathForMission
					// returns without drawing.
					Mission m = message.agency.missions.Find(s => s.guid == message.missionGUID);
					CreatePathForMission(m, message.launchAngle, message.planeAngle, Host.isReplayingHistory);
				}, null);

				stream.Listen<DestroyMissionPath>((message) =>
				{
					Mission m = message.agency.missions.Find(s => s.guid == message.missionGUID);
					// A missing mission makes DestroyPathForMission log an error and do nothing
					// else.
					DestroyPathForMission(m, Host.isReplayingHistory);
				}, null);

				stream.Listen<UniverseAdvanceTurn>((message) =>
				{
					RefreshMissionPaths(Host.isReplayingHistory);
				}, null);
			};

			// Once history is applied, every remaining path is redrawn instantly to the current
			// turn.
			Host.onAfterHistory += () =>
			{
				RefreshMissionPaths(skipAnimation: true);
				SolarSystemMusic = new ResumableAudioClip();
			};

			MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.OnSourceSwitched += OnSourceSwitched;
		}

		/// <summary>
		/// Only keyboard and mouse or controller sources ask for tags. SetNameTagsActive still
		/// keeps them off unless keyboard and mouse is active.
		/// </summary>
		private void OnSourceSwitched(ActiveInputDeviceTracker.SourceType source)
		{
			if (source == ActiveInputDeviceTracker.SourceType.KeyboardAndMouse || source == ActiveInputDeviceTracker.SourceType.Controller)
			{
				SetNameTagsActive(true);
			}
			else
			{
				SetNameTagsActive(false);
			}
		}

		/// <summary>
		/// Detaches from the tracker so it no longer calls into a destroyed scene.
		/// </summary>
		private void OnDestroy()
		{
			MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.OnSourceSwitched -= OnSourceSwitched;
		}
		/// <summary>
		/// currentBody is reassigned from the camera waypoint on the next navigate update.
		/// </summary>
		public void ClearCurrentSelectableView()
		{
			currentBody = PlanetaryBody.None;
			currentSelectableView = null;
		}

		/// <summary>
		/// Navigate restores paths, highlight, lines and name tags, rechecks the camera tier and
		/// leaves the follower's focus. Focus always hides mission paths, but hides highlight,
		/// lines and tags only when a view is selected. The new state is stored last, so the
		/// branches above see the previous state.
		/// </summary>
		public void SetState(State state, bool refresh = false)
		{
			if (refresh)
			{
				Refresh();
			}

			if (state == State.Navigate)
			{
				MissionPathsSetActive(true);

				if (currentSelectableView != null)
				{
					// Re-highlights only unlocked planetary bodies, and not while time is
					// advancing.
					if (currentSelectableView is SolarSystemPlanetaryBodyView planetaryBodyView && IsPlanetaryBodyUnlocked(planetaryBodyView.planetaryBody))
					{
						var hud = ClientViewer.GetViewElement<HUDAdvanceTime>();
						if (!hud.TimeIsAdvancing)
						{
							currentSelectableView.SetHighlighterActive(true);
						}
					}
				}

				if (intersectingPlanetarySystemView != null)
				{
					intersectingPlanetarySystemView.SetLinesActive(true);
				}

				var timeAdvancing = ClientViewer.GetViewElement<HUDAdvanceTime>().TimeIsAdvancing;

				SetNameTagsActive(nameTagsEnabled && !timeAdvancing);

				// The era may have changed while focused, so the camera tier is re-evaluated.
				UpdateCameraUnlockedState();

				pathFollower.ExitFocusedState();
			}
			else if (state == State.Focus)
			{
				MissionPathsSetActive(false);

				if (currentSelectableView != null)
				{
					currentSelectableView.SetHighlighterActive(false);

					if (intersectingPlanetarySystemView != null)
					{
						intersectingPlanetarySystemView.SetLinesActive(false);
					}

					SetNameTagsActive(false);
				}
			}

			this.state = state;
		}

		/// <summary>
		/// Body data is rebuilt before name tags, because RefreshNameTagViews reads
		/// planetaryBodyDatas.
		/// </summary>
		private void Refresh(bool updateCamera = false)
		{
			RefreshPlanetaryBodyData();

			MapToSelectableViews<SolarSystemPlanetaryBodyView>(v => v.RefreshAgencyInstallations());

			MapToPlanetarySystemViews((s) =>
			{
				s.Refresh();
			}, null);

			RefreshNameTagViews();

			// The camera path is only swapped in Navigate so a focused camera is left alone.
			if (updateCamera && state == State.Navigate)
			{
				UpdateCameraUnlockedState();
			}
		}

		/// <summary>
		/// For each body with a marker anchor, counts offerable missions from milestone templates,
		/// agency mission requests and joint requests, keeping the strongest state. Example: one
		/// unseen request plus one seen template gives missionCount 2 and state New.
		/// </summary>
		private void RefreshPlanetaryBodyData()
		{
			List<PlanetaryBodyData> updatePlanetaryBodyData = new List<PlanetaryBodyData>();
			// One instance is reused for every template by swapping its template field.
			MissionTemplateInstance instance = new MissionTemplateInstance();

			foreach (SolarSystemPlanetaryBodyView planetaryBodyView in planetaryBodyViews.Values)
			{
				if (planetaryBodyView.anchors.missionMarker == null || planetaryBodyView.anchors.missionMarker == null)
				{
					continue;
				}

				PlanetaryBodyData missionData = new PlanetaryBodyData()
				{
					body = planetaryBodyView.planetaryBody,
					markerAnchor = planetaryBodyView.anchors.missionMarker,
				};

				{
					foreach (MissionTemplate milestoneMission in simulation.gamedata.missionTemplates)
					{
						// A template is skipped when it belongs to another body, its milestone is
						// done, the agency already has a mission from it, or research requirements
						// are unmet.
						if (planetaryBodyView.planetaryBody != milestoneMission.planetaryBody ||
							agency.HasCompletedMilestone(milestoneMission.primaryMilestone) ||
							agency.missions.Any(x => x.template.id == milestoneMission.id) ||
							!simulation.AgencyMeetMissionResearchRequirements(agency, milestoneMission))
						{
							continue;
						}
						if (milestoneMission.IsFinalMarsMission && !simulation.HasAgencyUnlockedFinalMarsMission(agency))
						{
							continue;
						}
						instance.template = milestoneMission;
						// Max keeps the strongest state seen so far for this body.
						missionData.missionState = (PlanetaryBodyData.MissionState)Mathf.Max((int)missionData.missionState, (int)GetMissionState(instance));
						missionData.missionCount++;

						if (milestoneMission.IsFinalMarsMission)
						{
							// Joint final missions are counted only alongside the final Mars
							// template, once per partner agency the agency can attempt with.
							foreach (MissionTemplateInstance jointMissionTemplateInstance in simulation.GetAgencyFinalJointMissionTemplates(agency))
							{
								if (simulation.CanAgencyAttemptJointFinalMarsMission(agency, jointMissionTemplateInstance.jointMission.friendlyAgency))
								{
									missionData.missionState = (PlanetaryBodyData.MissionState)Mathf.Max((int)missionData.missionState, (int)GetMissionState(jointMissionTemplateInstance));
									missionData.missionCount += 1;
								}
							}
						}
					}

					// A request counts only when no incomplete agency mission matches its template
					// instance, request type and request context.
					foreach (var missionRequest in agency.missionRequests)
					{
						if (planetaryBodyView.planetaryBody == missionRequest.templateInstance.template.planetaryBody
							&& !agency.missions.Any(x =>
							{
								return !x.IsComplete
										&& x.templateInstance == missionRequest.templateInstance
										&& MissionTemplate.RequestMissionType.Match(x.requestMissionType, missionRequest.requestMissionType)
										&& MissionTemplate.RequestMissionContext.Match(x.requestMissionContext, missionRequest.requestMissionContext);
							}))
						{
							missionData.missionState = (PlanetaryBodyData.MissionState)Mathf.Max((int)missionData.missionState, (int)GetMissionState(missionRequest.templateInstance, missionRequest));
							missionData.missionCount += 1;
						}
					}

					// Joint requests follow the same rule as ordinary requests.
					foreach (var missionRequest in agency.jointMissionRequests)
					{
						if (planetaryBodyView.planetaryBody == missionRequest.templateInstance.template.planetaryBody
							&& !agency.missions.Any(x =>
							{
								return !x.IsComplete
										&& x.templateInstance == missionRequest.templateInstance
										&& MissionTemplate.RequestMissionType.Match(x.requestMissionType, missionRequest.requestMissionType)
										&& MissionTemplate.RequestMissionContext.Match(x.requestMissionContext, missionRequest.requestMissionContext);
							}))
						{
							missionData.missionState = (PlanetaryBodyData.MissionState)Mathf.Max((int)missionData.missionState, (int)GetMissionState(missionRequest.templateInstance, missionRequest));
							missionData.missionCount += 1;
						}
					}

					// Bodies with nothing to offer are left out of the published list.
					if (missionData.missionCount > 0)
					{
						updatePlanetaryBodyData.Add(missionData);
					}
				}
			}

			// Stored for RefreshNameTagViews, which looks up each body's state here.
			planetaryBodyDatas = updatePlanetaryBodyData;

			OnUpdatePlanetaryBodyData?.Invoke(updatePlanetaryBodyData);
		}

		/// <summary>
		/// A "MissionSelect" stats entry for the mission's id marks it as seen and so Available.
		/// Without one it is New.
		/// </summary>
		private PlanetaryBodyData.MissionState GetMissionState(MissionTemplateInstance missionTemplate, RequestMissionData requestMissionData = default)
		{
			return GameStats.HasEntry("MissionSelect", missionTemplate.GetStatsId(requestMissionData)) ? PlanetaryBodyData.MissionState.Available : PlanetaryBodyData.MissionState.New;
		}

		/// <summary>
		/// Converts the era tier into a camera path index. An index with no path falls back to 0,
		/// so OuterPlanets with only two paths uses path 0. Work is done only when the path
		/// changes: it is activated, only bodies it lists stay active, and tags are refreshed.
		/// </summary>
		private void UpdateCameraUnlockedState()
		{
			if (simulation == null || cameraPaths.Length == 0)
			{
				return;
			}

			unlockState = GetUnlockState();
			int unlockStateIndex = (int)unlockState;

			if (unlockStateIndex < 0 || unlockStateIndex >= cameraPaths.Length)
			{
				unlockStateIndex = 0;
			}

			CameraPath path = cameraPaths[unlockStateIndex];

			if (path != activePath)
			{
				// The second argument is true only when no path was active before.
				path.Activate(pathFollower, activePath == null);

				activePath = path;

				var activePaths = path.ValidBodies().ToArray();

				foreach (var planetaryBodyView in planetaryBodyViews)
				{
					bool enabled = activePaths.Contains(planetaryBodyView.Key);
					planetaryBodyView.Value.gameObject.SetActive(enabled);
				}

				RefreshNameTagViews();
			}
		}

		/// <summary>
		/// Shader time and body spin run before any input checks, so they continue while input is
		/// blocked.
		/// </summary>
		private void Update()
		{
			if (!active)
			{
				return;
			}

			Shader.SetGlobalFloat(shaderTimeID, Time.unscaledTime);

			foreach (PlanetaryBodyRotation rotation in planetaryBodiesToRotate)
			{
				if (rotation.planetaryBody != null)
				{
					// Take the previous rotation Euler value and make any pitch, roll values 0 to counteract
					// orbital mechanics rounding errors causing small interpolations
					rotation.planetaryBody.rotation = Quaternion.Euler(0, rotation.planetaryBody.rotation.eulerAngles.y, 0);
					// Spin uses scaled deltaTime while the shader time above is unscaled.
					rotation.planetaryBody.Rotate(rotation.rotateAxis * rotation.rotateSpeed * Time.deltaTime);
				}
			}

			if (astroController == null || astroController.clientViewer == null)
			{
				return;
			}

			ClientViewer clientViewer = astroController.clientViewer;

			// Any of these blockers skips all menu, navigation and focus input this frame.
			if (actionSet == null || actionSet.InputConsumedThisFrame || ClientViewer.GetViewElement<HUDAdvanceTime>().TimeIsAdvancing || clientViewer.IsPaused || astroController.gameUI.popupsActive || HUDScreenSelect.MenuOpen || TutorialPopupManager.IsBlocking())
			{
				return;
			}

			// Opening the pause menu also drops the current highlight and selection.
			if (actionSet.WasPressed(UIAction.Navigate_Open_Menu) && !ClientViewer.GetViewElement<HUDEventsLog>().HistoryActive && !ClientViewer.GetViewElement<HUDAdvanceTime>().TimeIsAdvancing)
			{
				clientViewer.EnterPauseContext(PauseScreen.Source.Strategy);

				if (currentSelectableView != null)
				{
					currentSelectableView.SetHighlighterActive(false);
					currentSelectableView = null;
				}
			}

			if (state == State.Navigate)
			{
				UpdateNavigateState();
			}
			else if (state == State.Focus)
			{
				UpdateFocusState();
			}
		}

		/// <summary>
		/// Forwards each pressed direction, confirm and cancel to the selected view. Several can
		/// fire in one frame, in this order.
		/// </summary>
		private void UpdateFocusState()
		{
			if (currentSelectableView == null)
			{
				return;
			}

			bool upInput = actionSet.WasPressed(UIAction.Navigate_Up) || actionSet.WasPressed(UIAction.Camera_Up);
			bool downInput = actionSet.WasPressed(UIAction.Navigate_Down) || actionSet.WasPressed(UIAction.Camera_Down);
			bool leftInput = actionSet.WasPressed(UIAction.Navigate_Left) || actionSet.WasPressed(UIAction.Camera_Left);
			bool rightInput = actionSet.WasPressed(UIAction.Navigate_Right) || actionSet.WasPressed(UIAction.Camera_Right);
			bool interactInput = actionSet.WasPressed(UIAction.Navigate_Click);
			bool cancelInput = actionSet.WasPressed(UIAction.Navigate_Cancel);

			if (upInput)
			{
				currentSelectableView.NavigateUp();
			}

			if (downInput)
			{
				currentSelectableView.NavigateDown();
			}

			if (leftInput)
			{
				currentSelectableView.NavigateLeft();
			}

			if (rightInput)
			{
				currentSelectableView.NavigateRight();
			}

			if (interactInput)
			{
				currentSelectableView.Confirm();
			}

			if (cancelInput)
			{
				currentSelectableView.Cancel();
			}
		}

		/// <summary>
		/// Navigation input is taken only in the default pause context.
		/// </summary>
		private void UpdateNavigateState()
		{
			if (Controller.Instance.clientViewer.IsDefaultContext)
			{
				// IsPressed is true while held, so travel is requested on every frame the tab
				// action is held.
				if (actionSet.IsPressed(UIAction.Navigate_Tab_Next))
				{
					pathFollower.TravelToNextWaypoint();
				}
				else if (actionSet.IsPressed(UIAction.Navigate_Tab_Prev))
				{
					pathFollower.TravelToPreviousWaypoint();
				}

				CameraPathWaypoint currentWaypoint = pathFollower.GetCurrentWaypoint();

				if (currentWaypoint != null)
				{
					PlanetaryBody waypointBody = currentWaypoint.planetaryBody;
					if (currentBody != waypointBody)
					{
						currentBody = waypointBody;
					}
				}
				else if (currentBody != PlanetaryBody.Earth)
				{
					currentBody = PlanetaryBody.Earth;
				}

				float unitProgress = 0.0f;
				if (isKBAMActive && !ScrollEventHandler.IsDraggingAny())
				{
					// Example: drag 0.1 with multiplier 2 gives 0.2. Holding Camera_Right makes it
					// 1.2, and the result is then scaled by the pan sensitivity.
					float axis = (MouseControl.DragDelta.x + MouseControl.PanDelta.x) * mouseDragMultiplier;
					bool isMovingByKeyboard = false;

					if (actionSet.IsPressed(UIAction.Camera_Left))
					{
						axis -= 1;
						isMovingByKeyboard = true;
					}

					if (actionSet.IsPressed(UIAction.Camera_Right))
					{
						axis += 1;
						isMovingByKeyboard = true;
					}

					axis *= GetPanSensitivity();
					pathFollower.ProcessInput(axis, out unitProgress, isMovingByKeyboard);

					// The pointer ray decides the hovered view on keyboard and mouse.
					SetSelectableView(GetIntersectingSelectableView<SolarSystemSelectableView>(Input.mousePosition));

					// Confirms on release only when no drag is in progress, so ending a drag over
					// a body does not select it.
					if (!MouseControl.IsDragging && currentSelectableView != null && actionSet.WasReleased(UIAction.Navigate_Click))
					{
						OnSelectableViewConfirmed(currentSelectableView);
					}
				}
				else if (ActiveInputDeviceTracker.LastSourceWasController)
				{
					// For controllers the selection follows the current waypoint's body rather
					// than a pointer, and confirm fires on press.
					float axis = actionSet.GetDirection(UIAction.Navigate_Objects).x;
					pathFollower.ProcessInput(axis, out unitProgress, clamp: true);

					TryGetPlanetaryBodyView(currentBody, out SolarSystemPlanetaryBodyView currentBodyView);
					SetSelectableView(currentBodyView);

					if (currentSelectableView != null && actionSet.WasPressed(UIAction.Navigate_Click))
					{
						OnSelectableViewConfirmed(currentSelectableView);
					}
				}
				// unitProgress stays 0 when neither input branch ran.
				OnCameraMoveToDarkUIRange(pathFollower.CheckShouldUseDarkUI(unitProgress));
				pathFollower.OnUpdate();
			}
		}

		/// <summary>
		/// The keyboard pan setting applies only when the whole settings chain is present. Mouse
		/// and controller always get 1.
		/// </summary>
		private static float GetPanSensitivity()
		{
			if (ActiveInputDeviceTracker.LastSourceWasKeyboard)
			{
				if (Controller.Instance == null || Controller.Instance.settings == null || Controller.Instance.settings.kbam == null)
				{
					return 1f;
				}
				return Controller.Instance.settings.kbam.keyboardPanSensitivity;
			}

			return 1f;
		}

		/// <summary>
		/// Turns on the highlighter of currentBody only and switches every other body's highlighter
		/// off.
		/// </summary>
		public void EnableAllHighlights()
		{
			foreach (PlanetaryBody body in this.planetaryBodyViews.Keys)
			{
				this.planetaryBodyViews.TryGetValue(body, out SolarSystemPlanetaryBodyView view);
				if (view != null)
				{
					view.highlighter.SetActive(this.currentBody == body);
				}
			}
		}

		/// <summary>
		/// Ignored while time advances. Reselecting the same view just rechecks its highlight
		/// against the pointer being over UI. A new view clears the old highlight, and the event
		/// and hover sound fire only when the pointer is not over UI. Locked bodies become current
		/// but are not highlighted.
		/// </summary>
		public void SetSelectableView(SolarSystemSelectableView selectableView, bool bypassHighlight = false)
		{
			if (ClientViewer.GetViewElement<HUDAdvanceTime>().TimeIsAdvancing)
			{
				return;
			}

			if (selectableView == currentSelectableView)
			{
				if (selectableView != null)
				{
					selectableView.SetHighlighterActive(!EventSystem.current.IsPointerOverGameObject());
				}

				return;
			}

			if (currentSelectableView != null)
			{
				currentSelectableView.SetHighlighterActive(false);
				currentSelectableView = null;
			}

			currentSelectableView = selectableView;

			if (OnSelectableHighlighted != null && !EventSystem.current.IsPointerOverGameObject())
			{
				OnSelectableHighlighted(selectableView);
				if (selectableView != null && !bypassHighlight)
				{
					AudioManager.Instance.Play(AudioClipId.SFX_PlanetHover);
				}
			}

			if (selectableView == null)
			{
				return;
			}

			if (selectableView is SolarSystemPlanetaryBodyView planetaryBodyView && IsPlanetaryBodyUnlocked(planetaryBodyView.planetaryBody))
			{
				selectableView.SetHighlighterActive(!EventSystem.current.IsPointerOverGameObject());
			}
		}

		/// <summary>
		/// Blocked while the pointer is over UI unless ignoreEventCheck is set. Only unlocked
		/// planetary bodies raise the event, so space station views never do.
		/// </summary>
		public void OnSelectableViewConfirmed(SolarSystemSelectableView selectableView, bool ignoreEventCheck = false, bool bypassUIEntry = false)
		{
			if (EventSystem.current.IsPointerOverGameObject() && !ignoreEventCheck)
			{
				return;
			}

			if (selectableView is SolarSystemPlanetaryBodyView model && IsPlanetaryBodyUnlocked(model.planetaryBody))
			{
				OnPlanetaryBodyConfirmed(model.planetaryBody, bypassUIEntry);
			}
		}

		/// <summary>
		/// Pointers off screen return null. The last intersecting view in enumeration order wins,
		/// so a space station, which is yielded after its body, takes precedence.
		/// </summary>
		private T GetIntersectingSelectableView<T>(Vector2 mousePosition, bool useHighlighter = false) where T : SolarSystemSelectableView
		{
			int screenWidth = Screen.width;
			int screenHeight = Screen.height;

			if (mousePosition.x < 0 || mousePosition.x > screenWidth ||
				mousePosition.y < 0 || mousePosition.y > screenHeight)
			{
				return null;
			}
			T selected = null;

			Ray ray = camera.ScreenPointToRay(mousePosition);
			foreach (T body in GetSelectableViews<T>())
			{
				if (body.DoesIntersectRay(ray, useHighlighter))
				{
					selected = body;
				}
			}

			return selected;
		}

		private void MapToSelectableViews<T>(Action<T> mapping) where T : SolarSystemSelectableView
		{
			foreach (T view in GetSelectableViews<T>())
			{
				mapping(view);
			}
		}

		/// <summary>
		/// Lazily yields each body view of type T and then its space station, system by system in
		/// array order.
		/// </summary>
		private IEnumerable<T> GetSelectableViews<T>() where T : SolarSystemSelectableView
		{

			for (int i = 0; i < planetarySystemViews.Length; i++)
			{
				SolarSystemPlanetarySystemView system = planetarySystemViews[i];

				foreach (SolarSystemPlanetaryBodyView planetaryBodyView in system.allPlanetaryBodyViews)
				{
					T view = planetaryBodyView as T;

					if (view != null)
					{
						yield return view;
					}

					if (planetaryBodyView.spaceStationView != null)
					{
						view = planetaryBodyView.spaceStationView as T;
						if (view != null)
						{
							yield return view;
						}
					}
				}
			}
		}

		private void MapToPlanetarySystemViews(Action<SolarSystemPlanetarySystemView> mapping, Func<SolarSystemPlanetarySystemView, bool> condition = null)
		{
			for (int i = 0; i < planetarySystemViews.Length; i++)
			{
				SolarSystemPlanetarySystemView system = planetarySystemViews[i];

				if (condition == null || condition(system))
				{
					mapping(system);
				}
			}
		}

		/// <summary>
		/// None is never looked up and always reports no view.
		/// </summary>
		private bool TryGetPlanetaryBodyView(PlanetaryBody planetaryBody, out SolarSystemPlanetaryBodyView planetaryBodyView)
		{
			if (planetaryBody == PlanetaryBody.None)
			{
				planetaryBodyView = null;
				return false;
			}
			return planetaryBodyViews.TryGetValue(planetaryBody, out planetaryBodyView);
		}

		private void InitialisePlanetaryBodyNameTag(PlanetaryBody planetaryBody, SolarSystemNameTagView nameTagView)
		{
			// The tag key is built from the enum name.
			nameTagView.nameTag = "Name_Body_" + planetaryBody;

			if (TryGetPlanetaryBodyView(planetaryBody, out SolarSystemPlanetaryBodyView planetaryBodyView))
			{
				nameTagView.Initialise(() => IsSelectableCurrent(planetaryBodyView));
				nameTagView.target = planetaryBodyView.anchors.nameTag;

				// A tag click confirms with the UI check skipped, since the click itself lands on
				// UI.
				nameTagView.button.onClick.AddListener(() =>
				{
					currentSelectableView = planetaryBodyView;
					OnSelectableViewConfirmed(currentSelectableView, true);
				});

				nameTagView.OnHoverBegin += () => planetaryBodyView.SetHighlighterActive(true);
				nameTagView.OnHoverEnd += () => planetaryBodyView.SetHighlighterActive(false);

				// Re-reads the tag's current-selection state whenever any view is highlighted.
				OnSelectableHighlighted += (_) => nameTagView.Refresh();
				nameTagView.DisplayGlyph(false, true);
			}

			nameTagView.DisplayNameTag(nameTagsActive, false);
		}

		private bool IsSelectableCurrent(SolarSystemSelectableView selectable)
		{
			return selectable == currentSelectableView;
		}

		/// <summary>
		/// Set the state of the name tags, this function will check the pause context is in the default state and prevent the name tags from being activated if not
		/// </summary>
		public void SetNameTagsActive(bool isActive)
		{
			// Outside the default context tags are forced off and refreshed even if already off.
			if (!Controller.Instance.clientViewer.IsDefaultContext)
			{
				isActive = false;
			}
			else if (nameTagsActive == isActive)
			{
				return;
			}

			// Tags are shown only while keyboard and mouse is active, whatever was asked.
			nameTagsActive = isActive && isKBAMActive;
			RefreshNameTagViews();
		}

		/// <summary>
		/// Shows tags only for bodies on the active camera path, or for all bodies when no path is
		/// set, and sets each shown tag's mission state.
		/// </summary>
		private void RefreshNameTagViews()
		{
			if (agency == null || simulation == null || planetaryBodyNameTagViews == null)
			{
				return;
			}

			PlanetaryBody[] activePaths = activePath != null ? activePath.ValidBodies().ToArray() : null;

			planetaryBodyNameTagViews.MapActive((body, view) =>
			{
				bool bodyLocked = nameTagsActive && (activePaths == null || activePaths.Contains(body));
				view.DisplayNameTag(bodyLocked, false);
				if (bodyLocked)
				{
					// A body without an entry yields the default struct, so its state is None.
					PlanetaryBodyData missionData = planetaryBodyDatas.Find(pd => pd.body == body && pd.missionCount > 0);
					view.SetState(missionData.missionState);
				}
			});
		}

		/// <summary>
		/// Programmatic selection that skips the pointer-over-UI check.
		/// </summary>
		public void SetPlanetSelected(PlanetaryBody planetaryBody, bool bypassUIEntry = false)
		{
			if (TryGetPlanetaryBodyView(planetaryBody, out SolarSystemPlanetaryBodyView planetaryBodyView))
			{
				currentSelectableView = planetaryBodyView;
				OnSelectableViewConfirmed(currentSelectableView, true, bypassUIEntry);
			}
		}

		/// <summary>
		/// A null agency or era 0 gives Earth, era 1 gives EarthAndMoon, era 2 gives InnerPlanets
		/// and era 3 or more gives OuterPlanets.
		/// </summary>
		private SolarSystemUnlockState GetUnlockState()
		{
			if (agency != null)
			{
				if (agency.era >= 3)
				{
					return SolarSystemUnlockState.OuterPlanets;
				}
				if (agency.era >= 2)
				{
					return SolarSystemUnlockState.InnerPlanets;
				}
				if (agency.era >= 1)
				{
					return SolarSystemUnlockState.EarthAndMoon;
				}
			}
			return SolarSystemUnlockState.Earth;
		}

		/// <summary>
		/// Tiers not listed, which is OuterPlanets, unlock every body.
		/// </summary>
		private bool IsPlanetaryBodyUnlocked(PlanetaryBody planetaryBody)
		{
			var unlockState = GetUnlockState();
			switch (unlockState)
			{
				case SolarSystemUnlockState.Earth:
					if (planetaryBody != PlanetaryBody.Earth)
					{
						return false;
					}
					break;
				case SolarSystemUnlockState.EarthAndMoon:
					if (planetaryBody != PlanetaryBody.Earth && planetaryBody != PlanetaryBody.Moon)
					{
						return false;
					}
					break;
				case SolarSystemUnlockState.InnerPlanets:
					if (planetaryBody != PlanetaryBody.Mercury &&
						planetaryBody != PlanetaryBody.Venus &&
						planetaryBody != PlanetaryBody.Earth &&
						planetaryBody != PlanetaryBody.Moon &&
						planetaryBody != PlanetaryBody.Mars &&
						planetaryBody != PlanetaryBody.Phobos &&
						planetaryBody != PlanetaryBody.Deimos)
					{
						return false;
					}
					break;
				default:
					break;
			}
			return true;
		}

		/// <summary>
		/// Skipped without a simulation, for a null mission, for one that already has a path, or
		/// for a template with no phases.
		/// </summary>
		private void CreatePathForMission(Mission mission, float launchAngle = 0, float planeAngle = 0, bool skipAnimation = false)
		{
			if (simulation == null || mission == null || missionPaths.ContainsKey(mission) || mission.template.phases.Length == 0)
			{
				return;
			}

			MissionPath pathView = Singleton<Pooler>.instance.Get<MissionPath>(pathTemplate, pathParent);
			pathView.name = mission.template.id;
			pathView.InitializePath(mission, this);
			pathView.launchAngle = launchAngle;
			pathView.planeAngle = planeAngle;
			pathView.GeneratePath();
			missionPaths.Add(mission, pathView);

            // Target month is turns since launch, plus one for non-AI agencies. At turn 12 with
            // launch 10 that gives 3 for a player and 2 for an AI. A false result removes the path
            // at once.
            if (!pathView.SetTargetMonthAndRedraw(simulation.universe.turn - mission.launchTurn + (!mission.agency.isAI ? 1 : 0), skipAnimation))
            {
                DestroyPathForMission(mission, skipAnimation);
            }
        }

		private List<PlanetaryBodyData> planetaryBodyDatas;

		/// <summary>
		/// Missions are collected first and removed afterwards, because the dictionary cannot
		/// change while it is being enumerated. Paths that fail to redraw and missions that ended
		/// without success are removed.
		/// </summary>
		private void RefreshMissionPaths(bool skipAnimation = false)
		{
			List<Mission> destroyPath = new List<Mission>();
			foreach (var pathPair in missionPaths)
			{
				// Unity's implicit bool skips paths whose objects were destroyed.
				if (pathPair.Value)
				{
					if (!pathPair.Value.SetTargetMonthAndRedraw(simulation.universe.turn - pathPair.Key.launchTurn + (!pathPair.Key.agency.isAI ? 1 : 0), skipAnimation))
					{
						destroyPath.Add(pathPair.Key);
					}
					if (pathPair.Key.IsComplete && !pathPair.Key.IsSuccess)
					{
						destroyPath.Add(pathPair.Key);
					}
				}
			}

			foreach (Mission mission in destroyPath)
			{
				DestroyPathForMission(mission, skipAnimation);
			}
		}

		/// <summary>
		/// Frees every path immediately without fading.
		/// </summary>
		public void CleanupScene()
		{
			foreach (var pair in missionPaths)
			{
				MissionPath path = pair.Value;
				if (path)
				{
					path.ClearPath();
					Singleton<Pooler>.instance.Free(path, forceDestroy: false);
				}
			}
			missionPaths.Clear();
		}

		private void DestroyPathForMission(Mission mission, bool skipAnimation = false)
		{
			if (mission != null && missionPaths.TryGetValue(mission, out MissionPath missionPath))
			{
				// The entry is removed before any fade, so a new path for the same mission can be
				// created while the old one fades.
				missionPaths.Remove(mission);
				if (skipAnimation)
				{
					missionPath.ClearPath();
					Singleton<Pooler>.instance.Free(missionPath, forceDestroy: false);
				}
				else
				{
					// The fade length is taken from advanceToNextEventInterval, and the path is
					// cleared and pooled only when the fade completes.
					missionPath.Fade(ScriptableObjectSingleton<ViewData>.instance.advanceToNextEventInterval, () =>
					{
						missionPath.ClearPath();
						Singleton<Pooler>.instance.Free(missionPath, forceDestroy: false);
					});
				}
			}
			else
			{
				// Reached for a null mission or one with no recorded path.
				Debug.LogError(string.Format("Unable to destroy path for mission: {0} path not found", mission));
			}
		}

		public void MissionPathsSetActive(bool isActive)
		{
			foreach (var missionPath in missionPaths.Values)
			{
				if (missionPath)
				{
					missionPath.gameObject.SetActive(isActive);
				}
			}
		}

		/// <summary>
		/// Inspector settings for the name tag pool and the tags' default visibility.
		/// </summary>
		[Serializable]
		private class NameTags
		{
			public SolarSystemNameTagView viewPrefab;

			public Transform viewParent;
			public bool enabledByDefault;
		}

		/// <summary>
		/// Per-frame spin of one body's transform about rotateAxis, at rotateSpeed scaled by frame
		/// time.
		/// </summary>
		[Serializable]
		private struct PlanetaryBodyRotation
		{
			public Transform planetaryBody;
			public float rotateSpeed;
			public Vector3 rotateAxis;
		}

		/// <summary>
		/// Rebuilds the body lookup from the scene's views. It overwrites entries but never removes
		/// any.
		/// </summary>
		public void SetupPlanetaryBodiesDict()
		{
			MapToSelectableViews<SolarSystemPlanetaryBodyView>((v) => { planetaryBodyViews[v.planetaryBody] = v; });
		}
	}
}
