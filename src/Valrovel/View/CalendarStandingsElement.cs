/*
 * Fills the standings panel with the player's and rival agencies' progress on the mission being
 * scheduled, as it would stand if it launched on the selected turn. A private copy of the mission
 * comes from onPlayerMissionUpdated, each selected turn is written into that copy, and progress is
 * recomputed with MissionProgress.GetMissionProgress. The player's entry fills the top row; every
 * other agency with an entry gets a pooled AI row, and rows in launching states go to a tween
 * synchroniser so their highlights pulse together. The mission event has to arrive before the
 * first selected-turn event, since the copy is used there.
 */
using System.Collections.Generic;
using System.Linq;
using Valrovel.View.Elements.MissionGameplay;
using UnityEngine;

namespace Valrovel.View
{
    public class CalendarStandingsElement : ScreenElement<CalendarScreen>
    {
        [SerializeField] private CalendarStandingsPlayerRowElement playerRow;
        [SerializeField] private CalendarStandingsAIRowElement     aiRowTemplate;
   
        /// <summary>
        /// Holds the pulse tweens of the current AI rows; reset and refilled on every refresh.
        /// </summary>
        private readonly TweenSynchroniser<CalendarStandingsAIRowElement> tweenSynchroniser = new TweenSynchroniser<CalendarStandingsAIRowElement>();
        
        private Mission              mission;
        private int                  selectedTurn;

        private Dictionary<Agency, AgencyProgress> agencyProgressLookup = new Dictionary<Agency, AgencyProgress>();

        private SimplePooler<CalendarStandingsAIRowElement> aiRowPooler;
     
        public override void AstroInitialise( Controller astroController )
        {
            base.AstroInitialise( astroController );

            aiRowPooler = new SimplePooler<CalendarStandingsAIRowElement>( aiRowTemplate, aiRowTemplate.transform.parent );

            CalendarScreen.onPlayerMissionUpdated += OnPlayerMissionUpdated;
            CalendarScreen.onSelectedTurnUpdated  += OnSelectedTurnUpdated;
        }

        private void OnPlayerMissionUpdated( Mission m )
        {
            // Clone so we can change the launch turn to the selected turn.
            mission = new Mission( m );
        }

        private void OnSelectedTurnUpdated( int turn )
        {
            // A negative initialScheduleTurn is treated as unset and replaced by the current turn
            // before progress is computed.
            this.mission.launchTurn = selectedTurn = turn;
            if ( this.mission.initialScheduleTurn < 0 )
            {
                this.mission.initialScheduleTurn = client.simulation.universe.turn;
            }

            RefreshStandings();
        }

        private void RefreshStandings()
        {
            // Nothing is shown until a mission copy exists.
            if ( this.mission == null ) return;
            
            agencyProgressLookup = MissionProgress.GetMissionProgress( mission ).ToDictionary( x => x.agency, x => x );

            // Refresh Top
            if ( agencyProgressLookup.TryGetValue( agency, out var playerProgress ) ) 
            {
                playerRow.SetAgencyProgress(playerProgress);
            }

            List<CalendarStandingsAIRowElement> tweenList = new List<CalendarStandingsAIRowElement>();
            // Old tweens and rows are dropped first, so each refresh rebuilds the AI list from
            // scratch.
            tweenSynchroniser.Reset();
            aiRowPooler.FreeAll();
            
            int index = 0;
            foreach ( var otherAgency in client.simulation.universe.agencies )
            {
                if ( otherAgency == agency   
                     || !agencyProgressLookup.TryGetValue( otherAgency, out var progress ) )
                {
                    continue;
                }

                var instance = aiRowPooler.Get();
                // The index only advances for rows actually shown, so shading alternates without
                // gaps: first row A, second B, third A.
                instance.SetAgencyProgress( progress, index++ % 2 == 0 ? CalendarStandingsAIRowElement.EBackgroundType.A : CalendarStandingsAIRowElement.EBackgroundType.B );
                
                // Only these two states get the pulsing highlight.
                if ( progress.state == EAgencyProgress.LaunchedInProgress 
                  || progress.state == EAgencyProgress.ScheduledSinglePhase ) 
                {
                    tweenList.Add( instance );
                }
            }

            tweenSynchroniser.AddTweens( tweenList.ToArray() );
        }
        
    }
}
