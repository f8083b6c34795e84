/*
 * Lets the player pick a launch turn for a mission on a horizontally scrolling strip of month
 * columns, then reports the choice back to the simulation. EnterScheduleState must run first: it
 * stores the mission and callbacks, picks the milestone or request layout, aligns the strip, sets
 * the earliest allowed turn and selects a date. Columns come from a pool and are tracked in two
 * lists. Scrolling shifts every tracked element and wraps columns that leave one edge round to the
 * other, while currentGridOffset keeps turns and positions in step. Sibling elements follow along
 * through the static events, and Confirm writes the chosen turn onto the mission, sending a
 * reschedule message only when the turn changed.
 */
using Valrovel.Common.Utilities;
using Valrovel.Model.ConstructionTraits;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class CalendarScreen : AstroViewElement, IHeaderData
    {
        /// <summary>
        /// Only the two mission states allow a date to be selected (see CanSelectDate);
        /// EnterScheduleState picks between them from IsRequestMission.
        /// </summary>
        public enum EState
        {
            Browse,
            MilestoneMission,
            RequestMission
        }

        [Header( "Grid" )]
        [SerializeField] private RectTransform gridContainer;
        /// <summary>
        /// Number of spare columns created before the first visible one, and the column-width
        /// multiple (GridPaddingWidth) past either edge at which scrolling wraps a column round.
        /// </summary>
        [SerializeField] private uint        gridPadding;

        [Header( "Columns" )]
        [SerializeField] private CalendarColumnElement columnTemplate;
        [SerializeField] private RectTransform         columnContainer;


        [Header( "Mission Marker" )]
        [SerializeField] private CalendarMissionMarkerElement missionMarkerElement;

        [Header( "Standings" )]
        [SerializeField] private CalendarStandingsElement calendarStandings;

        [Header( "Info" )]
        [SerializeField] private CalendarLaunchModifierElement   launchModifierInfo;
        [SerializeField] private CalendarTrainingModifierElement trainingModifierElement;
        [SerializeField] private CalendarUpgradeConstructionElement upgradeConstruction;
        
        [Header( "Navigation" )]
        [SerializeField] private CalendarNextPreviousYearButton previousMonthButton;
        [SerializeField] private CalendarNextPreviousYearButton nextMonthButton;
        [SerializeField] private Button                         resetButton;

        [Header( "Scrolling" )]
        [SerializeField] private float mouseDragMultiplier       = 1.0f;
        [SerializeField] private float consoleScrollMultiplier = 100f;

        [Header( "Buttons" )]
        [SerializeField] private Button backButton;
        [SerializeField] private Button confirmButton;
        [SerializeField] private bool   invertScrolling;

        private Simulation Simulation => client.simulation;

        public Rect GridArea => gridContainer.rect;

        /// <summary>
        /// Column spacing, and through SetupGrid the column count, come from the template's
        /// sizeDelta.
        /// </summary>
        public float GridColumnWidth  => ( columnTemplate.transform as RectTransform ).sizeDelta.x;
        public float GridColumnHeight => ( columnTemplate.transform as RectTransform ).sizeDelta.y;
        /// <summary>
        /// Example: gridPadding 2 and a column width of 100 give 200.
        /// </summary>
        public float GridPaddingWidth => GridColumnWidth * gridPadding;

        // Calendar.
        public Mission      Mission       { get; private set; } 
        public EState       CalendarState { get; private set; }
        public int          MinTurn       { get; private set; }
        public int          SelectedTurn  { get; private set; }

        private readonly List<CalendarElement>       calendarElements = new List<CalendarElement>();
        private readonly List<CalendarColumnElement> columnElements   = new List<CalendarColumnElement>();

        /// <summary>
        /// Pixel position of coordinate 0; AlignCalendar sets x to -turn × column width and each
        /// scroll adds the drag delta, so the two conversion methods follow the columns.
        /// </summary>
        private Vector2 currentGridOffset;
        /// <summary>
        /// Lowest and highest CoordsX of columns at least partly inside the grid; rebuilt by
        /// AlignCalendar and OnScroll, and reused by RefreshGrid as the turn to realign to.
        /// </summary>
        private int     minVisibleCoordsX;
        private int     maxVisibleCoordsX;
        /// <summary>
        /// Launch turn as it was when EnterScheduleState ran; OnConfirm compares the selection with
        /// it to decide whether to send a schedule message.
        /// </summary>
        private int     cachedLaunchTurn;
        
        private Action onBack;
        private Action onContinue;
        
        /// <summary>
        /// Static, so sibling elements subscribe once during their own initialisation and hear from
        /// this screen without holding a reference to it.
        /// </summary>
        public static event Action<int>      onMinTurnUpdated;
        public static event Action<int>      onAlignCalendar;
        public static event Action<int>      onSelectedTurnUpdated;
        public static event Action<int, int> onVisibleRangeUpdated;
        public static event Action<Mission>  onPlayerMissionUpdated;
        public static event Action           onCalendarRefresh;
        public static event Action<Dictionary<Agency, Mission>> onAIMissionsUpdated;

        /// <summary>
        /// Initialises child elements against this screen, hides the column template so that only
        /// pooled copies are visible, wires buttons and input actions, then builds the first set of
        /// columns.
        /// </summary>
        public override void AstroInitialise( Controller astroController )
        {
            base.AstroInitialise( astroController );
            
            columnTemplate    .AstroInitialise( astroController, this );
            columnTemplate    .gameObject.SetActive( false );
            
            missionMarkerElement.AstroInitialise( astroController, this );
            calendarStandings   .AstroInitialise( astroController, this );
            launchModifierInfo  .AstroInitialise( astroController, this );
            trainingModifierElement.AstroInitialise( astroController, this );
            upgradeConstruction .AstroInitialise( astroController, this );
            previousMonthButton .AstroInitialise( astroController, this );
            nextMonthButton     .AstroInitialise( astroController, this );

            // Reset only realigns the strip on the current turn; the selected turn and MinTurn are
            // left alone.
            resetButton  .onClick.AddListener( () => AlignCalendar( Simulation.universe.turn ) );
            backButton   .onClick.AddListener( OnBack );
            confirmButton.onClick.AddListener( OnConfirm );

            SetupGrid();
            
            // Actions.
            SetAction( UIAction.Navigate_Cancel,            () => InvokeIfEnabled( backButton, true ), 0 );
            SetAction( UIAction.Navigate_Additional_Action_1, () => InvokeIfEnabled( confirmButton, true ), 0 );
            SetAction( UIAction.Navigate_Additional_Action_2, () => InvokeIfEnabled( resetButton, true ), 0 );
            
            SetAction( UIAction.Navigate_Tab_Next, () => nextMonthButton.OnClick(), 0 );
            SetAction( UIAction.Navigate_Tab_Prev, () => previousMonthButton.OnClick(), 0 );

            // A UI scale change rebuilds the columns, because their count depends on
            // GridArea.width; the rebuild is deferred through Delay with a value of one.
            UIStateController.onScaleRefresh += ()=>this.Delay( 1, RefreshGrid );
        }

        /// <summary>
        /// Example: current turn 5, launch turn 8 aligns the strip at 8, sets MinTurn 6 (which
        /// selects 6), then selects 8. With launch turn 3 the strip aligns at 5 and the selection
        /// stays at 6, since TrySelectDate(5) is below MinTurn.
        /// </summary>
        public void EnterScheduleState( Mission mission, Action onBack, Action onContinue )
        {
            this.onBack     = onBack;
            this.onContinue = onContinue;
            this.Mission    = mission;

            cachedLaunchTurn = mission.launchTurn;
            // Raised before any selection so that listeners such as the standings element hold
            // their mission copy before the selected-turn event reaches them.
            onPlayerMissionUpdated.Invoke( mission );             
            CalendarState = mission.IsRequestMission ? EState.RequestMission : EState.MilestoneMission;

            switch ( CalendarState )
            {
                case EState.MilestoneMission:
                    calendarStandings . gameObject.SetActive( true  );          
                    // While the standings panel is shown, the grid's right edge is pulled in from
                    // the parent; the request layout hides the panel and puts the edge back at 0.
                    var offset = gridContainer.offsetMax;
                    offset.x            = -340; // Quick and dirty.
                    gridContainer.offsetMax = offset;                  
                    break;
                case EState.RequestMission:
                    calendarStandings .gameObject.SetActive( false );    
                    var offset2 = gridContainer.offsetMax;
                    offset2.x = 0;
                    gridContainer.offsetMax = offset2;
                    break;
            }
            
            int currentTurn = Simulation.universe.turn;
            int minTurn     = Mathf.Max( mission.launchTurn, currentTurn );

            // Reset to -1 so that SetMinTurn's Max(MinTurn, SelectedTurn) lands on MinTurn and not
            // on a turn left over from an earlier session.
            SelectedTurn = -1;         
            AlignCalendar( minTurn );
            SetMinTurn( currentTurn + 1 );
            TrySelectDate( minTurn ); // Quick and dirty to ensure it has been set initially, and that launch info has been refreshed.

            RefreshAIMarkers();
        }

        /// <summary>
        /// Creates columns from -gridPadding until they cover the grid width plus the padding.
        /// Example: padding 2, width 100, grid 800 gives x from -2 while x × 100 &lt; 1000, so
        /// twelve columns, -2 to 9.
        /// </summary>
        private void SetupGrid()
        {
            for ( int x = -(int) gridPadding; x * GridColumnWidth < ( GridArea.width + GridPaddingWidth ); x++ )
            {
                CreateColumnElement( x );
            }
        }
        
        /// <summary>
        /// Iterates over a copy because FreeColumnElement removes each column from columnElements.
        /// </summary>
        private void ClearGrid()
        {
            foreach ( var column in new List<CalendarColumnElement>( columnElements ) )
            {
                FreeColumnElement( column );
            }
        }

        /// <summary>
        /// Column count can change with the grid size, so all columns are freed and recreated; the
        /// mission state is then replayed only once a client and a mission exist, realigning on the
        /// previous first visible turn and reapplying MinTurn.
        /// </summary>
        private void RefreshGrid()
        {
            ClearGrid();
            SetupGrid();

            if ( client != null && Mission != null )
            {
                onPlayerMissionUpdated.Invoke( Mission );             

                AlignCalendar( minVisibleCoordsX );
                SetMinTurn   ( MinTurn );
                TrySelectDate( minVisibleCoordsX );
                RefreshAIMarkers();
            }
        }
        
        /// <summary>
        /// Places the column at its x coordinate under the current offset, keeps the template's own
        /// y, and routes its clicks to date selection.
        /// </summary>
        private CalendarColumnElement CreateColumnElement( int coordsX )
        {
            var position = CoordinatesToPosition( new IntVector2( coordsX, 0 ) );
            position.y = columnTemplate.PosY;

            var instance = CreateCalendarElement( columnTemplate, columnContainer, position );
            instance.OnClick += isDoubleClick => OnColumnElementClicked( instance, isDoubleClick );
            columnElements.Add( instance );
            return instance;
        }

        private void FreeColumnElement( CalendarColumnElement columnElement )
        {
            columnElements.Remove( columnElement );
            FreeCalendarElement( columnElement );
        }

        /// <summary>
        /// Pooled elements fall back to the template's parent when no parent is given; adding to
        /// calendarElements is what makes OnScroll move and wrap them.
        /// </summary>
        private T CreateCalendarElement<T>( T template, Transform parent, Vector2 position ) where T : CalendarElement
        {
            var instance = Singleton<Pooler>.instance.Get( template, parent ?? template.transform.parent );
            instance.AstroInitialise( astroController, this );
            instance.Position = position;

            calendarElements.Add( instance );
            return instance;
        }

        /// <summary>
        /// Counterpart of CreateCalendarElement: the element's OnDestroy runs before it goes back
        /// to the pool, and it stops being moved by scrolling.
        /// </summary>
        private void FreeCalendarElement<T>( T instance ) where T : CalendarElement
        {
            instance.OnDestroy();
            Singleton<Pooler>.instance.Free( instance );
            calendarElements.Remove( instance );
        }

        private void OnColumnElementClicked( CalendarColumnElement columnElement, bool isDoubleClick )
        {
            TrySelectDate( columnElement.CoordsX );
        }

        public bool TrySelectDate( int turn )
        {
            if ( CanSelectDate( turn ) )
            {
                SelectedTurn = turn; 
                // Confirm is only enabled when the simulation rates the selected turn Optimal or
                // SubOptimal for this mission.
                confirmButton.interactable = IsConfirmActive();

                onSelectedTurnUpdated?.Invoke( SelectedTurn );
                return true;
            }

            return false;
        }

        private bool CanSelectDate( int turn )
        {
            // Browse refuses every turn; in the mission states any turn from MinTurn upwards is
            // accepted.
            return ( CalendarState == EState.MilestoneMission || CalendarState == EState.RequestMission ) && !( turn < MinTurn );
        }

        /// <summary>
        /// Clamps to zero or above, then keeps the selection from falling below the new minimum.
        /// Example: SelectedTurn 4 and SetMinTurn(6) selects 6; SelectedTurn 9 stays 9.
        /// </summary>
        public void SetMinTurn( int minTurn )
        {
            MinTurn = Mathf.Max( minTurn, 0 );
            onMinTurnUpdated?.Invoke( MinTurn );

            TrySelectDate( Mathf.Max( MinTurn, SelectedTurn ) );
        }

        /// <summary>
        /// Columns are relabelled in list order from turn - gridPadding (turn 10, padding 2 gives
        /// 8, 9, 10, …); their positions are not set here.
        /// </summary>
        public void AlignCalendar( int turn )
        {
            currentGridOffset.x = -turn * GridColumnWidth;
            currentGridOffset.y = 0;

            maxVisibleCoordsX = int.MinValue;
            minVisibleCoordsX = int.MaxValue;
            
            int coordsStart = turn - (int) gridPadding;
            foreach ( var columnElement in columnElements )
            {
                columnElement.CoordsX = coordsStart++;

                // A column counts as visible when any part of it overlaps 0 to GridArea.width;
                // with width 100, a column at -60 counts and one at -100 does not.
                if ( ( columnElement.PosX + GridColumnWidth ) >= 0 && columnElement.PosX < GridArea.width )
                {
                    maxVisibleCoordsX = Mathf.Max(maxVisibleCoordsX, columnElement.CoordsX );
                    minVisibleCoordsX = Mathf.Min(minVisibleCoordsX, columnElement.CoordsX );
                }
            }
            
            onVisibleRangeUpdated?.Invoke( minVisibleCoordsX, maxVisibleCoordsX );
            onAlignCalendar?.Invoke( turn );
        }

        /// <summary>
        /// Each other agency maps to its first scheduled, incomplete mission sharing this mission's
        /// template and a matching request type, or to null when there is none. In the request
        /// state every agency is skipped, so listeners receive an empty map.
        /// </summary>
        private void RefreshAIMarkers()
        {
            Dictionary<Agency, Mission> markers = new Dictionary<Agency, Mission>();

            foreach ( var otherAgency in Simulation.universe.agencies )
            {
                if ( agency == otherAgency )
                {
                    continue;
                }
                
                if ( CalendarState == EState.RequestMission )
                {
                    continue;
                }
                
                Mission agencyMission = null;
                foreach ( var mission in otherAgency.missions )
                {
                    if ( mission.isScheduled && mission.IsComplete == false
                     &&  mission.template.id == Mission.template.id 
                     &&  Data.MissionTemplate.RequestMissionType.Match( mission.requestMissionType, Mission.requestMissionType ) )
                    {
                        agencyMission = mission;
                        break;
                    }
                }
                
                markers.Add( otherAgency, agencyMission );
            }
            
            onAIMissionsUpdated.Invoke( markers );
        }
        
        #region Utility

        /// <summary>
        /// Removes the grid offset and divides by column size, rounding with
        /// MathUtility.RoundToInt. Example: offset -1000, width 100, position 200 gives (200 +
        /// 1000) / 100 = 12.
        /// </summary>
        public IntVector2 PositionToCoordinates( Vector2 position, bool ignoreY = true )
        {
            position -= currentGridOffset;
            return new IntVector2( MathUtility.RoundToInt( position.x / GridColumnWidth  ), ignoreY ? 0 : MathUtility.RoundToInt( position.y / GridColumnHeight ) );
        }

        /// <summary>
        /// Inverse of PositionToCoordinates: coordinate 12 with width 100 and offset -1000 gives
        /// 200.
        /// </summary>
        public Vector2 CoordinatesToPosition( IntVector2 coordinates, bool ignoreY = true )
        {
            return new Vector2( coordinates.x * GridColumnWidth, ignoreY ? 0 : coordinates.y * GridColumnHeight ) + currentGridOffset;
        }

        #endregion

        #region Scrolling

        /// <summary>
        /// Drags only move the strip sideways; the direction is flipped unless invertScrolling is
        /// set, and deltas too small to matter are dropped.
        /// </summary>
        private void MouseDrag( Vector2 deltaPos )
        {
            deltaPos.y = 0;

            if ( invertScrolling == false )
            {
                deltaPos *= -1f;
            }

            if ( deltaPos.magnitude > Mathf.Epsilon )
            {
                OnScroll( deltaPos );
            }
        }
        
        /// <summary>
        /// Moves every tracked element by the delta and wraps a column that passes the padded edge
        /// in the direction of travel. Example: twelve columns of width 100 and padding width 200;
        /// scrolling left, an element at -250 jumps 1200 to 950.
        /// </summary>
        private void OnScroll( Vector2 deltaPos )
        {
            currentGridOffset += deltaPos;
            maxVisibleCoordsX = int.MinValue;
            minVisibleCoordsX = int.MaxValue;
            
            for ( var i = 0; i < calendarElements.Count; ++i )
            {
                var calendarElement = calendarElements[ i ];
                calendarElement.Position += deltaPos;

                if ( deltaPos.x < 0 && calendarElement.PosX < -GridPaddingWidth )
                {
                    calendarElement.PosX += columnElements.Count * GridColumnWidth;
                }
                else if ( deltaPos.x > 0 && calendarElement.PosX >= GridArea.width + GridPaddingWidth )
                {
                    calendarElement.PosX -= columnElements.Count * GridColumnWidth;
                }
                
                if ( ( calendarElement.PosX + GridColumnWidth ) >= 0 && calendarElement.PosX < GridArea.width )
                {
                    maxVisibleCoordsX = Mathf.Max(maxVisibleCoordsX, calendarElement.CoordsX );
                    minVisibleCoordsX = Mathf.Min(minVisibleCoordsX, calendarElement.CoordsX );
                }
            }

            // The mission marker is not in calendarElements, so it is moved here without wrapping.
            missionMarkerElement.Position += deltaPos;
            onVisibleRangeUpdated.Invoke( minVisibleCoordsX, maxVisibleCoordsX );
        }

        #endregion

        /// <summary>
        /// Runs both inputs each visible frame: the scroll action scaled by
        /// consoleScrollMultiplier, then the mouse drag delta scaled by mouseDragMultiplier.
        /// </summary>
        private void Update()
        {
            if ( !visible ) return;

            var scrollDir2 = GetDirection( UIAction.Navigate_Scroll );
            MouseDrag( scrollDir2 * consoleScrollMultiplier );
            MouseDrag( MouseControl.DragDelta * mouseDragMultiplier );
        }

        private void OnBack()
        {
            onBack?.Invoke();
        }

        private bool IsConfirmActive()
        {
            var status = Simulation.AgencyGetLaunchRecommendation(agency, Mission, SelectedTurn);
            return status == Data.LaunchRecommendation.Optimal || status == Data.LaunchRecommendation.SubOptimal;
        }
        
        /// <summary>
        /// Does nothing until EnterScheduleState has supplied a continuation.
        /// </summary>
        private void OnConfirm()
        {
            if ( onContinue != null )
            {
                // The chosen turn and its recommendation go onto the live mission, so the message
                // and the continuation see the same values.
                Mission.launchTurn = SelectedTurn;
                Mission.launchRecommendation = Simulation.AgencyGetLaunchRecommendation( agency, Mission, Mission.launchTurn ); 
                
                // Request the simulation run again.
                if ( SelectedTurn != cachedLaunchTurn )
                {
                    // Carries the astronauts as their guids and sets planState to Editing.
                    client.Send( new NetMessages.MissionScheduleOrReschedule
                    {
                        agency               = agency,
                        missionGuid          = Mission.guid,
                        astronauts           = Mission.astronauts.Select( astronaut => astronaut.guid ).ToArray(),
                        missionTraining      = Mission.missionTraining,
                        launchTurn           = Mission.launchTurn,
                        launchRecommendation = Mission.launchRecommendation,
                        planState            = Valrovel.Mission.EPlanState.Editing
                    });
                }
                onContinue.Invoke();
            }
        }

        /// <summary>
        /// The returned key is flagged for localisation by the header.
        /// </summary>
        string IHeaderData.GetTitle(out bool localise)
        {
            localise = true;
            return "Title_Calendar";
        }
        
        bool IHeaderData.ShowResources()
        {
            return true;
        }
    }
}
