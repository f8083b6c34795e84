/*
 * Plays timeline cinematics chosen by CinematicBinding.Type; each binding pairs a type with a
 * PlayableDirector in the scene. PostInitialise collects every CinematicEffect under the scene
 * roots and one CinemachineBrain. Setup resets all directors, runs the effects and
 * CinematicComponents that apply to the requested type and data, and stores that type and data.
 * Play starts PlayCo, which shows only the chosen director, hides the UI, waits for the reset and
 * for effects still loading, then plays and watches for skip input. PlayCo waits on isReset, which
 * only ResetCinematics sets, so Setup has to run before Play. The static started and finished
 * events report the type and data stored by Setup.
 */
using Cinemachine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;

namespace Valrovel.View
{
	[Serializable]
	public class CinematicBinding
	{
		/// <summary>
		/// Values are explicit so serialized bindings keep their meaning as entries are added; None
		/// never matches a binding lookup.
		/// </summary>
		public enum Type
		{
			None = 0,
			Earth_Launch_Intro = 1,
			Earth_Launch_Success = 2,
			Earth_Launch_Failure = 3,
			Space_Landing_Start_Payload = 4,
			Space_Landing_Start_Shuttle = 5,
			Earth_Landing_Splashdown = 6,
			Earth_Landing_Ground = 7,
			Earth_Landing_Shuttle_Touchdown_USA = 8,
			Earth_Landing_Shuttle_Touchdown_Russia = 9,
			Moon_Orbit_Manoeuvre_CrewedLander_Undock = 10,
			Moon_Orbit_Manoeuvre_CrewedLander_Dock = 11,
			Moon_Landing_Crewed = 12,
			Moon_Leaving_Crewed = 13,
			Moon_FlagPlant = 14,
			Mars_Orbit_Manoeuvre_CrewedLander_Returning = 15,
			Mars_Orbit_Manoeuvre_CrewedLander_Dock = 16,
			Mars_Orbit_Manoeuvre_CrewedLander_Undock = 17,
			Mars_Landing_Crewed = 18,
			Mars_FlagPlant_Solo = 19,
			Mars_FlagPlant_Diplomatic = 20,
			Mars_Habitat_Reveal = 21,
			Mars_Base_Reveal_3DPrinted = 22,
			Mars_Leaving_Crewed = 23,
			Mars_Rovers_Human_Reveal = 24,
			Mars_Sample_Landing = 25,
			Mars_Sample_Leaving = 26,
			Mars_Landers_Generic_Landing = 27,
			Mars_Rovers_Generic_Reveal = 28,
			Space_Approach_Orbit = 29,
			Space_Approach_CloseAndFlyby = 30,
			Space_Approach_Far = 31,
			Space_Generic_Failure = 32,
			SpaceStation_Reveal_ISS = 33,
			SpaceStation_Reveal_Mir = 34,
			SpaceStation_Reveal_Salyut = 35,
			SpaceStation_Reveal_Skylab = 36,
			SpaceStation_Reveal_Hubble = 37,
			Orion_HabitatBooster_CM_Connect = 38,
			Orion_HabitatBooster_Connect = 39,
			Orion_Habitat_Reveal = 40,
			Orion_HabitatBooster_Reveal = 41,
			Shuttle_Arm_Release_ESA_USA = 42,
			Shuttle_Arm_Release_Russia = 43,
			MissionControl_Intro = 44,
			MissionControl_Success_Milestone = 45,
			MissionControl_Success_Generic = 46,
			Credits_Flag_Solo = 47,
			Credits_Flag_Diplomacy = 48,
			Earth_Landing_Shuttle_Touchdown_ESA = 49,
			Earth_Landing_Shuttle_Touchdown_China = 50,
			Earth_Landing_Shuttle_Touchdown_Japan = 51,
			Earth_Launch_Success_Small = 52,
			Earth_Launch_Success_Medium = 53,
			Earth_Launch_Success_Large = 54,
			Earth_Launch_Failure_Small = 55,
			Earth_Launch_Failure_Medium = 56,
			Earth_Launch_Failure_Large = 57,
			Earth_Launch_Intro_Small = 58,
			Earth_Launch_Intro_Medium = 59,
			Earth_Launch_Intro_Large = 60,
			SpaceStation_Reveal_HeavenlyPalace = 61,
			Earth_Launch_Outro = 62,
			SpaceStation_Reveal_Tiangong1 = 63,
		}

		public Type type;
		public PlayableDirector playableDirector;
		/// <summary>
		/// When the scene runs without a Controller, Awake plays the first binding that has this
		/// set.
		/// </summary>
		[HideInInspector]
		public bool test;
	}

	public class CinematicSceneController : SceneController
	{
		[SerializeField]
		protected CinematicBinding[] cinematicBindings;

