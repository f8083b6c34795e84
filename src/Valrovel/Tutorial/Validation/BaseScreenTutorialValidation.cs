/*
 * Tutorial check that passes when the base screen, found through ClientViewer, is in the state
 * picked by the state field.
 */
using Valrovel.View;
using System;
using UnityEngine;

namespace Valrovel.Tutorial.Validation
{
    [Serializable]
	public class BaseScreenTutorialValidation : BaseTutorialValidation
    {
		public enum EScreenState
		{
			Default,
			BuildingsList,
			PlaceBuilding,
			MoveBuilding,
			ClearObstructions,
		}

		[Tooltip("The mission plan screen state this is valid for")]
		public EScreenState state;

		public override bool IsValid(Agency agency, View.Simulation simulation, Mission mission)
		{
			if (agency == null || simulation == null)
			{
				return false;
			}

			// If no base screen is available as a view element, the check fails whatever state is
			// chosen.
			BaseScreen baseScreen = ClientViewer.GetViewElement<BaseScreen>();
			if(baseScreen == null)
			{
				return false;
			}

			// Each enum value maps to one state flag on BaseScreen, for example BuildingsList to
			// IsPurchaseState and ClearObstructions to IsDemolitionState.
			switch (state)
			{
				// Default State
				case EScreenState.Default:
					return baseScreen.IsMainState;

				// Buildings List State
				case EScreenState.BuildingsList:
					return baseScreen.IsPurchaseState;

				// Place Building State
				case EScreenState.PlaceBuilding:
					return baseScreen.IsBuildingBuildEditState;

				// Move Building State
				case EScreenState.MoveBuilding:
					return baseScreen.IsBuildingMoveEditState;

				// Clear Obstructions State
				case EScreenState.ClearObstructions:
					return baseScreen.IsDemolitionState;
			}

			return false;
		}
	}
}
