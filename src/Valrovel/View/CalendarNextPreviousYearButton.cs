/*
 * Button that jumps the calendar a year back or forward. Each visible-range update sets the year
 * label and stores the year-aligned turn to jump to. A click aligns the calendar there, then
 * reapplies the cached minimum and selected turns.
 */
namespace Valrovel.View {
	using UnityEngine;
	using UnityEngine.UI;

	using Valrovel.Common.Utilities;

	public class CalendarNextPreviousYearButton : ScreenElement<CalendarScreen> {
		public enum EType {
			Previous,
			Next
		}

		[SerializeField]
		private EType  type = default;
		[SerializeField]
		private Button button = default;
		[SerializeField]
		private TextSetter yearText = default;


		private int previousTurn;
		private int nextTurn;
		private int minTurn;
		private int selectedTurn;


		public override void AstroInitialise(Controller astroController) {
			base.AstroInitialise(astroController);

			button.onClick.AddListener(OnClick);

			CalendarScreen.onVisibleRangeUpdated += OnVisibleRangeUpdated;
			CalendarScreen.onMinTurnUpdated      += OnMinTurnUpdated;
			CalendarScreen.onSelectedTurnUpdated += OnSelectedTurnUpdated;
		}

		private void OnDestroy() {
			CalendarScreen.onVisibleRangeUpdated -= OnVisibleRangeUpdated;
			CalendarScreen.onMinTurnUpdated      -= OnMinTurnUpdated;
			CalendarScreen.onSelectedTurnUpdated -= OnSelectedTurnUpdated;
		}

		private void OnMinTurnUpdated(int minTurn) {
			this.minTurn = minTurn;
		}

		private void OnSelectedTurnUpdated(int selectedTurn) {
			this.selectedTurn = selectedTurn;
		}

		private void OnVisibleRangeUpdated(int min, int max) {
			switch (type) {
				case EType.Previous: {
					var date = Data.instance.GetDate(min);
					yearText.text = date.year.ToString();
					// Rounds min down to the start of its twelve-turn year: min 27 gives 27 - 3 =
					// 24.
					previousTurn = min - MathUtility.Modulo(min, 12);
					break;
				}
				case EType.Next: {
					// The label shows the year of the turn twelve past max.
					var date = Data.instance.GetDate(max+12);
					yearText.text = date.year.ToString();
					// Start of the year after max: max 27 gives 24 + 12 = 36.
					nextTurn = max - MathUtility.Modulo(max, 12) + 12;
					break;
				}
			}
		}

		public void OnClick() {
			switch (type) {
				case EType.Previous: Screen.AlignCalendar(previousTurn); break;
				case EType.Next:     Screen.AlignCalendar(nextTurn); break;
			}

			Screen.SetMinTurn(minTurn);
			Screen.TrySelectDate(selectedTurn);

			// The select sound plays only when the last input was not the mouse.
			if (!ActiveInputDeviceTracker.LastSourceWasMouse) {
				AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
			}
		}
	}
}
