/*
 * Shows the agency's funds, support and science with their incomes, counting each displayed number
 * from its previous value to its new one. AstroInitialise subscribes to many simulation messages
 * that can change resources, and each one calls RefreshResourceDisplay. That method moves the last
 * targets into the starting values, reads new targets, formats the income text, gives the income
 * modifier lists to the two data setters and restarts the AnimateResources coroutine. The
 * coroutine ends by writing the agency's exact values and resizing the solar screen's tutorial
 * anchor to fit the bar. The mode decides whether the bar is interactive, and Update together with
 * OnSourceSwitched decides whether the controller glyph is shown.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Valrovel.Common.Utilities;
using Valrovel.Tutorial.Tooltips;
using Valrovel.Tutorial.Popups;

namespace Valrovel.View
{
    public class HUDResourceElement : AstroViewElement, IDataBinding<Agency>, IDataBinding<Data.Research>
	{
		public enum Mode
		{
			NonSolarSystem,
			SolarSystem
		}

		[Space]

		[SerializeField]
		LayoutGroup layoutGroup;
		[SerializeField]
		RectTransform resourceDisplayRect;
		[SerializeField]
		LocalisationVariables variables;
		[SerializeField]
		GameObject tweenBackground;
		[SerializeField]
		float resourceIncrementDuration = 2;
		[SerializeField]
		CanvasGroup displayBackground;
		[SerializeField]
		GameObject controllerGlyph;
		[SerializeField]
		Button overviewButton;
		[SerializeField]
		ButtonAudio buttonAudio;

		[Space]

		[SerializeField]
		private HUDResourceDataSetter fundsData;
		[SerializeField]
		private HUDResourceDataSetter scienceData;

        /// <summary>
        /// Each Original field is where the counting animation starts, and each Target field is the
        /// agency value read at the latest refresh.
        /// </summary>
        int fundsTarget, supportTarget, fundsOriginal, supportOriginal;
		int scienceTarget, scienceOriginal;

		Simulation Simulation { get { return client.simulation; } }


		/// <summary>
		/// glyphsEnabled is false while the screen-select menu or a blocking tutorial popup is
		/// open. OnSourceSwitched reads it.
		/// </summary>
		bool glyphsEnabled = true;
		/// <summary>
		/// Holds the running counting coroutine so that the next refresh can stop it.
		/// </summary>
		IEnumerator animateFunds;

		private void Update()
		{
			// determine when glyphs need to be suppressed (tear focus away from the submenu) and when they can be restored
			if (HUDScreenSelect.MenuOpen || TutorialPopupManager.IsBlocking())
			{
				// The glyph is re-evaluated only when suppression changes, not every frame, by
				// replaying the last input source through OnSourceSwitched.
				if (glyphsEnabled)
				{
					glyphsEnabled = false;
					OnSourceSwitched(MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.lastSource);
				}
			}
			else
			{
				if (!glyphsEnabled)
				{
					glyphsEnabled = true;
					OnSourceSwitched(MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.lastSource);
				}
			}
		}

		public override void AstroInitialise(Controller ac)
		{
			base.AstroInitialise(ac);
			
			// Every message below may change funds, support or science, so each one triggers a
			// full refresh and animation.
			ListenUpdate<NetMessages.EventOptionChosen>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.EventBackground>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.AgencySetActiveResearch>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.BuildingCreate>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.BuildingDestroy>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.CrewHire>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.CrewDismiss>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.MissionCreate>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.MissionPayloadBuildOrModify>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.MissionPayloadScrap>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.MissionVehicleBuildOrModify>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.MissionVehicleScrap>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.MissionScheduleOrReschedule>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.MissionAbort>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.MissionPhaseFinish>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.MissionFinish>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.UniverseAdvanceTurn>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.AgencyCheat>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.BlockerRemove>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.BaseLayoutCreate>((n) => RefreshResourceDisplay());
			ListenUpdate<NetMessages.ChangeDifficulty>((n) => RefreshResourceDisplay());

			overviewButton.onClick.AddListener(GoToResourceOverview);

			SetAction(UIAction.Navigate_Additional_Action_4, () =>
			{
				InvokeIfEnabled(overviewButton, false);

			}, Mode.SolarSystem);

			HUDEventsLog.OnEventHistoryToggled += OnEventHistoryToggled;

			// Switching input device re-runs OnSourceSwitched, which toggles the glyph and resizes
			// the anchor.
			MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.OnSourceSwitched += OnSourceSwitched;
		}

		private void OnDestroy()
		{
			HUDEventsLog.OnEventHistoryToggled -= OnEventHistoryToggled;
		}

		private void OnEventHistoryToggled(bool isOn)
		{
			var cg = GetComponent<CanvasGroup>();

			// While the event history is open, the bar is drawn at half opacity.
			if (cg)
				cg.alpha = isOn ? 0.5f : 1;
		}

		protected override void OnVisible()
		{
			base.OnVisible();

			if(agency == null)
				return;

			// On becoming visible, the starting values are taken from the agency's current
			// resources.
			fundsOriginal = agency.funds; //update from previous modifications
			supportOriginal = agency.support;
			scienceOriginal = agency.science;

			canvas.overrideSorting = true;
		}

		protected override void _Refresh()
        {
            base._Refresh();

            RefreshResourceDisplay();
        }

		protected override void OnModeSet(int mode)
		{
			base.OnModeSet(mode);

			// Outside the solar system mode, the background is transparent and the button and its
			// audio are disabled.
			bool valid = mode == (int)Mode.SolarSystem;

			displayBackground.alpha = valid ? 1 : 0;
			controllerGlyph.SetActive(valid && ActiveInputDeviceTracker.LastSourceWasController);
			overviewButton.interactable = valid;
			buttonAudio.enabled = valid;
		}

		protected override void OnSourceSwitched(ActiveInputDeviceTracker.SourceType source)
		{
			base.OnSourceSwitched(source);
			
			// The glyph needs three things: suppression lifted, solar system mode, and a last
			// source that is neither mouse nor keyboard.
			controllerGlyph.SetActive(glyphsEnabled && mode == (int)Mode.SolarSystem && (source != ActiveInputDeviceTracker.SourceType.Mouse && source != ActiveInputDeviceTracker.SourceType.Keyboard));

			ResizeTutorialAnchorRectT();		
		}

		void GoToResourceOverview()
		{
			// Opening the overview is refused outside solar system mode, while a menu is open or
			// while time is advancing.
			if (mode != (int)Mode.SolarSystem || HUDScreenSelect.MenuOpen || ClientViewer.GetViewElement<HUDAdvanceTime>().TimeIsAdvancing)
				return;

			if(!ActiveInputDeviceTracker.LastSourceWasMouse)
				AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
			
			// The event history is closed before the resources context is entered.
			ClientViewer.GetViewElement<HUDEventsLog>().EnsureHistoryClosed();
			clientViewer.EnterResourcesContext();
		}

		public void RefreshResourceDisplay()
		{
			if(agency != null)
			{
				// The previous targets become the new starting points, so the numbers count on
				// from what was last aimed at rather than restarting.
				fundsOriginal = fundsTarget;
				supportOriginal = supportTarget;
				scienceOriginal = scienceTarget;

				fundsTarget = agency.funds;
				supportTarget = agency.support;
				scienceTarget = agency.science;

				var supportTier = agency.fundingTier;

				var fundingDict = new Dictionary<string, string>();
				// The funding tier number fills the tierNumber slot of the "Funding_Tier"
				// localisation string.
				fundingDict.Add("tierNumber", supportTier.ToString());
				var supportName = ScriptableObjectSingleton<Localisation>.instance.Localise("Funding_Tier", fundingDict);

				variables.Set("support_tier", supportName);

				System.Collections.Generic.List<Valrovel.Model.Modifiers.ValueModifier> incomeExplanationFunds;
				int incomeFunds = Simulation.GetAgencyIncomeFunds(agency, out incomeExplanationFunds);
				
				System.Collections.Generic.List<Valrovel.Model.Modifiers.ValueModifier> incomeExplanationScience;
				int incomeScience = Simulation.GetAgencyIncomeScience(agency, out incomeExplanationScience);
				
				fundsData.Set(agency, incomeExplanationFunds);
				scienceData.Set(agency, incomeExplanationScience);

				// The sections format positive, negative and zero values: an income of 1500 shows
				// "+1,500", -200 shows "-200", 0 shows "+0", and funds income 12 shows "+12K". The
				// science format has no minus sign in its negative section, so -5 shows "5".
				variables.Set(
					"science_income", incomeScience.ToString("+#,#0;-#,#0;+0"),
					"funds_income", incomeFunds.ToString("+#,#0K;-#,#0K;+0K"),
					"science", agency.science.ToString("#,#0;#,#0;0")
					);

				// Only one counting animation runs at a time. The coroutine lives on the shared
				// coroutine host, so it is stopped there too.
				if (animateFunds != null)
					MonoBehaviourSingleton<CoroutineSingleton>.instance.StopCoroutine(animateFunds);

				animateFunds = AnimateResources();
				MonoBehaviourSingleton<CoroutineSingleton>.instance.StartCoroutine(animateFunds);
			}
		}

		IEnumerator AnimateResources()
		{
			yield return null; // Wait a frame in case tutorial windows need to update

			// The starting values are shown before the counting begins.
			variables.Set("funds", fundsOriginal.ToString("#,#0K"), "support", supportOriginal.ToString("#,#0"), "science", scienceOriginal.ToString("#,#0;#,#0;0"));

			float animationTime = 0;
			float fundsDelta = fundsTarget - fundsOriginal;
			float supportDelta = supportTarget - supportOriginal;
			float scienceDelta = scienceTarget - scienceOriginal;

			while (animationTime < 1)
			{
				// Progress advances in real time regardless of timeScale: with a duration of 2,
				// the loop takes about two seconds to reach 1.
				animationTime += Time.unscaledDeltaTime / resourceIncrementDuration;
				var currentTime = Mathf.Clamp01(animationTime);
				// For example, with an original of 100 and a target of 150, progress 0.5 shows 100
				// + 25 = 125.
				var displayFunds = fundsOriginal + (fundsDelta * currentTime).RoundToInt();
				var displaySupport = supportOriginal + (supportDelta * currentTime).RoundToInt();
				var displayScience = scienceOriginal + (scienceDelta * currentTime).RoundToInt();

				// The background highlight is on while the displayed funds are negative.
				tweenBackground.SetActive(displayFunds < 0);
				variables.Set("funds", displayFunds.ToString("#,#0K"), "support", displaySupport.ToString("#,#0"), "science", displayScience.ToString("#,#0;#,#0;0"));

				yield return null;
			}

			yield return null;

			// After the count, the agency's current values are written directly rather than the
			// stored targets, so the bar matches the agency even if it changed mid-animation.
			variables.Set("funds", agency.funds.ToString("#,#0K"), "support", agency.support.ToString("#,#0"), "science", agency.science.ToString("#,#0;#,#0;0"));
			tweenBackground.SetActive(agency.funds < 0);

			ResizeTutorialAnchorRectT();
		}

	    void ResizeTutorialAnchorRectT()
		{
			// The tutorial anchor takes the layout's preferred width and the display rect's
			// current height, so it covers the bar after the text or glyph changes its size.
			float preferredWidth = layoutGroup.preferredWidth;
			float oldHeight = resourceDisplayRect.sizeDelta.y;

			SolarScreen solarScreen = ClientViewer.GetViewElement<SolarScreen>();
			RectTransform tutorialAnchorRectT = solarScreen.TutorialResourceAnchor;
			tutorialAnchorRectT.sizeDelta = new Vector2(preferredWidth, oldHeight);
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
