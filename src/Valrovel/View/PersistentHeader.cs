/*
 * Top header showing a title and the agency's funds, funds income, science, science income,
 * support, funding tier and date. AstroInitialise subscribes to twenty network messages that all
 * call Refresh; _Refresh reads new targets from the agency and simulation and restarts the
 * AnimateResources coroutine, which counts the shown numbers from their original values to the
 * targets. SetData must supply data whose ShowResources is true before resources are read or
 * shown. OnVisible snaps the originals to the targets so the header shows final values without
 * animating.
 */
using System.Collections;
using System.Collections.Generic;
using Valrovel.Common.Utilities;
using Valrovel.Model.Modifiers;
using Valrovel.Tutorial.Tooltips;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class PersistentHeader : AstroViewElement, IHeader, IDataReceiver<IHeaderData>,
									IDataBinding<Agency>, IDataBinding<Data.Research>
	{
		[Header("Canvas Group"), SerializeField] private CanvasGroup canvasGroup;

		[Header("Header"), SerializeField] private AutoLocalise title;
		[SerializeField] private LocalisationVariables variables;

		[Header("Funds Background"), SerializeField] private GameObject resourcesObject;

		[SerializeField] private Image fundsBackground;
		[SerializeField] private Color defaultColor;
		[SerializeField] private Color negativeColor;
		[SerializeField] private RectTransform fundsBackgroundRt;
		[SerializeField] private TextMeshProUGUI fundsText;
		[SerializeField] private HorizontalLayoutGroup layoutGroup;

		[Header("Data"), SerializeField] private HUDResourceDataSetter fundsData;
		[SerializeField] private HUDResourceDataSetter scienceData;
		[SerializeField] private float resourceIncrementDuration = 2f;

		// Funds
		private int fundsOriginal;
		/// <summary>
		/// fundsUpdated and fundsIncomeUpdated are written only when an animation finishes, so a
		/// Refresh that cuts one short starts the next from the last finished value, not the partly
		/// shown one.
		/// </summary>
		private int fundsUpdated;
		private int fundsTarget;

		private int fundsIncomeOriginal;
		private int fundsIncomeUpdated;
		private int fundsIncomeTarget;

		// Science
		private int scienceTarget;
		/// <summary>
		/// Science and support have no updated field: their originals are reset only in OnVisible,
		/// so each refresh animates them from the value held when the header was last shown.
		/// </summary>
		private int scienceOriginal;

		private int scienceIncomeOriginal;
		private int scienceIncomeTarget;

		private int supportOriginal;
		private int supportTarget;

		private IEnumerator animateFunds;

		private IHeaderData data;

		public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);

			ListenUpdate<NetMessages.AgencyCheat>(_ => Refresh());
			ListenUpdate<NetMessages.AgencySetActiveResearch>(_ => Refresh());
			ListenUpdate<NetMessages.BaseLayoutCreate>(_ => Refresh());
			ListenUpdate<NetMessages.BlockerRemove>(_ => Refresh());
			ListenUpdate<NetMessages.BuildingCreate>(_ => Refresh());
			ListenUpdate<NetMessages.BuildingDestroy>(_ => Refresh());
			ListenUpdate<NetMessages.CrewDismiss>(_ => Refresh());
			ListenUpdate<NetMessages.CrewHire>(_ => Refresh());
			ListenUpdate<NetMessages.EventBackground>(_ => Refresh());
			ListenUpdate<NetMessages.EventOptionChosen>(_ => Refresh());
			ListenUpdate<NetMessages.MissionAbort>(_ => Refresh());
			ListenUpdate<NetMessages.MissionCreate>(_ => Refresh());
			ListenUpdate<NetMessages.MissionFinish>(_ => Refresh());
			ListenUpdate<NetMessages.MissionPayloadBuildOrModify>(_ => Refresh());
			ListenUpdate<NetMessages.MissionPayloadScrap>(_ => Refresh());
			ListenUpdate<NetMessages.MissionPhaseFinish>(_ => Refresh());
			ListenUpdate<NetMessages.MissionScheduleOrReschedule>(_ => Refresh());
			ListenUpdate<NetMessages.MissionVehicleBuildOrModify>(_ => Refresh());
			ListenUpdate<NetMessages.MissionVehicleScrap>(_ => Refresh());
			ListenUpdate<NetMessages.UniverseAdvanceTurn>(_ => Refresh());
		}

		public void SetData(IHeaderData data)
		{
			this.data = data;

			if(data == null)
			{
				if(title)
					title.gameObject.SetActive(false);

				if(resourcesObject)
					resourcesObject.SetActive(false);

				return;
			}

			if(title)
			{
				string tag = data.GetTitle(out bool ignoreLocalisation);
				// The out flag is inverted into ignoreLocalisation: true means the string is a
				// localisation key written to tag, false means literal text written to text.
				title.ignoreLocalisation = !ignoreLocalisation;
				if(ignoreLocalisation)
					title.tag = tag;
				else
					title.text = tag;

				title.gameObject.SetActive(true);
			}

			if(resourcesObject != null)
				resourcesObject.SetActive(data.ShowResources());
		}

		protected override void OnVisible()
		{
			base.OnVisible();

			fundsOriginal = fundsTarget;
			fundsUpdated = fundsOriginal;

			fundsIncomeOriginal = fundsIncomeTarget;
			fundsIncomeUpdated = fundsIncomeOriginal;

			scienceOriginal = scienceTarget;
			scienceIncomeOriginal = scienceIncomeTarget;

			supportOriginal = supportTarget;

			SetVariables(fundsOriginal, fundsIncomeOriginal, scienceOriginal, scienceIncomeOriginal, supportOriginal);
			EvaluateFundsBackground(fundsOriginal);

			// The resource row is hidden when there is no agency or the data does not want
			// resources.
			if(agency == null || data == null || !data.ShowResources())
				layoutGroup.gameObject.SetActive(false);
			else
				layoutGroup.gameObject.SetActive(true);

			canvas.overrideSorting = true;
		}

		public static void ForceRefresh()
		{
			PersistentHeader header = ClientViewer.GetViewElement<PersistentHeader>();
			if(header)
			{
				header.Refresh();
				// SetData is re-applied with the stored data so title and resource visibility are
				// re-evaluated as well.
				header.SetData(header.data);
			}
		}
		
		protected override void _Refresh()
		{
			base._Refresh();

			// Returning early leaves the old targets in place and starts no animation.
			if(agency == null || data == null || !data.ShowResources())
				return;

			Simulation simulation = astroController.simulation;

			fundsTarget = agency.funds;
			fundsIncomeTarget = simulation.GetAgencyIncomeFunds(agency, out List<ValueModifier> incomeFundsModifiers);

			scienceTarget = agency.science;
			scienceIncomeTarget = simulation.GetAgencyIncomeScience(agency, out List<ValueModifier> incomeScienceModifiers);

			supportTarget = agency.support;

			fundsOriginal = fundsUpdated;
			fundsIncomeOriginal = fundsIncomeUpdated;

			fundsData.Set(agency, incomeFundsModifiers);
			scienceData.Set(agency, incomeScienceModifiers);

			variables.Set("support_tier", ScriptableObjectSingleton<Localisation>.instance.Localise("Funding_Tier",
				new Dictionary<string, string> { { "tierNumber", agency.fundingTier.ToString() } }));
			variables.Set("date", Data.instance.FormatDate(simulation.universe.turn));

			// Stopping the running coroutine keeps a single animation writing the variables.
			if(animateFunds != null)
				MonoBehaviourSingleton<CoroutineSingleton>.instance.StopCoroutine(animateFunds);

			animateFunds = AnimateResources();
			MonoBehaviourSingleton<CoroutineSingleton>.instance.StartCoroutine(animateFunds);
		}

		private IEnumerator AnimateResources()
		{
			// Waits one frame before showing the starting values.
			yield return null;

			SetVariables(fundsOriginal, fundsIncomeOriginal, scienceOriginal, scienceIncomeOriginal, supportOriginal);

			float animationTime = 0f;
			float fundsDelta = fundsTarget - fundsOriginal;
			float fundsIncomeDelta = fundsIncomeTarget - fundsIncomeOriginal;
			float scienceDelta = scienceTarget - scienceOriginal;
			float scienceIncomeDelta = scienceIncomeTarget - scienceIncomeOriginal;
			float supportDelta = supportTarget - supportOriginal;

			while(animationTime < 1f)
			{
				// Uses unscaled time so a zero time scale does not stall the count; with duration
				// 2 at 60 frames a second each frame adds about 0.0083, so the count takes about
				// 120 frames. Example: funds 100 to 150 shows 125 at t = 0.5.
				animationTime += Time.unscaledDeltaTime / resourceIncrementDuration;
				float t = Mathf.Clamp01(animationTime);

				// These locals shadow the fields of the same name; the fields change only after
				// the loop.
				int fundsUpdated = fundsOriginal + MathUtility.RoundToInt(fundsDelta * t);
				int fundsIncomeUpdated = fundsIncomeOriginal + MathUtility.RoundToInt(fundsIncomeDelta * t);
				int scienceUpdated = scienceOriginal + MathUtility.RoundToInt(scienceDelta * t);
				int scienceIncomeUpdated = scienceIncomeOriginal + MathUtility.RoundToInt(scienceIncomeDelta * t);
				int supportUpdated = supportOriginal + MathUtility.RoundToInt(supportDelta * t);

				SetVariables(fundsUpdated, fundsIncomeUpdated, scienceUpdated, scienceIncomeUpdated, supportUpdated);

				EvaluateFundsBackground(fundsUpdated);

				yield return null;
			}

			yield return null;

			Simulation simulation = astroController.simulation;
			this.fundsUpdated = agency.funds;
			this.fundsIncomeUpdated = simulation.GetAgencyIncomeFunds(agency);

			// Final values come from the agency and simulation again rather than the stored
			// targets, so changes since _Refresh still appear.
			SetVariables(agency.funds, simulation.GetAgencyIncomeFunds(agency), agency.science, simulation.GetAgencyIncomeScience(agency), agency.support);
			EvaluateFundsBackground(agency.funds);
		}

		private void SetVariables(int funds, int fundsIncome, int science, int scienceIncome, int support)
		{
			// Examples: funds 1234 shows as 1,234K, -5 as -5K and 0 as 0K; funds income 0 shows as
			// +0K; science income 12 shows as +12.
			variables.Set(
				"funds", funds.ToString("#,#0K;-#,#0K;0K"),
				"funds_income", fundsIncome.ToString("+#,#0K;-#,#0K;+0K"),
				"science", science.ToString("#,#0"),
				"science_income", scienceIncome.ToString("+#,#0;-#,#0;+0"),
				"support", support.ToString("#,#0")
			);
		}
		
		private void EvaluateFundsBackground(int funds)
		{
			fundsBackground.color = funds >= 0 ? defaultColor : negativeColor;

			// Width is the text's preferred width plus left padding plus half the spacing; for
			// example 80 + 10 + 8 / 2 = 94.
			float width = fundsText.preferredWidth + layoutGroup.padding.left + layoutGroup.spacing / 2f;
			fundsBackgroundRt.sizeDelta = new Vector2(width, fundsBackgroundRt.sizeDelta.y);
		}
		
		public Tween Fade(bool fadeIn = false, float time = 0.5f)
		{
			Sequence sequence = DOTween.Sequence();
			sequence.Join(canvasGroup.DOFade(fadeIn ? 1f : 0f, time));

			return sequence;
		}

		Agency IDataBinding<Agency>.GetBinding()
			=> agency;

		/// <summary>
		/// Exposes the agency's active research as this header's research binding.
		/// </summary>
		Data.Research IDataBinding<Data.Research>.GetBinding()
			=> agency.activeResearch;
	}
}