		protected PlayableDirector currentPlayableDirector;
		protected Cinematics.CinematicData currentCinematicData;
		protected CinematicBinding.Type currentCinematicBindingType;
		/// <summary>
		/// Filled once by PostInitialise; Setup and ResetEffects walk this list.
		/// </summary>
		private List<Cinematics.CinematicEffect> cinematicEffects = new List<Cinematics.CinematicEffect>();
		private List<Cinematics.CinematicComponent> cinematicComponents = new List<Cinematics.CinematicComponent>();

		protected bool isSkippable = true;
		protected bool isUIHidden = true;

		/// <summary>
		/// Effects still loading after Setup; PlayCo does not start until none of them report
		/// IsLoading.
		/// </summary>
		protected List<Cinematics.CinematicEffect> cinematicEffectsLoading = new List<Cinematics.CinematicEffect>();
		private CinemachineBrain cinemachineBrain;
		private GameObject uiCamera;
		/// <summary>
		/// False from the start of ResetCinematics until its UI reset finishes; PlayCo and
		/// SkipToLastFrameCo wait on it.
		/// </summary>
		protected bool isReset;
		/// <summary>
		/// Holds the running PlayCo so Stop and SkipToLastFrame can cancel it.
		/// </summary>
		private IEnumerator routine;

		public delegate void CinematicEvent(CinematicSceneController sceneController, CinematicBinding.Type cinematicBindingType, Cinematics.CinematicData cinematicData);

		public static event CinematicEvent onCinematicStarted;
		public static event CinematicEvent onCinematicFinished;

		public PlayableDirector CurrentPlayableDirector { get { return currentPlayableDirector; } }
		public Cinematics.CinematicData CurrentCinematicData { get { return currentCinematicData; } }
		public CinematicBinding.Type CurrentCinematicBindingType { get { return currentCinematicBindingType; } }

		/// <summary>
		/// Find returns the first loading effect or null, and the Unity object's bool conversion
		/// turns that into true or false.
		/// </summary>
		public bool IsLoading { get { return cinematicEffectsLoading.Find(x => x.IsLoading); } }
		public bool IsPlaying { get { return currentPlayableDirector != null && currentPlayableDirector.state == PlayState.Playing; } }
		public bool IsPaused { get { return currentPlayableDirector != null && currentPlayableDirector.state == PlayState.Paused; } }

		private void Awake()
		{
			// Let's not do this if we're running through game play
			if (Controller.Instance)
				return;

			PostInitialise();

			// Look for an auto play
			foreach (var binding in cinematicBindings)
			{
				if (binding.test)
				{
					// Test playback uses empty cinematic data.
					var cinematicData = new Cinematics.CinematicData();
					Setup(cinematicData, binding.type);
					Play(binding.type);
					return;
				}
			}
		}

		protected override void PostInitialise()
		{
			base.PostInitialise();

			// Without a Controller the UI camera stays null, and SetUIHidden then only logs a
			// warning.
			if (Controller.Instance != null)
				uiCamera = Controller.Instance.cameraUI.gameObject;

			// Let's get all the cinematic effects in our scene
			foreach (var go in scene.GetRootGameObjects())
				foreach (var fx in go.GetComponentsInChildren<Cinematics.CinematicEffect>(true))
					cinematicEffects.Add(fx);

			// Let's see if we have a cinemachine brain that we can use for fixing any ui bugs
			var brains = root.GetComponentsInChildren<CinemachineBrain>(true);
			// The brain is used only when exactly one exists; with none or several,
			// ResetCinematics marks the reset done at once.
			if (brains.Length == 1)
				cinemachineBrain = brains[0];
		}

		public override void SetActive(bool active)
		{
			base.SetActive(active);

			// Deactivating the scene resets every effect so nothing carries over to the next
			// activation.
			if (!active)
				ResetEffects();
		}

		private void ResetEffects()
		{
			// Making sure we clean up
			foreach (var fx in cinematicEffects)
				fx.Reset();
		}

		public void ResetCinematics()
		{
			// Cleared first so a PlayCo started after this waits until the UI reset below has
			// finished.
			isReset = false;
			cinematicEffectsLoading.Clear();

			foreach (var binding in cinematicBindings)
			{
				if (binding.playableDirector)
				{
					// Every director is stopped and hidden; PlayCo later shows only the one it
					// plays.
					binding.playableDirector.Stop();
					binding.playableDirector.gameObject.SetActive(false);
				}
			}

			// Reset the UI
			if (cinemachineBrain)
				DelayExtension.Delay(this, 1, () =>
				{
					var isActive = cinemachineBrain.gameObject.activeSelf;

					cinemachineBrain.gameObject.SetActive(!isActive);
					DelayExtension.Delay(this, 1, () =>
					{
						cinemachineBrain.gameObject.SetActive(isActive);
						isReset = true;
					});
				});
			else
				isReset = true;
		}

