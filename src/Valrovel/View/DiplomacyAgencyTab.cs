/*
 * Adds an agency icon to a diplomacy tab, and selecting the tab opens that agency's details on the
 * screen.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class DiplomacyAgencyTab : DiplomacyTab
	{
		[SerializeField]
		private Image icon;

		public override void SetAgency(Agency agency)
		{
			base.SetAgency(agency);

			// When no sprite is found, the current icon is left unchanged.
			if (agency.TryGetSprite(out Sprite icon, false, true))
			{
				this.icon.sprite = icon;
			}
		}

		public override void Select()
		{
			base.Select();
			Screen.ShowAgencyDetails(agency);
		}
	}
}
