/*
 * A singleton that queues tutorial popups and shows them one at a time using pooled elements.
 * ShowPopups replaces the queue and starts OpenNext. The coroutine waits for other UI popups and
 * current notifications to clear, then dequeues a popup, marks it seen and opens it. While a popup
 * is shown, a blocker object and an input override are active, and input actions go to the open
 * element. The "Tutorial_Active" stat gates everything: once it is removed, OpenNext only
 * unblocks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Tutorial.Validation;
using Valrovel.View;
using TMPro;
using UnityEngine;

namespace Valrovel.Tutorial.Popups
{
	public class TutorialPopupManager : MonoBehaviour, IInputActionsOverride
	{
		/// <summary>
		/// The first Awake claims this field. Any later manager destroys its own component.
		/// </summary>
		private static TutorialPopupManager instance;

		[Header("Blocker")]
		[SerializeField]
		private UIStateController controller;

		[SerializeField]
		private GameObject blockerObject;

		[Header("Popups")]
		[SerializeField]
		private TutorialPopupElement popupElement;

		[SerializeField]
		private RectTransform tutorialPopupContainer;

		private readonly Queue<TutorialPopup> popupQueue = new Queue<TutorialPopup>();

		private SimplePooler<TutorialPopupElement> popupElementPooler;

		private TutorialPopupElement activePopupElement;

		private Coroutine openNextRoutine;

		private ITutorialBackground bgSetter;

		public UIStateController GetController()
		{
			return controller;
		}

		/// <summary>
		/// True while queued popups remain. It reads through the singleton.
		/// </summary>
		public static bool HasNext => instance.popupQueue.Count > 0;

		public void Awake()
		{
			if (instance != null)
			{
				Object.Destroy(this);
				return;
			}
			blockerObject.SetActive(false);
			popupElementPooler = new SimplePooler<TutorialPopupElement>(popupElement, tutorialPopupContainer, 2, delegate(TutorialPopupElement i)
			{
				i.Initialise(this);
			});
			// The subscription keeps bgSetter in step with UI state changes.
			controller.OnStateChanging += OnStateChanged;
			instance = this;
		}

		public static void CloseAllPopups()
		{
			if (!(instance == null))
			{
				instance.CloseAllPopups_INTERNAL();
			}
		}

		[ContextMenu("Close all popups")]
		private void CloseAllPopups_INTERNAL()
		{
			// Pool and queue are cleared inside the close callback, so that cleanup happens only
			// when the close calls back. With nothing open, they are cleared at once.
			if (activePopupElement != null)
			{
				activePopupElement.Close(delegate
				{
					popupElementPooler.FreeAll();
					ClearQueue();
				});
			}
			else
			{
				popupElementPooler.FreeAll();
				ClearQueue();
			}
		}

		/// <summary>
		/// States without entries leave bgSetter unchanged. Any other state replaces it with the
		/// instance of the first entry whose element is an ITutorialBackground, or with null.
		/// </summary>
		private void OnStateChanged(UIViewState state)
		{
			if (!(state == null) && state.entries != null && state.entries.Length != 0)
			{
				ITutorialBackground tutorialBackground = null;
				UIViewState.Entry entry = System.Array.Find(state.entries, (UIViewState.Entry e) => e.element is ITutorialBackground);
				if (entry != null && entry.element != null)
				{
					tutorialBackground = controller.ElementPrefabInstances[entry.element] as ITutorialBackground;
				}
				bgSetter = tutorialBackground;
			}
		}

		/// <summary>
		/// When a confirmation popup can be shown, disabling waits for the confirm option.
		/// Otherwise it happens at once. Removing "Tutorial_Active" stops further popups from
		/// opening.
		/// </summary>
		public void DisableTutorial(TutorialPopupElement element)
		{
			if (!TryOpenConfirmationPopup(delegate
			{
				GameStats.RemoveEntry("Tutorial", "Tutorial_Active");
				TryRefreshObjectiveList();
				element.Close(MarkAsFree);
				activePopupElement = null;
			}))
			{
				GameStats.RemoveEntry("Tutorial", "Tutorial_Active");
				TryRefreshObjectiveList();
				element.Close(MarkAsFree);
				activePopupElement = null;
			}
		}

		private static bool TryOpenConfirmationPopup(System.Action callback)
		{
			if (Controller.Instance == null || Controller.Instance.clientViewer == null)
			{
				return false;
			}
			ClientViewer clientViewer = Controller.Instance.clientViewer;
			GenericPopupElement genericPopupPrefab = clientViewer.genericPopupPrefab;
			// The cancel option has no callback, so cancelling leaves the tutorial active.
			clientViewer.GetPopup(genericPopupPrefab, true, true).Setup("Tutorial_DisableTutorial_Title", "Tutorial_DisableTutorial_Message", new GenericPopupElement.Option("Tutorial_DisableTutorial_Cancel", UIAction.Navigate_Cancel, null), new GenericPopupElement.Option("Tutorial_DisableTutorial_Confirm", UIAction.Navigate_Additional_Action_1, callback));
			return true;
		}

		private static bool TryRefreshObjectiveList()
		{
			if (Controller.Instance == null || Controller.Instance.clientViewer == null)
			{
				return false;
			}
			HUDObjectiveList viewElement = ClientViewer.GetViewElement<HUDObjectiveList>();
			if (viewElement != null)
			{
				viewElement.Refresh();
				return true;
			}
			return false;
		}

		public static void ShowPopups(IEnumerable<TutorialPopup> popups)
		{
			if (instance == null)
			{
				Debug.LogError("[Tutorial Popup Manager] No instance found.");
				return;
			}
			// While a popup is open, the new set is dropped rather than queued.
			if (instance.activePopupElement != null)
			{
				return;
			}
			instance.ClearQueue();
			foreach (TutorialPopup popup in popups)
			{
				instance.popupQueue.Enqueue(popup);
			}
			instance.OpenNext(newSequence: true);
		}

		public void OpenNext(bool newSequence = false)
		{
			if (!GameStats.HasEntry("Tutorial", "Tutorial_Active"))
			{
				SetBlocking(blocking: false);
			}
			else
			{
				// Stops any earlier wait so that only one routine can dequeue.
				if (openNextRoutine != null)
				{
					StopCoroutine(openNextRoutine);
				}
				openNextRoutine = StartCoroutine(OpenNextRoutine(newSequence));
			}
		}

		private IEnumerator OpenNextRoutine(bool newSequence)
		{
			// Checks once per frame until no UI popups are active or waiting and no notifications
			// are pending.
			while (controller.popupsActive || controller.popupsWaiting || HasPendingNotifications())
			{
				yield return null;
			}
			if (HasNext)
			{
				SetBlocking(blocking: true);
				TutorialPopup tutorialPopup = popupQueue.Dequeue();
				// The popup is marked seen when dequeued, before the player dismisses it.
				tutorialPopup.popupData.MarkAsSeen();
				activePopupElement = popupElementPooler.Get();
				activePopupElement.CacheBackgroundSetter(bgSetter);
				activePopupElement.Open(tutorialPopup, newSequence);
			}
			else
			{
				// An empty queue ends the sequence: nothing is active and input is unblocked.
				activePopupElement = null;
				SetBlocking(blocking: false);
			}
		}

		/// <summary>
		/// Counts unresolved notifications from the current turn, plus mission notifications. A
		/// missing controller, client, agency, simulation or viewer counts as nothing pending.
		/// </summary>
		private static bool HasPendingNotifications()
		{
			if (Controller.Instance == null || Controller.Instance.activeClient == null)
			{
				return false;
			}
			Agency agency = Controller.Instance.activeClient.agency;
			Valrovel.View.Simulation simulation = Controller.Instance.simulation;
			ClientViewer clientViewer = Controller.Instance.clientViewer;
			if (agency == null || simulation == null || clientViewer == null)
			{
				return false;
			}
			bool hasTurnNotifications = agency.notifications.Any((Data.Notification n) => n.turn == simulation.universe.turn && !n.resolved);
			bool hasMissionNotifications = clientViewer.HasMissionNotifications();
			return hasTurnNotifications || hasMissionNotifications;
		}

		public void MarkAsFree(TutorialPopupElement element)
		{
			popupElementPooler.Free(element);
		}

		private void ClearQueue()
		{
			popupQueue.Clear();
		}

		/// <summary>
		/// Falls back to the controller's gameUI when no controller is set. While blocking, this
		/// manager is the actions override, so input reaches OnActionTriggered.
		/// </summary>
		private void SetBlocking(bool blocking)
		{
			blockerObject.SetActive(blocking);
			if (controller == null && Controller.Instance != null)
			{
				controller = Controller.Instance.gameUI;
			}
			if (controller != null)
			{
				controller.SetActionsOverride(blocking ? this : null);
				if (blocking)
				{
					controller.SetControllerUICursorActive(active: false);
				}
				else
				{
					controller.ResetControllerUICursor();
				}
			}
		}

		public static bool IsBlocking()
		{
			return instance.blockerObject.activeSelf;
		}

		public bool OnActionTriggered(object action, UIActionSet.ETriggerType triggerType)
		{
			// Unity's bool conversion also treats a destroyed element as absent, and false is then
			// returned.
			if (!(bool)activePopupElement)
			{
				return false;
			}
			return activePopupElement.OnActionTriggered(action, triggerType);
		}
	}
}
