/*
 * Records which Spacepedia articles are unlocked and whether each has been viewed (false on
 * unlock, true after MarkViewed). LoadFromFile is a coroutine that waits for the asynchronous load
 * and, when loading fails or cannot be parsed, starts over from a new empty state and saves it.
 * Saving is delayed one frame, and repeated Save calls in that frame produce one write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.Spacepedia
{
	[Serializable]
	public class SpacepediaState
	{
		private bool saveScheduled;

		public Dictionary<string, bool> unlockedArticles = new Dictionary<string, bool>();

		private const string SpacepediaPath = "spacepedia/spacepedia.json";

		/// <summary>
		/// Run this as a coroutine; the callback gets the loaded or fresh state once the load
		/// callback has cleared loading.
		/// </summary>
		public static IEnumerator LoadFromFile(Action<SpacepediaState> callback)
		{
			SpacepediaState spacepedia = null;
			bool loading = true;
			SaveLoad.instance.LoadString(SpacepediaPath, delegate(SaveLoad.Outcome outcome, string data)
			{
				if (outcome == SaveLoad.Outcome.Success)
				{
					try
					{
						spacepedia = JSON.Deserialize<SpacepediaState>(data);
					}
					catch
					{
						// something bad happened - data corruption
						// create a new empty data
						spacepedia = new SpacepediaState();
						spacepedia.Save();
					}
				}
				else
				{
					spacepedia = new SpacepediaState();
					spacepedia.Save();
				}

				loading = false;
			});
			
			while (loading)
			{
				yield return null;
			}
			
			callback?.Invoke(spacepedia);
		}
		
		/// <summary>
		/// Always autosaves, passing true as the autosave flag of the overload below.
		/// </summary>
		public void UnlockArticle(bool playToast = true, params string [] articleIDs)
		{
			UnlockArticle(true, playToast, articleIDs);
		}

		/// <summary>
		/// Null or empty IDs and ones already unlocked are skipped; the toast and save happen only
		/// when at least one ID is new, and the toast lists only new IDs.
		/// </summary>
		public void UnlockArticle(bool autosave, bool playToast = true, params string[] articleIDs)
		{
			List<string> ids = new List<string>();
			if(articleIDs == null) return;
			foreach (var id in articleIDs)
			{
				if (!string.IsNullOrEmpty(id) && !unlockedArticles.ContainsKey(id))
				{
					unlockedArticles.Add(id, false);
					ids.Add(id);
				}
			}
			if (ids.Count > 0 & playToast)
				SpacepediaNotification(ids);
			if (ids.Count > 0 & autosave) Save();
		}

		/// <summary>
		/// Unknown IDs are ignored, and this change is not saved until something calls Save.
		/// </summary>
		public void MarkViewed(string id)
		{
			if (unlockedArticles.ContainsKey(id))
				unlockedArticles[id] = true;
		}

		public void Save()
		{
			if (!saveScheduled)
			{
				saveScheduled = true;
				CoroutineSingleton.Start(DelayedSave());
			}
		}

		/// <summary>
		/// The flag is cleared before writing, so a Save made after this point schedules a fresh
		/// write.
		/// </summary>
		IEnumerator DelayedSave()
		{
			yield return null; // delay a frame for the player to see the notification
			saveScheduled = false;
			DoSave();
		}

		void DoSave()
		{
			string spacepedia = JSON.Serialize(this);
			SaveLoad.instance.SaveString(SpacepediaPath, spacepedia, delegate(SaveLoad.Outcome outcome)
			{
			});
		}

		public void SpacepediaNotification(IEnumerable<string> articleIDs)
		{
			if (Valrovel.View.Controller.Instance == null)
				return;
			
			var clientViewer = Valrovel.View.Controller.Instance.clientViewer;
			if (clientViewer == null)
				return;
			
			clientViewer.spacepediaToast.AddArticles(articleIDs);
		}

		public void DisplayToast()
		{
			if (Valrovel.View.Controller.Instance == null)
				return;
			
			var clientViewer = Valrovel.View.Controller.Instance.clientViewer;
			if (clientViewer == null)
				return;
			
			clientViewer.spacepediaToast.Play();
		}
	}
}
