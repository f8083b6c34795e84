/*
 * Runs the vehicle designer as a set of panels sharing one VehicleDesignerState. AstroInitialise
 * must run first: it wires gamepad actions, collects the panels into allElements, initialises each
 * with this screen and links their events. Setup runs on each entry to the screen. It stores the
 * mission and callbacks, switches to the hangar scene, builds a fresh state, subscribes panels to
 * its events and opens panels for the chosen mode. The Open methods choose which panels are live
 * through SetInteractionElements. The save, overwrite, delete and scrap methods send network
 * messages and then have the state recache its vehicles and designs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;
using Valrovel.View.VehicleDesigner;
using Valrovel.View.VehicleHangar;

namespace Valrovel.View
{
    
    public class VehicleDesignerScreen : AstroViewElement, IHeaderData, IFooterData, Valrovel.Tutorial.ITutorialBackground
    {
        public enum Mode
        {
            MissionFlow,
            VehicleManager,
            Preview
        }

        /// <summary>
        /// Looked up through the client viewer on every access; ViewBriefing uses it to hop to the
        /// briefing and back.
        /// </summary>
        private static MissionBreadcrumbBar BreadcrumbBar => ClientViewer.GetViewElement<MissionBreadcrumbBar>();

        [Header( "Content" )]

        [SerializeField] private VehicleDesignerSelectVehicle vehicleSelect = null;
        /// <summary>
        /// True only when Setup ran in MissionFlow mode and the checklist found a valid rocket
        /// setup; in that case the edit panel opens instead of vehicle selection.
        /// </summary>
        public bool MissionFlowEdit { get; private set; } = false;


        [SerializeField] private VehicleDesignerEditSetup editSetup = null;



        [SerializeField] private VehicleDesignerPartList partList = null;
        [SerializeField] private VehicleDesignerPartInfo partInfo = null;



        [SerializeField] private VehicleDesignerVehicleStats vehicleStats = null;

        [SerializeField] private VehicleDesignerContractorUpgradeList contractorUpgradeList = null;
        [SerializeField] private VehicleDesignerContractorUpgradeInfo contractorUpgradeInfo = null;

        [SerializeField] private VehicleDesignerLoadSave loadSave = null;



        [SerializeField] private VehicleDesignerContinueButton continueButton = null;



        [Header("Vehicle Designer Tooltips")]
        [SerializeField] private VehicleDesigner.Tooltips.VehicleDesignerTooltipManager tooltips = null;

        [Header("Tooltips")]
        [SerializeField] private Color tooltipBackgroundColor;

        private Simulation Sim => astroController.simulation;

        private Mission mission;
        private VehicleHangarScene VehicleScene => astroController.scenes.GetController<VehicleHangarScene>();

        private Action onBack;
        private Action onContinue;


        [Header("Footer")]
        [SerializeField] private Button briefingButton = null;


        [Header("Vehicle Hangar Scene")]
        [SerializeField] private VehiclePreviewRotator.ScreenInputRegion mainInteractionRegion = null;
        [SerializeField] private VehiclePreviewRotator.ScreenInputRegion previewInteractionRegion = null;

        /// <summary>
        /// Panels enabled by the latest SetInteractionElements call, in the order given; both
        /// IsElementActive overloads search this list.
        /// </summary>
        private readonly List<IVehicleDesignerElement> activeElements = new List<IVehicleDesignerElement>();
        /// <summary>
        /// Every panel in a fixed order, built once in AstroInitialise; SetInteractionElements
        /// disables each one not requested.
        /// </summary>
        private IVehicleDesignerElement[] allElements;

        public bool SelectingVehicle { get; private set; }
        public bool PreviewingVehicle { get; private set; }

        public VehicleDesignerSelectVehicle.EMode GetSelectMode => vehicleSelect.Mode;

        /// <summary>
        /// Replaced with a new instance on each Setup, so panels are enabled and refreshed against
        /// the current mission's state.
        /// </summary>
        public VehicleDesignerState DesignerState { get; private set; }

        /// <summary>
        /// Tries the continue button, then part info, then contractor upgrade info, and acts only
        /// on the first that allows it.
        /// </summary>
        private void GamepadContinue()
        {
            if( continueButton.IsEnabled() )
            {
                continueButton.InvokeIfEnabled();
            }
            else if( partInfo.CanSelect() )
            {
                partInfo.Select();
            }
            else if( contractorUpgradeInfo.CanSelect() )
            {
                contractorUpgradeInfo.Select();
            }
        }

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            briefingButton.onClick.AddListener( ViewBriefing );

            // The continue action is registered with MissionFlow only, while the briefing action
            // is registered with both MissionFlow and VehicleManager.
            SetAction<Mode>( UIAction.Navigate_Additional_Action_1, GamepadContinue, VehicleDesignerScreen.Mode.MissionFlow );
            SetAction<Mode>( UIAction.Navigate_Additional_Action_6, () => InvokeIfEnabled( briefingButton ), VehicleDesignerScreen.Mode.MissionFlow, VehicleDesignerScreen.Mode.VehicleManager );

            allElements = new IVehicleDesignerElement[]
            {
                vehicleSelect,
                editSetup,

                partList,
                partInfo,

                vehicleStats,
                contractorUpgradeList,
                contractorUpgradeInfo,

                loadSave,

                continueButton
            };

            // Each panel receives this screen here, before any Setup can enable it.
            foreach(IVehicleDesignerElement designerStage in allElements)
            {
                designerStage.Initialise( this );
            }

            // Confirming in an info panel saves through its matching list panel and leaves it.
            partInfo.OnPartConfirmed += partList.SaveAndExit;
            contractorUpgradeInfo.OnPartConfirmed += contractorUpgradeList.SaveAndExit;

            // Handles vehicle selection transitions: SelectingVehicle is true only for the Select
            // mode. Stats and the continue button are refreshed against the current state before
            // tutorial popups update.
            void BaseOnTransition(VehicleDesignerSelectVehicle.EMode eMode)
            {
                SelectingVehicle = eMode == VehicleDesignerSelectVehicle.EMode.Select;
                vehicleStats.Refresh(DesignerState);
                continueButton.Refresh(DesignerState);

                RefreshTutorialPopups();
              
            }
            vehicleSelect.OnTransition += BaseOnTransition;
            vehicleSelect.OnInteraction += vehicleStats.RefreshTooltip;
        }

        public void Setup( Mode mode, Mission mission, Action onBack = null, Action onContinue = null )
        {
            // onBack and onContinue may be null; BackAction and Continue then fall back to opening
            // planned missions on the vehicle tab.
            this.mission = mission;
            this.onBack = onBack;
            this.onContinue = onContinue;

            SetMode( mode );

            // The hangar scene is switched in and its preview rotator enabled before the state is
            // built and SetVehicleModel places the model there.
            astroController.scenes.Switch<VehicleHangarScene>();
            VehicleScene.SetBlueprintBackgroundIfNotOn();
            VehicleScene.SetPreviewRotatorActive( true );

            DesignerState = new VehicleDesignerState( agency, Sim, mission, mission.vehicle);

            // Handlers attach to this new instance. Part info refreshes per booster or upper part
            // type, and its select button refreshes on any vehicle change.
            DesignerState.OnVehicleUpdated += SetVehicleModel;

            DesignerState.OnStateChanged += vehicleStats.Refresh;
            DesignerState.OnStateChanged += continueButton.Refresh;

            DesignerState.OnBoosterUpdated += ( Data.VehiclePart part ) => partInfo.Refresh( Data.VehiclePart.Type.Booster, part );
            DesignerState.OnUpperUpdated += ( Data.VehiclePart part ) => partInfo.Refresh( Data.VehiclePart.Type.Upper, part );

            DesignerState.OnVehicleUpdated += ( Vehicle _ ) => partInfo.RefreshSelectButton();

            DesignerState.OnContractorUpdated += contractorUpgradeInfo.Refresh;
            DesignerState.OnUpgradeUpdated += contractorUpgradeInfo.Refresh;

            tooltips.SetState( DesignerState );

            SetVehicleModel( DesignerState.CurrentVehicle );

            DesignerState.SaveDesignInSlot(2, DesignerState.CurrentVehicle);
            VehicleDesignerChecklist checklist = DesignerState.GetChecklist();
            // Must be set before the switch, because SetupForMissionFlow branches on it.
            MissionFlowEdit = mode == Mode.MissionFlow && checklist.ValidRocketSetup();

            switch( mode )
            {
                // Any other mode value opens no panel here.
                default:
                    break;

                case Mode.MissionFlow:
                    SetupForMissionFlow();
                    break;

                case Mode.VehicleManager:
                    SetupForVehicleManagement();
                    break;

                case Mode.Preview:
                    SetupForPreview();
                    break;
            }
        }

        protected override Mission GetTutorialPopupMission()
        {
            return mission;
        }

        private void SetupForMissionFlow()
        {
            PreviewingVehicle = false;

            // Only the mission flow shows the briefing button; vehicle management and preview hide
            // it.
            SetFooterButtonsActive( true );

            if(MissionFlowEdit)
            {
                OpenEditSetup();
            }
            else
            {
                OpenVehicleSelect( VehicleDesignerSelectVehicle.EMode.Select );
            }
        }

        private void SetupForVehicleManagement()
        {
            PreviewingVehicle = false;
            // Vehicle management opens no panel here, leaving that to the public Open methods.
            SetFooterButtonsActive( false );
        }

        private void SetupForPreview()
        {
            SelectingVehicle = false;
            PreviewingVehicle = true;

            SetFooterButtonsActive( false );

            // Preview locks vehicle selection and shows only that panel and the stats panel.
            vehicleSelect.SetMode( VehicleDesignerSelectVehicle.EMode.Designer_Locked );
            SetInteractionElements( vehicleSelect, vehicleStats );
        }

        private void SetVehicleModel( Vehicle vehicle )
        {
            Data.Payload payload = mission?.Payload;
            // In Preview mode rotation input goes through the preview region; other modes use the
            // main region.
            VehiclePreviewRotator.ScreenInputRegion screenInputRegion = GetMode<Mode>() == Mode.Preview ? this.previewInteractionRegion : mainInteractionRegion;
            VehicleScene.SetVehicleModel( vehicle, payload, mission.template, false, screenInputRegion );
            VehicleScene.UpdateVehicleHeight( 150 );
        }

        private void SetFooterButtonsActive(bool active)
        {
            briefingButton.gameObject.SetActive( active );
        }

        public void OpenLoadSave( VehicleDesignerLoadSave.Mode eMode )
        {
            // Every Open method except OpenVehicleSelect clears SelectingVehicle, so it is true
            // only while selection is open in Select mode.
            SelectingVehicle = false;

            loadSave.SetMode( eMode );
            SetInteractionElements( loadSave, vehicleStats );
        }

        public void OpenEditSetup()
        {
            SelectingVehicle = false;

            SetInteractionElements( editSetup, vehicleStats );
        }

        public void OpenVehicleSelect( VehicleDesignerSelectVehicle.EMode eMode )
        {
            SelectingVehicle = eMode == VehicleDesignerSelectVehicle.EMode.Select;

            vehicleSelect.SetMode( eMode );
            SetInteractionElements( vehicleSelect, vehicleStats, continueButton );
        }

        public void OpenVehiclePartList( VehicleDesignerPartList.ListMode listMode )
        {
            SelectingVehicle = false;

            partList.SetListMode( listMode );
            SetInteractionElements( partList, partInfo, vehicleStats );
        }

        public void OpenContractorUpgradeList( VehicleDesignerContractorUpgradeList.ListMode listMode )
        {
            SelectingVehicle = false;

            contractorUpgradeList.SetListMode( listMode );
            SetInteractionElements( contractorUpgradeList, contractorUpgradeInfo, vehicleStats );
        }
        

        public void OpenRenamePopup()
        {
            // The temporary vehicle's name seeds the input text.
            Vehicle vehicle = DesignerState.TempVehicle;

            bool androidInputOpen = Ixrevio.Multiplatform.MultiplatformSupport.OpenPlatformTextInput( vehicle.Name, 
                                                                                                     ScriptableObjectSingleton<Localisation>.instance.Localise("Vehicle_Select_Rename_Title"),
                                                                                                     ScriptableObjectSingleton<Localisation>.instance.Localise("Vehicle_Select_Rename_Message"), 
                                                                                                     (string text) => { ConfirmRename( text ); }, 
                                                                                                     maxCharLength: 20 );


            // When the platform text input does not open, a generic popup with a 20-character
            // input field is used instead; both paths end in ConfirmRename.
            if(!androidInputOpen)
            {
                GenericPopupElement popup = astroController.clientViewer.GetPopupImmediate<GenericPopupElement>( astroController.clientViewer.genericPopupPrefab );
                popup.Setup( "Vehicle_Select_Rename_Title", "Vehicle_Select_Rename_Message",
                            new GenericPopupElement.PopupInputField( vehicle.Name, 20 ),
                            new GenericPopupElement.Option( "Vehicle_Select_Rename_Cancel", UIAction.Navigate_Cancel ),
                            new GenericPopupElement.Option( "Vehicle_Select_Rename_Accept", UIAction.Navigate_Additional_Action_1, () => { ConfirmRename( popup.InputFieldValue ); } ) );

                controller.RefreshPopups( true, true );
            }
            
        }

        private void ConfirmRename(string newName)
        {
            // Empty or whitespace-only names are ignored, so the name stays unchanged.
            if( string.IsNullOrWhiteSpace( newName ) )
            {
                return;
            }

            DesignerState.UpdateName( newName );
        }

        public void OpenConfirmationPopup(string title, string message, string cancel, string confirm, System.Action callback)
        {
            // Cancel is bound to the cancel action and confirm to Navigate_Additional_Action_1,
            // the same action used for gamepad continue.
            astroController.clientViewer.GetPopupImmediate<GenericPopupElement>(astroController.clientViewer.genericPopupPrefab).
                Setup(title, message, new GenericPopupElement.Option(cancel, UIAction.Navigate_Cancel ), new GenericPopupElement.Option(confirm, UIAction.Navigate_Additional_Action_1, callback));
        }

        public void ShowPopupNotification(string message)
        {
            ClientViewer clientViewer = astroController.clientViewer;
            clientViewer.GetPopupImmediate<PopupNotification>(clientViewer.popupNotification, false).Setup(message);
        }

        public void Continue()
        {
            // Without a mission nothing is confirmed and no navigation happens.
            if(mission == null) { return; }

            // The vehicle is confirmed before either the onContinue callback or the default
            // navigation runs.
            DesignerState.ConfirmVehicle();

            if(onContinue != null)
            {
                onContinue();
                return;
            }

            MissionControl.Open(MissionControl.EState.PlannedMissions, mission, MissionPlanScreen.EState.Vehicle);
        }

        public void ClearDesign()
        {
            DesignerState.ResetDesign();
        }

        public void SaveDesign(Vehicle design)
        {
            // Each save assigns a fresh guid, so saving the same design twice sends two messages
            // with different guids.
            design.guid = System.Guid.NewGuid().ToString();

            client.Send(new NetMessages.VehicleDesignSave()
            {
                agency = agency,
                vehicleDesign = design
            });

            // The state recaches its available vehicles and designs straight after the message is
            // sent.
            DesignerState.CacheAvailableVehiclesAndDesigns();
        }

        public void OverwriteDesign(Vehicle design, Vehicle original)
        {
            Data.VehicleDesign newDesign = design;
            // The original's guid is reused, so the message carries the identity of the design
            // being replaced.
            newDesign.guid = original.guid;

            client.Send(new NetMessages.VehicleDesignSave()
            {
                agency = agency,
                vehicleDesign = newDesign
            });

            DesignerState.CacheAvailableVehiclesAndDesigns();
        }

        public void DeleteDesign(Vehicle design)
        {
            // Template designs are never sent for deletion.
            if( design.isTemplate )
            {
                return;
            }

            client.Send(new NetMessages.VehicleDesignDelete()
            {
                agency = agency,
                vehicleDesignGuid = design.guid
            });

            DesignerState.CacheAvailableVehiclesAndDesigns();
        }

        public void ScrapVehicle(Vehicle vehicle)
        {
            // Only shuttles can be scrapped. The mission guid comes from the agency mission whose
            // vehicle equals this one, and is null if none matches.
            if( !vehicle.isShuttle ) { return; }

            client.Send(new NetMessages.MissionVehicleScrap()
            {
                agency = agency,
                missionGuid = agency.missions.Find(m => m.vehicle == vehicle)?.guid,
            });

            DesignerState.CacheAvailableVehiclesAndDesigns();
        }

        private void ViewBriefing()
        {
            // The briefing opens without its continue button. Its back action re-enters the
            // designer with setup false, so the current state and panels are kept rather than
            // rebuilt.
            BreadcrumbBar.EnterMissionBriefing( mission, false, () =>
            {
                BreadcrumbBar.EnterVehicleDesigner( GetMode<Mode>(), mission, onBack, false );
            });
        }

        private void SetInteractionElements(params IVehicleDesignerElement[] elements)
        {
            activeElements.Clear();

            // Every panel not in the request is disabled, skipping null entries. The requested
            // ones are then enabled in order with the current state, and tutorial popups refresh
            // last.
            foreach(IVehicleDesignerElement designerElement in allElements)
            {
                if( Array.IndexOf( elements, designerElement ) < 0 && designerElement != null)
                {
                    designerElement.Disable();
                }
            }

            foreach(IVehicleDesignerElement element in elements)
            {
                activeElements.Add( element );

                element.Enable( DesignerState );
            }

            RefreshTutorialPopups();
        }

        public bool IsElementActive<T>() where T : IVehicleDesignerElement
        {
            // Matches the exact runtime type, so a subclass of T does not count.
            return activeElements.Any( elem => elem.GetType() == typeof( T ) );
        }

        /// <summary>
        /// Returns the first exact type match; otherwise it returns false with active left at
        /// default(T).
        /// </summary>
        public bool IsElementActive<T>(out T active) where T : IVehicleDesignerElement
        {
            active = default( T );
            foreach(IVehicleDesignerElement element in activeElements)
            {
                if( element.GetType() == typeof( T ) )
                {
                    active = (T)element;

                    return true;
                }
            }

            return false;
        }

        /// IFooter
        Action IFooterData.BackAction()
        {
            // The first active panel among vehicle select, part list, contractor upgrade list and
            // load/save that has a BackOverride wins. Otherwise onBack is used, or, if that is
            // null, planned missions open on the mission's vehicle tab.
            if( vehicleSelect.gameObject.activeInHierarchy && vehicleSelect.BackOverride != null )
            {
                return vehicleSelect.BackOverride.Invoke;
            }

            if( partList.gameObject.activeInHierarchy && partList.BackOverride != null )
            {
                return partList.BackOverride;
            }

            if( contractorUpgradeList.gameObject.activeInHierarchy && contractorUpgradeList.BackOverride != null )
            {
                return contractorUpgradeList.BackOverride;
            }

            if( loadSave.gameObject.activeInHierarchy && loadSave.BackOverride != null )
            {
                return loadSave.BackOverride;
            }

            return onBack ?? (() => MissionControl.Open( MissionControl.EState.PlannedMissions, mission, MissionPlanScreen.EState.Vehicle ));
        }

        IFooterActionData IFooterData.ContinueAction()
        {
            // Returns default footer data for the continue slot.
            return new IFooterActionData();
        }

        string IHeaderData.GetTitle(out bool localise)
        {
            localise = true;
            // This is a localisation key, hence localise is true.
            return "vehicle_screen_tab_designs";
        }

        public bool ShowResources()
        {
            return true;
        }

        public Color GetBackgroundColor()
        {
            // Returns the serialized tooltip background colour unchanged.
            return tooltipBackgroundColor;
        }
    }
}
