/*
 * Top customisation sub-screen: passes Initialise and Refresh on to each assigned
 * CustomiseAgencyButton, skipping empty slots. Back leaves customisation through
 * CustomiseAgency.Exit, and Continue moves the flow on through CustomiseAgency.Continue.
 */
using UnityEngine;

namespace Valrovel
{
	namespace View
	{
		public class CustomiseAgencyOverview : CustomiseAgencySubScreen
		{
			[Header("Button Mappings")]
			[SerializeField] private CustomiseAgencyButton[] customiseAgencyButtons = null;

			public override void Initialise(CustomiseAgency customiseAgency)
			{
				base.Initialise(customiseAgency);

				foreach(CustomiseAgencyButton button in customiseAgencyButtons)
				{
					// The Unity bool check skips array slots left unassigned or holding destroyed
					// objects.
					if(button) button.Initialise(CustomiseAgency);
				}
			}

			public override void Refresh()
			{
				base.Refresh();

				foreach(CustomiseAgencyButton button in customiseAgencyButtons)
				{
					if(button) button.Refresh();
				}
			}

			public T GetCustomiseAgencyButton<T>() where T : CustomiseAgencyButton
			{
				// Returns the first assigned button of type T in array order, or null when there
				// is none.
				return System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<T>(customiseAgencyButtons));
			}

			public override void OnBack()
			{
				CustomiseAgency.Exit();
			}

			public override void OnContinue()
			{
				CustomiseAgency.Continue();
			}

			public override string GetContinueTag()
			{
				return "General_Continue";
			}
		}
	}
}
