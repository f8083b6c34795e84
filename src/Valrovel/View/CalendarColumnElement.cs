/*
 * One month column of the calendar grid. It subscribes to CalendarScreen's static events in
 * AstroInitialise and caches the minimum turn, the selected turn, the player mission with its
 * launch window, and the AI missions. Each event reruns only the refreshes that depend on what
 * changed, and a change of coordinates reruns all of them. Clicks are passed on through OnClick,
 * with true for a multi-click.
 */
namespace Valrovel.View {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.Events;
	using UnityEngine.UI;

	using Valrovel.Common;

	public class CalendarColumnElement : CalendarElement, IPointerClickHandler {
		public enum EBackgroundState {
			Available,
			Unavailable
		}


		/// <summary>
		/// Alphas per image: A is used on even column x and B on odd, with separate pairs for turns
		/// that can and cannot be chosen.
		/// </summary>
		[Serializable]
		private struct BackgroundStateData {
			public Image   image;
			public float   availableAlphaA;
			public float   availableAlphaB;
			public float unavailableAlphaA;
			public float unavailableAlphaB;
		}


		[Header("Highlight")]
		[SerializeField]
		private GameObject highlightObject = default;

		[Header("Header")]
		[SerializeField]
		private BackgroundStateData header = default;

		[SerializeField]
		private TextSetter monthText = default;
		[SerializeField]
		private TextSetter  yearText = default;
		[SerializeField]
		private Image budgetIcon = default;

		[SerializeField]
		private Color optimalColor     = default;
		[SerializeField]
		private Color subOptimalColor  = default;
		[SerializeField]
		private Color invalidColor     = default;
		[SerializeField]
		private Color unavailableColor = default;


		[Header("Pulse")]
		[SerializeField]
		private int pulseSteps = 5;
		[SerializeField]
		private Image pulse = default;


		[Header("Background")]
		[SerializeField]
		private BackgroundStateData background = default;

		[SerializeField]
		private GameObject unavailable = default;


		[Header("Agency Rows")]
		[SerializeField]
		private CalendarAgencyRowElement agencyRowTemplate = default;


		public Action<bool> OnClick {
			get;
			set;
		}

		/// <summary>
		/// Replaced by the dictionary passed to OnAIMissionsUpdated; one pooled row is drawn per
		/// entry, in the dictionary's enumeration order.
		/// </summary>
		private Dictionary<Agency, Mission> aiMissions = new Dictionary<Agency, Mission>();
		private SimplePooler<CalendarAgencyRowElement> agencyRowPooler;

		private int minTurn;
		private int selectedTurn;

		private Data.MissionTemplate.LaunchWindow launchWindow;
		private Mission mission;


		public override void AstroInitialise(Controller astroController) {
			base.AstroInitialise(astroController);

			highlightObject.SetActive(false);

			// Rows are cloned from the template under the template's parent, so the template
			// itself is hidden and only pool instances are shown.
			agencyRowPooler = new SimplePooler<CalendarAgencyRowElement>(agencyRowTemplate, agencyRowTemplate.transform.parent);
			agencyRowTemplate.gameObject.SetActive(false);

			// Cloning the material lets this column set _MaskStrength without changing the pulse
			// of the other columns sharing the original material.
			pulse.material = new Material(pulse.material);

			CalendarScreen.onMinTurnUpdated            += OnMinTurnUpdated;
			CalendarScreen.onSelectedTurnUpdated       += OnSelectedTurnUpdated;
			CalendarScreen.onPlayerMissionUpdated      += OnPlayerMissionUpdated;
			CalendarScreen.onAIMissionsUpdated         += OnAIMissionsUpdated;
			CalendarScreen.onCalendarRefresh += OnCalendarRefresh;
		}

		private void OnPlayerMissionUpdated(Mission playerMission) {
			mission = playerMission;

			// Depends only on the mission's planetary body; it is reused by every header refresh
			// until the next player mission arrives.
			launchWindow = client.simulation.GetAgencyLaunchWindow(agency, mission.template.planetaryBody);
		}

		private void OnAIMissionsUpdated(Dictionary<Agency, Mission> aiMissions) {
			this.aiMissions = aiMissions;

			RefreshAIMissions();
		}

		private void RefreshAIMissions() {
			// Every row goes back to the pool first, so the rows always match the current
			// aiMissions dictionary.
			agencyRowPooler.FreeAll();

			int i = 0;
			foreach (var pair in aiMissions) {
				var agency  = pair.Key;
				var mission = pair.Value;

				var row = agencyRowPooler.Get();
				// Rows alternate backgrounds by index: 0, 2, 4 use A and 1, 3 use B.
				row.Setup(agency, i++ % 2 == 0 ? CalendarAgencyRowElement.EBackgroundType.A : CalendarAgencyRowElement.EBackgroundType.B);

				// An agency with no mission keeps the hidden icons left by Setup.
				if (mission != null) {
					// Columns after launch at which the mission finishes: duration 3 launching at
					// turn 10 puts Finish on column 12; a duration of 1 or less gives 0, so one
					// column carries both icons.
					int finishOffset = Mathf.Max(0, Simulation.GetMissionDuration(mission.template) - 1);
					if (finishOffset == 0) {
						if (CoordsX == mission.launchTurn) {
							row.SetMissionIcon(agency, CalendarAgencyRowElement.EIconType.Launch|CalendarAgencyRowElement.EIconType.Finish);
						} else {
							row.SetMissionIcon(agency, CalendarAgencyRowElement.EIconType.None);
						}
					} else if (CoordsX == mission.launchTurn) {
						row.SetMissionIcon(agency, CalendarAgencyRowElement.EIconType.Launch);
					} else if (CoordsX == mission.launchTurn+finishOffset) {
						row.SetMissionIcon(agency, CalendarAgencyRowElement.EIconType.Finish);
					} else {
						row.SetMissionIcon(agency, CalendarAgencyRowElement.EIconType.None);
					}
				}
			}
		}

