/*
 * The diplomacy screen's overview tab shows the agency's small icon in both its normal and toggled
 * labels, and selecting it also switches the screen back to the overview panel.
 */
using UnityEngine;
using UnityEngine.UI;

using Valrovel.View;

namespace Valrovel.View
{
    public class DiplomacyOverviewTab : DiplomacyTab
    {
        [SerializeField] private AutoLocalise text;
        [SerializeField] private AutoLocalise textToggled;

        public override void SetAgency(Agency agency)
        {
            base.SetAgency(agency);
            text.variables.Set("agencyIcon", agency.IconNameSmall);
            textToggled.variables.Set("agencyIcon", agency.IconNameSmall);
        }

        public override void Select()
        {
            base.Select();
            Screen.ShowOverview();
        }
    }
}
