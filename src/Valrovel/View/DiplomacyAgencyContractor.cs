/*
 * Shows one agency's icon and the contractors allied between it and the screen's own agency.
 * SetAgency stores the agency, sets the icon and gathers the allied contractors from the
 * simulation. SetContractors picks one text colour for the whole list from the pair's diplomacy
 * status, then rebuilds the list from a pool of item copies.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class DiplomacyAgencyContractor : ScreenElement<DiplomacyScreen>
	{
		[SerializeField]
		private Image agencyIcon;

		[SerializeField]
		private RectTransform contractorParent;

		[SerializeField]
		private DiplomacyAgencyContractorItem contractorTemplate;

		[SerializeField]
		private Color defaultColor;

		[SerializeField]
		private Color highlightColor;

		private SimplePooler<DiplomacyAgencyContractorItem> contractorPooler;
		/// <summary>
		/// The pooler is created on first use, so contractorTemplate and contractorParent must
		/// already be assigned by the first refresh.
		/// </summary>
		private SimplePooler<DiplomacyAgencyContractorItem> ContractorPooler =>
			contractorPooler ?? (contractorPooler = new SimplePooler<DiplomacyAgencyContractorItem>(contractorTemplate, contractorParent, 0));

		private Agency agency;

		public void SetAgency(Agency agency)
		{
			this.agency = agency;

			// When no sprite is found the previous icon stays, so a reused element can keep
			// showing an earlier agency's icon.
			if (agency.TryGetSprite(out Sprite icon, false, true))
			{
				agencyIcon.sprite = icon;
			}

			List<Data.Contractor> contractors = new List<Data.Contractor>();
			contractors.AddRange(Screen.Simulation.GetAgencyAlliedContractors(Screen.agency, agency));
			SetContractors(contractors);
		}

		private void SetContractors(List<Data.Contractor> contractors)
		{
			Color color;
			Data.Diplomacy diplomacy = Screen.Simulation.GetDiplomacy(Screen.agency, agency);
			// A missing diplomacy record, or any status below Allied, gets defaultColor; Allied
			// and every status above it get highlightColor.
			if (diplomacy != null && diplomacy.status >= Data.Diplomacy.Status.Allied)
			{
				color = highlightColor;
			}
			else
			{
				color = defaultColor;
			}

			// Every pooled item is freed before one item is taken per contractor, so an empty list
			// leaves no items shown.
			ContractorPooler.FreeAll();
			foreach (Data.Contractor contractor in contractors)
			{
				ContractorPooler.Get().Set(Screen.agency, contractor, color);
			}
		}
	}
}
