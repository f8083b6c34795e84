/*
 * Moves the mission setup flow between its steps. Each Enter method looks up the target screen and
 * logs an error and returns if it is missing. Otherwise it records the step through SetMode and
 * shows the matching serialized view state. SetupForMissionSelect instead stores flags read from
 * the template and the agency's research, then sets the first step. The optional setup flag on the
 * payload and designer methods lets a caller come back to a screen without rebuilding its content.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Valrovel.View.VehicleHangar;

namespace Valrovel.View
{
    public class MissionBreadcrumbBar : AstroViewElement
    {
        /// <summary>
        /// Steps of the mission setup flow; only MissionSelect, MissionBriefing, PayloadSelect and
        /// VehiclesAndBlueprints are set by the methods here.
        /// </summary>
        public enum Mode
        {
            MissionSelect,
            MissionBriefing,
            PayloadSelect,
            VehiclesAndBlueprints,
            NewBlueprint,
            Contractors,
            LaunchDate,
        }

        [Header( "UI View States" )]
        [SerializeField]
        private UIViewState missionBriefingState = null;

        [SerializeField]
        private UIViewState payloadSelectState = null;

        [SerializeField]
        private UIViewState vehiclesAndBlueprintsState = null;

        private bool isSoundingRocket = false;
        private bool contractorsUnlocked = false;

        public VehicleHangarScene VehicleHangarScene => astroController.scenes.GetController<VehicleHangarScene>();
        private MissionBriefingScreen MissionBriefingScreen => ClientViewer.GetViewElement<MissionBriefingScreen>();

        #region Mission Select Setup
        public void SetupForMissionSelect(Data.MissionTemplate template)
        {
            Simulation sim = astroController.simulation;

            isSoundingRocket = template.IsSoundingRocking;
            // Reads the rules' contractorUnlockResearch entry for this agency, so the flag
            // reflects research progress at the moment mission select is entered.
            contractorsUnlocked = sim.GetAgencyResearchCompleted(agency, sim.gamedata.rules.contractorUnlockResearch);

            SetMode( Mode.MissionSelect );
        }
#endregion

        #region Mission Briefing

        public void EnterMissionBriefing( Mission mission, bool showContinue = true, Action onBack = null )
        {
            if( MissionBriefingScreen == null )
            {
                Debug.LogError( "[Mission Setup] Mission Briefing Screen not found!" );
                return;
            }

            // The mode is set before the screen content is filled in, and the view state is
            // switched last.
            SetMode( Mode.MissionBriefing );

            MissionBriefingScreen.SetupContent( mission, showContinue, onBack );

            controller.SetViewState( missionBriefingState, true );
        }

        #endregion

        #region Payload Select
        public void EnterPayloadSelect(PayloadSelectScreen.Mode mode, Mission mission, Action onBack = null, Action onContinue = null, bool setup = true)
        {
            PayloadSelectScreen payloadSelectScreen = ClientViewer.GetViewElement<PayloadSelectScreen>();

            if( payloadSelectScreen == null )
            {
                Debug.LogError( "[Mission Setup] Payload Select Screen not found!" );
                return;
            }

            // A template with no default payloads returns early, leaving the mode and view state
            // unchanged, so the bar stays on its current step.
            if( mission.template.defaultPayloads.Length == 0 ) { return; }

            SetMode( Mode.PayloadSelect );

            controller.SetViewState( payloadSelectState, true );
            
            // With setup false the payload screen keeps whatever mode, mission and callbacks it
            // was last set up with.
            if(setup)
            {
                payloadSelectScreen.Setup(mode, mission, onBack, onContinue);
            }
        }
        #endregion

        #region Vehicle Designer
        public void EnterVehicleDesigner(VehicleDesignerScreen.Mode screenMode, Mission mission, Action onBack = null, bool setup = true)
        {
            VehicleDesignerScreen vehicleDesignerScreen = ClientViewer.GetViewElement<VehicleDesignerScreen>();

            if( vehicleDesignerScreen == null )
            {
                Debug.LogError( "[Mission Setup] Vehicle Designer Screen not found!" );
                return;
            }

            SetMode( Mode.VehiclesAndBlueprints );

            // VehicleDesignerScreen passes setup false when returning from the briefing, so its
            // current state survives. Unlike the payload step, the designer is set up before its
            // view state is shown.
            if(setup)
            {
                vehicleDesignerScreen.Setup(screenMode, mission, onBack );
            }

            controller.SetViewState( vehiclesAndBlueprintsState, true );
        }

        #endregion
    }
}
