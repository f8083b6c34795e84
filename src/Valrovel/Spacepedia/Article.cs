/*
 * Serializable definition of one Spacepedia article, set up in the inspector with its ID,
 * category, images, optional rocket and payload part IDs, planet and audio. Localisation tags are
 * built from the category and ID, and the static helpers decide which kind of 3D model an article
 * can show.
 */
using System;
using UnityEngine;

namespace Valrovel.Spacepedia
{
	[Serializable]
	public class Article
	{
		public enum Planet
		{
			None,
			Empty,
			Sun,
			Mercury,
			Venus,
			Earth,
			Moon,
			Mars,
			Asteroid,
			Jupiter,
			Saturn,
			Uranus,
			Neptune,
			Pluto
		}

		public enum Category
		{
			General,
			Agency,
			Era,
			Milestone,
			Payload,
			Building,
			Rocketry,
			Space
		}

		[TooltipAttribute(
			"A unique id for each article, is used in the localisation tag so shouldn't contain spaces")]
		public string ID;

		private const string TitleLocalisationTag = "Article_{0}_{1}";
		private const string SummaryLocalisationTag = "Article_{0}_{1}_Summary";
		private const string CategoryLocaliseationTag = "Spacepedia_Category_{0}";

		[TooltipAttribute("The category of articles to which this article belongs - used in tag lookup")]
		public Category category;

		[HeaderAttribute("Non-text Elements")] [TooltipAttribute(
			"The IDs of the images meant to accompany the article - there needs to be an image in the bundle with the name Spr_Spacepedia_*imageID*")]
		public string[] imageIDs;

		[TooltipAttribute("This should be the id of a payload as it appears on the Game Data sheet")]
		public string payloadID;

		[TooltipAttribute("If this payload has a deploy animation we want to be able to play")]
		public bool payloadDeployable;

		[TooltipAttribute("This should be the id of a booster or rocket as it appears on the Game Data sheet")]
		public string boosterID;

		[TooltipAttribute("This should be the id of an upper as it appears on the Game Data sheet")]
		public string upperID;

		[TooltipAttribute("This should be a fairing which appears in GameData and formatted the same way")]
		public string fairingID;

		[TooltipAttribute(
			"This should be the id of a supplementary as it appears on the Game Data sheet - can be left blank")]
		public string suppID;

		[TooltipAttribute(
			"The number of supplementary boosters to be shown, should be 0 if none are wanted")]
		public int suppCount;

		[TooltipAttribute("If the article should display a planet in the spacepedia select it here, otherwise select none")]
		public Planet planet;

		[TooltipAttribute("The game audio clip to be played when viewing the article")]
		public AudioClipId articleAudio = AudioClipId.None;

		/// <summary>
		/// Example: category Rocketry and ID Demo give "Article_Rocketry_Demo"; SummaryTag adds
		/// "_Summary" to it.
		/// </summary>
		public string TitleTag()
		{
			return string.Format(TitleLocalisationTag, category.ToString(), ID);
		}

		public string SummaryTag()
		{
			return string.Format(SummaryLocalisationTag, category.ToString(), ID);
		}

		/// <summary>
		/// Depends only on the category, so all articles in one category share this tag, for
		/// example "Spacepedia_Category_Rocketry".
		/// </summary>
		public string CategoryTag()
		{
			return string.Format(CategoryLocaliseationTag, category.ToString());
		}

		/// <summary>
		/// Vehicle models count only boosterID, and upper, fairing and supplementary IDs alone do
		/// not count.
		/// </summary>
		public static bool ArticleHasAnyModel(Article article)
		{
			return ArticleHasPayloadModel(article) || ArcticleHasVehicleModel(article) || ArticleHasPlanetModel(article);
		}

		/// <summary>
		/// Any value except None counts, including Empty.
		/// </summary>
		public static bool ArticleHasPlanetModel(Article article)
		{
			return article.planet != Planet.None;
		}

		public static bool ArticleHasPayloadModel(Article article)
		{
			return !string.IsNullOrEmpty(article.payloadID);
		}

		public static bool ArcticleHasVehicleModel(Article article)
		{
			return !string.IsNullOrEmpty(article.boosterID);
		}
	}
}
