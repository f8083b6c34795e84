/*
 * Shows one screen listing a mission's astronauts, and returns to the viewer's default context
 * when the player continues. AstroInitialise wires the continue button and the confirm and cancel
 * actions to Continue. SetupContent fills the name buttons from the mission and hides the solar
 * system's name tags while the screen is open.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Valrovel;
using Valrovel.Tutorial;
using Valrovel.Tutorial.Tooltips;
using Valrovel.View;

namespace Valrovel.View
{
	public class CrewStatusScreen : AstroViewElement
	{
		public enum Source
		{
			Status,
		}

		public enum Mode
		{
			Default,
			Rename
		}

		[Header("Crew")]
		[SerializeField]
		private CrewMemberNameButton[] crewMembers = null;

		[Header("Footer")]
		[SerializeField]
		private Button continueButton = null;

		private List<CrewMember> allCrew;
		
		override public void AstroInitialise(Controller ac)
		{
			base.AstroInitialise(ac);

			continueButton.onClick.AddListener(Continue);

			// Confirm and cancel both just close the screen, and they are bound only for
			// Mode.Default.
			SetAction<Mode>(UIAction.Navigate_Confirm, Continue, Mode.Default);
			SetAction<Mode>(UIAction.Navigate_Cancel, Continue, Mode.Default);
		}


		private void Continue()
		{
			ExitContext();
		}

		private void ExitContext()
		{
			astroController.clientViewer.EnterDefaultContext();
		}

		public void SetupContent(Mission mission)
		{
			allCrew = mission.astronauts;

			int cc = allCrew.Count;

			// Buttons pair with astronauts by index: a 6-button panel with 4 astronauts fills
			// buttons 0 to 3 and hides 4 and 5, and astronauts beyond the button count get no
			// button.
			for (int i = 0, count = crewMembers.Length; i < count; i++)
			{
				CrewMemberNameButton btn = crewMembers[i];

				if (i < cc)
				{
					btn.Populate(this, allCrew[i]);
					btn.gameObject.SetActive(true);
				}
				else
				{
					btn.gameObject.SetActive(false);
				}
			}

			SolarSystemScene solarSystemScene = astroController.scenes.GetController<SolarSystemScene>();
			solarSystemScene.SetNameTagsActive(false);
		}
	}
}
