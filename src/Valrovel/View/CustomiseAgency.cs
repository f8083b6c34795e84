/*
 * Hosts the agency customisation flow: an overview plus appearance, base, traits and diplomacy sub
 * screens, each mapped to an EState value. Whenever AgencySelect announces an agency, this class
 * replaces CustomAgencyData, asks each sub screen to refresh from it, and returns to the overview.
 * Header Back and Continue are forwarded to whichever sub screen is active. ClearCustomAgencyData
 * raises onClearData, which the base and diplomacy buttons use to drop their pending edits.
 */
using static Valrovel.Data;
using static Valrovel.Data.Scenario;
using System;
using System.Linq;
using UnityEngine;

namespace Valrovel.View
{
    public class CustomiseAgency : NewGameScreenElement
    {
        /// <summary>
        /// Each value selects a sub screen through the stateMappings array.
        /// </summary>
        public enum EState
        {
            Overview,
            Appearance,
            Base,
            Traits,
            Diplomacy
        }

        [System.Serializable]
        private struct StateMapper
        {
            public EState state;
            public CustomiseAgencySubScreen customiseAgencySubScreen;
        }

        [Header("Sub Screen Mappings")]
        [SerializeField]
        private StateMapper[] stateMappings;

        public Agency.Type AgencyType { get; private set; }
        /// <summary>
        /// Replaced with a new instance on each agency announcement; sub screens commit their edits
        /// into this object.
        /// </summary>
        public AgencySetup.CustomData CustomAgencyData { get; private set; }
        public EState SubState { get; private set; }

        public delegate void OnExit();
        /// <summary>
        /// Raised after the data fields are nulled, so subscribers can drop their own pending
        /// copies.
        /// </summary>
        public static event OnExit onClearData;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            // Entries without a screen are skipped here and in every other loop over the mappings.
            // Each screen starts hidden until SetState picks one.
            foreach (StateMapper map in stateMappings)
            {
                if (map.customiseAgencySubScreen)
                {
                    map.customiseAgencySubScreen.SetActive(false);
                    map.customiseAgencySubScreen.Initialise(this);
                }
            }

            // Without this subscription, a tab change in AgencySelect would leave stale custom
            // data here.
            AgencySelect.onAgencySelected += this.RefreshAgency;
        }
        public override void SetActive(bool isActive)
        {
            base.SetActive(isActive);

            if (isActive)
            {
                Screen.TweenRefresh(this.GetActiveSubScreenElement().gameObject);
            }
        }

        private void RefreshAgency(Agency.Type agencyType)
        {
            if (agencyType == Agency.Type.None)
                return;

            this.AgencyType = agencyType;
            // A new instance is made rather than the old one being cleared, so later edits never
            // touch data from a previous agency.
            this.CustomAgencyData = new();
            foreach (StateMapper map in stateMappings)
            {
                if (map.customiseAgencySubScreen)
                {
                    map.customiseAgencySubScreen.Refresh();
                }
            }

            this.SetState(EState.Overview);
        }

        public void Exit()
        {
            // Asks for confirmation first. Only the confirm option clears the data and goes back
            // to agency selection; cancel just closes the popup.
            this.astroController.clientViewer.GetPopup<GenericPopupElement>(this.astroController.clientViewer.genericPopupPrefab, true, true)
                .Setup("Custom_Agency_Exit_Title", "Custom_Agency_Exit_Description", false,
                new GenericPopupElement.Option("General_Cancel", UIAction.Navigate_Cancel),
                new GenericPopupElement.Option("General_Confirm", UIAction.Navigate_Additional_Action_1, () =>
                {
                    this.ClearCustomAgencyData();
                    this.Screen.SetState(NewGameScreen.EState.AgencySelect);
                }));
        }
        public void Continue()
        {
            CustomiseAgencyOverview overview = this.GetSubScreenElement<CustomiseAgencyOverview>();
            // Pulls the base name and diplomacy list from the overview's buttons, because those
            // edits live on the buttons rather than on their sub screens.
            this.CustomAgencyData.customBaseName = overview.GetCustomiseAgencyButton<CustomiseAgencyBaseButton>().BaseNameTEMP;
            // ToArray snapshots the list, so a later randomise or reset does not change what has
            // been stored.
            this.CustomAgencyData.diplomacySetups = overview.GetCustomiseAgencyButton<CustomiseAgencyDiplomacyButton>().DiplomacySetupsTEMP.ToArray();
            this.Screen.SetState(NewGameScreen.EState.DifficultySelect);
            this.Screen.GetScreenElement<ExperienceSelect>().SetBackState(NewGameScreen.EState.CustomiseAgency);
            this.Screen.GetScreenElement<ExperienceSelect>().SetupScreen();
        }

        public void ClearCustomAgencyData()
        {
            this.CustomAgencyData.customAgencyName = null;
            this.CustomAgencyData.customSpriteName = null;
            this.CustomAgencyData.customBaseName = null;
            this.CustomAgencyData.agencyTraits = null;
            this.CustomAgencyData.diplomacySetups = null;
            // Subscribers run after the fields are cleared.
            if (onClearData != null)
                onClearData();
        }

        public void SetState(EState state)
        {
            this.SubState = state;
            foreach (StateMapper map in stateMappings)
            {
                if (map.customiseAgencySubScreen)
                    map.customiseAgencySubScreen.SetActive(map.state == state);
            }
            Screen.RefreshHeaderAndFooter();
        }
        public T GetSubScreenElement<T>() where T : CustomiseAgencySubScreen
        {
            foreach (StateMapper map in stateMappings)
            {
                // Returns the first screen of type T in mapping order, or null if there is none.
                if (map.customiseAgencySubScreen is T)
                    return map.customiseAgencySubScreen as T;
            }
            return null;
        }
        /// <summary>
        /// Returns the first active sub screen, or null. Like the other loops this skips
        /// entries with no screen.
        /// </summary>
        public CustomiseAgencySubScreen GetActiveSubScreenElement()
        {
            foreach (StateMapper map in stateMappings)
            {
                if (map.customiseAgencySubScreen && map.customiseAgencySubScreen.IsActive)
                    return map.customiseAgencySubScreen;
            }
            return null;
        }

        public override void OnBack()
        {
            CustomiseAgencySubScreen subScreen = this.GetActiveSubScreenElement();
            if (subScreen)
                subScreen.OnBack();
        }
        public override void OnContinue()
        {
            CustomiseAgencySubScreen subScreen = this.GetActiveSubScreenElement();
            if (subScreen)
                subScreen.OnContinue();
        }
        public override string GetSubScreenTag()
        {
            return "Custom_Agency_Title";
        }
        public override string GetContinueTag()
        {
            CustomiseAgencySubScreen subScreen = this.GetActiveSubScreenElement();
            if (subScreen)
                return subScreen.GetContinueTag();
            return "General_Continue";
        }
    }
}
