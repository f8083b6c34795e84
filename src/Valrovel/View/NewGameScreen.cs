/*
 * Runs the new-game flow as a set of sub-screens, one per EState, mapped in stateMappings.
 * SetState switches which NewGameScreenElement is active, copies its header and continue-button
 * keys into the shared header and footer, and refreshes the scene camera; each element's SetActive
 * then calls TweenRefresh to slide its content in and the previous content out. Back and continue
 * clicks and the bound controller actions go to whichever element is active. When the player
 * commits, StartNewGame builds a Scenario.Modification from the chosen agency, either
 * ExperienceSelect's preset or DifficultySelect's custom values, and CustomiseAgency's data, and
 * hands it to the client viewer.
 */
namespace Valrovel.View {
    using static Valrovel.Agency;
    using UnityEngine;
    using UnityEngine.UI;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DG.Tweening;
    using static Valrovel.Data;

    /// <summary>
    /// Front end screen for starting a new game.
    /// </summary>
    public class NewGameScreen : AstroViewElement {
        /// <summary>
        /// Each entry ties one EState to the element shown in it; SetState, GetScreenElement and
        /// GetActiveScreenElement all search this array in order.
        /// </summary>
        [HeaderAttribute( "Sub Screen Mappings" )]
        [SerializeField]
        private StateMapper[] stateMappings;

        /// <summary>
        /// The header and the continue text are AutoLocalise components whose tag holds the
        /// localisation key; SetState and RefreshHeaderAndFooter replace those keys.
        /// </summary>
        [HeaderAttribute( "Header" )]
        [SerializeField]
        private AutoLocalise subScreenHeader;

        [HeaderAttribute( "Footer" )]
        [SerializeField]
        private Button backButton;
        [SerializeField]
        private Button continueButton;
        [SerializeField]
        private AutoLocalise continueButtonText;

        /// <summary>
        /// Holds the slide and fade settings plus the tweens currently running, shared by every
        /// sub-screen.
        /// </summary>
        [HeaderAttribute( "Tweening" )]
        [SerializeField]
        private TweenSetup tweenSetup;

        /// <summary>
        /// Order matters: EnterAgencySelect starts the picker on the first entry, Europe.
        /// </summary>
        private List<Agency.Type> validAgencyTypes = new List<Agency.Type>() {
            Agency.Type.Europe,
            Agency.Type.USA,
            Agency.Type.Russia,
            Agency.Type.China,
            Agency.Type.Japan
        };

        /// <summary>
        /// ExperienceSelect's tab navigation steps through this order and stops at either end.
        /// </summary>
        private List<ExperienceSelect.Experience> experienceTypes = new List<ExperienceSelect.Experience>() {
            ExperienceSelect.Experience.Explorer,
            ExperienceSelect.Experience.Pioneer,
            ExperienceSelect.Experience.Veteran,
        };

        /// <summary>
        /// Kept in step with the agency picker through onAgencySelected and used by the
        /// StartNewGame overload that takes no agency.
        /// </summary>
        public Agency.Type SelectedAgencyType { get; private set; }
        public TitleScene Scene { get; private set; }
        /// <summary>
        /// Set by <see cref="EnterAgencySelect"/>: when given, the picker's confirm and cancel call
        /// these instead of its normal flow.
        /// </summary>
        public Action<Agency.Type> OnAgencyConfirmOverride { get; private set; }
        public Action OnCancelOverride { get; private set; }

        /// <summary>
        /// The current scenario being used to start the game.
        /// </summary>
        public Scenario Scenario { get; private set; }
        /// <summary>
        /// The current state of this screen.
        /// </summary>
        public EState GameScreenState { get; private set; }

        /// <summary>
        /// Built anew on each read: active setups only, sorted by ascending orderIndex, and an
        /// empty array until AstroInitialise assigns Scenario.
        /// </summary>
        public Scenario.AgencySetup[] ValidAgencySetups {
            get {
                if ( Scenario != null ) {
                    return this.Scenario.agencies.Where( x => x.isActive ).OrderBy( x => x.orderIndex ).ToArray();
                }

                return new Scenario.AgencySetup[ 0 ];
            }
        }

