/*
 * Drives the agency picker on the new-game screen. Each tab toggle, the next and previous tab
 * actions, and the initial show all go through RefreshAgency. RefreshAgency stores the choice,
 * ticks its toggle, refills the title, description and trait lists, refocuses the globe and raises
 * the static onAgencySelected delegate; CustomiseAgency subscribes to that delegate to reset its
 * custom data. Continue moves on to difficulty selection, or hands the choice to the screen's
 * confirm override when one is set. Edit clears the custom data, announces the agency and opens
 * the customise flow.
 */
using static Valrovel.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class AgencySelect : NewGameScreenElement
    {
        /// <summary>
        /// Pairs an agency type with the tab toggle that selects it; filled in the Inspector.
        /// </summary>
        [System.Serializable]
        private struct AgencyTabMapper
        {
            public Agency.Type agency;
            public AgencySelectToggle agencySelectToggle;
        }

        [Header("Agency Tabs")]
        [SerializeField]
        private AgencyTabMapper[] agencyTabMappings;

        [Header("Agency Info")]
        [SerializeField]
        private TextSetter agencyTitle;
        [SerializeField]
        private TextSetter agencyDescription;
        [SerializeField]
        private AutoLocalise bonusesTitle;
        [SerializeField]
        private Transform bonusesParent;
        [SerializeField]
        private AutoLocalise bonusesTemplate;
        [SerializeField]
        private AutoLocalise negativesTitle;
        [SerializeField]
        private Transform negativesParent;
        [SerializeField]
        private AutoLocalise negativesTemplate;

        [Header("Buttons")]
        [SerializeField]
        private UnityEngine.UI.Button editButton;

        /// <summary>
        /// Stays Agency.Type.None until RefreshAgency runs, because initialisation only records the
        /// mapping whose toggle starts on.
        /// </summary>
        public Agency.Type SelectedAgencyType { get; private set; }
        /// <summary>
        /// Used by EditSelectedAgency. It can be set from a toggle that is already on at
        /// initialisation, before SelectedAgencyType has a value.
        /// </summary>
        private AgencyTabMapper selectedMapping;
        private SimplePooler<AutoLocalise> bonusesPooler;
        private SimplePooler<AutoLocalise> negativesPooler;

        public delegate void OnAgencySelected(Agency.Type agencyType);
        /// <summary>
        /// Static, so every listener hears every selection. RefreshAgency and EditAgency both
        /// invoke it without a null check, so a subscriber is expected before either runs.
        /// </summary>
        public static AgencySelect.OnAgencySelected onAgencySelected;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            // The templates stay hidden and serve only as the prototypes the poolers copy into
            // their parents.
            bonusesPooler = new(bonusesTemplate, bonusesParent);
            negativesPooler = new(negativesTemplate, negativesParent);
            bonusesTemplate.gameObject.SetActive(false);
            negativesTemplate.gameObject.SetActive(false);

            foreach (AgencyTabMapper mapping in agencyTabMappings)
            {
                // The lambda captures the loop's copy of the mapping, so each toggle refreshes to
                // its own agency.
                mapping.agencySelectToggle.Setup($"Agency_Default_Name_{mapping.agency}", () =>
                {
                    RefreshAgency(mapping.agency);
                });

                // Whichever toggle is already on in the scene becomes the starting mapping for the
                // edit button; if several are on, the last one wins.
                if (mapping.agencySelectToggle.isOn)
                    selectedMapping = mapping;
            }

            editButton.onClick.AddListener(this.EditSelectedAgency);
        }
        public override void SetActive(bool isActive)
        {
            base.SetActive(isActive);

            // The screen is refreshed only when there is at least one valid agency. If nothing has
            // been selected yet, RefreshAgency returns straight away on None.
            if (isActive && Screen.ValidAgencyTypes.Count > 0)
            {
                RefreshAgency(this.SelectedAgencyType);

                Screen.TweenRefresh(gameObject);
            }
        }

        public void NextAgencyTab()
        {
            if (!this.IsActive)
                return;

            List<Agency.Type> agencies = Screen.ValidAgencyTypes;
            // FindIndex gives -1 when the current type is absent, so the next tab becomes index 0.
            // With [A, B, C] and B selected, the index is 2 and C is picked. With C selected, the
            // index is 3, which is not below the count, so the selection stays put.
            int newAgencyIndex = agencies.FindIndex(x => x == this.SelectedAgencyType) + 1;

            if (newAgencyIndex < agencies.Count)
                RefreshAgency(agencies[newAgencyIndex]);
        }
        public void PreviousAgencyTab()
        {
            if (!this.IsActive)
                return;

            List<Agency.Type> agencies = Screen.ValidAgencyTypes;
            // Going back never wraps. With A selected the index is -1 and nothing happens, and an
            // absent type gives -2, which is also ignored.
            int newAgencyIndex = agencies.FindIndex(x => x == this.SelectedAgencyType) - 1;

            if (newAgencyIndex >= 0)
                RefreshAgency(agencies[newAgencyIndex]);
        }

        /// <summary>
        /// Other agency tabs and CustomiseAgency rely on this as the single path for changing
        /// selection.
        /// </summary>
        public void RefreshAgency(Agency.Type agencyType)
        {
            if (agencyType == Agency.Type.None)
                return;

            this.SelectedAgencyType = agencyType;
            // A type with no mapping yields a default struct whose toggle is null.
            this.selectedMapping = agencyTabMappings.FirstOrDefault(x => x.agency == agencyType);
            // Select moves UI focus to the toggle, and setting isOn checks it; the two steps are
            // separate.
            this.selectedMapping.agencySelectToggle.Select();
            selectedMapping.agencySelectToggle.isOn = true;
            this.RefreshAgencyInfo();
            Screen.Scene.SetEarthFocus(agencyType, false, true);
            // CustomiseAgency listens here and rebuilds fresh custom data, so switching tabs
            // discards any earlier customisation.
            AgencySelect.onAgencySelected(agencyType);
        }

        public void RefreshAgencyInfo()
        {
            // Description
            agencyTitle.text = ScriptableObjectSingleton<Localisation>.instance.Localise(this.GetAgencyTag(this.SelectedAgencyType));
            agencyDescription.text = ScriptableObjectSingleton<Localisation>.instance.Localise($"Agency_Abilities_Description_{this.SelectedAgencyType}");

            // Bonuses
            Data.TryGetDefaultAgencyTraits(this.SelectedAgencyType, out List<Data.AgencyTrait> traits);
            // Both pools are freed before refilling so that labels from the previous agency do not
            // linger.
            this.bonusesPooler.FreeAll();
            this.negativesPooler.FreeAll();
            // Traits are listed from highest points cost to lowest, and each goes into the
            // negatives or the bonuses list according to isNegative.
            foreach (Data.AgencyTrait trait in traits.OrderByDescending(x => x.pointsCost))
            {
                AutoLocalise label = null;

                // Trait
                if (trait.isNegative)
                {
                    label = this.negativesPooler.Get();
                }
                else
                {
                    label = this.bonusesPooler.Get();
                }

                // Label
                label.tag = trait.LocalisationEffectTag;
                label.variables.Set("value", trait.ValueLocalised);
            }

            // A section title shows only when its pooler reports at least one label, so an agency
            // with no negatives hides that heading.
            this.bonusesTitle.gameObject.SetActive(this.bonusesPooler.Count > 0);
            this.negativesTitle.gameObject.SetActive(this.negativesPooler.Count > 0);
        }

        private string GetAgencyTag(Agency.Type agencyType)
        {
            // The Russia type uses the Soviet Union name tag; every other type uses its enum name
            // in the tag.
            if (agencyType == Agency.Type.Russia)
                return $"Agency_Default_Name_Soviet_Union";

            return $"Agency_Default_Name_{agencyType}";
        }

        public void EditSelectedAgency()
        {
            // Uses the mapping rather than SelectedAgencyType, so a toggle that was on at start
            // can be edited before any refresh.
            this.EditAgency(this.selectedMapping.agency);
        }
        private void EditAgency(Agency.Type agencyType)
        {
            if (agencyType == Agency.Type.None)
                return;

            // Clearing comes first. The onAgencySelected call that follows then makes
            // CustomiseAgency replace the data with a new instance for this agency before the
            // state change shows it.
            this.Screen.GetScreenElement<CustomiseAgency>().ClearCustomAgencyData();
            AgencySelect.onAgencySelected(agencyType);
            this.Screen.SetState(NewGameScreen.EState.CustomiseAgency);
        }

        public override void OnBack()
        {
            // Refocuses the globe first, then either runs the screen's cancel override or, when
            // there is none, returns to the title context.
            this.Screen.Scene.SetEarthFocus(this.SelectedAgencyType, true, false);
            (this.Screen.OnCancelOverride ?? this.astroController.clientViewer.EnterTitleContext)();
        }
        public override void OnContinue()
        {
            // When a confirm override is set, it receives the chosen type and the difficulty flow
            // is skipped entirely.
            if (this.Screen.OnAgencyConfirmOverride != null)
            {
                this.Screen.OnAgencyConfirmOverride(this.SelectedAgencyType);
                return;
            }
            this.Screen.SetState(NewGameScreen.EState.DifficultySelect);
            // Tells the difficulty screen to return to agency selection rather than to
            // customisation.
            this.Screen.GetScreenElement<ExperienceSelect>().SetBackState(NewGameScreen.EState.AgencySelect);
            this.Screen.GetScreenElement<ExperienceSelect>().SetupScreen();
        }

        public override string GetSubScreenTag()
        {
            return "Agency_Select_Title";
        }
        public override string GetContinueTag()
        {
            return "General_Continue";
        }
    }
}
