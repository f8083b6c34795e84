/*
 * Displays one contractor's localised name in a given colour. It keeps the agency and contractor
 * it was set with so they can be read back through the two bindings.
 */
using Valrovel.Tutorial.Tooltips;
using UnityEngine;

namespace Valrovel.View
{
	public class DiplomacyAgencyContractorItem : MonoBehaviour, IDataBinding<Agency>, IDataBinding<Data.Contractor>
	{
		[SerializeField]
		private TextSetter contractorsText;
		private Agency agency;
		private Data.Contractor contractor;

		public void Set(Agency agency, Data.Contractor contractor, Color color)
		{
			this.agency = agency;
			this.contractor = contractor;

			contractorsText.text = contractor.NameLocalised(agency);
			contractorsText.color = color;
		}

		public Data.Contractor GetBinding()
		{
			return contractor;
		}

		/// <summary>
		/// Both interfaces declare GetBinding, so the Agency one is implemented explicitly and the
		/// public one returns the contractor.
		/// </summary>
		Agency IDataBinding<Agency>.GetBinding()
		{
			return agency;
		}
	}
}