        /// <summary>
        /// Returns the stored list instance rather than a copy, so every caller sees the same
        /// order.
        /// </summary>
        public List<Agency.Type> ValidAgencyTypes {
            get {
                return validAgencyTypes;
            }
        }

        /// <summary>
        /// Also returns the stored list instance, which ExperienceSelect's tab methods search by
        /// position.
        /// </summary>
        public List<ExperienceSelect.Experience> ExperienceTypes {
            get {
                return experienceTypes;
            }
        }

        [Serializable]
        private struct StateMapper {
            public EState state;
            public NewGameScreenElement screenElement;
        }

        /// <summary>
        /// The state of the New Game Screen, which determines what information is being delivered to the 
        /// user.
        /// </summary>
        public enum EState {
            /// <summary>
            /// Choosing which agency you wish to play.
            /// </summary>
            AgencySelect,
            /// <summary>
            /// Choosing which tier of difficulty you wish to play.
            /// </summary>
            DifficultySelect,
            /// <summary>
            /// Customise agency data before starting a new game.
            /// </summary>
            CustomiseAgency,
            /// <summary>
            /// Edit difficulty data before starting a new game.
            /// </summary>
            CustomiseDifficulty
        }

        public override void AstroInitialise( Controller astroController ) {
            base.AstroInitialise( astroController );

            // Scene is set before SetState below, because SetState calls Scene.RefreshCamera.
            Scene = astroController.scenes.GetController<TitleScene>( null );

            // Every element is hidden and given this screen before any state is entered, so
            // SetState can read each element's tags and each element's SetActive can reach this
            // screen.
            foreach( StateMapper mapping in stateMappings ) {
                mapping.screenElement.SetActive( false);
                mapping.screenElement.AstroInitialise( astroController, this );
            }

            // Entered before Scenario is assigned, so ValidAgencySetups is still empty at this
            // point.
            SetState( EState.AgencySelect );

            // First throws InvalidOperationException if no scenario has the id "Scenario_Default".
            this.Scenario = astroController.GameData.scenarios
                .First( s => s.id == "Scenario_Default" );

            backButton.onClick.AddListener( OnBack );
            continueButton.onClick.AddListener( OnContinue );

            // Keeps SelectedAgencyType in step with the agency picker.
            AgencySelect.onAgencySelected += RefreshAgency;

            // Cancel and additional action 1 are bound in all four states and go through the back
            // and continue buttons, so this input takes the same path as a click.
            SetAction( UIAction.Navigate_Cancel, () => InvokeIfEnabled( backButton ), EState.AgencySelect, EState.CustomiseAgency, EState.CustomiseDifficulty, EState.DifficultySelect );
            SetAction( UIAction.Navigate_Additional_Action_1, () => InvokeIfEnabled( continueButton ), EState.AgencySelect, EState.CustomiseAgency, EState.CustomiseDifficulty, EState.DifficultySelect );

            // Tabs
            SetAction( UIAction.Navigate_Tab_Next, GetScreenElement<AgencySelect>().NextAgencyTab, EState.AgencySelect );
            // The tab and additional action 2 inputs are bound per state: in AgencySelect they
            // drive the agency picker, and in DifficultySelect they drive the experience picker.
            SetAction( UIAction.Navigate_Tab_Prev, GetScreenElement<AgencySelect>().PreviousAgencyTab, EState.AgencySelect );
            SetAction( UIAction.Navigate_Additional_Action_2, GetScreenElement<AgencySelect>().EditSelectedAgency, EState.AgencySelect );

            SetAction( UIAction.Navigate_Tab_Next, GetScreenElement<ExperienceSelect>().NextExperienceTab, EState.DifficultySelect );
            SetAction( UIAction.Navigate_Tab_Prev, GetScreenElement<ExperienceSelect>().PreviousExperienceTab, EState.DifficultySelect );
            SetAction( UIAction.Navigate_Additional_Action_2, GetScreenElement<ExperienceSelect>().EditDifficulty, EState.DifficultySelect );
        }

        private void RefreshAgency( Agency.Type agencyType ) {
            SelectedAgencyType = agencyType;
        }

