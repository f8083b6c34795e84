/*
 * Drives the title scene's camera and Earth globe from the UI state. Cinemachine virtual cameras
 * are switched by priority. PostInitialise subscribes to UI state changes, and each change, or
 * each activation, calls RefreshCamera to pick a camera for the current state. Every frame while
 * active, Update either spins the globe on the title and credits screens or eases it toward the
 * rotation that SetEarthFocus chose for an agency.
 */
using Cinemachine;
using UnityEngine;

namespace Valrovel.View
{
	public class TitleScene : SceneController
	{
		[Header("UI View States")]
		[SerializeField] private UIViewState titleState;
		[SerializeField] private UIViewState creditsState;
		[SerializeField] private UIViewState agencySelectState;

		[Header("Camera")]
		[SerializeField] private new Camera camera;
		[SerializeField] private CinemachineVirtualCamera cameraTitle;
		[SerializeField] private CinemachineVirtualCamera cameraNewgame;
		[SerializeField] private CinemachineVirtualCamera cameraOptions;
		[SerializeField] private CinemachineVirtualCamera cameraCustomise;



		[Header("Earth Agency Select Rotations")]
		[SerializeField] private Transform earthRotationTransform;
		[SerializeField] private EarthAgencyRotation[] earthAgencyRotations;
		[SerializeField][Range(0f, 1f)] private float earthRotationSmoothing;
		[SerializeField] private Animator earthFactionAnimator;

		[Header("Earth Title Screen Rotation")]
		[SerializeField] private float rotateSpeed;
		[SerializeField] private Vector3 rotateAxis;

		#region SceneController Implementation

		// Override PostInitialise

		protected override void PostInitialise()
		{
			base.PostInitialise();
			// Starts on the title camera before any state change arrives.
			TransitionToCamera(cameraTitle);
			astroController.gameUI.OnStateChanged += OnStateChanged;
		}



		// Override SetActive

		public override void SetActive(bool active)
		{
			base.SetActive(active);
			if (active)
				Refresh();
		}



		// Determines if state of cameras should be refreshed
		private void OnStateChanged(UIViewState state)
		{
			if (!active)
				return;

			// Changes that arrive while the scene is inactive are skipped; SetActive(true)
			// refreshes to catch up.
			Refresh();
		}

		#endregion

		#region Refreshers

		// Call on enable and on state change
		private void Refresh()
		{
			RefreshCamera();
		}

		// Refresh camera (call when state changes and active is true)
		public void RefreshCamera()
		{
			if (uiController.state == titleState || uiController.state == creditsState)
			{
				TransitionToCamera(cameraTitle);
				return;
			}

			if (uiController.state == agencySelectState)
			{
				var newGameScreen = ClientViewer.GetViewElement<NewGameScreen>();
				// In agency select, the customise camera is used only when the new-game screen
				// exists and its active element is CustomiseAgency.
				if (newGameScreen && newGameScreen.GetActiveScreenElement() is CustomiseAgency)
					TransitionToCamera(cameraCustomise);
				else
					TransitionToCamera(cameraNewgame);

				return;
			}

			// Any other UI state falls through to the options camera.
			TransitionToCamera(cameraOptions);
		}

		private void TransitionToCamera(CinemachineVirtualCamera targetCamera)
		{
			cameraTitle.Priority = 0;
			cameraNewgame.Priority = 0;
			cameraOptions.Priority = 0;
			cameraCustomise.Priority = 0;

			// Cinemachine goes live with the highest-priority virtual camera, so 10 beats the four
			// that were zeroed.
			targetCamera.Priority = 10;
		}
		#endregion

		#region Earth Rotator

		private Vector3 targetEarthLocalEulerAngles = Vector3.zero;

		public void SetEarthFocus(Agency.Type agencyType, bool immediate = false, bool includeHighlight = true)
		{
			// The first matching entry wins; if none match, the target keeps its previous value.
			for (int i = 0; i < earthAgencyRotations.Length; ++i)
			{
				if (earthAgencyRotations[i].agencyType == agencyType)
				{
					targetEarthLocalEulerAngles = earthAgencyRotations[i].rotation;
					break;
				}
			}

			// When includeHighlight is false, the animator gets Agency.Type.None instead of the
			// chosen agency.
			HighlightFaction(includeHighlight ? agencyType : Agency.Type.None);
			if (immediate)
				earthRotationTransform.localEulerAngles = targetEarthLocalEulerAngles;
		}

		[System.Serializable]
		private struct EarthAgencyRotation
		{
			public Agency.Type agencyType;
			public Vector3 rotation;
		}

		private void HighlightFaction(Agency.Type faction)
		{
			if (earthFactionAnimator == null)
				return;
			// The animator receives the enum's integer value.
			earthFactionAnimator.SetInteger("Agency_Selection", (int)faction);
		}
		#endregion

		#region MonoBehaviour Implementation

		private void Update()
		{
			if (!active)
				return;

			if (uiController.state == titleState || uiController.state == creditsState)
			{
				// Stops rotation from changing position
				earthRotationTransform.rotation = Quaternion.Euler(0, earthRotationTransform.rotation.eulerAngles.y, 0);
				// Order is important if it used '.Rotate'
				earthRotationTransform.Rotate(rotateAxis * rotateSpeed);
			}
			else
			{
				// The blend factor is 1 minus smoothing each frame: 0.9 closes 10% of the
				// remaining angle per frame, 0 snaps straight to the target, and 1 never moves.
				earthRotationTransform.localRotation = Quaternion.Slerp(
					Quaternion.Euler(earthRotationTransform.localEulerAngles),
					Quaternion.Euler(targetEarthLocalEulerAngles), (1f - earthRotationSmoothing));
			}
		}

		#endregion
	}
}
