/*
 * Shows a hover label with the localised name of a building and hides itself when given null,
 * choosing the standalone or console hint by controller activity.
 */
using Valrovel;
using UnityEngine;

namespace Valrovel.View
{
    // Base Building Hovered Element
    public class BaseBuildingHoveredElement : BaseScreenElement
    {
        [Header("Info")]
        [SerializeField]
        TextSetter buildingNameTextSetter;
        [SerializeField]
        GameObject standaloneInfo;
        [SerializeField]
        GameObject consoleInfo;

        BuildingObject buildingObject;

        // Initialisation
        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);
        }

        // Set Building
        public void SetBuilding(BuildingObject buildingObject)
        {
            // Repeated calls with the same building, null included, return early. The label and
            // panels are rebuilt only when the hovered building changes.
            if (this.buildingObject == buildingObject)
            {
                return;
            }

            this.buildingObject = buildingObject;
            bool active = (buildingObject != null);
            gameObject.SetActive(active);

            if (active)
            {
                if (buildingNameTextSetter)
                {
                    buildingNameTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Name_" + buildingObject.building.Blueprint.id);
                }
                if (standaloneInfo)
                {
                    standaloneInfo.SetActive(!AstroViewElement.isControllerActive);
                }
                // The console panel is skipped when it is the same object as the standalone one,
                // so that object keeps the standalone setting.
                if (consoleInfo && consoleInfo != standaloneInfo)
                {
                    consoleInfo.SetActive(AstroViewElement.isControllerActive);
                }
            }
        }
    }
}
