/*
 * Overview entry for starting diplomacy. DiplomacySetupsTEMP holds the pending list, which is
 * filled from the scenario by Reset or replaced with random ratings by Randomise, and each change
 * redraws the pooled entries. CustomiseAgency.Continue later copies the list into the custom data.
 * A clear event nulls the list so the next Refresh reloads it from the scenario.
 */
using static Valrovel.Data;
using static Valrovel.Data.Scenario;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class CustomiseAgencyDiplomacyButton : CustomiseAgencyButton
    {
        [SerializeField]
        private CustomiseAgencyDiplomacyEntry diplomacyEntryTemplate;
        [SerializeField]
        private UnityEngine.UI.Button randomiseButton;
        [SerializeField]
        private UnityEngine.UI.Button resetButton;

        private SimplePooler<CustomiseAgencyDiplomacyEntry> diplomaciesPooler;
        /// <summary>
        /// How many times each other agency appears in the pool for random picks. With 1, Randomise
        /// never pairs the same agency twice.
        /// </summary>
        private const int maxRandomDiplomaciesPerAgency = 1;

        public List<Data.Scenario.DiplomacySetup> DiplomacySetupsTEMP { get; private set; }
        public override CustomiseAgency.EState State => CustomiseAgency.EState.Diplomacy;

        public override void Initialise(CustomiseAgency customiseAgency)
        {
            base.Initialise(customiseAgency);

            diplomaciesPooler = new(this.diplomacyEntryTemplate, this.diplomacyEntryTemplate.transform.parent);
            this.randomiseButton.onClick.AddListener(RandomiseDiplomacies);
            this.resetButton.onClick.AddListener(ResetDiplomacies);
            CustomiseAgency.onClearData += delegate { this.DiplomacySetupsTEMP = null; };
        }
        public override void Refresh()
        {
            base.Refresh();

            // A null list, either on first use or after a clear, is rebuilt from the scenario. A
            // list that exists is kept, so edits survive a refresh.
            if (this.DiplomacySetupsTEMP == null)
                ResetDiplomacies();

            // When the agency has the DiplomaticStartingValues trait, the randomise and reset
            // buttons are disabled.
            bool disableDiplomacyButtons =
                this.CustomiseAgency.CustomAgencyData != null &&
                this.CustomiseAgency.CustomAgencyData.agencyTraits != null &&
                this.CustomiseAgency.CustomAgencyData.agencyTraits.Any(x => x.trait == AgencyTrait.EAgencyTrait.DiplomaticStartingValues);

            this.randomiseButton.interactable = !disableDiplomacyButtons;
            this.resetButton.interactable = !disableDiplomacyButtons;
        }

        private void RefreshDiplomacies()
        {
            this.diplomaciesPooler.FreeAll();
            foreach (DiplomacySetup diplomacy in this.DiplomacySetupsTEMP)
            {
                this.diplomaciesPooler.Get().Set(this.CustomiseAgency.AgencyType, diplomacy);
            }
        }
        private void RandomiseDiplomacies()
        {
            // Clears the pending list; Reset built it as a new list, so the scenario's own entries
            // are not affected.
            this.DiplomacySetupsTEMP.Clear();

            // Each value becomes the rating of one new entry, so four entries are created. Unity's
            // int Range excludes the max, so the first two ratings fall between -99 and 98.
            int[] opinions = new int[]
            {
                UnityEngine.Random.Range(-99, 99),
                UnityEngine.Random.Range(-99,99),
                UnityEngine.Random.Range(-100,-250),
                UnityEngine.Random.Range(100,250)
            };

            List<Agency.Type> unusedAgencyTypes = new();
            // Every agency type except None and the one being customised.
            foreach (Agency.Type type in ((Agency.Type[])Enum.GetValues(typeof(Agency.Type))).Where(x => x != Agency.Type.None && x != this.CustomiseAgency.AgencyType))
            {
                for (int i = 0; i < maxRandomDiplomaciesPerAgency; i++)
                    unusedAgencyTypes.Add(type);
            }

            foreach (int rating in opinions)
            {
                Agency.Type agencyType = unusedAgencyTypes.RandomElement();
                // Removing the pick means no agency receives a second rating while only one copy
                // of it is in the pool.
                unusedAgencyTypes.Remove(agencyType);
                // Each entry goes in at a random index below the current count, which shuffles the
                // order; the first one always goes in at 0.
                this.DiplomacySetupsTEMP.Insert(UnityEngine.Random.Range(0, DiplomacySetupsTEMP.Count), new DiplomacySetup
                {
                    agency1 = this.CustomiseAgency.AgencyType,
                    agency2 = agencyType,
                    rating = rating
                });
            }

            this.RefreshDiplomacies();
        }
        private void ResetDiplomacies()
        {
            // Takes every scenario entry that names this agency on either side and copies it into
            // a new list.
            this.DiplomacySetupsTEMP = new List<DiplomacySetup>(this.CustomiseAgency.Screen.Scenario.diplomacy.Where(x => x.agency1 == this.CustomiseAgency.AgencyType || x.agency2 == this.CustomiseAgency.AgencyType));
            this.RefreshDiplomacies();
        }
    }
}
