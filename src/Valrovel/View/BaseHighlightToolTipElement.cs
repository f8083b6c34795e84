/*
 * Fills a base-screen tooltip with either a placed building's name and adjacency modifiers, or a
 * blocker's title and clear cost. Both ShowBuildingInfo and ShowBlockerInfo go through
 * RefreshModifierList. It frees every pooled modifier row, then takes one per adjacency link found
 * against the agency's buildings; a blocker passes null, which only hides the title and frees the
 * rows. AstroInitialise creates the pool. The blocker cost is read through the public baseScreen
 * field, so that field must be assigned before ShowBlockerInfo runs.
 */
using static Valrovel.Data;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Valrovel.View
{
    public class BaseHighlightToolTipElement : BaseScreenElement
    {


        /// <summary>
        /// Assigned from outside. ShowBlockerInfo reads the client simulation and the agency
        /// through it.
        /// </summary>
        public BaseScreen baseScreen;

        [SerializeField] private TextSetter objectName;
        [SerializeField] private TextSetter clearCost;

        [Header("Modifier List")]
        [SerializeField] private TextSetter modifierListTitle;
        [SerializeField] private BuildingModifierElement modifierListPrefab;
        [SerializeField] private Transform modifierListParent;

        private SimplePooler<BuildingModifierElement> modifierList;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);
            modifierList = new SimplePooler<BuildingModifierElement>(modifierListPrefab, modifierListParent);
        }

        /// <summary>
        /// On null it logs an error and returns, leaving the previous tooltip content. Otherwise
        /// the clear cost row is hidden, since it applies only to blockers.
        /// </summary>
        public void ShowBuildingInfo(BuildingObject building)
        {
            //if something goes wrong and build is null
            if (building == null)
            {
                Debug.LogError("build has value null! unable to show building info");
                return;
            }
            if (building != null)
            {
                string buildingName = ScriptableObjectSingleton<Localisation>.instance.Localise($"Name_{building.blueprintId}");
                objectName.text = buildingName;
                clearCost.gameObject.SetActive(false);

                RefreshModifierList(building);
            }

        }

        public void ShowBlockerInfo(BlockerObject blocker)
        {
            if (blocker != null)
            {
                objectName.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Blocker_Title");
                clearCost.gameObject.SetActive(true);
                // The simulation gives the cost of buying this blocker, which is then formatted
                // and appended after the localised remove label.
                string x = Data.instance.FormatCost(baseScreen.client.simulation.GetAgencyCostToBuyBlocker(baseScreen.agency, blocker.blocker), false, false);
                clearCost.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Blocker_Remove_Blocker") + " - " + x;
                // Null makes the modifier refresh hide the title and clear all rows.
                RefreshModifierList(null);
            }
        }


        private void RefreshModifierList(BuildingObject buildingObject)
        {
            if (modifierList == null)
                return;

            if (buildingObject == null)
            {
                if (modifierListTitle)
                {
                    modifierListTitle.gameObject.SetActive(false);
                }
                modifierList.FreeAll();
                return;
            }

            // Releases all rows before refilling, so rows from a previous hover never linger.
            modifierList.FreeAll();

            foreach (Building building in agency.buildings)
            {
                if (Building.TryGetAdjacencyLink(buildingObject.building, building, out Building.AdjacencyLink link, true))
                {

                    // Each match takes a fresh pooled element, so two adjacent buildings give two
                    // rows.
                    BuildingModifierElement element = modifierList.Get();
                    RefreshModifierListElement(link, element);
                }
            }

            if (modifierListTitle)
            {
                modifierListTitle.gameObject.SetActive(modifierList.Count > 0);
            }

            modifierListParent.gameObject.SetActive(true);
        }


        private void RefreshModifierListElement(Building.AdjacencyLink adjacencyLink, BuildingModifierElement element)
        {
            // The sign is written explicitly before the absolute value, so -2 gives "-2" and 4
            // gives "+4". The state follows whether the effect is negative.
            int value = Simulation.GetAgencyAdjacencyLinkBonus(agency, adjacencyLink.bonus);
            string prefix = value >= 0 ? "+" : "-";
            string valueText = prefix + Mathf.Abs(value);

            string buildingModifierText = ScriptableObjectSingleton<Localisation>.instance.Localise($"Building_Effect_{adjacencyLink.bonus.effect.type}", new System.Collections.Generic.Dictionary<string, string>() { { "value", valueText } });
            element.buildingModifierText = buildingModifierText;
            element.SetState(adjacencyLink.bonus.effect.IsEffectNegative() ? BuildingModifierElement.EState.Negative : BuildingModifierElement.EState.Positive);
        }


    }
}
