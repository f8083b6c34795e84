/*
 * Overview button that sums up the committed traits, or the agency's defaults when none are saved.
 * Each Refresh frees and rebuilds one pooled entry per trait, shows the no-traits text only when
 * the list is empty, and fills the points and slots remaining. State sends the button to the
 * Traits page.
 */
using System.Linq;
using UnityEngine;

namespace Valrovel
{
	namespace View
	{
		public class CustomiseAgencyTraitsButton : CustomiseAgencyButton
		{
			[SerializeField] private CustomiseAgencyTraitsEntry traitEntryTemplate = null;
			[SerializeField] private AutoLocalise noTraitsText = null;

			[SerializeField] private AutoLocalise pointsRemainingText = null;
			[SerializeField] private AutoLocalise slotsRemainingText = null;
			[SerializeField] private bool showSlotsRemaining = false;

			private SimplePooler<CustomiseAgencyTraitsEntry> traitsEntriesPooler = null;

			public override CustomiseAgency.EState State
			{
				get { return CustomiseAgency.EState.Traits; }
			}

			public override void Initialise(CustomiseAgency customiseAgency)
			{
				base.Initialise(customiseAgency);

				// Entries are pooled under the template's own parent, so they appear next to the
				// template.
				traitsEntriesPooler = new SimplePooler<CustomiseAgencyTraitsEntry>(traitEntryTemplate, traitEntryTemplate.transform.parent);
			}

			public override void Refresh()
			{
				base.Refresh();

				traitsEntriesPooler.FreeAll();

				// Same fallback as CustomiseAgencyTraits.Refresh, so the summary matches what the
				// traits page starts from.
				System.Collections.Generic.List<Data.AgencyTrait> agencyTraits = new System.Collections.Generic.List<Data.AgencyTrait>(CustomiseAgency.CustomAgencyData.agencyTraits ?? Data.instance.rules.defaultAgencyTraits
					.First(x => x.agency == CustomiseAgency.AgencyType).traits.ToArray());

				noTraitsText.gameObject.SetActive(agencyTraits.Count == 0);

				foreach(Data.AgencyTrait agencyTrait in agencyTraits)
				{
					traitsEntriesPooler.Get().Set(agencyTrait);
				}

				// For example, maxAgencyTraitPoints 10 with costs 3 and 4 shows 3, and
				// maxAgencyTraitSlots 5 with two traits shows 3.
				pointsRemainingText.variables.Set("value", Data.instance.rules.maxAgencyTraitPoints - agencyTraits.Sum(x => x.pointsCost));
				slotsRemainingText.variables.Set("value", Data.instance.rules.maxAgencyTraitSlots - agencyTraits.Count);
				// The slots value is always filled in, but the text is shown only when
				// showSlotsRemaining is set.
				slotsRemainingText.gameObject.SetActive(showSlotsRemaining);
			}
		}
	}
}
