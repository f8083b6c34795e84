/*
 * Sets up the game's view layer at startup, then hosts games and drives gamepad rumble. Awake
 * registers the singleton, file logging and the client event stream. The Start coroutine then runs
 * platform, settings, stats, data, scene and UI loading in sequence before entering the title
 * context and setting Initialised. HostScenario and HostFromSave both wait for bundles, discard
 * any previous Host and hook SetupActiveClientEvents, so the new host's history feeds
 * clientStream. All rumble calls share one coroutine and the timeout and currentStrength fields,
 * so overlapping requests extend or change one vibration rather than stacking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Logger = UnityEngine.Logger;
using InputManager = InControl.InputManager;

using Ixrevio.Multiplatform;
using InControl;
using Messages;
using static Valrovel.View.NetMessages;

namespace Valrovel.View
{
	using GUI = UnityEngine.GUI;

	public class Controller : MonoBehaviour
	{
		public string version => "v" + Application.version;

		/// <summary>
		/// Set in Awake. The static rumble helpers check it, so they do nothing when no Controller
		/// exists.
		/// </summary>
		public static Controller Instance { get; private set; }

		[Header("Validation")]
		public bool skipValidation;

		public Client activeClient => clientViewer.client;
		public EventStream<Message> clientStream { get; private set; }

		public bool hosting => host != null;
		public Host host { get; private set; }
		public Simulation simulation { get { if (host == null) return null; return host.simulation; } }
		public Data GameData
		{
			// While the active client is playing, data comes from the running simulation.
			// Otherwise the copy loaded in Load is returned, which is null until that step has
			// run.
			get
			{
				if (activeClient != null && activeClient.playing)
					return simulation.gamedata;
				else
					return gameData;
			}
		}

		public static bool Initialised { get; private set; }
		public bool LoadProcessComplete { get; private set; }

		[Header("Blockers")]
		[SerializeField]
		private GameObject loadingBlocker;
		[SerializeField]
		private GameObject loadingBlockerInGame;

		/// <summary>
		/// The parameter disables the blur, so passing true turns it off.
		/// </summary>
		public void DisableBlurBehind(bool b)
		{
			blurBehind.enabled = !b;
		}

		[Header("Modules")]
		[SerializeField]
		private Bundles bundles;

		[SerializeField]
		private UIViewState startState;

		[Header("Setup")]
		public UserSettings settings;
		public UIStateController gameUI;
		public Camera cameraUI;
		public BlurBehind blurBehind;
		public DebugMenu debug;

		public ClientViewer clientViewer;
		public Scenes scenes;
		public AstroActionGlyphProvider glyphProvider;
		public UISkipPromptUniversal skipPromptUniversal;
		public Valrovel.Spacepedia.SpacepediaState spacepedia;

		[Header("Achievements")]
		[SerializeField]
		private ValrovelAchievements valrovelAchievements;
		[SerializeField]
		private AchievementManager achievementManager;

		[Header("Cinematics")]
		public bool useLegacyLaunchCinematics;

		public SystemLanguage GetSystemLanguage()
		{
			return Application.systemLanguage;
		}

		void OnSystemLanguageChanged(SystemLanguage language)
		{
			// The system language sets the locale only when no language has been chosen in
			// settings, or when settings are not yet available.
			if (settings == null || settings.general == null || settings.general.language == UserSettings.Language.UNSET)
			{
				Localisation.instance.locale = Localisation.GetLocaleFromLanguage(language);
			}
		}

		void Awake()
		{
			Instance = this;

			debug.Initialise();

			loadingBlockerInGame.SetActive(false);

			// Forcing UNSET makes the next call apply the system language, so text has a locale
			// before saved settings are loaded in Start.
			settings.general.language = UserSettings.Language.UNSET;
			OnSystemLanguageChanged(Application.systemLanguage);

			// Initialised is still false here, so this shows the startup blocker rather than the
			// in-game one.
			SetLoadingBlocker(true);

			ILogger logger = LocalLogger.Create("logs/main.txt");
			// Every engine log message, with its stack trace, is also written to logs/main.txt.
			Application.logMessageReceived += (log, stack, type) =>
			{
				logger.LogFormat(type, log + '\n' + stack);
			};

			UIActionSet[] sets = Resources.LoadAll<UIActionSet>("ActionSets");
			foreach (UIActionSet set in sets)
			{
				set.Initialise();
			}

			// The second argument is a predicate that is true only while the host is not replaying
			// history.
			clientStream = new EventStream<Message>(LocalLogger.Create($"logs/events/view-client-stream.txt"), () => !Host.isReplayingHistory);
		}

		// Use this for initialization
		IEnumerator Start()
		{
			Valrovel.View.Utility.ResolutionUtility.CacheResolutions();
			// Waits one frame after caching resolutions before the rest of startup.
			yield return null;

			Debug.Log($"SYSTEM MEMORY SIZE: {SystemInfo.systemMemorySize}");
			Coroutine steamRef = StartCoroutine(RunSteam());
			// Steam must finish first, because the validation check further down reads
			// SteamManager.Initialized.
			yield return steamRef;

			yield return StartCoroutine(settings.LoadAndApplyAll());

			PlayerStats.Load();
			// PlayerStats.Load is polled each frame until it reports it has finished.
			while (PlayerStats.IsLoading)
			{
				yield return null;
			}

			yield return StartCoroutine(Valrovel.Spacepedia.SpacepediaState.LoadFromFile((state) =>
			{
				spacepedia = state;
			}));

			AudioManager.Instance.PlayIfNotPlaying(AudioClipId.Music_Title);

			Debug.Log("LOAD STUFF");
			// Load fills gameData and initialises scenes and UI. Glyphs, achievements and the skip
			// prompt below are set up only after it.
			yield return StartCoroutine(Load());

			glyphProvider.Initialise();

			bool loaded = SteamManager.Initialized;
			// Without skipValidation, a failed Steam start shows the serial error popup, but
			// startup still continues.
			if (!skipValidation && !loaded) clientViewer.SerialErrorPopup();

			achievementManager.Initialise();
			valrovelAchievements.Initialise(this);
			skipPromptUniversal.Initialise(gameUI);

			LoadProcessComplete = true;

			clientViewer.EnterTitleContext();

			// The blocker is hidden before Initialised is set. Later SetLoadingBlocker(true) calls
			// then use the in-game blocker.
			SetLoadingBlocker(false);

			Initialised = true;
		}

		void PlatformSafeZoneUpdate()
		{
			// The canvas safe zone fraction is stored as a whole percentage, e.g. 0.955 becomes 95
			// after flooring.
			settings.display.safeArea = Mathf.FloorToInt(MultiplatformSupport.instance.CanvasSafeZone * 100.0f);
			settings.ApplyDisplaySettings();
		}

		public void UISetActive(bool isActive)
		{
			gameUI.gameObject.SetActive(isActive);
		}

		public void SetHost(Host host)
		{
			this.host = host;
		}

		/// <summary>
		/// Clears the current host, if any, and drops the reference so hosting becomes false.
		/// </summary>
		public void ResetHostAndClients()
		{
			if (host != null)
			{
				host.Clear();
				host = null;
			}
		}

		/// <summary>
		/// Passing false hides both blockers. Passing true shows just one: the startup blocker
		/// before Initialised is set, and the in-game blocker after.
		/// </summary>
		public void SetLoadingBlocker(bool b)
		{
			if (!b)
			{
				loadingBlocker.SetActive(b);
				loadingBlockerInGame.SetActive(b);
				return;
			}

			if (Initialised)
			{
				loadingBlockerInGame.SetActive(b);
				loadingBlocker.SetActive(false);
			}
			else
			{
				loadingBlocker.SetActive(b);
				loadingBlockerInGame.SetActive(false);
			}
		}

		/// <summary>
		/// Waits 0.1 seconds and then until bundles report loaded, because Load starts bundle setup
		/// without waiting for it. The handler is removed before being added, so repeated hosting
		/// registers it once. onReady runs after the new Host exists and its game number has a
		/// counter entry starting at 0.
		/// </summary>
		public void HostScenario(Data.Scenario scenario, Data.Scenario.Modification scenarioModification, System.Action onReady = null)
		{
			this.Delay(0.1f, () =>
			{
				this.DelayWhile(() => !Bundles.instance.IsLoaded, () =>
				{
					ResetHostAndClients();

					Host.onBeforeHistory -= SetupActiveClientEvents;
					Host.onBeforeHistory += SetupActiveClientEvents;

					host = new Host(this, gameData, scenario, scenarioModification);

					SetAndIncrementGameCount();

					if (!clientViewer.savedGamesCounter.ContainsKey(gameNumber))
					{
						clientViewer.savedGamesCounter.Add(gameNumber, 0);
					}

					onReady?.Invoke();
				});
			});
		}

        /// <summary>
        /// Each new scenario takes the next game number and saves it at once, e.g. a stored count
        /// of 4 becomes 5 and gameNumber is 5.
        /// </summary>
        void SetAndIncrementGameCount()
        {
			settings.general.gameCount++;
			gameNumber = settings.general.gameCount;
			settings.SaveGeneralSettings();
		}

		private bool isLoading = false;
		/// <summary>
		/// Warns, but still loads, when the save's version differs from the running one, treating a
		/// missing version as unknown. onOutcome receives false on any load failure. On success it
		/// receives true only after bundles are loaded, the new Host is built from the save and
		/// gameUI has stopped processing.
		/// </summary>
		public void HostFromSave(SaveInfo info, System.Action<bool> onOutcome)
		{
			string loadedVersion = string.IsNullOrEmpty(info.version) ? "unknown" : info.version;
			if (loadedVersion != version)
			{
				Debug.LogWarningFormat("Loading saved game from previous version ({0}) - this may cause problems. Current version: {1}", loadedVersion, version);
			}

			isLoading = true;

			// Loading a real save clears any debug save state.
			isDebugSaveDataActive = false;
			debugSaveData = null;
			debugOutcome = null;

			Saves.Load(info, (outcome, save) =>
			{
				isLoading = false;

				if (outcome == SaveLoad.Outcome.Success)
				{
					this.DelayWhile(() => !Bundles.instance.IsLoaded, () =>
					{
						ResetHostAndClients();

						Host.onBeforeHistory -= SetupActiveClientEvents;
						Host.onBeforeHistory += SetupActiveClientEvents;

						host = new Host(this, save);

						this.DelayWhile(() => gameUI.IsProcessing, () =>
						{
							onOutcome.Invoke(true);
						});
					});
				}
				else
				{
					Debug.LogError($"Can't load from '{name}' ({outcome})");
					onOutcome.Invoke(false);
				}
			});

			// This runs once Saves.Load returns, not inside its callback. The counter keeps the
			// highest save number seen for the game, e.g. a stored 3 with saveNumber 5 becomes 5,
			// while saveNumber 2 leaves it at 3.
			gameNumber = info.count;
			if (clientViewer.savedGamesCounter.ContainsKey(gameNumber))
			{
				clientViewer.savedGamesCounter[gameNumber] = Mathf.Max(clientViewer.savedGamesCounter[gameNumber], info.saveNumber);
			}
			else
			{
				clientViewer.savedGamesCounter.Add(gameNumber, info.saveNumber);
			}
		}

		[Space]
		public int gameNumber;

		/// <summary>
		/// Loaded once in Load and passed to every Host built by HostScenario.
		/// </summary>
		Data gameData;

		// These are to support debug ones
		private bool isDebugSaveDataActive = false;
		private SaveData debugSaveData;
		private Action<bool> debugOutcome;

		private void SetDebugSaveData(SaveData saveData, Action<bool> onOutcome)
		{
			debugSaveData = saveData;
			debugOutcome = onOutcome;
		}



		/// <summary>
		/// Steam controller setup runs only when Steam itself started.
		/// </summary>
		IEnumerator RunSteam()
		{
			if (SteamManager.Initialized)
				yield return StartCoroutine(SteamController.instance.Initialise());
		}

		/// <summary>
		/// Each step runs in order through RunAndTime, which is passed the builder so each step's
		/// timing can join the summary logged at the end.
		/// </summary>
		IEnumerator Load()
		{
			StringBuilder text = new StringBuilder($"Loading:\n");

			System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();
			Debug.Log("LOAD LOCALISATIONS");
			yield return RunAndTime(Localisation.instance.LoadLocalisationsCO(this), "Localisations", text);

			yield return RunAndTime(GameDataLoader.instance.LoadGameData(true), "Game Data", text);
			yield return RunAndTime(GameDataLoader.instance.LoadViewData(true), "View Data", text);

			// gameData is taken after both data loads and before scenes and UI are initialised.
			gameData = GameDataLoader.instance.GameData;

			yield return RunAndTime(scenes.PreloadAndInitialise(this, gameUI), $"Load Scenes", text);
			yield return RunAndTime(gameUI.Initialise(settings.kbam.bindings), $"Game UI", text);
			yield return RunAndTime(Initialise(), $"Misc Initialisation", text);

			// Bundles set up in the background. Load finishes without waiting for them, which is
			// why hosting waits on Bundles.instance.IsLoaded.
			StartCoroutine(DoBundles());

			timer.Stop();
			Debug.Log("__________________ " + timer.Elapsed.TotalSeconds);

			// The label is left-aligned in 20 characters and the seconds use two decimals in 6,
			// e.g. Total followed by 12.35s.
			text.AppendFormat("{0,-20}\t{1,-6:0.00}s\n", "Total", (timer.Elapsed.TotalSeconds));
			Debug.Log(text.ToString());
		}

		IEnumerator DoBundles()
		{
			yield return StartCoroutine(bundles.Setup());
		}

		/// <summary>
		/// Only elements that are AstroViewElement are initialised. An exception from one is logged
		/// and the loop moves on, so one broken element does not stop the rest.
		/// </summary>
		IEnumerator Initialise()
		{
			clientViewer.Initialise();
			for (int i = 0; i < gameUI.elementInstances.Count; i++)
			{
				AstroViewElement element = gameUI.elementInstances[i] as AstroViewElement;
				if (element == null)
				{
					continue;
				}

				try
				{
					element.AstroInitialise(this);
				}
				catch (Exception x)
				{
					Debug.LogErrorFormat("Failed to initialise AstroViewElement '{0}' - '{1}'", element.name, x);
					Debug.LogException(x);
				}
			}

			yield return null;
		}

		private static Coroutine RunAndTime(IEnumerator enumerator, string name, StringBuilder text)
		{
			return CoroutineSingleton.RunAndTime(enumerator, name, text);
		}

		/// <summary>
		/// Reloads stats, the Spacepedia state and settings in that order. These are the same loads
		/// Start performs, but with settings last.
		/// </summary>
		public IEnumerator ReloadSettings()
		{
			PlayerStats.Load();
			while (PlayerStats.IsLoading)
			{
				yield return null;
			}

			yield return StartCoroutine(Valrovel.Spacepedia.SpacepediaState.LoadFromFile((state) =>
			{
				spacepedia = state;
			}));

			yield return StartCoroutine(settings.LoadAndApplyAll());
		}

		/// <summary>
		/// Messages for the client's own agency are forwarded even during history replay. Any other
		/// message is forwarded only outside replay, and only when it has no sender or was sent by
		/// the current client. Nothing is forwarded while no client exists.
		/// </summary>
		private void SetupActiveClientEvents(EventStream<Message> history)
		{
			history.OnProcessed += e =>
			{
				BaseMessage msg = e as BaseMessage;

				if (msg != null && clientViewer.client != null && msg.agency == clientViewer.client.agency)
				{
					clientStream.Enqueue(e, true);
				}
				else if (!Host.isReplayingHistory && clientViewer.client != null)
				{
					if (e.sender == null || clientViewer.client == e.sender)
					{
						clientStream.Enqueue(e, true);
					}
				}
			};
		}

		/// <summary>
		/// Starts with an empty handler, so OnGUI can raise it with no null check.
		/// </summary>
		public static event GUICallback onGUI = screenRect => { };

		// The engine's immediate-mode GUI pass: the overlays draw on the whole screen.
		private void OnGUI()
		{
			onGUI(new Rect(0f, 0f, Screen.width, Screen.height));
		}

		/// <summary>
		/// Adds to any rumble already running, and does nothing if rumble is turned off in
		/// settings.
		/// </summary>
		public static void GamepadRumble(float strength, float duration)
		{
			if (Instance && Instance.settings.controller.useRumble)
				Instance.VibrateGamepad(strength, duration);
		}

		/// <summary>
		/// Replaces the current strength instead of adding to it.
		/// </summary>
		public static void SetGamepadRumble(float strength, float duration = 1.0f)
		{
			if (Instance && Instance.settings.controller.useRumble)
				Instance.SetVibrateGamepad(strength, duration);
		}

		public static void StopRumble()
		{
			if (Instance)
				Instance.DoStopRumble();
		}

		Coroutine vibrateTimeout;
		float timeout = 0.0f;
		float currentStrength = 0.0f;

		/// <summary>
		/// For example, with 0.3 already running, a request of 0.4 sets 0.7.
		/// </summary>
		void VibrateGamepad(float strength, float duration)
		{
			SetVibrateGamepad(strength + currentStrength, duration);
		}

		void DoStopRumble()
		{
			if (vibrateTimeout != null)
			{
				StopCoroutine(vibrateTimeout);
				vibrateTimeout = null;
			}
			InputManager.ActiveDevice.StopVibration();
			currentStrength = 0.0f;
		}

		/// <summary>
		/// Zero strength stops rumble. If a vibration is running, its end time is only pushed
		/// later, never earlier, and the strength is replaced. Otherwise a new DoVibration
		/// coroutine starts.
		/// </summary>
		void SetVibrateGamepad(float strength, float duration = 1.0f)
		{
			if (strength == 0.0f && currentStrength >= 0.0f)
			{
				DoStopRumble();
				return;
			}

			if (vibrateTimeout != null)
			{
				float newTimeout = Time.unscaledTime + duration;
				if (newTimeout > timeout)
				{
					timeout = newTimeout;
				}

				currentStrength = strength;
			}
			else
			{
				vibrateTimeout = StartCoroutine(DoVibration(0, strength, duration));
			}
		}

		/// <summary>
		/// Durations over three seconds are cut to three. The loop reapplies currentStrength every
		/// frame, so changes from SetVibrateGamepad take effect. It measures unscaled time, so the
		/// time scale does not change when it ends.
		/// </summary>
		IEnumerator DoVibration(int num, float strength, float duration)
		{
			if (duration > 3.0f)
			{
				Debug.Log("Not supported - max duration = 3s");
				duration = 3.0f;
			}

			float newTimeout = Time.unscaledTime + duration;
			if (newTimeout > timeout)
			{
				timeout = newTimeout;
			}

			currentStrength = strength;

			InputManager.ActiveDevice.Vibrate(currentStrength);
			while (Time.unscaledTime < timeout)
			{
				InputManager.ActiveDevice.Vibrate(currentStrength);
				yield return null;
			}

			// Resetting vibrateTimeout and currentStrength lets the next request start a fresh
			// coroutine.
			InputManager.ActiveDevice.StopVibration();
			vibrateTimeout = null;
			currentStrength = 0.0f;
		}

		public bool GamepadGUIButton(Rect pos, string text, GUIStyle style)
		{
			return GamepadGUIButton(pos, Vector2.zero, Rect.zero, text, style);
		}

		public bool GamepadGUIButton(Rect pos, Vector2 scrollOffset, Rect scrollRect, string text, GUIStyle style)
		{
			return GUI.Button(pos, text, style);
		}

		public delegate void GUICallback(Rect screenRect);
	}
}
