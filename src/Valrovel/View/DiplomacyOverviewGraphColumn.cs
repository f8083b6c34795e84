/*
 * Ties one graph column to a fixed diplomacy status and a toggle, and when the toggle turns on,
 * tells the screen's overview to show that status's description. DiplomacyOverviewGraph reads
 * DiplomacyStatus to find a column and drives its toggle.
 */
using UnityEngine;
using UnityEngine.UI;

using Valrovel.View;

namespace Valrovel.View
{
    public class DiplomacyOverviewGraphColumn : ScreenElement<DiplomacyScreen>
    {
        // Fields -------------------------------------------------------------------------------- //
        [SerializeField] private Data.Diplomacy.Status diplomacyStatus;
        [SerializeField] private Toggle toggle;

        // Properties ---------------------------------------------------------------------------- //
        public Data.Diplomacy.Status DiplomacyStatus => diplomacyStatus;

        public Toggle Toggle => toggle;

        // Overriden : ScreenElement ------------------------------------------------------------- //
        #region ScreenElement
        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            // The listener only acts when the toggle turns on, so toggles the graph switches off
            // do not change the description.
            toggle.onValueChanged.AddListener(isOn => {
                if (isOn) {
                    Screen.DiplomacyOverview.SetGraphStatus(diplomacyStatus);
                }
            });
        }
        #endregion
        // Methods ------------------------------------------------------------------------------- //
        #region DiplomacyOverviewGraphColumn
        public void Select()
        {
            toggle.Select();
        }
        #endregion
    }
}