		public void Setup(Cinematics.CinematicData cinematicData, Cinematics.CinematicSetup cinematicSetup)
		{
			Setup(cinematicData, cinematicSetup.Type, cinematicSetup.ForceDeployPayloads);
		}

		public virtual void Setup(Cinematics.CinematicData cinematicData, CinematicBinding.Type cinematicBindingType, bool forceDeployPayloads = false)
		{
			// The reset and the stored type and data happen even when no binding matches; only the
			// effects and components are skipped.
			ResetCinematics();

			if (TryGetCinematicBinding(cinematicBindingType, out CinematicBinding cinematicBinding))
			{
				foreach (var fx in cinematicEffects)
				{
					// Each effect is reset before its context is checked, so effects that don't
					// apply this time drop what a previous cinematic set.
					fx.Reset();
					if (fx.IsContextValid(cinematicData, cinematicBinding))
					{
						fx.Execute(cinematicData, cinematicBinding, forceDeployPayloads);
						if (fx.IsLoading)
							cinematicEffectsLoading.Add(fx);
					}
				}

				// Now run your custom components
				cinematicComponents = new List<Cinematics.CinematicComponent>(root.GetComponentsInChildren<Cinematics.CinematicComponent>(true));
				foreach (var component in cinematicComponents)
					if (component.IsValid(cinematicBindingType))
						component.Execute();
			}

			currentCinematicBindingType = cinematicBindingType;
			currentCinematicData = cinematicData;
		}

		public bool TryGetCinematicBinding(CinematicBinding.Type type, out CinematicBinding cinematicBinding)
		{
			foreach (var binding in cinematicBindings)
			{
				// None never matches, and if several bindings share a type the first one wins.
				if (binding.type != CinematicBinding.Type.None && binding.type == type)
				{
					cinematicBinding = binding;
					return true;
				}
			}
			cinematicBinding = null;
			return false;
		}

		public virtual void Play(CinematicBinding.Type cinematicBindingType, bool hideUI = true, Action<bool> onFinish = null)
		{
			// A missing binding or director only logs an error; no coroutine starts and onFinish
			// is never called.
			if (TryGetCinematicBinding(cinematicBindingType, out CinematicBinding cinematicBinding) && cinematicBinding.playableDirector != null)
			{
				routine = PlayCo(cinematicBinding, hideUI, onFinish);
				StartCoroutine(routine);
			}
			else
				Debug.LogErrorFormat("[Cinematic Scene] Could not find valid cinematic binding of type '{0}' in scene '{1}'.", cinematicBindingType, SceneManager.GetActiveScene().name);
		}

		private IEnumerator PlayCo(CinematicBinding cinematicBinding, bool hideUI, Action<bool> onFinish)
		{
			// Turn off all other bindings
			foreach (var binding in cinematicBindings)
			{
				if (binding.playableDirector)
					binding.playableDirector.gameObject.SetActive(binding == cinematicBinding);
			}

			currentPlayableDirector = cinematicBinding.playableDirector;
			currentPlayableDirector.time = 0.0f;
			// Rewinds and evaluates frame zero so the opening pose shows while PlayCo waits for
			// the reset and loading.
			currentPlayableDirector.DeferredEvaluate();
			SetUIHidden(hideUI);

			// Defer the start just to let the UI catch up...
			while (!isReset)
				yield return null;

			// Wait until all cinematic effects that are loading are loaded
			while (IsLoading)
				yield return null;

			// The event carries the type and data stored by Setup, not the binding passed to Play.
			onCinematicStarted?.Invoke(this, currentCinematicBindingType, currentCinematicData);

			// Let's play this cinematic puppy!
			currentPlayableDirector.Play();
			var skipped = false;
			// Ends when the director is cleared, stops playing, or reaches its duration.
			while (currentPlayableDirector != null && currentPlayableDirector.state == PlayState.Playing && currentPlayableDirector.time < currentPlayableDirector.duration)
			{
				yield return null;

				// Check for skipping
				if (GetInputDownSkip())
				{
					currentPlayableDirector.Stop();
					// Skipping evaluates half a frame before the end, then exactly the end on the
					// next frame; with duration 10 and deltaTime 0.02 that is 9.99, then 10.
					currentPlayableDirector.time = currentPlayableDirector.duration - Time.deltaTime * 0.5f;
					currentPlayableDirector.Evaluate();

					yield return null;

					if (currentPlayableDirector != null)
					{
						currentPlayableDirector.time = currentPlayableDirector.duration;
						currentPlayableDirector.Evaluate();
					}

					skipped = true;
					break;
				}
			}

			// Cleared before the events fire, so handlers see IsPlaying as false.
			routine = null;
			currentPlayableDirector = null;

			onCinematicFinished?.Invoke(this, currentCinematicBindingType, currentCinematicData);
			// True only when skip input ended playback; a normal end passes false.
			onFinish?.Invoke(skipped);
		}

