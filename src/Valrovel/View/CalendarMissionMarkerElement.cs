/*
 * Draws the player mission's span on the calendar, from its start column to the selected launch
 * column: a training stage and connecting line, the launch stage at the far end, and a training
 * bonus label. StartX is the element's own CoordsX and EndX is kept at or after it, with both
 * setters redrawing. Selected-turn and align events set the start to the mission's schedule turn,
 * or the current turn when none is set, and the end to the selected turn.
 */
namespace Valrovel.View {
	using System.Linq;
	using UnityEngine;

	using Valrovel.Common;

	public class CalendarMissionMarkerElement : CalendarElement {
		[SerializeField]
		private RectTransform trainingStage = default;
		[SerializeField]
		private RectTransform   launchStage = default;
		[SerializeField]
		private RectTransform         line = default;

		[Header("Modifiers")]
		[SerializeField]
		private RectTransform        trainingModifier = default;
		[SerializeField]
		private TextSetter       trainingModifierText = default;


		public int StartX {
			get {
				return CoordsX;
			}
			set {
				CoordsX = value;
				// Moving the start past the end drags the end along: StartX 8 with endX 6 gives
				// endX 8.
				endX    = Mathf.Max(CoordsX, endX);

				Refresh();
			}
		}

		public int EndX {
			get {
				return endX;
			}
			set {
				// Values before the start are ignored and endX keeps its old value.
				if (value >= CoordsX) {
					endX = value;
					Refresh();
				}
			}
		}


		private int endX;
		private Mission mission;


		public override void AstroInitialise(Controller astroController) {
			base.AstroInitialise(astroController);

			CalendarScreen.onPlayerMissionUpdated += OnPlayerMissionUpdated;
			CalendarScreen.onMinTurnUpdated += OnMinTurnUpdated;
			CalendarScreen.onSelectedTurnUpdated += OnSelectedTurnUpdated;
			CalendarScreen.onAlignCalendar += OnAlignCalendar;
		}

		public override void OnDestroy() {
			base.OnDestroy();

			CalendarScreen.onPlayerMissionUpdated -= OnPlayerMissionUpdated;
			CalendarScreen.onMinTurnUpdated -= OnMinTurnUpdated;
			CalendarScreen.onSelectedTurnUpdated -= OnSelectedTurnUpdated;
			CalendarScreen.onAlignCalendar -= OnAlignCalendar;
		}

		private void OnPlayerMissionUpdated(Mission mission) {
			this.mission = mission;
		}

		private void OnMinTurnUpdated(int minTurn) {
			Refresh();
		}

		private void OnAlignCalendar(int turn) {
			StartX = mission.initialScheduleTurn > -1 ? mission.initialScheduleTurn : Simulation.universe.turn;
			EndX   = Screen.SelectedTurn;
		}

		private void OnSelectedTurnUpdated(int selectedTurn) {
			StartX = mission.initialScheduleTurn > -1 ? mission.initialScheduleTurn : Simulation.universe.turn;
			EndX   = selectedTurn;
		}

		private void Refresh() {
			// For a zero-length span there is no training stage or line, and the launch stage sits
			// at offset 0.
			if (StartX == EndX) {
				trainingStage.gameObject.SetActive(false);
				line.gameObject.SetActive(false);
			} else {
				// The training stage and line appear only for missions with a training type.
				bool isTraining = mission.missionTraining.type != Data.MissionTraining.EType.None;

				trainingStage.gameObject.SetActive(isTraining);
				line.gameObject.SetActive(isTraining);

				var sizeDelta = line.sizeDelta;
				// One grid column of width per turn of span: EndX 7 and StartX 3 give four
				// columns.
				sizeDelta.x = Screen.GridColumnWidth * (EndX - StartX);
				line.sizeDelta = sizeDelta;
			}

				var position = launchStage.anchoredPosition;
				position.x = Screen.GridColumnWidth * (EndX - StartX);
				launchStage.anchoredPosition = position;

				RefreshBonus();
		}

		private void RefreshBonus() {
			if (mission == null || mission.missionTraining.type == Data.MissionTraining.EType.None) {
				trainingModifier.gameObject.SetActive(false);
				trainingModifierText.gameObject.SetActive(false);
				return;
			}

			trainingModifier.gameObject.SetActive(true);
			trainingModifierText.gameObject.SetActive(true);

			{
				var position = trainingModifier.anchoredPosition;
				position.x = Screen.GridColumnWidth * (EndX - StartX);
				trainingModifier.anchoredPosition = position;
			}

			var launchWindow = client.simulation.GetAgencyLaunchWindow(agency, mission.template.planetaryBody);
			var recommendation = client.simulation.GetAgencyLaunchRecommendation(
				agency,
				launchWindow,
				EndX,
				mission.vehicle.vehicleUpgrade,
				new Model.ConstructionTraits.ConstructionTrait[] {
					mission.vehicle.ConstructionTrait,
					mission.Payload != null ? mission.Payload.ConstructionTrait : null
				}
			);

			var modifiedTraining = mission.missionTraining.GetModifiedTraining(mission.vehicle, recommendation, mission.astronauts);
			// MonthBonus times the months from the training start (initialTrainingTurn, or the
			// current turn when negative) to EndX, capped at MonthBonus × MaxMonths: 2 per month,
			// 3 months allowed and 5 months elapsed give min(10, 6) = 6.
			float bonus = Mathf.Min(modifiedTraining.MonthBonus * (EndX - (mission.initialTrainingTurn < 0 ? client.simulation.universe.turn : mission.initialTrainingTurn)), modifiedTraining.MonthBonus * modifiedTraining.MaxMonths);
			string missionTrainingSpriteName = Data.instance.GetMissionTrainingSpriteName(modifiedTraining);
			trainingModifierText.text = string.Format("+{0} % {1}", bonus, missionTrainingSpriteName);
		}
	}
}
