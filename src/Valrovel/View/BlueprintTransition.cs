/*
 * Cross-fades the screen between a caller-supplied camera and a blueprint camera. The incoming
 * camera renders into a screen-sized RenderTexture, which is shown on a RawImage, and DOTween
 * animates the material's _Fade value from 0 to 1. TransitionIn stores the original camera and
 * TransitionOut fades back to it, so IsOn and that stored camera are the state the two calls
 * share. When a fade starts, SetupCrossFadeCameras enables both cameras and the overlay; when it
 * ends, CleanupCrossFadeCameras hides the overlay, disables the source camera and detaches the
 * texture. The remaining methods set the grid rotation, the grid scale and linear fog for the
 * blueprint view.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class BlueprintTransition : MonoBehaviour
	{
		[Header("Cameras")]
		[SerializeField] private Camera blueprintCamera;
		[SerializeField] private Camera transitionCamera;

		[Header("Transition")]
		[SerializeField] private float fadeTime = 1.0f;
		[SerializeField] private Canvas transitionCanvas;
		[SerializeField] private RawImage rawImage;

		[Header("Blueprint")]
		[SerializeField] private Transform blueprintParent;
		[SerializeField] private Transform gridsParent;
		[SerializeField] private GameObject[] blueprintWalls;
		[SerializeField] private AutoRotate vehicleRotator;
		[SerializeField] private float scaleReference = 150f;
		[SerializeField] private Vector3 blueprintAngle = new Vector3(90, 25, 0);

		[Header("Height Measurement")]
		[SerializeField] private Transform linesParent;

		private static readonly int direction = Shader.PropertyToID("_Direction");
		private static readonly int fade = Shader.PropertyToID("_Fade");

		private RenderTexture renderTexture;
		private Camera currentCamera;
		private Tween transitionTween;
		private Tween heightTween;

		public bool IsOn { get; private set; }

		/// <summary>
		/// Turns off the blueprint and transition cameras and hides the overlay canvas, so the
		/// blueprint view stays hidden until TransitionIn runs.
		/// </summary>
		private void Awake() => Disable();

		public void TransitionIn(Camera originalCamera, float rotationSpeed = 0, bool instant = false)
		{
			// Repeat calls while on are ignored, so currentCamera keeps the camera that
			// TransitionOut will return to.
			if (IsOn)
				return;

			currentCamera = originalCamera;
			IsOn = true;
			vehicleRotator.SetAxis(new Vector3(0, rotationSpeed, 0));
			// Completing a running fade with callbacks runs its cleanup first, so its cameras and
			// texture are reset before this fade sets them up again.
			if (transitionTween != null)
				transitionTween.Complete(true);
			var mat = rawImage.material;
			// Both shader values are reset to 0 so every fade starts from the same point.
			mat.SetFloat(direction, 0f);
			mat.SetFloat(fade, 0f);
			var sequence = DOTween.Sequence();
			// With instant set, the duration is 0, so the fade finishes at once but still runs the
			// setup and cleanup callbacks.
			sequence.Join(mat.DOFloat(1f, fade, instant ? 0f : fadeTime)
				.OnStart(() => SetupCrossFadeCameras(currentCamera, blueprintCamera))
				.OnComplete(() => CleanupCrossFadeCameras(currentCamera, blueprintCamera)));
			transitionTween = sequence;
		}

		public void TransitionOut(bool instant = false)
		{
			if (!IsOn)
				return;

			IsOn = false;
			// Stops the vehicle spin that TransitionIn started with rotationSpeed.
			vehicleRotator.SetAxis(Vector3.zero);
			if (transitionTween != null)
				transitionTween.Complete(true);
			var mat = rawImage.material;
			mat.SetFloat(direction, 0f);
			mat.SetFloat(fade, 0f);
			// Mirrors TransitionIn with the roles swapped: the blueprint camera is the source and
			// the stored camera is the target.
			transitionTween = mat.DOFloat(1f, fade, instant ? 0f : fadeTime)
				.OnStart(() => SetupCrossFadeCameras(blueprintCamera, currentCamera))
				.OnComplete(() => CleanupCrossFadeCameras(blueprintCamera, currentCamera));
		}

		public enum GridRotation
		{
			Payload,
			Vehicle
		}
		public GridRotation gridRotation;
		[SerializeField] private Vector3 payloadGridRotation;
		[SerializeField] private Vector3 vehicleGridRotation;

		public void SetGridRotation(GridRotation gridRotation)
		{
			if (gridRotation == GridRotation.Payload)
				blueprintParent.rotation = Quaternion.Euler(payloadGridRotation);
			else
				blueprintParent.rotation = Quaternion.Euler(vehicleGridRotation);
		}

		public void SetScaleReference(float scaleReference)
		{
			this.scaleReference = scaleReference;
			foreach (var wall in blueprintWalls)
				wall.SetActive(scaleReference >= 50f);
		}

		public void ShowVehicleHeight(float height, float distance, float radius)
		{
			// Fog starts four radii past the distance and ends at twice that; for example,
			// distance 10 and radius 2 give a start of 18 and an end of 36.
			SetFog(fogStart = distance + (radius * 4f));
			// Grids scale by height over the reference; for example, height 75 with reference 150
			// gives a scale of 0.5.
			var scale = height / scaleReference;
			gridsParent.localScale = Vector3.one * scale;
		}

		private float fogStart, fogEnd;
		public void SetFog(float start)
		{
			RenderSettings.fogMode = FogMode.Linear;
			fogStart = start;
			fogEnd = fogStart * 2f;
			RenderSettings.fogStartDistance = fogStart;
			RenderSettings.fogEndDistance = fogEnd;
		}

		private void SetupCrossFadeCameras(Camera sourceCam, Camera targetCam)
		{
			try
			{
				// The texture is rebuilt only when it is missing or the screen size has changed,
				// and the old one is released first.
				if (renderTexture == null || renderTexture.width != Screen.width || renderTexture.height != Screen.height)
				{
					if (renderTexture != null)
						renderTexture.Release();
					renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
				}

				// Cleanup releases the texture after each fade, so it has to be created again here
				// before the next fade.
				if (!renderTexture.IsCreated())
					renderTexture.Create();

				sourceCam.enabled = true;
				targetCam.enabled = true;
				// The target camera draws into the texture that the RawImage shows over the source
				// camera's normal output.
				targetCam.targetTexture = renderTexture;
				transitionCamera.enabled = true;
				transitionCanvas.gameObject.SetActive(true);
				rawImage.gameObject.SetActive(true);
				rawImage.texture = renderTexture;
			}
			catch (Exception e)
			{
				// Errors are logged and not rethrown, so a failed setup does not throw out of the
				// tween callback.
				Debug.LogError(e);
			}
		}

		private void CleanupCrossFadeCameras(Camera sourceCam, Camera targetCam)
		{
			try
			{
				transitionCamera.enabled = false;
				transitionCanvas.gameObject.SetActive(false);
				rawImage.gameObject.SetActive(false);
				// Only the source camera is turned off; clearing targetTexture sends the target
				// camera's output back to the screen.
				sourceCam.enabled = false;
				targetCam.targetTexture = null;

				if (renderTexture != null)
					renderTexture.Release();
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}

		private void Disable()
		{
			blueprintCamera.enabled = false;
			transitionCamera.enabled = false;
			transitionCanvas.gameObject.SetActive(false);
		}

		private void OnDisable()
		{
			// Frees the texture's GPU memory when the component is disabled.
			if (renderTexture != null)
				renderTexture.Release();
		}
	}
}
