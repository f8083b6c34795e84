/*
 * Shows the agency's Mars readiness and active research progress as two slider bars, animated
 * together in one DOTween sequence. AstroInitialise subscribes to event-choice, research-change
 * and turn-advance messages, and each of them calls Refresh, which reaches RefreshResearch through
 * _Refresh. OnVisible calls RefreshResearch with immediate set, so the bars snap to their values
 * instead of animating. The two buttons open the research or race-to-Mars screens, except while
 * time is advancing.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using static Valrovel.View.NetMessages;
using Valrovel.Tutorial.Tooltips;

namespace Valrovel.View
{
    /// <summary>
    /// Responsible for displaying Agency research and mars readiness progress
    /// </summary>
	public class HUDResearchDisplay : AstroViewElement, IDataBinding<Agency>, IDataBinding<Data.Research>
	{
		[Header("Mars Readiness Bar")]
		[SerializeField]
		GameObject marsObject;
		[SerializeField]
		TextSetter marsProgress;
		[SerializeField]
		Slider marsSlider;
		[SerializeField]
		Button marsButton;

		[Header("Research Bar")]
		[SerializeField]
		AutoLocalise researchName;
		[SerializeField]
		TextSetter researchProgress;
		[SerializeField]
		Slider researchSlider;
		[SerializeField]
		Button researchButton;
		[SerializeField]
		GameObject inactiveResearchIcon;
		[SerializeField]
		GameObject activeResearchIcon;

		[Header("Tweens")]
		[SerializeField]
		float tweenTime = 0.5f;
		[SerializeField]
		Ease tweenEase = Ease.Linear;

		Tween tween;

		public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);

			astroController.clientStream.Listen<EventOptionChosen>(_ => Refresh());
			astroController.clientStream.Listen<AgencySetActiveResearch>(_ => Refresh());
			astroController.clientStream.Listen<UniverseAdvanceTurn>(_ => Refresh());

			marsButton.onClick.AddListener(EnterMarsReadinessScreen);
			researchButton.onClick.AddListener(EnterResearchScreen);
		}

		protected override void OnVisible()
		{
			base.OnVisible();

			// RefreshResearch reads fields of agency, so nothing is drawn until an agency is
			// bound.
			if (agency == null)
				return;

			RefreshResearch(true);
		}

		protected override void _Refresh()
		{
			base._Refresh();

			// re-use data that already exists in the simulation
			RefreshResearch();
		}

		void RefreshResearch(bool immediate = false)
		{
			// The previous sequence is stopped first so that an unfinished tween cannot keep
			// driving the sliders toward old values.
			if (tween != null)
			{
				tween.Kill();
			}

			var seq = DOTween.Sequence();
			// A duration of zero makes both DOValue tweens jump straight to their targets.
			float tweenTime = immediate ? 0 : this.tweenTime;

			// The Mars bar is hidden entirely until the simulation reports that this agency has
			// unlocked Mars preparation.
			if (astroController.simulation.HasAgencyUnlockedMarsPreparation(agency))
			{
				marsObject.SetActive(true);
				var readinessAmount = agency.marsReadinessCurrent.GetPercentage();
				// The percentage becomes a slider fraction, so a readiness of 45 gives a value of
				// 0.45 and the label "45%".
				var targetProgression = readinessAmount / 100f;
				marsProgress.text = readinessAmount + "%";

				seq.Join(marsSlider.DOValue(targetProgression, tweenTime));
			}
			else
			{
				marsObject.SetActive(false);
			}

			bool researchEnabled = agency.activeResearch != null;
			var completedResearch = 0;
			var researchTarget = 0;
			var completedResearchProgress = client.simulation.GetAgencyCurrentResearchProgress(agency);
			// The assignments inside the expression fill both counters only when research is
			// active. For example, 30 science done and 70 remaining gives a target of 100, a
			// slider value of 0.3 and the label "30 / 100". With no active research, both counters
			// stay 0.
			var researchSliderAmount = researchEnabled ? (float)(completedResearch = completedResearchProgress) / (researchTarget = client.simulation.GetAgencyResearchScienceRemaining(agency, agency.activeResearch) + completedResearchProgress) : 0;

			// #special-rule don't tween when the progress is resetting #juice
			if (researchSliderAmount < researchSlider.value)
				tweenTime = 0;

			// For example, a slider at 0.9 that moves to 0.1 for a new research is set at once
			// rather than sliding backwards.
			seq.Join(researchSlider.DOValue(researchSliderAmount, tweenTime));
			// The tag is used as a localisation key: the research's own name key, or the
			// no-research text.
			researchName.tag = researchEnabled ? "Name_Research_" + agency.activeResearch.id : "hud_no_research_set";
			researchProgress.text = string.Format("{0} / {1}", completedResearch, researchTarget);
			researchProgress.gameObject.SetActive(researchEnabled);
			inactiveResearchIcon.SetActive(!researchEnabled);
			activeResearchIcon.SetActive(researchEnabled);

			// SetUpdate(true) runs the sequence on unscaled time, so a paused or scaled timeScale
			// does not stall the bars. The ease applies to the whole sequence.
			seq.SetUpdate(true).SetEase(tweenEase);
			tween = seq;
		}

		void EnterResearchScreen()
		{
			// Navigation is refused while the turn is advancing.
			if (ClientViewer.GetViewElement<HUDAdvanceTime>().TimeIsAdvancing)
				return;

			astroController.clientViewer.EnterResearchContext();
		}

		void EnterMarsReadinessScreen()
		{
			if (ClientViewer.GetViewElement<HUDAdvanceTime>().TimeIsAdvancing)
				return;

			astroController.clientViewer.EnterRaceToMarsContext();
		}

		Agency IDataBinding<Agency>.GetBinding()
		{
			return this.agency;
		}

		Data.Research IDataBinding<Data.Research>.GetBinding()
		{
			return this.agency.activeResearch;
		}
	}
}
