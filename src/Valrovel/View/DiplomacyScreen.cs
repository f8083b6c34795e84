/*
 * Hosts the diplomacy screen, which switches between the overview panel and one agency's details
 * and has a tab row with the overview tab first and one tab per other agency. SetupContent runs
 * the setup in order: it hides the solar system name tags, collects every agency except the
 * screen's own, passes them to the overview, builds the tabs, shows the overview and selects the
 * first tab. ExitContext undoes this by restoring the name tags and the default context and
 * returning the pooled agency tabs. Next and previous tab input steps through the tab list from
 * whichever tab is currently on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Valrovel.View;

namespace Valrovel.View
{
    public class DiplomacyScreen : AstroViewElement, IHeaderData, IFooterData, Valrovel.Tutorial.ITutorialBackground {
        // Types --------------------------------------------------------------------------------- //
        private enum EState
        {
            Overview,
            AgencyDetails,
        }

        // Fields -------------------------------------------------------------------------------- //
        [Header("Setup")]
        [SerializeField] private DiplomacyOverview      overview;
        [SerializeField] private DiplomacyAgencyDetails agencyDetails;
        [SerializeField] private DiplomacyOverviewTab   diplomacyOverviewTab;
        [SerializeField] private DiplomacyAgencyTab     diplomacyAgencyTabTemplate;

        [Header("Tooltip Color")]
        [SerializeField] private Color tooltipColor;

        private readonly List<DiplomacyTab> tabs         = new List<DiplomacyTab>();
        private readonly List<Agency>       otherAgencies  = new List<Agency>();

        /// <summary>
        /// Index in tabs of the tab this screen last selected. It is refreshed from the tabs' own
        /// state before each step.
        /// </summary>
        private int tabIndex;

        // Properties ---------------------------------------------------------------------------- //
        public Simulation     Simulation => astroController.simulation;
        public DiplomacyOverview DiplomacyOverview => overview;

        // Overriden : AstroViewElement ---------------------------------------------------------- //
        #region AstroViewElement
        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            overview.AstroInitialise(astroController, this);
            agencyDetails.AstroInitialise(astroController, this);

            SetAction(UIAction.Navigate_Tab_Next, NextTab, 0);
            SetAction(UIAction.Navigate_Tab_Prev, PreviousTab, 0);

            // The extra action presses the details panel's propose joint mission button through
            // InvokeIfEnabled.
            SetAction(UIAction.Navigate_Additional_Action_1, () => { InvokeIfEnabled(agencyDetails.proposeJoinMissionButton.Button, true); }, 0);
        }

        public void ExitContext()
        {
            astroController.scenes.GetController<SolarSystemScene>().SetNameTagsActive(true);
            astroController.clientViewer.EnterDefaultContext();

            foreach (var tab in tabs) {
                // The type test leaves out the overview tab, and Unity's boolean check skips tabs
                // whose objects have already been destroyed.
                if (tab is DiplomacyAgencyTab agencyTab && agencyTab) {
                    Pooler.instance.Free(agencyTab, false, false);
                }
            }
        }
        #endregion
        // Methods ------------------------------------------------------------------------------- //
        #region DiplomacyScreen
        public void SetupContent()
        {
            astroController.scenes.GetController<SolarSystemScene>().SetNameTagsActive(false);
            SetupOtherAgencies();
            SetupTabs();
            ShowOverview();
            // tabs[0] is the overview tab, because SetupTabs adds it first.
            SelectTab(tabs[0]);
        }

        public void ShowOverview()
        {
            SetState(EState.Overview);
        }

        public void ShowAgencyDetails(Agency agency)
        {
            agencyDetails.SetAgency(agency);
            SetState(EState.AgencyDetails);
        }

        /// <summary>
        /// Exactly one of the two panels is active after each call.
        /// </summary>
        private void SetState(EState state)
        {
            switch(state) {
                case EState.Overview:
                    overview.SetActive(true);
                    agencyDetails.SetActive(false);
                    break;

                case EState.AgencyDetails:
                    overview.SetActive(false);
                    agencyDetails.SetActive(true);
                    break;
            }
        }

        private void SetupOtherAgencies()
        {
            otherAgencies.Clear();

            foreach (var universeAgency in astroController.simulation.universe.agencies) {
                if (universeAgency != agency) {
                    otherAgencies.Add(universeAgency);
                }
            }

            overview.Setup(otherAgencies);
        }

        private void SetupTabs()
        {
            tabs.Clear();

            // The overview tab is initialised again on every setup, which is why DiplomacyTab
            // clears its listeners before adding one.
            diplomacyOverviewTab.AstroInitialise(astroController, this);
            diplomacyOverviewTab.SetAgency(agency);
            tabs.Add(diplomacyOverviewTab);

            // The template stays hidden, and only pooled copies appear.
            diplomacyAgencyTabTemplate.gameObject.SetActive(false);

            for (int i = 0; i < otherAgencies.Count; i++) {
                var otherAgency     = otherAgencies[i];
                var diplomacyAgencyTab  = Pooler.instance.Get(
                    diplomacyAgencyTabTemplate,
                    diplomacyAgencyTabTemplate.transform.parent,
                    true,
                    false);
                // Taking the template's sibling index places each new tab just before the
                // template, so the tabs appear in otherAgencies order.
                diplomacyAgencyTab.transform.SetSiblingIndex(diplomacyAgencyTabTemplate.transform.GetSiblingIndex());
                diplomacyAgencyTab.AstroInitialise(astroController, this);
                diplomacyAgencyTab.SetAgency(otherAgency);
                tabs.Add(diplomacyAgencyTab);
            }
        }

        private void NextTab()
        {
            // Example: when no tab is found on, -1 is returned, so NextTab selects tab 0 and
            // PreviousTab does nothing.
            tabIndex = GetActiveTabIndex();
            if (tabIndex < tabs.Count - 1) {
                tabIndex++;
                tabs[tabIndex].Select();
            }
        }

        private void PreviousTab()
        {
            tabIndex = GetActiveTabIndex();
            if (tabIndex > 0) {
                tabIndex--;
                tabs[tabIndex].Select();
            }
        }

        private int GetActiveTabIndex()
        {
            for (int i = 0; i < tabs.Count; i++) {
                var tab = tabs[i].Tab;

                // A tab counts as active only when it is on, its object is active and it is
                // interactable. The first such tab wins.
                if (tab.isOn
                    && tab.gameObject.activeSelf
                    && tab.interactable)
                    return i;
            }

            return -1;
        }

        private void SelectTab(DiplomacyTab diplomacyTab)
        {
            for (int i = 0; i < tabs.Count; i++) {
                if (diplomacyTab == tabs[i]) {
                    tabIndex = i;
                    tabs[i].Select();
                } else {
                    // Every other tab is switched off so that only the chosen one stays on.
                    tabs[i].Tab.isOn = false;
                }
            }
        }
        #endregion
        #region IHeaderData
        string IHeaderData.GetTitle(out bool localise)
        {
            localise = true;
            // The title is a localisation key, hence localise is true.
            return "diplomacy_title";
        }

        public bool ShowResources() => true;

        public System.Action BackAction()
        {
            // The header's back button leaves the screen through ExitContext.
            return ExitContext;
        }
        #endregion
        #region IFooterData
        /// <summary>
        /// This returns null, so the footer gets no continue action.
        /// </summary>
        public IFooterActionData ContinueAction() => default(IFooterActionData);

        public Color GetBackgroundColor() => tooltipColor;
        #endregion
    }
}
