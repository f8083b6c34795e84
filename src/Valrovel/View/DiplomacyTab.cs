/*
 * Base for the diplomacy screen's tabs. It stores the agency a tab stands for and wires the tab's
 * toggle so that turning it on runs Select, which subclasses extend, and the tab group is told of
 * every change in either direction.
 */
using UnityEngine;
using UnityEngine.UI;

using Valrovel.View;

namespace Valrovel.View
{
    public abstract class DiplomacyTab : ScreenElement<DiplomacyScreen>
    {
        [SerializeField] protected TabGroup             tabGroup;
        [SerializeField] protected Tab                  tab;

        protected Agency agency;

        // Properties ---------------------------------------------------------------------------- //
        public Tab Tab => tab;

        // Overriden : ScreenElement ------------------------------------------------------------- //
        #region ScreenElement
        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            // Clearing first stops repeated initialisation, as when the screen is set up again or
            // a pooled tab is reused, from adding a second handler.
            tab.onValueChanged.RemoveAllListeners();
            tab.onValueChanged.AddListener(
                delegate(bool isOn) {
                    if (isOn) Select();
                    tabGroup.SetSelectionObject(tab, tab.isOn, false, false);
                });
        }
        #endregion
        // Methods ------------------------------------------------------------------------------- //
        #region DiplomacyTab
        public virtual void SetAgency(Agency agency)
        {
            this.agency = agency;
        }

        public virtual void Select()
        {
            // Acts only when the tab is off, so a Select reached from the tab's own on-event does
            // not set it on again.
            if (!tab.isOn) {
                tab.SelectAndSetOn();
            }
        }
        #endregion
    }
}
