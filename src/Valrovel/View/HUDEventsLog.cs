/*
 * Runs a HUD event log with three sections fed by GameEventLog events. Upcoming events are rebuilt
 * on each refresh and sized to one row when collapsed or to every row when expanded. Each expired
 * event goes both to a short-lived recent popup list and to a history panel. The history panel
 * groups events by turn, keeps the groups sorted newest first and drops groups that fall
 * historyMaxMonths or more turns behind the current turn. The history toggle's listener drives
 * ToggleHistory, so controller actions, cancel input and EnsureHistoryClosed all open or close the
 * panel by flipping the toggle, while a new universe turn closes it directly.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Plugins;
using InControl;
using static Valrovel.View.NetMessages;
using UnityEngine;
using UnityEngine.UI;
using Valrovel.Control;

namespace Valrovel.View
{
	/// <summary>
	/// Holds the history entries for one turn under a month/year header, reusing its own pool of
	/// entry views when the group itself is pooled and set up again for another turn.
	/// </summary>
	public class HUDEventOccurredGroup : MonoBehaviour
	{
		public AutoLocalise autoLocalise;
		public HUDEventOccurred eventOccurred;
		/// <summary>
		/// Created on the first Setup call, so Setup must run before AddHistoryEvent or Clear.
		/// </summary>
		private SimplePooler<HUDEventOccurred> eventPooler;

		public int Turn { get; private set; }
		
		/// <summary>
		/// Frees the entries left from the turn this group showed last, then records the new turn
		/// and points the localised header at that turn's month and year.
		/// </summary>
		public void Setup(int turn)
		{
			if (eventPooler == null)
			{
				eventPooler = new SimplePooler<HUDEventOccurred>(eventOccurred, transform);
			}

			Clear();
			
			Turn = turn;
			
			Data.Date date = Data.instance.GetDate(turn);
			autoLocalise.tag = "Month_Year";
			autoLocalise.variables.Set("month", date.month, "year", date.year);
		}
		
		public void AddHistoryEvent(GameEventLog.GameEvent @event, bool affectsPlayerMilestoneMission = false)
		{
			HUDEventOccurred eventOccurred = eventPooler.Get();
			eventOccurred.Set(@event, null, affectsPlayerMilestoneMission);
			// Index 1 places each new entry right after the child at index 0, so later events are
			// listed above earlier ones.
			eventOccurred.transform.SetSiblingIndex(1);
		}

		public void Clear()
		{
			eventPooler.FreeAll();
		}
	}

	public class HUDEventsLog : AstroViewElement
	{
		[Header("Upcoming Events - Items")]
		[SerializeField] private RectTransform upcomingRect;
		[SerializeField] private RectTransform upcomingParent;
		[SerializeField] private HUDEventElement upcomingTemplate;
		/// <summary>
		/// Height per upcoming row; with the default gap of 2, three rows give 56 * 3 + 2 * 2 =
		/// 172.
		/// </summary>
		[SerializeField] private int upcomingEventHeight = 56;
		[SerializeField] private int additionalPadding = 2;
		[SerializeField] private float tweenTime = 0.5f;
		[SerializeField] private Ease tweenEase = Ease.InOutQuad;

		[Header("Upcoming Events - Control")]
		[SerializeField] private Button expandButton;
		[SerializeField] private bool expandedByDefault;
		[SerializeField] private LayoutElement buttonLayout;
		[SerializeField] private RectTransform innerRect;
		[SerializeField] private CanvasGroup consoleGlyph;
		
		[Header("Recent Events - Items")]
		[SerializeField] private RectTransform recentParent;
		[SerializeField] private HUDEventOccurred recentTemplate;
		
		[Header("Recent Events - Control")]
		[SerializeField] private int maxItems = 20;
		[SerializeField] private float lifetime = 3f;
		[SerializeField] private float historyScrollSensitivity = 1f;

		[Header("History Events - Items")]
		[SerializeField] private GameObject historyObject;
		[SerializeField] private RectTransform historyParent;
		[SerializeField] private ScrollRect historyScroll;
		[SerializeField] private HUDEventOccurredGroup historyEventOccurredGroup;
		[SerializeField] private AutoLocalise historyEmpyText;
		
		[Header("History Events - Control")]
		[SerializeField] private Toggle historyToggle;
		[SerializeField] private Button historyClearEvents;
		[SerializeField] private GameObject historyToggleIconExpanded;
		[SerializeField] private int historyMaxMonths = 12;
		[SerializeField] private GameObject historyPromptClose;
		[SerializeField] private GameObject historyPromptExpand;

		/// <summary>
		/// glyphsEnabled records the state last pushed to these glyphs, so ForceDisabled runs only
		/// when that state changes.
		/// </summary>
		[SerializeField] private UIInputDeviceDisable[] glyphs;
		private bool glyphsEnabled = true;

		private SimplePooler<HUDEventElement> upcomingPooler;
		private SimplePooler<HUDEventOccurredGroup> historyPooler;
		/// <summary>
		/// Kept in creation order, so index 0 is always the oldest popup and is the one trimmed
		/// first.
		/// </summary>
		private readonly List<HUDEventOccurred> recentPooler = new List<HUDEventOccurred>();

		private Tween expansionTween;
		
		private bool expanded;
		
		public bool HistoryActive { get; private set; }
		
		private const float HistoryTweenInTime  = 0.25f;
		private const float HistoryTweenOutTime = 0.15f;
		/// <summary>
		/// Works out to -624, the x position the history panel and its clear button slide in from
		/// and back out to.
		/// </summary>
		private const float HistoryTweenOffset = -26f * 24f;

		private Tween historyTween;
		
		public static event Action<bool> OnEventHistoryToggled;

		/// <summary>
		/// Builds the pools, hides the templates so they never show as entries, and subscribes to
		/// the log. OnEventExpired gets two handlers, so every expired event reaches both the
		/// recent list and the history.
		/// </summary>
		public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);

			upcomingPooler = new SimplePooler<HUDEventElement>(upcomingTemplate, upcomingParent);
			historyPooler = new SimplePooler<HUDEventOccurredGroup>(historyEventOccurredGroup, historyParent);

			upcomingTemplate.gameObject.SetActive(false);
			recentTemplate.gameObject.SetActive(false);
			historyEventOccurredGroup.gameObject.SetActive(false);
			historyObject.gameObject.SetActive(false);
			
			GameEventLog.OnEventLogCreated += ClearPoolers;
			GameEventLog.OnEventsRefreshed += UpdateUpcomingEvents;
			GameEventLog.OnEventExpired += UpdateRecentEvents;
			GameEventLog.OnEventExpired += UpdateHistoryEvents;

			// Any turn advance closes the history and prunes groups that are now too old.
			Controller.Instance.clientStream.Listen<UniverseAdvanceTurn>(message => OnRefreshTurn());
			
			expandButton.onClick.AddListener(ToggleUpcomingExpanded);
			
			SetAction(UIAction.Navigate_Additional_Action_8, ToggleUpcomingExpanded);
			
			historyToggle.onValueChanged.AddListener((bool isOn) => ToggleHistory(isOn));

			// Flips the toggle instead of calling ToggleHistory, so the toggle listener applies
			// the change. The action does nothing while a menu is open or time is advancing.
			SetAction(UIAction.Navigate_Additional_Action_9, () =>
			{
				if (HUDScreenSelect.MenuOpen) return;
				
				if (!ClientViewer.GetViewElement<HUDAdvanceTime>().TimeIsAdvancing)
				{
					historyToggle.isOn = !historyToggle.isOn;
					AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
				}
			});
			historyClearEvents.onClick.AddListener(ClearHistory);
			SetAction(UIAction.Solar_System_Clear_Event_History, () =>
			{
				if (HUDScreenSelect.MenuOpen) return;
				
				if (HistoryActive)
				{
					AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
					ClearHistory();
				}
			});
		}

		protected override void OnVisible()
		{
			base.OnVisible();
			
			// UpdateUpcomingEvents ignores refreshes while this element is hidden, so the log is
			// refreshed for the current turn once it becomes visible.
			Simulation simulation = astroController.simulation;
			simulation.EvaluateMarsPreparationThresholds();
			simulation.EventLog.RefreshEvents(simulation.universe.turn, true);
			
			//Bring it forward so it is drawn on top of the other elements.
			//Called on visible, as the order is set up on awake.
			transform.SetSiblingIndex(transform.parent.childCount - 1);

			ToggleUpcomingButton();
			
			historyPromptClose.SetActive(historyToggle.isOn);
			historyPromptExpand.SetActive(!historyToggle.isOn);
		}

		/// <summary>
		/// Setting isOn raises the toggle's onValueChanged, which closes the panel with the
		/// animation.
		/// </summary>
		public void EnsureHistoryClosed()
		{
			if (historyToggle.isOn) historyToggle.isOn = false;
		}
		
		/// <summary>
		/// Calls ToggleHistory directly rather than through the toggle. On the animated path the
		/// toggle itself is switched off only when the close tween completes.
		/// </summary>
		private void OnRefreshTurn()
		{
			ToggleHistory(false);
			CleanupHistory();
		}

		protected override void OnSourceSwitched(ActiveInputDeviceTracker.SourceType source)
		{
			base.OnSourceSwitched(source);
			ToggleUpcomingButton();
			historyPromptClose.SetActive(historyToggle.isOn);
			historyPromptExpand.SetActive(!historyToggle.isOn);
		}

		/// <summary>
		/// Ignored during history replay and while hidden. The loop condition reads as (oldest
		/// popup complete) or (more than maxItems popups). With maxItems 20, a list of 21 drops to
		/// 20 before the new popup is added.
		/// </summary>
		private void UpdateRecentEvents(GameEventLog.GameEvent @event)
		{
			if (!Host.isReplayingHistory && visible)
			{
				for (; recentPooler.Count > 0 && recentPooler[0].Complete || recentPooler.Count > maxItems; )
				{
					Pooler.instance.Free(recentPooler[0]);
					recentPooler.RemoveAt(0);
				}
				
				HUDEventOccurred eventOccurred = Pooler.instance.Get<HUDEventOccurred>(recentTemplate, recentParent);
				eventOccurred.Set(@event, lifetime, @event.AffectsPlayerMilestoneMission);
				recentPooler.Add(eventOccurred);
			}
		}

		/// <summary>
		/// Prunes first so an expired group is not reused. It then reuses the group for the event's
		/// turn or makes one, sorting descending by turn so index 0 is the newest group and the
		/// last index is the oldest.
		/// </summary>
		private void UpdateHistoryEvents(GameEventLog.GameEvent @event)
		{
			CleanupHistory();
			
			HUDEventOccurredGroup eventOccurredGroup = historyPooler.Find((HUDEventOccurredGroup x) => x.Turn == @event.Turn);
			
			if (eventOccurredGroup == null)
			{
				eventOccurredGroup = historyPooler.Get();
				eventOccurredGroup.Setup(@event.Turn);
				historyPooler.Sort((HUDEventOccurredGroup a, HUDEventOccurredGroup b) => b.Turn.CompareTo(a.Turn));
			}
			
			eventOccurredGroup.AddHistoryEvent(@event, @event.AffectsPlayerMilestoneMission);
			historyEmpyText.gameObject.SetActive(historyPooler.Count == 0);
		}

		/// <summary>
		/// Frees the oldest group from the end while it is too old, which relies on the descending
		/// sort. For example, at turn 30 with historyMaxMonths 12, groups for turn 18 and earlier
		/// are freed and turn 19 is kept. Each pass frees the last group, so the loop depends on
		/// Free reducing Count.
		/// </summary>
		private void CleanupHistory()
		{
			int turn = astroController.simulation.universe.turn;
			while (historyPooler.Count > 0 && historyPooler[^1].Turn <= turn - historyMaxMonths)
			{
				historyPooler[^1].Clear();
				historyPooler.Free(historyPooler[^1]);
			}
			
			historyEmpyText.gameObject.SetActive(historyPooler.Count == 0);
		}

		/// <summary>
		/// Array.Reverse works in place, so the caller's array is reordered as well. Rows are
		/// rebuilt from scratch and the height is set at once, without a tween. For example, three
		/// events give 172 when expanded and 56 when collapsed.
		/// </summary>
		private void UpdateUpcomingEvents(GameEventLog.GameEvent[] topEvents, GameEventLog.GameEvent[] allEvents)
		{
			if (Host.isReplayingHistory || !visible)
				return;

			Array.Reverse(topEvents);
			int turn = astroController.simulation.universe.turn;
			upcomingPooler.FreeAll();
			foreach (GameEventLog.GameEvent e in topEvents)
			{
				upcomingPooler.Get().Set(e, turn);
			}

			int count = expanded ? topEvents.Length : Mathf.Min(topEvents.Length, 1);
			upcomingRect.sizeDelta = new Vector2(upcomingRect.sizeDelta.x, upcomingEventHeight * count + additionalPadding * (count - 1));
			
			ToggleUpcomingButton();
		}

		/// <summary>
		/// Kills any running tween before starting a new one, so repeated presses retarget the
		/// height instead of leaving two tweens fighting. SetUpdate(true) keeps the tween running
		/// independent of Unity's time scale.
		/// </summary>
		private void ToggleUpcomingExpanded()
		{
			if (HUDScreenSelect.MenuOpen) return;
			
			if (ActiveInputDeviceTracker.LastSourceWasController && upcomingPooler.Active.Count > 1)
				AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);

			expanded = !expanded;
			expansionTween?.Kill();
			// Uses the rows already built, since this method does not rebuild the list.
			int count = expanded ? upcomingPooler.Active.Count : Mathf.Min(upcomingPooler.Active.Count, 1);
			Vector2 finalSize = new Vector2(upcomingRect.sizeDelta.x, upcomingEventHeight * count + additionalPadding * (count - 1));
			expansionTween = upcomingRect.DOSizeDelta(finalSize, tweenTime).SetEase(tweenEase).SetUpdate(true);
		}

		/// <summary>
		/// The expand control only matters with two or more rows. Mouse input gets a 42x42 button
		/// with a 21x28 inner icon. Controller input collapses the button to zero size and shows
		/// the console glyph instead.
		/// </summary>
		private void ToggleUpcomingButton()
		{
			bool showExpandButton = upcomingPooler.Active.Count > 1;
			Vector2 size = showExpandButton && !ActiveInputDeviceTracker.LastSourceWasController ? new Vector2(42, 42) : Vector2.zero;
			Vector2 innerSize = showExpandButton && !ActiveInputDeviceTracker.LastSourceWasController ? new Vector2(21, 28) : Vector2.zero;

			buttonLayout.minWidth = size.x;
			buttonLayout.minHeight = size.y;
			buttonLayout.preferredWidth = size.x;
			buttonLayout.preferredHeight = size.y;
			innerRect.sizeDelta = innerSize;
			
			consoleGlyph.alpha = showExpandButton && ActiveInputDeviceTracker.LastSourceWasController ? 1 : 0;
		}
		
		/// <summary>
		/// Advancing time forces the panel closed. Closing an open panel also clears the recent
		/// popups. OnEventHistoryToggled fires only when the state actually changes.
		/// </summary>
		private void ToggleHistory(bool isOn, bool animate = true)
		{
			if (ClientViewer.GetViewElement<HUDAdvanceTime>().TimeIsAdvancing)
				isOn = false;
			
			if (!isOn && HistoryActive)
			{
				ClearRecentEvents();
			}
			
			if (HistoryActive != isOn)
				OnEventHistoryToggled?.Invoke(isOn);
			if (isOn)
			{
				ClientViewer.GetViewElement<HUDScreenSelect>().CloseMenu();
			}
			
			HistoryActive = isOn;
			
			if (HistoryActive)
			{
				// A normalised vertical position of 1 is the top of a ScrollRect. The assignment
				// is deferred through Delay.
				this.Delay(1, () => historyScroll.verticalNormalizedPosition = 1);
			}

			// Uses a non-short-circuit OR. Opening, or any call with no animation, applies the
			// active states at once so the panel exists before it slides in. An animated close
			// defers them to OnComplete so the panel stays visible while it slides out.
			if (!animate | isOn)
			{
				historyToggle.isOn = isOn;
				historyObject.SetActive(isOn);
				historyToggleIconExpanded.SetActive(isOn);
				historyClearEvents.gameObject.SetActive(isOn);
				historyPromptClose.SetActive(isOn);
				historyPromptExpand.SetActive(!isOn);
			}

			if (animate)
			{
				historyTween?.Kill();
				
				if (isOn)
				{
					RectTransform objectRT = historyObject.transform as RectTransform;
					// Sets the start state before tweening: panel and button off to the left, icon
					// width 0, button transparent. The fade starts at 0.125 s and lasts 0.125 s,
					// so it ends together with the 0.25 s slide.
					objectRT.anchoredPosition = new Vector2(HistoryTweenOffset, 0);
					LayoutElement toggleIconLayoutElement = historyToggleIconExpanded.GetComponent<LayoutElement>();
					toggleIconLayoutElement.preferredWidth = 0;
					RectTransform clearEventsRT = historyClearEvents.transform as RectTransform;
					clearEventsRT.anchoredPosition = new Vector2(HistoryTweenOffset, 0);
					CanvasGroup clearEventsCanvasGroup = historyClearEvents.GetComponent<CanvasGroup>();
					clearEventsCanvasGroup.alpha = 0;
					
					historyTween = DOTween.Sequence()
						.SetEase(Ease.OutSine)
						.Insert(0, toggleIconLayoutElement.DOPreferredSize(new Vector2(21, toggleIconLayoutElement.preferredHeight), HistoryTweenInTime))
						.Insert(0, objectRT.DOAnchorPos(Vector2.zero, HistoryTweenInTime))
						.Insert(0, clearEventsRT.DOAnchorPos(Vector2.zero, HistoryTweenInTime))
						.Insert(HistoryTweenInTime / 2f, clearEventsCanvasGroup.DOFade(1, 0.125F))
						.SetUpdate(true)
						.Play();
				}
				else
				{
					RectTransform objectRT = historyObject.transform as RectTransform;
					LayoutElement toggleIconLayoutElement = historyToggleIconExpanded.GetComponent<LayoutElement>();
					RectTransform clearEventsRT = historyClearEvents.transform as RectTransform;
					CanvasGroup clearEventsCanvasGroup = historyClearEvents.GetComponent<CanvasGroup>();
					
					historyTween = DOTween.Sequence()
						.SetEase(Ease.InSine)
						.Insert(0, toggleIconLayoutElement.DOPreferredSize(new Vector2(0, toggleIconLayoutElement.preferredHeight), HistoryTweenOutTime))
						.Insert(0, objectRT.DOAnchorPos(new Vector2(HistoryTweenOffset, 0), HistoryTweenOutTime))
						.Insert(0, clearEventsRT.DOAnchorPos(new Vector2(HistoryTweenOffset, 0), HistoryTweenOutTime))
						.Insert(0, clearEventsCanvasGroup.DOFade(0, 0.075F))
						.SetUpdate(true)
						.OnComplete(() =>
						{
							historyToggle.isOn = isOn;
							historyObject.SetActive(isOn);
							historyToggleIconExpanded.SetActive(isOn);
							historyClearEvents.gameObject.SetActive(isOn);
							historyPromptClose.SetActive(isOn);
							historyPromptExpand.SetActive(!isOn);
						})
						.Play();
				}
			}
		}
		
		/// <summary>
		/// Resets every section when a new event log is created. Setting the toggle off runs
		/// ToggleHistory(false) through its listener.
		/// </summary>
		private void ClearPoolers()
		{
			expanded = expandedByDefault;
			historyToggle.isOn = false;
			upcomingPooler.FreeAll();
			ClearRecentEvents();
			ClearHistory();
		}

		private void ClearRecentEvents()
		{
			while (recentPooler.Count > 0)
			{
				Pooler.instance.Free(recentPooler[0]);
				recentPooler.RemoveAt(0);
			}
		}
		
		private void ClearHistory()
		{
			while (historyPooler.Count > 0)
			{
				historyPooler[0].Clear();
				historyPooler.Free(historyPooler[0]);
			}
			
			historyEmpyText.gameObject.SetActive(historyPooler.Count == 0);
		}

		/// <summary>
		/// Glyphs are force-disabled while a menu is open or a tutorial popup is blocking, and the
		/// toggle is hidden while time advances.
		/// </summary>
		private void Update()
		{
			if (HUDScreenSelect.MenuOpen || Tutorial.Popups.TutorialPopupManager.IsBlocking())
			{
				if (glyphsEnabled)
				{
					glyphsEnabled = false;
					for (int i = 0; i < glyphs.Length; i++)
						glyphs[i].ForceDisabled(true);	
				}	
			}
			else if (!glyphsEnabled)
			{
				glyphsEnabled = true;
				for (int i = 0; i < glyphs.Length; i++)
					glyphs[i].ForceDisabled(false);
			}

			if (astroController != null && astroController.clientViewer != null)
				historyToggle.gameObject.SetActive(!ClientViewer.GetViewElement<HUDAdvanceTime>().TimeIsAdvancing);
			
			if (HistoryActive)
			{
				// Cancel flips the toggle, which closes the history because HistoryActive is true
				// here.
				if (controller.actionSet.WasPressed(UIAction.Navigate_Cancel))
				{
					historyToggle.isOn = !historyToggle.isOn;
					AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
				}
				else
				{
					float d = controller.actionSet.GetDirection(UIAction.Navigate_Scroll).y;
					// Scroll speed is per second. With d = 1, sensitivity 1 and 60 frames a
					// second, each frame moves about 0.0167, so a full scroll takes about one
					// second.
					historyScroll.verticalNormalizedPosition += d * historyScrollSensitivity * Time.deltaTime;
				}
			}
		}
	}
}