        /// <summary>
        /// Both overrides are overwritten on every call, so passing null clears any left from an
        /// earlier call.
        /// </summary>
        public void EnterAgencySelect( Action<Agency.Type> onAgencyConfirmOverride, Action onCancelOverride = null ) {
            OnAgencyConfirmOverride = onAgencyConfirmOverride;
            OnCancelOverride = onCancelOverride;
            controller.SetViewState( astroController.clientViewer.stateNewGameScreen, true );

            SetState( EState.AgencySelect );
            // The picker starts on the first valid agency type, Europe.
            GetScreenElement<AgencySelect>().RefreshAgency( ValidAgencyTypes[ 0 ] );
        }

        /// <summary>
        /// Retrieve a particular <see cref="NewGameScreenElement"/> if it exists.
        /// If it does not exist, return null.
        /// </summary>
        public T GetScreenElement<T>() where T : NewGameScreenElement {
            // Returns the first mapping whose element is a T, so when one element appears in
            // several mappings the first match wins; Unity's object truth test also treats a
            // destroyed element as missing.
            foreach(StateMapper mapping in stateMappings ) {
                T screenElement = mapping.screenElement as T;
                if( screenElement ) {
                    return screenElement;
                }
            }
            return default( T );
        }

        /// <summary>
        /// Retrieve the state screen element that is currently active.
        /// </summary>
        public NewGameScreenElement GetActiveScreenElement() {
            // Returns the first element whose IsActive flag is set, or null when none is.
            foreach( StateMapper mapping in stateMappings ) {
                if( mapping.screenElement.IsActive ) {
                    return mapping.screenElement;
                }
            }
            return null;
        }

        /// <summary>
        /// Set the state of the screen to a new display.
        /// </summary>
        public void SetState( EState state ) {
            // Every mapped element is hidden except those mapped to this state; the header and
            // continue keys come from the matching element, and if several match, the last one's
            // keys remain.
            GameScreenState = state;
            SetMode( state );

            foreach( StateMapper mapping in stateMappings ) {
                bool isActive = ( mapping.state == state );
                mapping.screenElement.SetActive( isActive );
                if(isActive) {
                    subScreenHeader.tag = mapping.screenElement.GetSubScreenTag();
                    continueButtonText.tag = mapping.screenElement.GetContinueTag();
                }
            }

            Scene.RefreshCamera();
        }

        /// <summary>
        /// Refresh the header and footer
        /// </summary>
        public void RefreshHeaderAndFooter() {
            // Same tag copy as SetState, but without changing which element is shown.
            NewGameScreenElement screenElement = GetActiveScreenElement();
            subScreenHeader.tag = screenElement.GetSubScreenTag();
            continueButtonText.tag = screenElement.GetContinueTag();
        }

        public void StartNewGame( bool useCustomDifficulty, Action onReady = null ) {
            // Uses the agency last reported by the picker.
            StartNewGame( SelectedAgencyType, useCustomDifficulty, onReady );
        }

        /// <summary>
        /// Start a new game
        /// </summary>
        public void StartNewGame( Agency.Type agencyType, bool useCustomDifficulty = false, Action onReady = null ) {
            // Each game starts at era 0 with default diplomacy generation; only the agency,
            // difficulty, tutorial, auto-resolve and custom agency data vary.
            Scenario.Modification gameMod = new Scenario.Modification();
            gameMod.humanAgencyType = agencyType;
            gameMod.startingEra = 0;
            gameMod.diplomacyGeneration = Scenario.DiplomacyGeneration.Default;

            // false takes ExperienceSelect's preset (Veteran gives Hard for all three), while true
            // takes DifficultySelect's values, which EditDifficulty seeded from the preset and the
            // player may have changed.
            if( !useCustomDifficulty ) {
                ExperienceSelect.DifficultyData diffData = GetScreenElement<ExperienceSelect>().Difficulty;
                gameMod.resourceDifficulty = diffData.resourceDifficulty;
                gameMod.aiDifficulty = diffData.aiDifficulty;
                gameMod.missionDifficulty = diffData.missionDifficulty;
                gameMod.tutorialEnabled = diffData.tutorialEnabled;
                gameMod.autoResolve = diffData.autoResolve;
            } else {
                DifficultySelect.DifficultyData diffData = GetScreenElement<DifficultySelect>().Difficulty;
                gameMod.resourceDifficulty = diffData.resourceDifficulty;
                gameMod.aiDifficulty = diffData.aiDifficulty;
                gameMod.missionDifficulty = diffData.missionDifficulty;
                gameMod.tutorialEnabled = diffData.tutorialEnabled;
                gameMod.autoResolve = diffData.autoResolve;
            }

            // Custom agency data comes from CustomiseAgency in both branches.
            gameMod.playerAgencyCustomData = GetScreenElement<CustomiseAgency>().CustomAgencyData;

            // onReady is passed on unchanged to StartScenarioGame.
            astroController.clientViewer.StartScenarioGame( Scenario, gameMod, onReady );
        }

