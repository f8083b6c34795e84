/*
 * Runs the base-building screen: it tracks which of five modes it is in, which grid object the
 * cursor hovers and which one is selected, and routes input to handlers per mode. AstroInitialise
 * sets up the child elements and per-mode input actions. The first history event then loads the
 * base scene asynchronously and hooks the scene cursor. After that, each cursor move becomes grid
 * coordinates, OnCellHovered updates hover and tooltips for the current mode, and click actions
 * turn the hovered object into a selection, an edit or a removal. Each Enter*State method sets the
 * selection, records the previous mode, assigns Mode and then sets up its element and the cursor.
 * An onBack callback passed to a state method is kept so GoBack can return to that caller instead
 * of the default context.
 */
using Valrovel.Base.Experimental;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    /// <summary>
    /// Also supplies the header title and resource visibility through the explicit IHeaderData
    /// members at the end of the class.
    /// </summary>
    public class BaseScreen : AstroViewElement, IHeaderData
    {
        #region Entities
        [Header("UI View States")]

        [SerializeField] private UIViewState baseViewState;

        [Header("Screen Elements")]

        public BaseMainElement mainElement;
        public BaseBuildingPurchaseElement buildingPurchaseElement;
        public BaseBuildingSelectedElement buildingSelectedElement;
        public BaseBlockerSelectedElement blockerSelectedElement;
        public BaseBuildingEditElement buildingEditElement;
        public BaseHighlightToolTipElement highlightToolTipElement;

        [Header("Buttons")]

        [SerializeField] private Button backButton;
        [SerializeField] private UIInputDeviceDisable buildGlyph;

        [Header("Cursors")]

        public Texture2D[] cursors;

        /// <summary>
        /// Set only through SetScene, which runs in the scene-load callback, so Scene is null until
        /// that load completes.
        /// </summary>
        public BaseScene Scene { get; private set; }
        /// <summary>
        /// Reads through Scene, so any cursor use before the base scene has loaded dereferences a
        /// null Scene.
        /// </summary>
        public BaseExperimentalCursor Cursor { get { return Scene.Cursor; } }

        #endregion

        #region States

        public enum EMode
        {
            Main,
            BuildingSelected,
            BlockerSelected,
            Purchase,
            BuildingEdit
        }

        public EMode Mode
        {
            get
            {
                return GetMode<EMode>();
            }

            // The order matters: the mode is stored before OnModeChanged runs, and OnModeChanged
            // calls OnCellHovered, which switches on the stored Mode.
            private set
            {
                controller.SetViewState(baseViewState, true);
                SetMode(value);

                OnModeChanged(value);
            }
        }

        private BuildingObject hoveredBuildingObject;
        private BlockerObject hoveredBlockerObject;

        /// <summary>
        /// Assigning a different object plays the highlight sound and queues the cells of both the
        /// old and the new object, so the old highlight can be cleared and the new one drawn.
        /// Redrawing waits for a later Scene.RefreshCellVisuals call, which the callers make.
        /// </summary>
        public BuildingObject HoveredBuildingObject
        {
            get => hoveredBuildingObject;
            private set
            {
                // Re-assigning the object already hovered does nothing, so repeated hover events
                // on one building neither replay the sound nor requeue cells.
                if (hoveredBuildingObject != value)
                {
                    AudioManager.Instance.Play(AudioClipId.UI_SFX_Highlight, 0f, true);
                    if (hoveredBuildingObject != null)
                    {
                        Scene.AddCellsToRefresh(hoveredBuildingObject.Cells);
                    }

                    hoveredBuildingObject = value;

                    if (hoveredBuildingObject != null)
                    {
                        Scene.AddCellsToRefresh(hoveredBuildingObject.Cells);
                    }
                }
            }
        }

        public BlockerObject HoveredBlockerObject
        {
            get => hoveredBlockerObject;
            private set
            {
                // Same pattern as HoveredBuildingObject, with one difference: an inactive blocker
                // is ignored. Assigning it leaves the previous hover in place, and no sound is
                // played.
                if (hoveredBlockerObject != value)
                {
                    //Play sound only if blocker is active 
                    if (value == null || value.IsActive)
                    {
                        AudioManager.Instance.Play(AudioClipId.UI_SFX_Highlight, 0f, true);
                        if (hoveredBlockerObject != null)
                        {
                            Scene.AddCellsToRefresh(hoveredBlockerObject.Cells);
                        }

                        hoveredBlockerObject = value;

                        if (hoveredBlockerObject != null)
                        {
                            Scene.AddCellsToRefresh(hoveredBlockerObject.Cells);
                        }
                    }
                }
            }
        }

        public BuildingObject SelectedBuildingObject { get; private set; }
        public BlockerObject SelectedBlockerObject { get; private set; }
        /// <summary>
        /// The cell the cursor was last reported over. New blueprint buildings are placed here, and
        /// it is re-hovered for controller input when the screen shows or the mode changes.
        /// </summary>
        private IntVector2 lastCoordinates;
        #endregion

        #region Behaviour

        /// <summary>
        /// A return path for GoBack. Each Enter*State method except EnterMainState replaces it with
        /// the caller's onBack (possibly null), and EnterMainState clears it.
        /// </summary>
        private System.Action onBackOverride;

        public bool IsMainState => Mode == EMode.Main;
        public bool IsBuildingSelectedState => Mode == EMode.BuildingSelected;
        public bool IsPurchaseState => Mode == EMode.Purchase;
        public bool IsBuildingEditState => Mode == EMode.BuildingEdit;
        /// <summary>
        /// Edit mode has two uses, told apart by isEditModeMove: false when a new building from a
        /// blueprint is being placed, true when an existing building was picked up to move.
        /// </summary>
        public bool IsBuildingBuildEditState => Mode == EMode.BuildingEdit && !isEditModeMove;
        public bool IsBuildingMoveEditState => Mode == EMode.BuildingEdit && isEditModeMove;
        public bool IsDemolitionState => Mode == EMode.BlockerSelected;

        private bool isEditModeMove;
        /// <summary>
        /// Holds the mode that was active just before the latest Enter*State call, because
        /// UpdatePrevMode runs before each Mode assignment. EnterMainState then resets it to Main.
        /// </summary>
        public EMode PrevMode;
        #endregion




        public void SetScene(BaseScene scene)
        {
            Scene = scene;
        }

        #region Valrovel Controller
        private void InitialiseBaseScene()
        {
            // Nothing is loaded without an agency, because the environment id comes from
            // agency.baseLayout.
            if (agency == null)
            {
                return;
            }

            // The screen is marked as processing until the asynchronous scene load calls back, and
            // FinishedProcessing inside the callback ends that state.
            controller.SetProcessing(this);
            astroController.scenes.LoadBaseScene(this.agency.baseLayout.environment.id, (s) =>
            {
                SetScene(s);
                // Removing the handler before adding it means a repeated history event leaves the
                // handler subscribed once, not twice.
                Cursor.OnCursorUpdate -= OnCursorUpdate;
                Cursor.OnCursorUpdate += OnCursorUpdate;

                controller.FinishedProcessing(this);
            });
        }

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);
            // The scene is not loaded here. It is loaded when the host raises onAfterHistory,
            // which may happen again later.
            Host.onAfterHistory += InitialiseBaseScene;

            this.mainElement.AstroInitialise(astroController);
            this.buildingPurchaseElement.AstroInitialise(astroController);
            this.buildingSelectedElement.AstroInitialise(astroController);
            this.blockerSelectedElement.AstroInitialise(astroController);
            this.buildingEditElement.AstroInitialise(astroController);
            this.highlightToolTipElement.AstroInitialise(astroController);

            this.backButton.onClick.AddListener(GoBack);

            // The camera pan, zoom and rotate bindings are registered for every mode except
            // Purchase, so the camera stays still while the purchase menu is open.
            SetAction(UIAction.Camera_Up, () => { this.Cursor.PanForward(1f); }, UIActionSet.EInput.Hold, EMode.Main, EMode.BuildingSelected, EMode.BlockerSelected, EMode.BuildingEdit);
            SetAction(UIAction.Camera_Down, () => { this.Cursor.PanBack(1f); }, UIActionSet.EInput.Hold, EMode.Main, EMode.BuildingSelected, EMode.BlockerSelected, EMode.BuildingEdit);
            SetAction(UIAction.Camera_Left, () => { this.Cursor.PanLeft(1f); }, UIActionSet.EInput.Hold, EMode.Main, EMode.BuildingSelected, EMode.BlockerSelected, EMode.BuildingEdit);
            SetAction(UIAction.Camera_Right, () => { this.Cursor.PanRight(1f); }, UIActionSet.EInput.Hold, EMode.Main, EMode.BuildingSelected, EMode.BlockerSelected, EMode.BuildingEdit);
            // The same zoom action is bound twice: a tap zooms by 1 with false, and a long hold
            // zooms by 10 with true.
            SetAction(UIAction.Zoom_In, () => { Cursor.ZoomIn(false, 1f); }, UIActionSet.EInput.Tap, EMode.Main, EMode.BuildingSelected, EMode.BlockerSelected, EMode.BuildingEdit);
            SetAction(UIAction.Zoom_Out, () => { Cursor.ZoomOut(false, 1f); }, UIActionSet.EInput.Tap, EMode.Main, EMode.BuildingSelected, EMode.BlockerSelected, EMode.BuildingEdit);
            SetAction(UIAction.Zoom_In, () => { this.Cursor.ZoomIn(true, 10f); }, UIActionSet.EInput.LongHold, EMode.Main, EMode.BuildingSelected, EMode.BlockerSelected, EMode.BuildingEdit);
            SetAction(UIAction.Zoom_Out, () => { this.Cursor.ZoomOut(true, 10f); }, UIActionSet.EInput.LongHold, EMode.Main, EMode.BuildingSelected, EMode.BlockerSelected, EMode.BuildingEdit);
            SetAction(UIAction.Camera_Rotate_Left, () => { this.Cursor.RotateLeft(1f); }, UIActionSet.EInput.Down, EMode.Main, EMode.BuildingSelected, EMode.BlockerSelected, EMode.BuildingEdit);
            SetAction(UIAction.Camera_Rotate_Right, () => { this.Cursor.RotateRight(1f); }, UIActionSet.EInput.Down, EMode.Main, EMode.BuildingSelected, EMode.BlockerSelected, EMode.BuildingEdit);

            // Additional_Action_1 turns the build toggle on in Main and BuildingSelected; in
            // Purchase (bound further down) it presses the purchase confirm button instead.
            SetAction(UIAction.Navigate_Additional_Action_1, () => { this.mainElement.buildToggle.isOn = true; }, EMode.Main, EMode.BuildingSelected);
            SetAction(UIAction.Navigate_Additional_Action_2, () => { mainElement.EnterMoveState(); }, EMode.Main, EMode.BuildingSelected, EMode.Purchase);
            SetAction(UIAction.Navigate_Additional_Action_4, () => { mainElement.EnterClearState(); }, EMode.Main, EMode.BuildingSelected, EMode.Purchase);

            // Navigate_Cancel does something different in each mode. In Main it presses the back
            // button if that is enabled; in BuildingSelected it returns to main; in the other
            // three modes it calls the active element's GoBack.
            SetAction(UIAction.Navigate_Cancel, () => { this.InvokeIfEnabled(backButton, true); }, EMode.Main);

            // In Main and BuildingSelected, a click selects the hovered object. In BlockerSelected
            // it confirms removal, and in BuildingEdit it confirms or picks up a building.
            SetAction(UIAction.Navigate_Click, () => { TrySelectBaseObject(); }, EMode.Main, EMode.BuildingSelected);
            SetAction(UIAction.Navigate_Cancel, EnterMainState, EMode.BuildingSelected);

            SetAction(UIAction.Navigate_Cancel, blockerSelectedElement.GoBack, EMode.BlockerSelected);
            SetAction(UIAction.Navigate_Click, TryClearBaseObject, EMode.BlockerSelected);

            SetAction(UIAction.Navigate_Cancel, () => { buildingPurchaseElement.GoBack(); }, EMode.Purchase);
            SetAction(UIAction.Navigate_Additional_Action_1, () => { InvokeIfEnabled(this.buildingPurchaseElement.confirmButton, true); }, EMode.Purchase);
            SetAction(UIAction.Navigate_Tab_Next, () => { buildingPurchaseElement.NextFilter(); }, EMode.Purchase);
            SetAction(UIAction.Navigate_Tab_Prev, () => { buildingPurchaseElement.PrevFilter(); }, EMode.Purchase);

            SetAction(UIAction.Navigate_Cancel, buildingEditElement.GoBack, EMode.BuildingEdit);
            SetAction(UIAction.Navigate_Click, TrySelectBuildingEditState, EMode.BuildingEdit);
            // Additional_Action_9 rotates the selected building with clockwise false, and
            // Additional_Action_8 rotates it with clockwise true. Both act only in BuildingEdit,
            // and only when a building is selected.
            SetAction(UIAction.Navigate_Additional_Action_9, () => { TryRotateSelectedBuildingObject(false); }, UIActionSet.EInput.Down, EMode.BuildingEdit);
            SetAction(UIAction.Navigate_Additional_Action_8, () => { TryRotateSelectedBuildingObject(true); }, UIActionSet.EInput.Down, EMode.BuildingEdit);

            // When the controller cursor is reset, this re-applies the per-mode UI cursor rule.
            UIStateController.onControllerCursorReset += CheckControllerCursor;
        }

        private void UpdatePrevMode()
        {
            // This must run before Mode is assigned; once the setter has run, it would record the
            // new mode instead of the previous one.
            PrevMode = Mode;
        }

        private void CheckControllerCursor()
        {
            // Only while the screen root is active. The UI cursor is on only in Purchase, which
            // matches what each Enter*State method sets.
            if (root.activeSelf)
            {
                astroController.gameUI.SetControllerUICursorActive(this.Mode == EMode.Purchase);
            }
        }

        #endregion

        #region Screen States
        public void EnterMainState()
        {
            // The ambience is faded in and the era music is lowered to half volume. GoBack stops
            // the ambience and sets the music back to full volume.
            AudioManager.Instance.PlayIfNotPlaying(AudioClipId.Ambience_BaseScreen, 2f);
            AudioManager.Instance.AdjustVolumeIfPlaying(ResumableAudioClip.GetEraMusic(agency.era), 0.5f, 2f);
            UnityEngine.Cursor.SetCursor(cursors[0], Vector2.zero, CursorMode.Auto);

            UpdatePrevMode();

            //Clear Selections
            SelectedBlockerObject = null;
            SelectedBuildingObject = null;

            Mode = EMode.Main;
            // The previous mode recorded just above is overwritten, so after returning to main,
            // PrevMode is always Main.
            PrevMode = EMode.Main;
            onBackOverride = null;

            mainElement.gameObject.SetActive(true);
            //Disable Toggle so that you can press buildToggle in the base.
            mainElement.buildToggle.isOn = false;
            astroController.gameUI.SetControllerUICursorActive(false);
            this.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Normal);
            this.buildGlyph.ForceDisabled(false);
        }

        public void EnterPurchaseState(System.Action onBack = null)
        {
            // Clearing the hovers first queues their cells for a visual refresh, so no highlight
            // stays visible behind the purchase menu.
            HoveredBlockerObject = null;
            HoveredBuildingObject = null;

            SelectedBlockerObject = null;
            SelectedBuildingObject = null;

            UpdatePrevMode();

            Mode = EMode.Purchase;
            // Clearing the selection is needed because TrySelectBaseObject and the edit logic
            // compare against SelectedBuildingObject.
            onBackOverride = onBack;

            mainElement.gameObject.SetActive(true);
            buildingPurchaseElement.SetActive(true);
            buildingPurchaseElement.TweenBuildMenuIn();
            astroController.gameUI.SetControllerUICursorActive(true);
            this.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Normal);
            this.buildGlyph.ForceDisabled(true);
        }

        public void EnterBuildingSelectedState(BuildingObject buildingObject, System.Action onBack = null)
        {
            buildingSelectedElement.gameObject.SetActive(true);
            SelectedBlockerObject = null;
            SelectedBuildingObject = buildingObject;

            UpdatePrevMode();

            Mode = EMode.BuildingSelected;
            onBackOverride = onBack;

            // With mouse input, the camera cursor jumps to the selected building. With a
            // controller it stays put, because the building was picked at the cursor's own
            // position.
            if (!ActiveInputDeviceTracker.LastSourceWasController)
            {
                this.FocusBaseObject(buildingObject);
            }

            buildingSelectedElement.SetBuildingObject(buildingObject);
            // The selected building's cells are queued and redrawn right away, so the selection
            // highlight appears without waiting for the cursor to move.
            Scene.AddCellsToRefresh(buildingObject.Cells);
            Scene.RefreshCellVisuals();
            astroController.gameUI.SetControllerUICursorActive(false);
            this.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Normal);
            this.buildGlyph.ForceDisabled(false);
        }

        public void EnterBlockerSelectedState(BlockerObject blockerObject = null, System.Action onBack = null)
        {
            // The blocker may be null. In that case, the object to remove is chosen later by
            // hovering in OnCellHovered.
            SelectedBlockerObject = blockerObject;
            SelectedBuildingObject = null;

            UpdatePrevMode();

            Mode = EMode.BlockerSelected;
            onBackOverride = onBack;

            blockerSelectedElement.SetActive(true);
            blockerSelectedElement.RefreshBlockerInfo();
            mainElement.SetActive(false);
            // The system cursor switches to the blocker element's first cursor texture; GoBack and
            // EnterMainState restore cursors[0].
            UnityEngine.Cursor.SetCursor(blockerSelectedElement.cursors[0], Vector2.zero, CursorMode.Auto);
            astroController.gameUI.SetControllerUICursorActive(false);
            this.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Demolish);
            this.buildGlyph.ForceDisabled(true);
        }

        public void EnterBuildingEditState(Data.Blueprint blueprint, System.Action onBack = null)
        {
            // A null blueprint leaves the mode and all state unchanged.
            if (blueprint == null)
            {
                return;
            }

            // The new building starts at the last hovered cell with rotation 0. For example, if
            // the cursor was last over (4, 7), the building is created there.
            var b = new Data.Building()
            {
                Blueprint = blueprint,
                position = this.lastCoordinates,
                rotation = 0
            };
            // Creation is asynchronous. Edit mode, in placement rather than move form, is entered
            // only when the scene returns the built object.
            Scene.CreateBuildingObject(b, (BuildingObject buildingObject) =>
            {
                EnterBuildingEditState(false, buildingObject, onBack);
            });

            // These lines run as soon as CreateBuildingObject returns, whether or not the callback
            // above has fired yet.
            mainElement.gameObject.SetActive(false);
            this.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Normal);
            astroController.gameUI.SetControllerUICursorActive(false);
            this.buildGlyph.ForceDisabled(true);
        }

        public void EnterBuildingEditState(bool moveMode, BuildingObject buildingObject = null, System.Action onBack = null)
        {
            this.SelectedBlockerObject = null;
            this.SelectedBuildingObject = buildingObject;

            UpdatePrevMode();

            this.isEditModeMove = moveMode;
            this.Mode = EMode.BuildingEdit;
            // The onBack callback is wrapped so that leaving edit mode through GoBack first resets
            // the building being edited, then runs the caller's callback if one was given.
            this.onBackOverride = () =>
            {
                this.buildingEditElement.ResetBuildingObject();
                onBack?.Invoke();
            };

            // Both the selected and the edit element get the building, so the selection panel and
            // the edit bar show the same object.
            this.buildingSelectedElement.SetBuildingObject(buildingObject);
            this.buildingEditElement.SetBuildingObject(buildingObject);
            this.buildingEditElement.gameObject.SetActive(true);
            this.buildingEditElement.SetBarText(null);
            this.mainElement.gameObject.SetActive(false);

            this.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Move);
            astroController.gameUI.SetControllerUICursorActive(false);
        }

        public void GoBack()
        {
            // The audio and cursor are always reset, even when an override is used instead of the
            // default context.
            AudioManager.Instance.Stop(AudioClipId.Ambience_BaseScreen, 2f);
            AudioManager.Instance.AdjustVolumeIfPlaying(ResumableAudioClip.GetEraMusic(agency.era), 1f, 2f);
            UnityEngine.Cursor.SetCursor(cursors[0], Vector2.zero, CursorMode.Auto);
            this.Cursor.SetMode(BaseExperimentalCursor.CursorMode.Normal);

            // The override runs once and is then cleared. Clearing happens after the call, so an
            // override set during that call is cleared as well.
            if (onBackOverride != null)
            {
                onBackOverride();
                onBackOverride = null;
            }
            else
            {
                // With no override, control returns to the client viewer's default context.
                astroController.clientViewer.EnterDefaultContext();
            }
        }
        #endregion

        #region Controller Events

        protected override void OnVisible()
        {
            base.OnVisible();

            // Showing this screen switches the active scene to the base scene and refreshes the
            // main element's icon.
            astroController.scenes.Switch<BaseScene>();
            this.mainElement.CheckIcon();

            // A controller sends no cursor-move event on its own, so the last cell is re-hovered
            // explicitly to restore the hover and tooltip.
            if (ActiveInputDeviceTracker.LastSourceWasController)
            {
                this.OnCellHovered(this.lastCoordinates);
                this.Scene.RefreshCellVisuals();
            }

            // Each time the screen is shown, the purchase filter resets to All.
            buildingPurchaseElement.SetCurrentFilter(BaseBuildingPurchaseElement.Filter.All);
        }

        private void OnModeChanged(EMode mode)
        {
            // Every mode change first hides these four elements and refreshes the scene. The
            // Enter*State methods then show the element they need after assigning Mode.
            mainElement.SetActive(false);
            buildingSelectedElement.SetActive(false);
            blockerSelectedElement.SetActive(false);
            buildingEditElement.SetActive(false);
            Scene.Refresh();
            Cursor.OnStateChanged(mode);

            RefreshTutorialPopups();

            // With a controller, the cell under the cursor is re-evaluated after a short delay so
            // that the hover reflects the new mode's rules without the cursor moving.
            if (ActiveInputDeviceTracker.LastSourceWasController)
            {
                this.Delay(1, () =>
                {
                    this.OnCellHovered(this.lastCoordinates);
                    this.Scene.RefreshCellVisuals();
                }
                );
            }
        }

        #endregion

        #region Cell Behaviour

        private void OnCursorUpdate(Vector3 position)
        {
            // While the UI is under the cursor or a popup is open, cursor movement is ignored
            // entirely, and lastCoordinates keeps its old value.
            if (Cursor.IsUIBlocking || astroController.gameUI.popupsActive)
            {
                return;
            }

            var coordinates = BaseScene.PositionToCoordinates(position);

            // Work is done only when the cell changes. Moving within cell (3, 5) does nothing;
            // crossing into (4, 5) re-hovers, redraws and stores (4, 5).
            if (this.lastCoordinates != coordinates)
            {
                OnCellHovered(coordinates);
                Scene.RefreshCellVisuals();
                this.lastCoordinates = coordinates;
            }
        }

        private void OnCellHovered(IntVector2 coordinates)
        {
            BuildingObject buildingObject;
            BlockerObject blockerObject;

            // Each mode decides what may be hovered and what the tooltip shows. Every branch
            // returns, so no code runs after the switch.
            switch (Mode)
            {
                case EMode.Main:
                    // Buildings take priority over blockers. When both are found at the cell, only
                    // the building is hovered, and the other hover is cleared.
                    if (Scene.TryGetBuildingObject(coordinates, out buildingObject, false))
                    {
                        HoveredBlockerObject = null;
                        HoveredBuildingObject = buildingObject;

                        if (this.highlightToolTipElement != null)
                        {
                            this.highlightToolTipElement.gameObject.SetActive(true);
                            this.highlightToolTipElement.ShowBuildingInfo(HoveredBuildingObject);
                        }
                    }
                    else if (Scene.TryGetBlockerObject(coordinates, out blockerObject))
                    {
                        HoveredBuildingObject = null;
                        HoveredBlockerObject = blockerObject;

                        if (this.highlightToolTipElement != null)
                        {
                            this.highlightToolTipElement.gameObject.SetActive(true);
                            this.highlightToolTipElement.ShowBlockerInfo(HoveredBlockerObject);
                        }
                    }
                    else
                    {
                        highlightToolTipElement.gameObject.SetActive(false);
                        HoveredBuildingObject = null;
                        HoveredBlockerObject = null;
                    }
                    return;
                
            // In Purchase the tooltip is hidden and the hover state is left unchanged.
            case EMode.Purchase:
                    this.highlightToolTipElement.gameObject.SetActive(false);
                    return;

            // The same as Main, except that a hovered blocker gets no tooltip and the tooltip's
            // last state is left as it was.
            case EMode.BuildingSelected:
                    if (Scene.TryGetBuildingObject(coordinates, out buildingObject, false))
                    {
                        //Always allow selection of buildings.
                        HoveredBlockerObject = null;
                        HoveredBuildingObject = buildingObject;

                        if (this.highlightToolTipElement != null)
                        {
                            this.highlightToolTipElement.gameObject.SetActive(true);
                            this.highlightToolTipElement.ShowBuildingInfo(HoveredBuildingObject);
                        }
                    }
                    else if (Scene.TryGetBlockerObject(coordinates, out blockerObject))
                    {
                        HoveredBuildingObject = null;
                        HoveredBlockerObject = blockerObject;
                    }
                    else
                    {
                        highlightToolTipElement.gameObject.SetActive(false);
                        HoveredBuildingObject = null;
                        HoveredBlockerObject = null;
                    }
                    return;

                // The hovered object is also handed to the blocker element, because ConfirmRemove
                // in TryClearBaseObject acts on whatever that element currently holds.
                case EMode.BlockerSelected:

                    if (Scene.TryGetBuildingObject(coordinates, out buildingObject, false))
                    {
                        //Always allow selection of buildings.
                        HoveredBlockerObject = null;
                        HoveredBuildingObject = buildingObject;
                        blockerSelectedElement.SetBuildingObject(buildingObject);
                        blockerSelectedElement.SetBlockerObject(null);

                        if (this.highlightToolTipElement != null)
                        {
                            this.highlightToolTipElement.gameObject.SetActive(true);
                            this.highlightToolTipElement.ShowBuildingInfo(HoveredBuildingObject);
                        }
                    }
                    else if (Scene.TryGetBlockerObject(coordinates, out blockerObject))
                    {
                        HoveredBuildingObject = null;
                        HoveredBlockerObject = blockerObject;
                        blockerSelectedElement.SetBuildingObject(null);
                        blockerSelectedElement.SetBlockerObject(blockerObject);
                    }
                    else
                    {
                        highlightToolTipElement.gameObject.SetActive(false);
                        blockerSelectedElement.SetBlockerObject(null);
                        blockerSelectedElement.SetBuildingObject(null);


                        HoveredBlockerObject = null;
                        HoveredBuildingObject = null;
                    }
                    return;

                // Unlike the other modes, building and blocker are checked independently, so both
                // can be hovered at once. The blocker tooltip is shown last and so wins when both
                // exist.
                case EMode.BuildingEdit:

                    if (Scene.TryGetBuildingObject(coordinates, out buildingObject, false))
                    {
                        HoveredBuildingObject = buildingObject;

                        if (this.highlightToolTipElement != null)
                        {
                            this.highlightToolTipElement.gameObject.SetActive(true);
                            this.highlightToolTipElement.ShowBuildingInfo(HoveredBuildingObject);
                        }
                    }
                    else
                    {
                        HoveredBuildingObject = null;
                    }

                    if (Scene.TryGetBlockerObject(coordinates, out blockerObject))
                    {
                        HoveredBlockerObject = blockerObject;

                        if (this.highlightToolTipElement != null)
                        {
                            this.highlightToolTipElement.gameObject.SetActive(true);
                            this.highlightToolTipElement.ShowBlockerInfo(HoveredBlockerObject);
                        }
                    }
                    else
                    {
                        HoveredBlockerObject = null;
                    }
                    // The tooltip is hidden only when neither lookup found anything at this cell.
                    if (!blockerObject && !buildingObject)
                    {
                        this.highlightToolTipElement.gameObject.SetActive(false);
                    }

                    // While a building is selected in edit mode, it follows the cursor: each cell
                    // change assigns the new coordinates, plays the move sound and shows that
                    // building's tooltip.
                    if (SelectedBuildingObject)
                    {
                        AudioManager.Instance.Play(AudioClipId.SFX_BuildingMove, 0f, true);
                        SelectedBuildingObject.Coordinates = coordinates;
                        this.highlightToolTipElement.gameObject.SetActive(true);
                        this.highlightToolTipElement.ShowBuildingInfo(SelectedBuildingObject);
                    }

                    // The edit bar describes the hovered building, which can be the selected one
                    // if it now sits at the cursor cell.
                    if (HoveredBuildingObject != null)
                    {
                        buildingEditElement.SetBarText(HoveredBuildingObject);
                    }
                    else
                    {
                        buildingEditElement.SetBarText(null);
                    }

                    return;

                default: return;
            }
        }
        #endregion

        #region Actions

        /// <summary>
        /// Returns false when the UI blocks the cursor or nothing is hovered. Otherwise it returns
        /// true, even when only a blocker is hovered and nothing changes, because only a hovered
        /// building leads to a selection.
        /// </summary>
        public bool TrySelectBaseObject()
        {
            //Don't call this function if blocked by UI. UI should cancel navigation.
            //Do nothing if over UI or select
            if (Cursor.IsUIBlocking || astroController.gameUI.popupsActive)
            {
                return false;
            }

            AudioClipId audioClipToPlay;
            //Do nothing if no hover
            if (HoveredBuildingObject == null && HoveredBlockerObject == null)
            {
                return false;
            }

            //Is not null. Select this. Play sound
            if (HoveredBuildingObject)
            {
                // In Main, clicking a building other than the selected one enters the
                // building-selected state.
                if (HoveredBuildingObject != SelectedBuildingObject && Mode == EMode.Main)
                {
                    EnterBuildingSelectedState(HoveredBuildingObject);
                }
                else if (SelectedBuildingObject == null && Mode == EMode.BuildingEdit)
                {
                    buildingEditElement.SetBuildingObject(this.hoveredBuildingObject);
                    EnterBuildingEditState(true, this.hoveredBuildingObject);
                }
                else if (this.HoveredBuildingObject != this.SelectedBuildingObject && Mode == EMode.BuildingSelected)
                {
                    this.SelectedBuildingObject = this.HoveredBuildingObject;
                    buildingSelectedElement.SetBuildingObject(HoveredBuildingObject);
                    Scene.AddCellsToRefresh(HoveredBuildingObject.Cells);
                    Scene.RefreshCellVisuals();
                }
                // The positive-select sound plays whenever a building is hovered, even if none of
                // the branches above changed anything.
                audioClipToPlay = AudioClipId.UI_SFX_PositiveSelect;
                AudioManager.Instance.Play(audioClipToPlay, 0f, true);
            }
            return true;
        }

        public void TrySelectBuildingEditState()
        {
            if (Cursor.IsUIBlocking || astroController.gameUI.popupsActive)
            {
                return;
            }

            //Confirm Building
            if (buildingEditElement.BuildingObject != null && this.SelectedBuildingObject != null)
            {
                this.buildingEditElement.Confirm();
            }
            //Or Select Building to Move
            else if (HoveredBuildingObject && this.SelectedBuildingObject == null && Mode == EMode.BuildingEdit)
            {
                // A building can be picked up only if the agency can pay its cost. For example, a
                // cost of 300 with funds of 250 leaves the click with no effect.
                if (astroController.simulation.GetAgencyBuildingCost(agency, hoveredBuildingObject.building.Blueprint) <= agency.funds)
                {
                    buildingEditElement.SetBuildingObject(this.hoveredBuildingObject);
                    EnterBuildingEditState(true, this.hoveredBuildingObject);
                }
            }
        }

        public void TryClearBaseObject()
        {
            // Removal is confirmed only when the blocker element holds a blocker or a building,
            // which OnCellHovered sets in BlockerSelected mode.
            if (this.blockerSelectedElement.BlockerObject != null ||
                this.blockerSelectedElement.BuildingObject!=null)
            {
                this.blockerSelectedElement.ConfirmRemove();
            }
        }

        public bool TryMoveSelectedBuildingObject(IntVector2 direction)
        {
            // Works only in edit mode with a selected building. Whether the move succeeds is
            // decided by the scene.
            if (SelectedBuildingObject && Mode == EMode.BuildingEdit)
            {
                return Scene.TryMoveBuildingObject(SelectedBuildingObject, direction);
            }

            return false;
        }

        public bool TryRotateSelectedBuildingObject(bool clockwise)
        {
            if (SelectedBuildingObject && Mode == EMode.BuildingEdit)
            {
                return Scene.TryRotateBuildingObject(SelectedBuildingObject, clockwise);
            }

            return false;
        }

        /// <summary>
        /// Unity's object truth test skips null and destroyed objects, and the camera cursor moves
        /// to the object's world position.
        /// </summary>
        private void FocusBaseObject<T>(T baseObject) where T : BaseInteractableGridObject
        {
            if (baseObject)
            {
                Cursor.SetPosition(baseObject.transform.position);
            }
        }

		#endregion
		#region IHeaderData

		string IHeaderData.GetTitle(out bool localise)
		{
			// Without a custom base name, a localisation key built from the agency type is
			// returned; for a type that formats as T, the key is "Base_T". Otherwise the custom
			// name is returned as is, with localise set to false.
			if (string.IsNullOrEmpty(this.agency.customBaseName))
			{
				localise = true;
				return string.Format("Base_{0}",this.agency.type);
			}

			localise = false;
			return this.agency.customBaseName;
		}

		/// <summary>
		/// The header always shows resources on this screen.
		/// </summary>
		bool IHeaderData.ShowResources()
		{
			return true;
		}

		#endregion
	}
}
