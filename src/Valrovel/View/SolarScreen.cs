using UnityEngine;
using UnityEngine.UI;
using Valrovel.Model;
using Valrovel.Tutorial.Popups;

namespace Valrovel.View
{
	/// <summary>
	/// Solar-system view: opens mission select for a confirmed body and shows the controller label
	/// only while no blocking menu or tutorial popup is up.
	/// </summary>
	public class SolarScreen : AstroViewElement
	{
		public enum Mode { PlanetInfo, MissionSelect, CountryActivity, InstallationInformation, AdvancingTime }

		[Space, Header("Elements")]
		[SerializeField] private ControllerPlanetLabel controllerLabel;

		[Header("UI View States")]
		[SerializeField] private UIViewState navigateState;
		[SerializeField] private UIViewState advancingTimeState;

		[Header("Tutorial Anchor - Resource Display")]
		[SerializeField] private RectTransform tutorialResourceDisplayRecT;

		private SolarSystemScene scene;

		public bool IsNavigationState { get { return astroController.gameUI.state == navigateState; } }

		public RectTransform TutorialResourceAnchor { get { return tutorialResourceDisplayRecT; } }

		public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);

			this.controllerLabel.Initialise();

			this.SetAction(UIAction.Navigate_Cancel, this.EnterNavigateState, Mode.MissionSelect);

			// This local shadows the field, so the field stays unset until OnVisible or
			// EnterNavigateState assigns it in a Switch callback.
			SolarSystemScene scene = astroController.scenes.GetController<SolarSystemScene>();

			// Subscribed once per initialisation; calling AstroInitialise again would attach the
			// handlers a second time.
			scene.OnPlanetaryBodyConfirmed += this.EnterMissionSelectState;
			scene.OnSelectableHighlighted += this.controllerLabel.Set;
		}

		protected override void OnVisible()
		{
			Refresh();
			RefreshGlyphs();
			controllerLabel.Display(ActiveInputDeviceTracker.LastSourceWasController);

			// Force switching to a scene position/rotation
			astroController.scenes.Switch<SolarSystemScene>(s => scene = s);
		}

		private bool glyphsEnabled = true;
		private void SetControllerLabelActive(bool isActive)
		{
			controllerLabel.Display(isActive && ActiveInputDeviceTracker.LastSourceWasController);
		}

		public void EnterNavigateState()
		{
			this.controller.SetViewState(this.navigateState, true);

			// Clearing the selectable view before setting state lets RefreshGlyphs see no stale
			// selection.
			astroController.scenes.Switch<SolarSystemScene>(s => 
			{

				scene = s;

				// Clear out our current selectable view so we update the glyphs properly if it occurs
				// Needs to update the glyphs properly for RefreshGlyphs()
				scene.ClearCurrentSelectableView();
				// Set active so the labels and models update path visibility etc	
				scene.SetState(SolarSystemScene.State.Navigate, true);
				// Enable name tags
				scene.SetNameTagsActive(true);

				// Refresh tutorial popups in case any are queued, e.g. tutorial instructions to perform in navigate state
				RefreshTutorialPopups();
			});
		}

		/// <summary>
		/// Uses the scene field, so it expects OnVisible or EnterNavigateState to have assigned it
		/// first.
		/// </summary>
		public void EnterMissionSelectState(Data.PlanetaryBody body, bool bypassUIEntry)
		{
			ClientViewer viewer = astroController.clientViewer;

			// Close event log if its open
			HUDEventsLog eventsLogHUD = ClientViewer.GetViewElement<HUDEventsLog>();
			eventsLogHUD.EnsureHistoryClosed();

			// Switching to the mission select screen, needs to have any models in to a state where they don't clash with the sidebar.
			scene.SetNameTagsActive(false);

			// Pause highlight animation that occurs currently, if the body selected in the solar scene is in highlighted state
			SolarSystemPlanetaryBodyView foundPlanetaryBody;
			// A body with no view is not an error; the highlight pause is skipped and mission
			// select still opens.
			scene.planetaryBodyViews.TryGetValue(body, out foundPlanetaryBody);

			if (foundPlanetaryBody != null)
			{
				foundPlanetaryBody.PauseHighlight();
			}

			// When bypassUIEntry is true only the scene is prepared and the caller handles
			// entering the mission select context.
			if (!bypassUIEntry)
			{
				viewer.EnterMissionSelectContext(body);
			}
		}

		public void EnterAdvancingTimeState()
		{
			this.controller.SetViewState(this.advancingTimeState, true);
			// Passes false as the second argument, unlike EnterNavigateState, and skips the
			// name-tag and tutorial steps done there.
			scene.SetState(SolarSystemScene.State.Navigate, false);
		}

        /// <summary>
        /// Runs every frame so the label hides as soon as a menu or blocking popup appears and
        /// returns when it closes.
        /// </summary>
        private void Update()
		{
			// Disable for any blocking UI
			if (HUDScreenSelect.MenuOpen || TutorialPopupManager.IsBlocking())
			{
				SetControllerLabelActive(false);
			}
			else
			{
				SetControllerLabelActive(true);
			}
		}
    }
}
