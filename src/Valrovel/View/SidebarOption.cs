using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A button on the sidebar of the strategy view.
/// </summary>
namespace Valrovel.View
{
	/// <summary>
	/// Locking does not disable the button; clicks still arrive but actions added through AddAction
	/// are skipped while locked, and the animator controller is swapped to show the locked look.
	/// </summary>
	public class SidebarOption : MonoBehaviour, ISelectHandler, IPointerEnterHandler, IPointerExitHandler, IDeselectHandler
	{
		[SerializeField] private UnityEngine.Animator animator;
		[SerializeField] private Button button;
		[SerializeField] private GameObject infoIcon;
		[SerializeField] private GameObject highlightedInfoIcon;
		[SerializeField] private TextSetter[] infoText;


		[Header("Disabled Message")]
		[SerializeField] private LayoutGroup disabledMessageLayoutController;
		[SerializeField] private LayoutElement disabledMessageLayoutElement;
		[SerializeField] private int maxRows;
		[SerializeField] private float rowHeight;
		[Space]
		[SerializeField] private RectTransform marginInsertRt;
		[SerializeField] private CanvasGroup warningCg;

		private bool IsLocked { get; set; }

		public Button Button => button;

		/// <summary>
		/// The lock is checked when the click happens, not when the listener is added, so actions
		/// added before a later lock are still blocked.
		/// </summary>
		public void AddAction(Action action) => button.onClick.AddListener(() =>
		{
			if (!IsLocked)
			{
				action();
			}
		});

		public void SetLockedState(bool locked, RuntimeAnimatorController defaultController, RuntimeAnimatorController lockedController, CanvasGroup warningCg = null)
		{
			// The passed canvas group always replaces the serialized one, so calling without it
			// clears the warning and hover then shows nothing.
			this.warningCg = warningCg;
			IsLocked = locked;
			animator.runtimeAnimatorController = locked ? lockedController : defaultController;
			if (IsLocked && disabledMessageLayoutController != null)
			{
				SetDisabledMessageBackgroundHeightToRowHeight();
			}
		}

		public void SetButtonActive(bool active) => button.gameObject.SetActive(active);

		/// <summary>
		/// Zero hides both icons, one shows the icons without a number, and two or more also shows
		/// the count text.
		/// </summary>
		public void SetInfoActive(int active)
		{
			infoIcon.SetActive(active > 0);
			highlightedInfoIcon.SetActive(active > 0);
			foreach (var t in infoText)
			{
				t.text = active.ToString();
				t.gameObject.SetActive(active > 1);
			}
		}

		public string GameStatsId => button.name;

		private void ShowHideWarning(bool showHide)
		{
			if (warningCg == null) return;
			warningCg.gameObject.SetActive(showHide);
			warningCg.DOFade(showHide ? 1.0f : 0.0f, 0.2f);
		}


		public void OnPointerEnter(PointerEventData eventData) => ShowHideWarning(IsLocked);
		public void OnPointerExit(PointerEventData eventData) => ShowHideWarning(false);

		public void OnSelect(BaseEventData eventData)
		{
			// Selection events also fire for mouse clicks; only controller navigation should drive
			// the warning here, since the pointer handlers cover the mouse.
			if (!ActiveInputDeviceTracker.LastSourceWasController) return;
			ShowHideWarning(IsLocked);
		}

		public void OnDeselect(BaseEventData eventData)
		{
			if (!ActiveInputDeviceTracker.LastSourceWasController) return;
			ShowHideWarning(false);
		}

		/// <summary>
		/// Snaps the message height up to whole rows: with rowHeight 40, maxRows 4 and a preferred
		/// height of 50, row 1 fails, then row 2 sets minHeight and the loop stops, leaving 80. A height of at
		/// least (maxRows - 1) rows changes nothing.
		/// </summary>
		private void SetDisabledMessageBackgroundHeightToRowHeight() {
			var preferredHeight = disabledMessageLayoutController.preferredHeight;
			for (var i = 1; i < maxRows; i++) {
				if (preferredHeight >= rowHeight * i) continue;
				var minHeight = i * rowHeight;
				disabledMessageLayoutElement.minHeight = minHeight;
				if (marginInsertRt != null) {
					// This is done because the margin that the layout is on isn't large enough to fit the element if opening anim is running. 
					marginInsertRt.sizeDelta = new Vector2(marginInsertRt.sizeDelta.x, minHeight);
				}
				break;
			}
		}
	}
}
