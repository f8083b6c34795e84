/*
 * An asset describing one tutorial popup: its id, priority, text tags, extra stat keys and
 * validators. IsValid decides whether the popup may be shown: it must be enabled, unseen and
 * accepted by every validator. MarkAsSeen records the id under the "TutorialPopup" stat category,
 * which makes later IsValid calls return false. AddValidator and RemoveValidator edit the
 * validator list.
 */
using System;
using System.Collections.Generic;
using Valrovel.Tutorial.Validation;
using UnityEngine;

namespace Valrovel.Tutorial.Popups
{
	[Serializable]
	[CreateAssetMenu(fileName = "New Tutorial Popup", menuName = "Tutorial/Tutorial Popup")]
	public class TutorialPopupData : ScriptableObject
	{
		[Header("Meta")]
		[Tooltip("A unique id for the tutorial popup")]
		public string id;

		[Tooltip("The priority of tutorial popup, lower number = higher priority")]
		public int priority;

		[Tooltip("Is this popup enabled?")]
		public bool enabled = true;

		[Header("Localisations")]
		[Tooltip("The localisation tag to be used for the popup's header")]
		public string headerTag;

		[Tooltip("The localisation tag to be used for the popup's description")]
		public string descriptionTag;

		[Tooltip("The localisation tag to be used for the popup's description when a gamepad is in use on PC")]
		public string descriptionTagGamepad;

		[Header("Tracking")]
		[Tooltip("The additional game stats keys to send when the tutorial popup is dismissed")]
		public string[] gameStatsSend;

		[Header("Validation")]
		[Tooltip("The validation required for this popup element")]
		public List<BaseTutorialValidation> validators = new List<BaseTutorialValidation>();

		/// <summary>
		/// Only the first call writes anything. Keys in gameStatsSend are stored under the same
		/// category as the id, and null or empty keys are skipped.
		/// </summary>
		public void MarkAsSeen()
		{
			if (!GameStats.HasEntry("TutorialPopup", id))
			{
				GameStats.Set("TutorialPopup", id);
				if (gameStatsSend != null)
				{
					foreach (string statId in gameStatsSend)
					{
						if (!string.IsNullOrEmpty(statId))
						{
							GameStats.Set("TutorialPopup", statId);
						}
					}
				}
			}
		}

		/// <summary>
		/// The cheap checks run first. Validators stop at the first failure, and a null list means
		/// no validation is required.
		/// </summary>
		public bool IsValid(Agency agency, Valrovel.View.Simulation simulation, Mission mission = null)
		{
			if (!enabled)
			{
				return false;
			}
			if (GameStats.HasEntry("TutorialPopup", id))
			{
				return false;
			}
			if (validators != null)
			{
				foreach (BaseTutorialValidation validator in validators)
				{
					if (!validator.IsValid(agency, simulation, mission))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Creates a ScriptableObject of the given type and appends it. It returns the instance so
		/// the caller can configure it.
		/// </summary>
		public BaseTutorialValidation AddValidator(Type type)
		{
			BaseTutorialValidation baseTutorialValidation = ScriptableObject.CreateInstance(type) as BaseTutorialValidation;
			validators.Add(baseTutorialValidation);
			return baseTutorialValidation;
		}

		public void RemoveValidator(BaseTutorialValidation validator)
		{
			if (validators.Contains(validator))
			{
				validators.Remove(validator);
			}
		}
	}
}
