/*
 * Runs the panel for placing or moving a building. It holds the building being placed, scans the
 * cells that building covers for blockers and other buildings, and shows a cost line, cursor and
 * rotate prompts that match the result. SetBuildingObject records whether the agency already owns
 * the building and saves its starting placement, so ResetBuildingObject can undo it. CanBuildOver
 * fills the blockers, otherBuildings and totalBuildCost fields, which SetBarText and Confirm read
 * afterwards. Confirm sends blocker removals followed by building destroy and create messages.
 * Delete and GoBack handle removal and leaving the panel.
 */
using Valrovel;
using Valrovel.Base.Experimental;
using static Valrovel.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class BaseBuildingEditElement : BaseScreenElement
    {
        /// <summary>
        /// These lists hold the results of the last CanBuildOver scan: each distinct blocker, and
        /// each other building, under the footprint. They are cleared at the start of every scan.
        /// </summary>
        readonly List<BlockerObject> blockers = new List<BlockerObject>();
        readonly List<BuildingObject> otherBuildings = new List<BuildingObject>();

        public BuildingObject BuildingObject { get; private set; }
        BlockerObject BlockerObject { get; set; }

        [SerializeField] BaseScreen screen;

        [Header("Info")]
        [SerializeField] GameObject standaloneInfo;
        [SerializeField] GameObject consoleInfo;
        [SerializeField] TextSetter costText;
        [SerializeField] LocalisationVariables costVariables;
        [SerializeField] GameObject[] rotatePrompts;

        [Header("Buttons")]
        [SerializeField] Button cancelButton;

        [Header("Cursors")]
        public Texture2D[] cursors;
        [Space]
        public Color defaultColour;
        public Color issueColour;

        /// <summary>
        /// True when the selected building is already in the agency's building list, so placing it
        /// is a move rather than a new build. It is also the flag passed to GetAgencyBuildingCost.
        /// </summary>
        bool isRebuild;
        /// <summary>
        /// The building's position and rotation when it was selected, restored by
        /// ResetBuildingObject when a move is cancelled.
        /// </summary>
        IntVector2 resetPosition;
        int resetRotation;
        /// <summary>
        /// The sum of blocker purchase costs plus the building cost, written by CanBuildOver and
        /// shown by SetBarText.
        /// </summary>
        int totalBuildCost;

        // Initialisation
        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);
            // The cancel button reference is required here, since it is wired without a null
            // check.
            cancelButton.onClick.AddListener(GoBack);
        }

        // Set Building
        public void SetBuildingObject(BuildingObject buildingObject)
        {
            this.BuildingObject = buildingObject;
            // Reset before the check so that a null selection counts as a new build.
            isRebuild = false;

            if (BuildingObject)
            {
                // A building the agency already owns is being moved, so its current placement is
                // saved for undo.
                isRebuild = agency.buildings.Contains(this.BuildingObject.building);
                resetPosition = BuildingObject.Coordinates;
                resetRotation = BuildingObject.Rotation;
            }

            // Activating the panel also refreshes the standalone and console info through the
            // SetActive override.
            SetActive(true);
        }
        // Set Bar Text
        public void SetBarText(BuildingObject buildingObject = null)
        {
            // CanBuildOver runs first for its effect on blockers, otherBuildings and
            // totalBuildCost; its result is not used here. It prefers the selected building, so
            // the argument matters only when nothing is selected.
            if (buildingObject)
            {
                CanBuildOver(buildingObject);
            }
            else
            {
                CanBuildOver();
            }

            // Prompts start hidden, and only the branches that allow placement turn them back on.
            SetRotatePrompts(false);

            // Invalid
            if (otherBuildings.Count > 0 || (BuildingObject && !screen.Scene.IsBuildingValid(this.BuildingObject)))
            {
                // An overlap with another building, or a failed scene check, outranks every cost
                // check.
                costText.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Building_CannotBuildHere");
                costText.color = issueColour;
                Cursor.SetCursor(cursors[2], Vector2.zero, CursorMode.Auto);
                screen.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Move_Invalid);
            }
            // Blockers
            else if (blockers.Count > 0 && (BuildingObject != null || buildingObject != null))
            {
                // For example, three blockers under the footprint put 3 into the localised title,
                // which is followed by totalBuildCost from the last scan.
                string title = ScriptableObjectSingleton<Localisation>.instance.Localise("Building_ClearAndPlace_New", new Dictionary<string, string>{{"value", blockers.Count.ToString() }});
                costText.text = title + " " + Data.instance.FormatCost(totalBuildCost, false, false);

                // Calling CanBuildOver again re-runs the scan and recomputes totalBuildCost before
                // affordability is decided.
                if (!CanBuildOver(buildingObject))
                {
                    costText.color = issueColour;
                    Cursor.SetCursor(cursors[3], Vector2.zero, CursorMode.Auto);
                    screen.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Move_InsufficientMoney);
                }
                else
                {
                    costText.color = defaultColour;
                    Cursor.SetCursor(cursors[1], Vector2.zero, CursorMode.Auto);
                    screen.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Move_Valid);
                    SetRotatePrompts(true);
                }
            }
            else if (buildingObject != null && agency.funds < Simulation.GetAgencyBuildingCost(agency, buildingObject.building.Blueprint, true))
            {
                // Reached only when no overlap or blocker case applies. The hovered candidate's
                // cost is always computed with the rebuild flag true and compared with the
                // agency's funds.
                costText.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Building_InsufficientFunds_Edit", new Dictionary<string, string> { { "value", Simulation.GetAgencyBuildingCost(agency, buildingObject.building.Blueprint, true).ToString() } });
                costText.color = issueColour;
                Cursor.SetCursor(cursors[3], Vector2.zero, CursorMode.Auto);
                screen.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Move_InsufficientMoney);
            }
            // Rebuilding
            else if (BuildingObject && isRebuild)
            {
                // For a move of an owned building, isRebuild is true here and is passed to the
                // cost call.
                var cost = Simulation.GetAgencyBuildingCost(agency, this.BuildingObject.building.Blueprint, isRebuild);
                costText.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Building_MoveBuilding") + " " + Data.instance.FormatCost(cost, false, false);
                costText.color = defaultColour;
                Cursor.SetCursor(cursors[1], Vector2.zero, CursorMode.Auto);
                screen.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Move_Valid);
                SetRotatePrompts(true);
            }
            // Building New
            else if (BuildingObject)
            {
                // For a new building, the same cost call is made with isRebuild false.
                var cost = Simulation.GetAgencyBuildingCost(agency, this.BuildingObject.building.Blueprint, isRebuild);
                costText.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Building_Place_Building") + " " + Data.instance.FormatCost(cost, false, false);
                costText.color = defaultColour;
                Cursor.SetCursor(cursors[1], Vector2.zero, CursorMode.Auto);
                screen.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Move_Valid);
                SetRotatePrompts(true);
            }
            else
            {
                // With nothing selected or hovered, the panel shows a neutral move prompt with
                // cursor 0.
                costText.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Building_MoveBuilding");
                costText.color = defaultColour;
                Cursor.SetCursor(cursors[0], Vector2.zero, CursorMode.Auto);
                screen.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Move);
            }
        }

        // Set Active
        public override void SetActive(bool isActive)
        {
            base.SetActive(isActive);
            if (isActive)
            {
                // Activation refreshes the info panels; deactivation only hides the rotate
                // prompts.
                RefreshInfo();
            }
            else
            {
                SetRotatePrompts(false);
            }
        }
        // Set Rotate Prompts
        void SetRotatePrompts(bool isActive)
        {
            foreach (GameObject i in rotatePrompts)
            {
                i.SetActive(isActive);
            }
        }
        // Refresh Info
        void RefreshInfo()
        {
            if (standaloneInfo)
            {
                standaloneInfo.SetActive(!AstroViewElement.isControllerActive);
            }
            // Only one panel is shown, chosen by whether a controller is active. The second check
            // skips the console panel when both fields point to the same object, which would
            // otherwise be switched straight back.
            if (consoleInfo && consoleInfo != standaloneInfo)
            {
                consoleInfo.SetActive(AstroViewElement.isControllerActive);
            }
        }

        // Reset Building
        public void ResetBuildingObject()
        {
            if (this.BuildingObject)
            {
                // An owned building snaps back to its saved placement, while a new one is removed
                // from the scene through TryDestroyBuilding.
                if (isRebuild)
                {
                    this.BuildingObject.Coordinates = resetPosition;
                    this.BuildingObject.Rotation = resetRotation;
                }
                else
                {
                    Screen.Scene.TryDestroyBuilding(BuildingObject.building);
                }

                // Cells are redrawn in both cases so the scene shows the restored state.
                this.Screen.Scene.RefreshCellVisuals();
            }
        }

        // Go Back
        public void GoBack()
        {
            // Does nothing outside BuildingEdit mode.
            if (this.screen.Mode != BaseScreen.EMode.BuildingEdit)
            {
                return;
            }

            if (ActiveInputDeviceTracker.LastSourceWasController)
            {
                AudioManager.Instance.Play(AudioClipId.UI_SFX_Backup);
            }

            // The colour is reset before leaving so the issue colour does not carry over.
            costText.color = defaultColour;
            // The undo runs first. The branches below then choose where to go from the remaining
            // selection and the previous screen mode.
            ResetBuildingObject();

            // With no building selected, the panel closes and the screen returns to the main
            // state.
            if (BuildingObject == null)
            {
                gameObject.SetActive(false);
                Screen.EnterMainState();
            }
            else if (screen.PrevMode == BaseScreen.EMode.Purchase)
            {
                // A placement that started from the purchase screen returns there with the
                // screen's default cursor.
                Cursor.SetCursor(screen.cursors[0], Vector2.zero, CursorMode.Auto);
                gameObject.SetActive(false);
                screen.EnterPurchaseState();
            }
            else
            {
                // Otherwise the selection is dropped and the edit state is entered again, leaving
                // the panel open with the neutral bar text.
                this.BuildingObject = null;
                SetRotatePrompts(false);
                FlickerState();
                SetBarText();
            }
        }

        void FlickerState()
        {
            // Leaves the edit state through the main state and enters it again, so the screen
            // repeats its edit-state entry.
            Screen.EnterMainState();
            Screen.EnterBuildingEditState(true);
        }

        // Can Build Over
        bool CanBuildOver(BuildingObject buildingObject = null)
        {
            BuildingObject buildingObj;
            // The selected building takes priority and the argument is used only when nothing is
            // selected. With neither, the method returns false before clearing, so the lists and
            // total from the previous call remain.
            if (this.BuildingObject)
            {
                buildingObj = this.BuildingObject;
            }
            else if (buildingObject != null)
            {
                buildingObj = buildingObject;
            }
            else return false;

            totalBuildCost = 0;

            blockers.Clear();
            otherBuildings.Clear();
            // Visits every cell of the blueprint shape placed at the object's coordinates with the
            // building's rotation.
            foreach (IntVector2 i in buildingObj.building.Blueprint.shape.CellsOriented(buildingObj.Coordinates, buildingObj.building.rotation))
            {
                // Blockers
                screen.Scene.TryGetBlockerObject(i, out BlockerObject blocker);
                // The Contains check keeps each blocker once, even when it spans several footprint
                // cells.
                if (!blockers.Contains(blocker) && blocker != null)
                {
                    blockers.Add(blocker);
                }

                // Others
                screen.Scene.TryGetBuildingObject(i, out BuildingObject building);
                // The building itself is excluded, so a moved building does not collide with its
                // own old cells.
                if (!otherBuildings.Contains(building) && building != null && building != buildingObj)
                {
                    otherBuildings.Add(building);
                }
            }

            // Any overlap fails at once, with totalBuildCost left at zero.
            if (otherBuildings.Count > 0)
            {
                return false;
            }

            if (blockers.Count > 0)
            {
                foreach (var i in blockers)
                {
                    totalBuildCost += Simulation.GetAgencyCostToBuyBlocker(agency, i.blocker);
                }
            }

            // For example, blockers costing 50 and 30 plus a building cost of 200 give 280, which
            // is affordable only if funds are at least 280.
            totalBuildCost += Simulation.GetAgencyBuildingCost(agency, buildingObj.building.Blueprint, isRebuild);
            return totalBuildCost <= agency.funds;
        }

        // Clear Blocker
        private void ClearBlocker(BlockerObject blockerObject)
        {
            if (blockerObject && screen.Scene.CanRemoveBlockerObject(blockerObject))
            {
                Blocker demolishingBlocker = blockerObject.blocker;

                AudioManager.Instance.Play(AudioClipId.SFX_BuildingConstructionConfirmed);
                client.Send(new NetMessages.BlockerRemove() { agency = agency, blocker = demolishingBlocker });
            }
        }

        // Confirm
        public void Confirm()
        {
            // Nothing happens without a selection or when the scene rejects the placement. The
            // affordability result from CanBuildOver is passed into that scene check.
            if (!this.BuildingObject || !Screen.Scene.IsBuildingValid(this.BuildingObject, CanBuildOver(), false))
            {
                return;
            }

            // A move that ends where it started sends nothing and just returns to the main state.
            if (isRebuild && BuildingObject.Coordinates == resetPosition && BuildingObject.Rotation == resetRotation)
            {
                Screen.EnterMainState();
                return;
            }

            if (CanBuildOver())
            {
                // Send blocker changes
                if (blockers.Count > 0)
                {
                    // Each blocker under the footprint is removed by its own message before the
                    // building messages are sent.
                    foreach (BlockerObject i in blockers)
                    {
                        this.ClearBlocker(i);
                    }
                }

                if (isRebuild)
                {
                    // A move is sent as a destroy followed by a create, and the create message
                    // carries the isRebuild flag.
                    client.Send(new NetMessages.BuildingDestroy() { agency = this.agency, building = this.BuildingObject.building });
                }

                client.Send(new NetMessages.BuildingCreate()
                {
                    agency = this.agency,
                    building = this.BuildingObject.building,
                    age = this.BuildingObject.building.age,
                    isRebuild = isRebuild
                });
            }
            else
            {
                // An unaffordable placement stops here, with no sound and no change of state.
                return;
            }

            AudioManager.Instance.Play(AudioClipId.SFX_BuildingConstructionConfirmed);

            // A purchase ends in the main state, while an edit enters the edit state again.
            if (Screen.PrevMode == BaseScreen.EMode.Purchase)
            {
                Screen.EnterMainState();
                return;
            }
            // Flicker State
            FlickerState();
        }

        // Delete Building
        public void Delete()
        {
            // Critical buildings and an empty selection are ignored.
            if (this.BuildingObject && !this.BuildingObject.building.Blueprint.isCritical)
            {
                // The blueprint is read now for the name variable. The confirm callback reads
                // BuildingObject again when chosen, so it destroys whatever is selected at that
                // moment.
                Blueprint blueprint = this.BuildingObject.building.Blueprint;

                if (!Simulation.TryGetAgencyDestroyBuildingWarning(agency, this.BuildingObject.building, out string warning))
                {
                    warning = "Building_Remove_Message_Description";
                }

                GenericPopupElement popup = astroController.clientViewer.GetPopup(astroController.clientViewer.genericPopupPrefab);
                popup.Setup("Building_Remove_Message_Title", warning, false, new GenericPopupElement.Option[] {
                    new GenericPopupElement.Option("Building_Remove_Message_Cancel", UIAction.Navigate_Cancel),
                    new GenericPopupElement.Option("Building_Remove_Message_Confirm", UIAction.Navigate_Additional_Action_1, () =>
                    {
                        this.client.Send(new NetMessages.BuildingDestroy() { agency = this.agency, building = this.BuildingObject.building });
                        Screen.EnterMainState();
                    }),
                });
                popup.variables.Set("building_name", ScriptableObjectSingleton<Localisation>.instance.Localise("Name_" + blueprint.id));
            }
        }
    }
}