        /// <summary>
        /// Start a new game
        /// </summary>
        public void StartNewGame( Agency.Type agencyType, DifficultySelect.DifficultyData difficulty ) {
            // Takes the difficulty straight from the argument, does not set playerAgencyCustomData
            // and passes no ready callback.
            Scenario.Modification gameMod = new Scenario.Modification {
                humanAgencyType = agencyType,
                startingEra = 0,
                diplomacyGeneration = Scenario.DiplomacyGeneration.Default,
                resourceDifficulty = difficulty.resourceDifficulty,
                aiDifficulty = difficulty.aiDifficulty,
                missionDifficulty = difficulty.missionDifficulty,
                tutorialEnabled = difficulty.tutorialEnabled,
                autoResolve = difficulty.autoResolve
            };

            Debug.Log( $"Resource Difficulty: { difficulty.resourceDifficulty }" );
            Debug.Log( $"AI Difficulty: { difficulty.aiDifficulty }" );
            Debug.Log( $"Mission Difficulty: { difficulty.missionDifficulty }" );

            astroController.clientViewer.StartScenarioGame( Scenario, gameMod, null );
        }

        /// <summary>
        /// Returns the first active setup of that type in orderIndex order, or null if the type has
        /// none.
        /// </summary>
        private Scenario.AgencySetup GetAgencySetup( Agency.Type agencyType ) {
            for( int i = 0; i < ValidAgencySetups.Length; i++ ) {
                if( ValidAgencySetups[ i ].type == agencyType) {
                    return ValidAgencySetups[ i ];
                }
            }
            return null;
        }

        /// <summary>
        /// What to do when the User clicks the 'Back' button.
        /// This event should pass to the currently enabled Screen Element.
        /// </summary>
        public void OnBack() {
            // Forwards to whichever element is active; with none active the click does nothing.
            NewGameScreenElement screenElement = GetActiveScreenElement();
            if ( screenElement ) {
                screenElement.OnBack();
            }
        }

        /// <summary>
        /// What to do when the User clicks the 'Continue' button.
        /// <para>This event should pass to the currently enabled Screen Element.</para>
        /// </summary>
        public void OnContinue() {
            // Routed the same way as OnBack, so each sub-screen decides what continue does.
            NewGameScreenElement screenElement = GetActiveScreenElement();
            if ( screenElement ) {
                screenElement.OnContinue();
            }
        }



        /// <summary>
        /// Tween settings editable in the Inspector plus the live tween state. The default anchors
        /// slide content from one parent-height below into place and then out to one parent-height
        /// above, with alpha going 0 to 1 on the way in and 1 to 0 on the way out.
        /// </summary>
        [Serializable]
        private class TweenSetup {
            /// <summary>
            /// Runtime state hidden from the Inspector: the object currently shown and the last in
            /// and out tweens.
            /// </summary>
            [HideInInspector]
            public GameObject activeGameObject;
            [HideInInspector]
            public Tween tweenIn;
            [HideInInspector]
            public Tween tweenOut;

            public float timeIn = 0.5f;
            public float timeOut = 0.5f;

            [Space]
            public Vector2 anchorMinInStart = new Vector2( 0f, -1f );
            public Vector2 anchorMinInEnd = new Vector2( 0f, 0f );
            public Vector2 anchorMaxInStart = new Vector2( 1f, 0f );
            public Vector2 anchorMaxInEnd = new Vector2( 1f, 1f);
            [Space]
            public float alphaInStart;
            public float alphaInEnd = 1f;