		private void OnMinTurnUpdated(int minTurn) {
			this.minTurn = minTurn;

			RefreshDate();
			RefreshLaunchModifierState();
			RefreshBackgroundState();
			RefreshPulse();
		}

		private void OnSelectedTurnUpdated(int selectedTurn) {
			this.selectedTurn = selectedTurn;

			RefreshHighlight();
			RefreshLaunchModifierState();
			RefreshBackgroundState();
			RefreshPulse();
		}

		private void OnCalendarRefresh() {
			if (this.name.Contains("30")) {
				Debug.Log(this.name);
			}

			RefreshHighlight();
			RefreshLaunchModifierState();
			RefreshBackgroundState();
			RefreshPulse();
		}

		/// <summary>
		/// Runs when the column's grid position changes; since every visual depends on the column's
		/// turn, all of them are redrawn.
		/// </summary>
		protected override void OnCoordinatesUpdated() {
			base.OnCoordinatesUpdated();

			RefreshDate();
			RefreshHighlight();
			RefreshAIMissions();
			RefreshLaunchModifierState();
			RefreshBackgroundState();
			RefreshPulse();
		}

		private void RefreshLaunchModifierState() {
			// Until a player mission with a vehicle and launch window arrives, the header keeps
			// its current colour.
			if (mission == null || mission.vehicle == null || launchWindow == null) {
				return;
			}

			// Turns before the minimum get the unavailable colour without asking the simulation.
			if (CoordsX < minTurn) {
				header.image.color = unavailableColor;
				return;
			}

			var recommendation = client.simulation.GetAgencyLaunchRecommendation(agency,
				launchWindow,
				CoordsX,
				mission.vehicle.vehicleUpgrade,
				new Model.ConstructionTraits.ConstructionTrait[] {
					mission.vehicle.ConstructionTrait,
					mission.Payload != null ? mission.Payload.ConstructionTrait : null
				});

			switch (recommendation) {
				case Data.LaunchRecommendation.Optimal: header.image.color = optimalColor; break;
				case Data.LaunchRecommendation.SubOptimal: header.image.color = subOptimalColor; break;
				default: header.image.color = invalidColor; break;
			}
		}

		private void RefreshHighlight() {
			highlightObject.SetActive(selectedTurn == CoordsX);
		}

		private void RefreshDate() {
			var date = Data.instance.GetDate(CoordsX);
			monthText.text = Localisation.instance.Localise("Month_" + date.month);
			yearText.gameObject.SetActive(date.month == Data.Month.January);
			yearText.text = date.year.ToString();
			budgetIcon.gameObject.SetActive(date.month == Data.Month.January);
		}

		private void RefreshBackgroundState() {
			// Columns at or after minTurn are available: with minTurn 5, column 4 shows the
			// unavailable overlay.
			var newState = CoordsX >= minTurn ? EBackgroundState.Available : EBackgroundState.Unavailable;

			var backgroundColor = background.image.color;
			// Reads the colour set by RefreshLaunchModifierState and replaces only its alpha,
			// which is why each handler runs that method first.
			var headerColor     = header.image.color;
			switch (newState) {
				case EBackgroundState.Available: {
					unavailable.SetActive(false);
					backgroundColor.a = (Coordinates.x % 2 == 0 ? background.availableAlphaA : background.availableAlphaB);
					headerColor.a     = (Coordinates.x % 2 == 0 ? header.availableAlphaA     : header.availableAlphaB);
					break;
				}
				case EBackgroundState.Unavailable: {
					unavailable.SetActive(true);
					backgroundColor.a = (Coordinates.x % 2 == 0 ? background.unavailableAlphaA : background.unavailableAlphaB);
					headerColor.a     = (Coordinates.x % 2 == 0 ? header.unavailableAlphaA : header.unavailableAlphaB);
					break;
				}
			}

			background.image.color = backgroundColor;
			header.image.color     = headerColor;
		}

		private void RefreshPulse() {
			var diff = Mathf.Abs(CoordsX - selectedTurn);
			// Hidden on the selected column itself, farther than pulseSteps away, and before
			// minTurn.
			if (CoordsX < minTurn || diff > pulseSteps || diff == 0) {
				pulse.gameObject.SetActive(false);
				return;
			}
			
			pulse.gameObject.SetActive(true);
			// With pulseSteps 5, a column 2 away gets 1 - 2/5 = 0.6 and one 5 away gets 0.
			var maskStrength = 1f - (diff / (float)pulseSteps);
			pulse.material.SetFloat("_MaskStrength", maskStrength);
		}

		void IPointerClickHandler.OnPointerClick(PointerEventData eventData) {
			// A clickCount above 1 reports a double click as true.
			if (eventData.clickCount > 0) {
				OnClick?.Invoke(eventData.clickCount > 1);
			}
		}

		public override void OnDestroy() {
			base.OnDestroy();

			agencyRowPooler.FreeAll();

			// The events are static, so the handlers are removed here to stop them reaching this
			// destroyed column.
			CalendarScreen.onMinTurnUpdated            -= OnMinTurnUpdated;
			CalendarScreen.onSelectedTurnUpdated       -= OnSelectedTurnUpdated;
			CalendarScreen.onPlayerMissionUpdated      -= OnPlayerMissionUpdated;
			CalendarScreen.onAIMissionsUpdated         -= OnAIMissionsUpdated;
			CalendarScreen.onCalendarRefresh -= OnCalendarRefresh;
		}
	}
}
