/*
 * Drives the demolish panel shown while a blocker or building is selected. It keeps one selected
 * BlockerObject or BuildingObject, and RefreshBlockerInfo turns that selection into a cost line, a
 * hardware cursor and a screen cursor mode. ConfirmRemove acts on the selection: it removes a
 * blocker at once by a network message, or for a non-critical building it opens a confirmation
 * popup whose confirm option calls DeleteBuilding. The blocker selection is checked before the
 * building one in both refresh and confirm. GoBack is wired to the close button during
 * initialisation; it hides the panel and returns the screen to its main state.
 */
using Valrovel;
using Valrovel.Base.Experimental;
using static Valrovel.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class BaseBlockerSelectedElement : BaseSelectedElement
    {
        /// <summary>
        /// Reads through BlockerObject, so it needs a selected blocker object. RefreshBlockerInfo
        /// reaches it only inside its BlockerObject != null branch.
        /// </summary>
        public Blocker Blocker => BlockerObject.blocker;

        // Blocker
        public BlockerObject BlockerObject { get; private set; }

        // Building
        public BuildingObject BuildingObject { get; private set; }

        // Is Blocker deletable
        bool CanRemoveBlocker
        {
            get
            {
                // True when a blocker is selected and the simulation reports that the screen's
                // agency can afford to buy it. It decides between the valid branch and the
                // insufficient-funds branch of RefreshBlockerInfo.
                return Blocker != null && screen.client.simulation.GetAgencyIsBlockerAffordable(screen.agency, Blocker);
            }
        }

        [SerializeField]
        BaseScreen screen;

        [Header("Blocker Info")]
        [SerializeField]
        TextSetter objectCostTextSetter;
        [SerializeField]
        TextSetter actionTextSetter;
        [SerializeField]
        TextSetter confirmButtonText;

        [Header("Buttons")]
        [SerializeField]
        Button closeButton;

        /// <summary>
        /// RefreshBlockerInfo indexes this from 0 to 3: 0 for no selection, 1 for a removable
        /// target, 2 for a critical building and 3 for an unaffordable blocker. The array needs at
        /// least four entries.
        /// </summary>
        [Header("Cursors")]
        public Texture2D[] cursors;
        [Space]
        public Color defaultColour;
        public Color issueColour;

        // Initialisation
        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);
            if (closeButton)
            {
                // The close button is optional, so a missing reference leaves GoBack unwired here
                // instead of throwing.
                closeButton.onClick.AddListener(GoBack);
            }
        }

        // Blocker
        public void SetBlockerObject(BlockerObject blockerObject)
        {
            // BuildingObject is left as it was. The blocker branch of RefreshBlockerInfo is
            // checked first, so the blocker wins while both are set.
            this.BlockerObject = blockerObject;
            RefreshBlockerInfo();
        }

        // Building
        public void SetBuildingObject(BuildingObject buildingObject)
        {
            this.BuildingObject = buildingObject;
            // The blocker is cleared so that the building branch of RefreshBlockerInfo is reached;
            // a stale blocker would otherwise take priority.
            this.BlockerObject = null;
            RefreshBlockerInfo();
        }

        // Refresh Blocker Info
        public void RefreshBlockerInfo()
        {
            // The colour is reset first because only the refusal branches set issueColour, so an
            // earlier refusal colour would otherwise persist.
            objectCostTextSetter.color = defaultColour;
            if (BlockerObject != null)
            {
                // The cost comes from the simulation for the screen's agency. It is formatted once
                // and reused by both the affordable text and the insufficient-funds text.
                string cost = Data.instance.FormatCost(screen.client.simulation.GetAgencyCostToBuyBlocker(screen.agency, BlockerObject.blocker));
                objectCostTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Blocker_Remove_Blocker") + " - " + cost;

                if (CanRemoveBlocker)
                {
                    if (confirmButtonText)
                    {
                        confirmButtonText.gameObject.SetActive(true);
                    }
                    if (actionTextSetter)
                    {
                        actionTextSetter.gameObject.SetActive(false);
                        actionTextSetter.color = defaultColour;
                    }

                    // Cursor index 1 pairs with Demolish_Valid. Each branch updates the hardware
                    // cursor and the screen's cursor mode together.
                    Cursor.SetCursor(cursors[1], Vector2.zero, CursorMode.Auto);
                    screen.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Demolish_Valid);
                }
                else
                {
                    if (confirmButtonText)
                    {
                        confirmButtonText.gameObject.SetActive(false);
                    }
                    if (actionTextSetter)
                    {
                        objectCostTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Blocker_InsufficientFunds") + " - " + cost;
                        objectCostTextSetter.color = issueColour;
                    }

                    Cursor.SetCursor(cursors[3], Vector2.zero, CursorMode.Auto);
                    screen.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Demolish_InsufficientMoney);
                }

                // Returns so that the building and empty-selection branches below never overwrite
                // the blocker state.
                return;
            }

            if (BuildingObject != null)
            {
                // Critical buildings show a refusal with cursor 2 and never reach the cost line.
                if (BuildingObject.building.Blueprint.isCritical)
                {
                    objectCostTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Building_CannotRemoveCriticalBuildings");
                    objectCostTextSetter.color = issueColour;

                    Cursor.SetCursor(cursors[2], Vector2.zero, CursorMode.Auto);
                    screen.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Demolish_Invalid);
                    return;
                }

                // Removing a building is shown with a cost of zero, formatted the same way as
                // blocker costs.
                objectCostTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Building_Remove_Message_Title") + " - " + Data.instance.FormatCost(0);
                objectCostTextSetter.color = defaultColour;
                Cursor.SetCursor(cursors[1], Vector2.zero, CursorMode.Auto);
                screen.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Demolish_Valid);
                return;
            }

            // With no selection, the panel shows a neutral prompt with cursor 0 and the plain
            // Demolish mode.
            objectCostTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Blocker_Remove_Message_Title");
            objectCostTextSetter.color = defaultColour;
            Cursor.SetCursor(cursors[0], Vector2.zero, CursorMode.Auto);
            screen.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Demolish);
        }

        // Confirm Remove
        public void ConfirmRemove()
        {
            // The scene's own removal check applies on top of the null test. If either fails,
            // control falls through to the building path.
            if (BlockerObject && screen.Scene.CanRemoveBlockerObject(BlockerObject))
            {
                Blocker demolishingBlocker = BlockerObject.blocker;

                AudioManager.Instance.Play(AudioClipId.SFX_BuildingConstructionConfirmed);
                // The blocker's cells are queued and redrawn before the remove message is sent, so
                // the view updates as soon as removal is confirmed.
                screen.Scene.AddCellsToRefresh(demolishingBlocker.Cells);
                screen.Scene.RefreshCellVisuals();
                client.Send(new NetMessages.BlockerRemove() { agency = agency, blocker = demolishingBlocker });

                // Both selections are cleared so that the following refresh falls to the
                // no-selection state.
                this.BlockerObject = null;
                this.BuildingObject = null;

                RefreshBlockerInfo();
            }
            else if (BuildingObject && !BuildingObject.building.Blueprint.isCritical)
            {
                // When the simulation gives no warning for this building, the generic description
                // key is used instead.
                if (!Simulation.TryGetAgencyDestroyBuildingWarning(agency, this.BuildingObject.building, out string warning))
                {
                    warning = "Building_Remove_Message_Description";
                }

                GenericPopupElement popup = astroController.clientViewer.GetPopup(astroController.clientViewer.genericPopupPrefab);
                // Title and warning are passed as localisation keys. Only the confirm option
                // carries a callback, DeleteBuilding, which runs when that option is chosen.
                popup.Setup("Building_Remove_Message_Title", warning, false, new GenericPopupElement.Option[] {
                    new GenericPopupElement.Option("Building_Remove_Message_Cancel", UIAction.Navigate_Cancel),
                    new GenericPopupElement.Option("Building_Remove_Message_Confirm", UIAction.Navigate_Additional_Action_1, this.DeleteBuilding),
                });
                // Fills the popup's building_name variable with the localised name of the selected
                // blueprint.
                popup.variables.Set("building_name", ScriptableObjectSingleton<Localisation>.instance.Localise("Name_" + this.BuildingObject.building.Blueprint.id));
            }
        }

        // Go Back
        public void GoBack()
        {
            // Does nothing outside BlockerSelected mode, so a close press in any other mode leaves
            // the screen untouched.
            if (Screen.Mode != BaseScreen.EMode.BlockerSelected)
            {
                return;
            }

            // The back sound plays only when the last input came from a controller.
            if (ActiveInputDeviceTracker.LastSourceWasController)
            {
                AudioManager.Instance.Play(AudioClipId.UI_SFX_Backup);
            }

            gameObject.SetActive(false);
            screen.EnterMainState();
        }

        // Delete Building
        public void DeleteBuilding()
        {
            // The checks are repeated because this runs from the popup callback, after the
            // selection may have changed.
            if (BuildingObject && !this.BuildingObject.building.Blueprint.isCritical)
            {
                AudioManager.Instance.Play(AudioClipId.SFX_BuildingConstructionConfirmed);
                client.Send(new NetMessages.BuildingDestroy() { agency = agency, building = this.BuildingObject.building });
            }
        }

        public override void SetActive(bool isActive)
        {
            base.SetActive(isActive);
        }
    }
}