            [Space]
            public Vector2 anchorMinOutStart = new Vector2( 0f, 0f );
            public Vector2 anchorMinOutEnd = new Vector2( 0f, 1f );
            public Vector2 anchorMaxOutStart = new Vector2( 1f, 1f );
            public Vector2 anchorMaxOutEnd = new Vector2( 1f, 2f );
            [Space]
            public float alphaOutStart = 1f;
            public float alphaOutEnd;

            public void TweenContentIn( RectTransform rectT, CanvasGroup cg, Action onComplete = null) {
                // A previous in-tween is killed with complete set to true, so it jumps to its end
                // values and fires its completion callback before the new one starts.
                Sequence tweenIn = DOTween.Sequence();
                if( this.tweenIn != null ) {
                    this.tweenIn.Kill( true );
                }

                // Snapping to the start values first means each run begins from the same place
                // whatever state the content was left in; the three joined tweens then run
                // together over timeIn, the anchors with OutQuad easing and the alpha with the
                // default ease.
                rectT.anchorMin = anchorMinInStart;
                rectT.anchorMax = anchorMaxInStart;
                cg.alpha = alphaInStart;

                // Sadly can't animate multiple variables without clobbering
                tweenIn.Append( rectT.DOAnchorMin( anchorMinInEnd, timeIn ).SetEase( Ease.OutQuad ) )
                       .Join( rectT.DOAnchorMax( anchorMaxInEnd, timeIn ).SetEase( Ease.OutQuad ) )
                       .Join( cg.DOFade( alphaInEnd, timeIn ) );

                if( onComplete != null ) {
                    tweenIn.onComplete += () => { onComplete(); };
                }

                // Stored so the next call can kill it.
                this.tweenIn = tweenIn;
            }

            public void TweenContentOut( RectTransform rectT, CanvasGroup cg, Action onComplete = null) {
                // Mirror of TweenContentIn using the out values, timeOut and InQuad easing; a
                // running out-tween is likewise completed before being replaced.
                Sequence tweenOut = DOTween.Sequence();
                if( this.tweenOut != null ) {
                    this.tweenOut.Kill( true );
                }

                rectT.anchorMin = anchorMinOutStart;
                rectT.anchorMax = anchorMaxOutStart;
                cg.alpha = alphaOutStart;

                // Sadly can't animate multiple variables without clobbering
                tweenOut.Append( rectT.DOAnchorMin( anchorMinOutEnd, timeOut ).SetEase( Ease.InQuad ) )
                        .Join( rectT.DOAnchorMax( anchorMaxOutEnd, timeOut ).SetEase( Ease.InQuad ) )
                        .Join( cg.DOFade( alphaOutEnd, timeOut ) );

                if ( onComplete != null ) {
                    tweenOut.onComplete += () => { onComplete(); };
                }

                this.tweenOut = tweenOut;
            }
        }

        /// <summary>
        /// Tween various elements
        /// </summary>
        public void TweenRefresh( GameObject gameObject ) {
            // Ignored while the object is inactive in the hierarchy;
            // NewGameScreenElement.SetActive activates the object before calling here.
            if( !gameObject.activeInHierarchy) {
                return;
            }

            // The previously shown object slides out unless the new one lies inside it; IsChildOf
            // is also true for the same transform, so refreshing the current object only replays
            // its in-tween.
            if( tweenSetup.activeGameObject && !gameObject.transform.IsChildOf( tweenSetup.activeGameObject.transform ) ) {
                TweenContentOut( tweenSetup.activeGameObject );
            }

            TweenContentIn( gameObject);

            // Recorded so the next refresh knows what to slide out.
            tweenSetup.activeGameObject = gameObject;
        }

        private void TweenContentIn( GameObject gameObject, Action onComplete = null ) {
            // The object needs a RectTransform and a CanvasGroup, since the tween moves anchors
            // and fades the group.
            tweenSetup.TweenContentIn( gameObject.transform as RectTransform, gameObject.GetComponent<CanvasGroup>(), onComplete );
        }

        private void TweenContentOut( GameObject gameObject, Action onComplete = null ) {
            tweenSetup.TweenContentOut( gameObject.transform as RectTransform, gameObject.GetComponent<CanvasGroup>(), onComplete );
        }
    }
}
