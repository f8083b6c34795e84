/*
 * Displays one launch event as a UI entry. Populate stores the event id, renames the GameObject
 * after it, sets the tags of the three AutoLocalise texts from the id and rating, passes the
 * launch chance as the "chance" variable, makes the entry fully opaque and then styles it through
 * TrySetSprites. TrySetSprites applies the first ratingSprites entry whose rating matches,
 * colouring the rating text, background, icon background and pattern, toggling the pattern and
 * setting the icon sprite. When no entry matches it logs an error and returns false, leaving the
 * previous styling in place.
 */
using UnityEngine;
using UnityEngine.UI;
using static Valrovel.Mission;
using System.Collections.Generic;
using System;

namespace Valrovel.View.Launch
{
	public class LaunchEventTemplate : MonoBehaviour, IExpandTweenable
	{
		[SerializeField] private Image background, backgroundIcon, pattern, eventIcon;
		[SerializeField] private LocalisationVariables variables;
		[SerializeField] private AutoLocalise eventName, eventRating, eventDesc;
		[SerializeField] private CanvasGroup canvasGroup;

		[Header("Event Sprites")]
		[SerializeField] private List<RatingSprites> ratingSprites;

		[Serializable]
		public class RatingSprites
		{
			public LaunchResult.LaunchEvent.Rating rating;
			public Color backgroundColor;
			public Color iconBackgroundColor;
			public Color patternColor;
			public bool usePattern;
			public Color ratingColor;
			public Sprite ratingSprite;
		}

		private string id;

		public CanvasGroup CanvasGroup => canvasGroup;
		public string Id => id;

		public void Populate(LaunchResult.LaunchEvent launchEvent)
		{
			id = launchEvent.id;
			name = "Event: " + launchEvent.id;
			// The event id serves as the name text's tag, and the same id with "_Desc" appended,
			// e.g. "Abc" becoming "Abc_Desc", serves as the description's tag.
			eventName.tag = launchEvent.id;
			eventDesc.tag = launchEvent.id + "_Desc";
			eventRating.tag = "Launch_Error_Rating_" + launchEvent.rating;

			variables.Set(new object[] { "chance", launchEvent.launchChance });

			CanvasGroup.alpha = 1;
			TrySetSprites(launchEvent.rating, launchEvent.id);
		}

		public bool TrySetSprites(LaunchResult.LaunchEvent.Rating rating, string id)
		{
			foreach (RatingSprites r in ratingSprites)
			{
				if (r.rating == rating)
				{
					// Text
					eventRating.color = r.ratingColor;

					// Sprites
					background.color = r.backgroundColor;
					backgroundIcon.color = r.iconBackgroundColor;
					pattern.color = r.patternColor;
					pattern.gameObject.SetActive(r.usePattern);
					eventIcon.sprite = r.ratingSprite;

					return true;
				}
			}

			Debug.LogErrorFormat("[Launch Events] Error: Sprites not found for event {0} with rating {1}!", id, rating);

			return false;
		}
	}
}
