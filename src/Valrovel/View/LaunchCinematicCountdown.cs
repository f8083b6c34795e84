/*
 * Runs a launch countdown on a text field, playing one clip of an AudioClipSeries per second. The
 * coroutine runs on the shared CoroutineSingleton, so hiding this GameObject does not stop it.
 * Begin stores the callbacks and starts the timer. When the count reaches zero, preCallback and
 * then callback run and the object hides itself. End stops the count early and runs both callbacks
 * itself. EnsureEnded only stops the coroutine and signals that skipping is finished.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Valrovel.View
{
	public class LaunchCinematicCountdown : MonoBehaviour
	{
		[SerializeField]
		private TMPro.TextMeshProUGUI remainingText;

		private IEnumerator routine;
		private Action callback;
		private Action preCallback;
		private AudioClipSeries audio;
		private float remainingTime;

		public bool Active { get; private set; }
		public bool Paused { get; private set; }

		public void Begin(int startTime, AudioClipSeries audio, Action preCallback, Action callback, float initialDelay = 0.0f, float liftOffDelay = 7.0f)
		{
			this.audio = audio;
			this.preCallback = preCallback;
			this.callback = callback;
			remainingTime = startTime;
			gameObject.SetActive(true);
			Active = true;
			Paused = false;
			UIStateController.InvokeAllowSkipStart();

			routine = Countdown(initialDelay, liftOffDelay);
			MonoBehaviourSingleton<CoroutineSingleton>.instance.StartCoroutine(routine);
		}

		public void End()
		{
			MonoBehaviourSingleton<CoroutineSingleton>.instance.StopCoroutine(routine);
			UIStateController.InvokeAllowSkipFinished();

			preCallback?.Invoke();
			callback?.Invoke();
			audio.Stop();
			remainingTime = 0.0f;
			gameObject.SetActive(false);

			Active = false;
		}

		public void EnsureEnded()
		{
			if (routine != null)
				MonoBehaviourSingleton<CoroutineSingleton>.instance.StopCoroutine(routine);
			UIStateController.InvokeAllowSkipFinished();
		}

		private IEnumerator Countdown(float initialDelay = 0.0f, float liftOffDelay = 7.0f)
		{
			// First countdown to the sound
			remainingText.text = remainingTime.ToString("00:00:00");
			yield return new WaitForSeconds(initialDelay);
			// Clips play from the last index down; with startTime 3 and four clips, index 3 plays
			// after the initial delay, then 2, 1 and 0 at each whole second.
			var index = audio.Length - 1;
			audio.Play(index);
			while (remainingTime > 0.0f)
			{
				// Each step counts down to the next whole second, never below zero; time stands
				// still while Paused is set.
				var nextTarget = Mathf.Max(0.0f, remainingTime - 1.0f);
				while (remainingTime > nextTarget)
				{
					if (!Paused)
						remainingTime -= Time.deltaTime;
					yield return null;
				}

				remainingText.text = remainingTime.ToString("00:00:00");
				if (--index >= 0)
					audio.Play(index);
			}

			preCallback?.Invoke();
			remainingText.text = "00:00:00";
			callback?.Invoke();

			// Skipping is allowed from Begin until the count ends.
			UIStateController.InvokeAllowSkipFinished();

			gameObject.SetActive(false);
			Active = false;
		}
	}
}
