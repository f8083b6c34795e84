/*
 * Base for calendar grid elements that keeps a pixel position and an integer grid coordinate in
 * step through CalendarScreen's conversions. Setting either side stores it, runs the matching
 * virtual hook, then sets the other side from the converted value. forceRefresh is cleared around
 * that nested set so it only proceeds when the converted value differs, which ends the round trip.
 */
namespace Valrovel.View {
	using UnityEngine;

	using Valrovel.Common;

	public class CalendarElement : ScreenElement<CalendarScreen> {
		public Simulation Simulation => client.simulation;

		public RectTransform RectTransform => transform as RectTransform;

		public float PosX {
			get { return position.x; }
			set {
				// With forceRefresh true, the default, an outside assignment always runs even for
				// an unchanged value.
				if (forceRefresh || Mathf.Abs(value - position.x) > Mathf.Epsilon) {
					position.x = value;
					OnPositionUpdated();

					forceRefresh = false;
					CoordsX      = Screen.PositionToCoordinates(position).x;
					forceRefresh = true;
				}
			}
		}

		public float PosY {
			get { return position.y; }
			set {
				if (forceRefresh || Mathf.Abs(value - position.y) > Mathf.Epsilon) {
					position.y = value;
					OnPositionUpdated();

					forceRefresh = false;
					CoordsY      = Screen.PositionToCoordinates(position).y;
					forceRefresh = true;
				}
			}
		}

		public Vector2 Position {
			get { return position; }
			set {
				if (forceRefresh || Vector2.Distance(position, value) > Mathf.Epsilon) {
					position = value;
					OnPositionUpdated();

					forceRefresh = false;
					Coordinates  = Screen.PositionToCoordinates(position);
					forceRefresh = true;
				}
			}
		}

		public int CoordsX {
			get { return coordinates.x; }
			set {
				if (forceRefresh || value != coordinates.x) {
					coordinates.x = value;
					OnCoordinatesUpdated();

					forceRefresh = false;
					PosX         = Screen.CoordinatesToPosition(coordinates).x;
					forceRefresh = true;
				}
			}
		}

		public int CoordsY {
			get { return coordinates.y; }
			set {
				if (forceRefresh || value != coordinates.y) {
					coordinates.y = value;
					OnCoordinatesUpdated();

					forceRefresh = false;
					PosY         = Screen.CoordinatesToPosition(coordinates).y;
					forceRefresh = true;
				}
			}
		}

		public IntVector2 Coordinates {
			get { return coordinates; }
			set {
				if (forceRefresh || value != coordinates) {
					coordinates = value;
					OnCoordinatesUpdated();

					forceRefresh = false;
					PosX         = Screen.CoordinatesToPosition(coordinates).x;
					forceRefresh = true;
				}
			}
		}

		public bool IsInitialised {
			get;
			private set;
		}


		protected bool forceRefresh = true;

		[DisabledIf(true)]
		[SerializeField]
		private IntVector2 coordinates = default;

		private string defaultName;
		private Vector2 position;


		public override void AstroInitialise(Controller astroController) {
			base.AstroInitialise(astroController);

			IsInitialised = true;
			// Kept so OnCoordinatesUpdated can append the coordinates to it and OnDestroy can
			// restore it.
			defaultName = base.name;
			// The y axis is stored negated so position.y grows downward; OnPositionUpdated negates
			// it back when writing the anchored position.
			position = new Vector2(RectTransform.anchoredPosition.x, -RectTransform.anchoredPosition.y);
		}

		protected virtual void OnPositionUpdated() {
			RectTransform.anchoredPosition = new Vector2(position.x, -position.y);
		}

		protected virtual void OnCoordinatesUpdated() {
			base.name = defaultName + " " + coordinates;
		}

		public virtual void OnDestroy() {
			base.name = defaultName;
		}
	}
}
