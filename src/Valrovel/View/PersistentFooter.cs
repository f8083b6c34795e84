/*
 * Footer bar whose back and continue buttons are driven by an IFooterData set through SetData.
 * SetData shows each button only when the data provides an action and labels the continue button,
 * and the click handlers ask the data for its actions again at click time. Cancel input goes
 * through the back button. Fade returns a tween that callers can run or sequence.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class PersistentFooter : AstroViewElement, IFooter, IDataReceiver<IFooterData>
	{
		[Header("Canvas Group"), SerializeField] private CanvasGroup canvasGroup;

		[Header("Buttons"), SerializeField] private Button backButton;

		[SerializeField] private Button continueButton;

		[Header("Text"), SerializeField] private AutoLocalise continueButtonText;

		private IFooterData data;
		private Tween activeTween;

		public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);

			backButton.onClick.AddListener(Back);
			continueButton.onClick.AddListener(Continue);

			// Cancel goes through InvokeIfEnabled on backButton rather than calling the action
			// directly, and only when a back action exists.
			SetAction(UIAction.Navigate_Cancel, () =>
			{
				Action action = data.BackAction();
				if(action != null)
					InvokeIfEnabled(backButton);
			}, 0);
		}

		protected override void OnVisible()
		{
			base.OnVisible();

			canvas.overrideSorting = true;
		}

		public void SetData(IFooterData data)
		{
			this.data = data;

			backButton.gameObject.SetActive(this.data.BackAction() != null);
			continueButton.gameObject.SetActive(this.data.ContinueAction().action != null);

			// No isInteractable predicate means the continue button is always interactable.
			continueButton.interactable = this.data.ContinueAction().isInteractable == null || this.data.ContinueAction().isInteractable();

			// A null tag falls back to the General_Continue key.
			continueButtonText.tag = this.data.ContinueAction().tag ?? "General_Continue";
		}

		private void Back()
		{
			if(data != null && data.BackAction() != null)
				data.BackAction()();
		}

		private void Continue()
		{
			if(data != null && data.ContinueAction().action != null)
				data.ContinueAction().action();
		}
		
		public Tween Fade(bool fadeIn = false, float time = 0.5f)
		{
			Sequence sequence = DOTween.Sequence();
			sequence.Join(canvasGroup.DOFade(fadeIn ? 1f : 0f, time));

			return sequence;
		}
	}
}
