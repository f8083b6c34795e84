/*
 * Groups a primary popup with an optional chain of follow-ups. IsValid checks only the primary
 * popup's data. Send keeps the chain entries whose own data passes IsValid, puts the primary first
 * and hands the list to TutorialPopupManager.ShowPopups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.Tutorial.Popups
{
	[Serializable]
	public class TutorialPopupSet
	{
		[Tooltip("The primary popup to show in this tutorial popup set")]
		public TutorialPopup primaryPopup;

		[Tooltip("The optional set of popups that will be spawnedin a chain after the primary popup is shown")]
		public TutorialPopup[] popupChain;

		public bool IsValid(Agency agency, Valrovel.View.Simulation simulation, Mission mission)
		{
			if (primaryPopup == null || primaryPopup.popupData == null)
			{
				return false;
			}
			return primaryPopup.popupData.IsValid(agency, simulation, mission);
		}

		public void Send(Agency agency, Valrovel.View.Simulation simulation, Mission mission)
		{
			List<TutorialPopup> popups = new List<TutorialPopup>();
			foreach (TutorialPopup tutorialPopup in popupChain)
			{
				if (tutorialPopup != null && tutorialPopup.popupData != null && tutorialPopup.popupData.IsValid(agency, simulation, mission))
				{
					popups.Add(tutorialPopup);
				}
			}
			// The primary is inserted without a fresh check. Callers test IsValid before calling
			// Send.
			popups.Insert(0, primaryPopup);
			TutorialPopupManager.ShowPopups(popups);
		}
	}
}
