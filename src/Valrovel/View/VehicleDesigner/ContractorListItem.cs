/*
 * List entry for a contractor, identified by id; it counts as new unless it is a state contractor
 * or GameStats already has a "Contractor" entry for its id, and marking it seen writes that entry
 * once.
 */
using static Valrovel.Data;
using UnityEngine;

namespace Valrovel.View.VehicleDesigner
{
    public class ContractorListItem : ContractorUpgradeListItem<Contractor>
    {
        public override bool CompareData(Contractor other)
        {
            return data.id == other.id;
        }

        protected override bool IsNew()
        {
            return !data.isState && !GameStats.HasEntry("Contractor", data.id);
        }

        protected override void MarkAsSeen()
        {
            if (IsNew())
            {
                GameStats.Set("Contractor", data.id);
            }
        }

        protected override string GetName(Agency agency)
        {
            return data.NameLocalised(agency);
        }

        protected override Sprite GetSprite()
        {
            return ViewData.GetContractorSprite(data);
        }
    }
}
