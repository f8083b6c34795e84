/*
 * Tutorial check that passes while the game UI's current view state equals the configured one.
 */
using Valrovel.View;
using static Valrovel.Data;
using UnityEngine;

namespace Valrovel.Tutorial.Validation
{
	[System.Serializable]
	public class ViewStateTutorialValidation : BaseTutorialValidation
	{
		[Tooltip("The ViewState to compare against")]
		public UIViewState state;
		
		public override bool IsValid(Agency agency, Simulation simulation, Mission mission)
		{
			// Agency and simulation are required even though only the UI state is compared. Any
			// missing input fails the check.
			if (agency == null
			    || simulation == null
			    || Controller.Instance == null
			    || Controller.Instance.gameUI == null
			    || state == null)
			{
				return false;
			}
			
			return Controller.Instance.gameUI.state == state;
		}
	}
}
