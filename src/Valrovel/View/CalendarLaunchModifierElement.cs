/*
 * Shows the launch recommendation for the selected turn: title, description key, reliability
 * percentage and the colours of two side backgrounds. The player mission and its launch window are
 * cached from onPlayerMissionUpdated, and each onSelectedTurnUpdated asks the simulation for the
 * recommendation at that turn and redraws. A selected-turn event therefore needs a player mission
 * to have arrived first.
 */
namespace Valrovel.View {
	using System.Linq;
	using UnityEngine;
	using UnityEngine.UI;

	using Valrovel.Common.Utilities;

	public class CalendarLaunchModifierElement : ScreenElement<CalendarScreen> {
		[System.Serializable]
		private struct Background {
			public Image image;
			public Color optimalColor;
			public Color subOptimalColor;
			public Color invalidColor;
		}

		[SerializeField]
		private Image icon = default;
		[SerializeField]
		private TextSetter modifierAmountText = default;
		[SerializeField]
		private TextSetter modifierTitleText = default;
		[SerializeField]
		private AutoLocalise modifierDescriptionText = default;

		[Header("Backgrounds")]
		[SerializeField]
		private Background left = default;
		[SerializeField]
		private Background right = default;


		private Mission mission;
		private Data.MissionTemplate.LaunchWindow launchWindow;

		public override void AstroInitialise(Controller astroController) {
			base.AstroInitialise(astroController);

			CalendarScreen.onPlayerMissionUpdated  += OnPlayerMissionUpdated;
			CalendarScreen.onSelectedTurnUpdated += OnSelectedTurnUpdated;
		}

		private void OnDestroy() {
			CalendarScreen.onPlayerMissionUpdated  -= OnPlayerMissionUpdated;
			CalendarScreen.onSelectedTurnUpdated -= OnSelectedTurnUpdated;
		}

		private void OnPlayerMissionUpdated(Mission mission) {
			this.mission = mission;
			launchWindow = client.simulation.GetAgencyLaunchWindow(agency, mission.template.planetaryBody);
		}

		private void OnSelectedTurnUpdated(int turn) {
			var recommendation = client.simulation.GetAgencyLaunchRecommendation(agency,
				launchWindow,
				turn,
				mission.vehicle.vehicleUpgrade,
				new Model.ConstructionTraits.ConstructionTrait[] {
					mission.vehicle.ConstructionTrait,
					mission.Payload?.ConstructionTrait
				});

			if (modifierTitleText) {
				// Keys are built from the enum name, e.g. LaunchDate_Optimal and
				// LaunchDate_Optimal_Desc.
				modifierTitleText.text = Localisation.instance.Localise(string.Format("LaunchDate_{0}", recommendation));
			}

			if (modifierDescriptionText) {
				// The description component receives its key through its tag field rather than its
				// text.
				modifierDescriptionText.tag = string.Format("LaunchDate_{0}_Desc", recommendation);
			}

			switch (recommendation) {
				case Data.LaunchRecommendation.Optimal:{
					modifierAmountText.gameObject.SetActive(true);

					int reliability = CalculateVehicleReliability(Data.LaunchRecommendation.Optimal, turn);
					modifierAmountText.text = Localisation.instance.Localise("PercentageValue", "value", reliability);

					left.image.color  = left.optimalColor;
					right.image.color = right.optimalColor;
					break;
				}

				case Data.LaunchRecommendation.SubOptimal: {
					// The modified value for SubOptimal is rounded and passed to the description
					// as its "value" variable.
					var value = MathUtility.RoundToInt(client.simulation.GetLaunchRecommendationModifiedValue(Data.LaunchRecommendation.SubOptimal, mission.vehicle));

					modifierAmountText.gameObject.SetActive(true);

					int reliability = CalculateVehicleReliability(Data.LaunchRecommendation.SubOptimal, turn);
					modifierAmountText.text = Localisation.instance.Localise("PercentageValue", "value", reliability);

					modifierDescriptionText.variables.Set("value", value);

					left.image.color  = left.subOptimalColor;
					right.image.color = right.subOptimalColor;
					break;
				}

				// Any other recommendation hides the percentage, while title and description still
				// use the keys set above.
				default: {
					modifierAmountText.gameObject.SetActive(false);

					left.image.color  = left.invalidColor;
					right.image.color = right.invalidColor;
					break;
				}
			}
		}

		/// <summary>
		/// Training months run from initialTrainingTurn, or from the current universe turn when
		/// that is negative, up to the given turn, clamped at 0: training started at turn 4 and
		/// queried for turn 9 gives 5 months. The other training fields are copied unchanged.
		/// </summary>
		private int CalculateVehicleReliability(Data.LaunchRecommendation recommendation, int turn) {
			return MathUtility.RoundToInt(client.simulation.GetAgencyVehicleReliability(
				agency,
				mission.vehicle,
				recommendation,
				mission.vehicle.contractor,
				mission.requestMissionType,
				mission.astronauts.ToArray(),
				mission.mutatorEffects,
				mission.Payload,
				new Data.MissionTraining {
					type        = mission.missionTraining.type,
					monthBonus  = mission.missionTraining.monthBonus,
					maxMonths   = mission.missionTraining.maxMonths,
					months      = Mathf.Max(0, turn - (mission.initialTrainingTurn < 0 ? client.simulation.universe.turn : mission.initialTrainingTurn))
				}
			));
		}
	}
}
