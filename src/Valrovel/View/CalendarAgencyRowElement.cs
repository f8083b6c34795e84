/*
 * Draws one agency row in a calendar column: Setup sets the agency flag sprite, hides all icons
 * and applies one of two background alphas, then SetMissionIcon shows the flag and the launch
 * and/or finish icon for that column. Because Setup hides everything, a pooled row never keeps
 * icons from its previous use.
 */
namespace Valrovel.View {
	using System;
	using UnityEngine;
	using UnityEngine.UI;


	public class CalendarAgencyRowElement : MonoBehaviour {
		public enum EBackgroundType {
			A,
			B
		}

		/// <summary>
		/// Flag values so one column can show both icons at once, e.g. Launch|Finish = 3 for a
		/// mission that starts and ends in the same column.
		/// </summary>
		[Flags]
		public enum EIconType {
			None   = 0,
			Launch = 1 << 0,
			Finish = 1 << 1,
		}


		[Header("Icons")]
		[SerializeField]
		private GameObject agencyFlagObject = default;
		[SerializeField]
		private Image agencyFlagIcon = default;

		[SerializeField]
		private Image launchIcon = default;
		[SerializeField]
		private Image finishIcon = default;

		[Header("Background")]
		[SerializeField]
		private Image backgroundImage = default;
		[SerializeField]
		private float backgroundAlphaA = default;
		[SerializeField]
		private float backgroundAlphaB = default;


		public void Setup(Agency agency, EBackgroundType backgroundType) {
			if (agency.TryGetSprite(out var sprite, true, true)) {
				agencyFlagIcon.sprite = sprite;
			}

			agencyFlagObject.SetActive(false);
			launchIcon.gameObject.SetActive(false);
			finishIcon.gameObject.SetActive(false);

			var color = backgroundImage.color;
			// Only alpha changes and the image's RGB is kept, so alternating types just shade rows
			// differently.
			color.a = backgroundType == EBackgroundType.A ? backgroundAlphaA : backgroundAlphaB;
			backgroundImage.color = color;
		}

		public void SetMissionIcon(Agency agency, EIconType iconType) {
			agencyFlagObject.SetActive(iconType != EIconType.None);
			launchIcon.gameObject.SetActive(EnumUtility.HasFlag(EIconType.Launch, iconType));
			finishIcon.gameObject.SetActive(EnumUtility.HasFlag(EIconType.Finish, iconType));
		}
	}
}