		public void Stop()
		{
			// Only acts while a director is current; it fires neither the finished event nor
			// onFinish.
			if (currentPlayableDirector != null)
			{
				if (routine != null)
					StopCoroutine(routine);
				currentPlayableDirector.Stop();
				currentPlayableDirector = null;
			}
		}

		/// <summary>
		/// Stopping PlayCo here means its onFinish callback is never called; only
		/// onCinematicFinished fires, from SkipToLastFrameCo.
		/// </summary>
		public void SkipToLastFrame()
		{
			if (currentPlayableDirector != null)
			{
				if (routine != null)
					StopCoroutine(routine);
				StartCoroutine(SkipToLastFrameCo());
			}
		}

		private IEnumerator SkipToLastFrameCo()
		{
			// Defer the start just to let the UI catch up...
			while (!isReset)
				yield return null;

			// Wait until all cinematic effects that are loading are loaded
			while (IsLoading)
				yield return null;

			// One more frame passes before the jump so the director's deferred evaluation can run
			// first.
			yield return null;

			currentPlayableDirector.Stop();
			currentPlayableDirector.time = currentPlayableDirector.duration - Time.deltaTime * 0.5f;
			currentPlayableDirector.Evaluate();

			yield return null;

			// The director is left current after the jump; only Stop or a finished PlayCo clears
			// it.
			currentPlayableDirector.time = currentPlayableDirector.duration;
			currentPlayableDirector.Evaluate();
			onCinematicFinished?.Invoke(this, currentCinematicBindingType, currentCinematicData);
		}

		public void SetUIHidden(bool hidden)
		{
			// Without a UI camera, nothing changes: isUIHidden, the cursor and the action blocking
			// all stay as they were.
			if (uiCamera == null)
			{
				Debug.LogWarning("Cannot hide/show UI because could not find the UI camera.");
				return;
			}

			if (hidden)
				uiController.SetControllerUICursorActive(false);

			// Turn off all UI
			uiCamera.SetActive(!hidden);
			// UI actions stay blocked for as long as the UI is hidden.
			uiController.SetActionsBlocked(hidden);

			isUIHidden = hidden;
		}

		private bool GetInputDownSkip()
		{
			// Skipping needs both the skippable flag and an action set; missing either counts as
			// no input.
			if (!isSkippable)
				return false;

			if (actionSet == null)
				return false;

			return actionSet.WasPressed(UIAction.Mission_Gameplay_Skip);
		}

		/// <summary>
		/// Iterates over all CinematicBindings to set the ControlTrack mapping.
		/// </summary>
		public void SetControlTrackReferenceOnAll(string streamName, GameObject reference)
		{
			foreach (var binding in cinematicBindings)
				if (binding.playableDirector != null)
					SetControlTrackReference(streamName, reference, binding.playableDirector);
		}

		/// <summary>
		/// Sets the ControlTrack mapping on the given playable director.
		/// </summary>
		public void SetControlTrackReference(string streamName, GameObject reference, PlayableDirector playableDirector)
		{
			if (playableDirector.playableAsset == null)
				return;

			// For each output with this stream name that is a ControlTrack, every
			// ControlPlayableAsset clip on it has its exposed source object set to the reference,
			// on this director only.
			foreach (var output in playableDirector.playableAsset.outputs)
				if (output.streamName == streamName)
					if (output.sourceObject is ControlTrack track && track != null)
						foreach (TimelineClip item in track.GetClips())
							if (item.asset is ControlPlayableAsset asset)
								playableDirector.SetReferenceValue(asset.sourceGameObject.exposedName, reference);
		}

		/// <summary>
		/// Iterates over all CinematicBindings to set the Generic Binding mapping.
		/// </summary>
		public void SetGenericBindingOnAll(string streamName, GameObject reference)
		{
			foreach (var binding in cinematicBindings)
				if (binding.playableDirector != null)
					SetGenericBinding(streamName, reference, binding.playableDirector);
		}

		/// <summary>
		/// Sets the Generic Binding mapping on the given playable director.
		/// </summary>
		public void SetGenericBinding(string streamName, GameObject reference, PlayableDirector playableDirector)
		{
			if (playableDirector.playableAsset == null)
				return;

			// Binds every output with a matching stream name, whatever its track type.
			foreach (var output in playableDirector.playableAsset.outputs)
				if (output.streamName == streamName)
					playableDirector.SetGenericBinding(output.sourceObject, reference);
		}
	}
}
