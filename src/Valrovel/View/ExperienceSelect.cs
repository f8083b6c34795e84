/*
 * Lets the player pick one of three experience presets, each writing one fixed level into a shared
 * DifficultyData that NewGameScreen reads when the game starts. AstroInitialise builds the enum
 * caches and DifficultyData and wires the auto-resolve carousel, then calls SetupScreen, which
 * hooks every experience toggle to ApplyFilter and selects Pioneer. ApplyFilter is the one place
 * that keeps the toggles, icon, text and difficulty values in step, and tab navigation and
 * RefreshExperience both go through it. EditDifficulty hands the current preset to
 * DifficultySelect for finer editing, while OnContinue starts the game straight from this screen's
 * DifficultyData.
 */
namespace Valrovel.View {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Functions as the ExperienceSelect screen, used in
    ///   <see cref="NewGameScreen.EState.DifficultySelect"/>
    /// </summary>
    public class ExperienceSelect : NewGameScreenElement,
        Tutorial.Tooltips.IDataBinding<ExperienceSelect>
    {
        /// <summary>
        /// Pairs each toggle with the experience it selects; GetFilterToggle returns the first pair
        /// whose experience matches, so one toggle per experience is expected.
        /// </summary>
        [Space]
        [Header("Filter Toggles")]
        [SerializeField]
        private ExperienceToggle[] experienceToggles;
        [SerializeField]
        private TextSetter experienceNameTextSetter;
        [SerializeField]
        private TextSetter experienceDescriptionTextSetter;
        [SerializeField]
        private bool loopExperienceToggles = true;

        private Toggle[] experienceTogglesActual;

        [Space]
        [SerializeField]
        private OptionsScreenToggle tutorialEnabledToggle;
        [SerializeField]
        private OptionsScreenToggle ironcoreEnabledToggle;
        [SerializeField]
        private OptionsScreenCarousel autoresolveCarousel;

        [Space]
        [SerializeField]
        private AutoLocalise autoResolveTitle;
        [SerializeField]
        private AutoLocalise autoResolveDescription;

        [Space]
        [SerializeField]
        private Image experienceIcon;
        /// <summary>
        /// Indexed directly by ApplyFilter, 0 for Explorer, 1 for Pioneer and 2 for Veteran, so it
        /// needs at least three entries in that order.
        /// </summary>
        [SerializeField]
        private Sprite[] experienceSprites;

        [Header("Buttons")]
        [SerializeField]
        private Button editButton;

        private Data.EDifficulty[] difficulties;
        /// <summary>
        /// Carousel option list: option index i shows and applies autoResolves[i], in the order
        /// Enum.GetValues returns the members, which is sorted by underlying value.
        /// </summary>
        private Data.EAutoResolve[] autoResolves;
        
        /// <summary>
        /// The state to display when the back button is pressed. The difficulty
        ///   screen can be reached from multiple locations.
        /// </summary>
        private NewGameScreen.EState backState;

        /// <summary>
        /// Maps each carousel set up by SetupAutoresolveCarousel to its key prefix;
        /// OnAutoResolveHovered only updates the title and description for carousels found here.
        /// </summary>
        private Dictionary<OptionsScreenCarousel, string> carouselPrefixLookup = new Dictionary<OptionsScreenCarousel, string>();

        /// <summary>
        /// Set only by RefreshExperience; ApplyFilter and the toggle callbacks leave it unchanged.
        /// </summary>
        private ExperienceToggle selectedExperienceToggle;

        public Experience selectedExperience { get; private set; }
        /// <summary>
        /// Created in AstroInitialise and then changed in place by ApplyFilter, the carousel and
        /// the tutorial toggle; NewGameScreen.StartNewGame reads it when no custom difficulty is
        /// used.
        /// </summary>
        public DifficultyData Difficulty { get; private set; }

        /// <summary>
        /// The difficulty data for the currently selected experience type.
        /// Contains all information that is relevant to starting a new game.
        /// </summary>
        public class DifficultyData
        {
            /// <summary>
            /// Defaults match the Pioneer preset with the tutorial on and RequestMissions
            /// auto-resolve, so values read before any choice is made still give a full setup.
            /// </summary>
            public Data.EDifficulty aiDifficulty = Data.EDifficulty.Normal;
            public Data.EDifficulty missionDifficulty = Data.EDifficulty.Normal;
            public Data.EDifficulty resourceDifficulty = Data.EDifficulty.Normal;
            public bool tutorialEnabled = true;
            public Data.EAutoResolve autoResolve = Data.EAutoResolve.RequestMissions;

            /// <summary>
            /// Writes one level to AI, mission and resource difficulty; the tutorial and
            /// auto-resolve choices are left as they are.
            /// </summary>
            public void SetAll( Data.EDifficulty difficulty ) {
                aiDifficulty = missionDifficulty = resourceDifficulty = difficulty;
            }
        }

        /// <summary>
        /// Which experience mode is selected. Each one corresponds to a 
        /// pre-defined difficulty setup.
        /// </summary>
        public enum Experience
        {
            Explorer,
            Pioneer,
            Veteran
        }

        [Serializable]
        private struct ExperienceToggle
        {
            public Toggle toggle;
            public Experience experience;
        }

        public override void AstroInitialise( Controller astroController ) {
            base.AstroInitialise( astroController );

            // Enum.GetValues returns a plain Array, so the cast is needed for typed indexing.
            difficulties = ( Data.EDifficulty[] ) Enum.GetValues( typeof( Data.EDifficulty ) );
            autoResolves = ( Data.EAutoResolve[] ) Enum.GetValues( typeof( Data.EAutoResolve ) );
            // Must exist before the carousel callback and SetupScreen run, since both write into
            // it.
            Difficulty = new DifficultyData();

            editButton.onClick.AddListener( EditDifficulty );

            // The callback stores the chosen value and moves the carousel to the option numbered
            // by that value's integer cast.
            SetupAutoresolveCarousel(
                autoresolveCarousel, "AutoResolve_",
                autoResolve => {
                    Difficulty.autoResolve = autoResolve;
                    autoresolveCarousel.SelectOption( ( int ) autoResolve, true );
                }
            );
            // Runs after SetupAutoresolveCarousel because the hover handler needs the prefix
            // registered there; it fills the title and description with the RequestMissions text,
            // which matches DifficultyData's default.
            OnAutoResolveHovered( autoresolveCarousel, Data.EAutoResolve.RequestMissions );

            SetupScreen();
        }

        public void SetupScreen() {
            // A listener is added per toggle, and the experience is copied into a local inside the
            // loop so each lambda keeps its own value instead of sharing the loop counter.
            experienceTogglesActual = new Toggle[ experienceToggles.Length ];
            for( int i = 0; i < experienceToggles.Length; i++ ) {
                Experience filter = experienceToggles[ i ].experience;
                experienceToggles[ i ].toggle.onValueChanged.AddListener(
                    isOn => OnExperienceToggleChanged( isOn, filter ) );
                experienceTogglesActual[ i ] = experienceToggles[ i ].toggle;
            }

            SetupTutorialToggle(
                tutorialEnabledToggle,
                isOn => {
                    Difficulty.tutorialEnabled = isOn;
                }
            );

            // Pioneer is the starting selection: this switches its toggle on and writes Normal
            // into all three difficulties.
            ApplyFilter( Experience.Pioneer );
        }

        /// <summary>
        /// The state to return to when the 'back' button is pressed.
        /// </summary>
        public void SetBackState( NewGameScreen.EState backState ) {
            this.backState = backState;
        }

//-------------------------------------------------------------------------------------------------
//          Callbacks
//-------------------------------------------------------------------------------------------------
        private void OnExperienceToggleChanged( bool isOn, Experience filter ) {
            // Toggles switched off also raise this callback with false; ignoring those means only
            // the newly chosen experience is applied.
            if( isOn ) {
                ApplyFilter( filter );
            }
        }

//-------------------------------------------------------------------------------------------------
//          Functionality
//-------------------------------------------------------------------------------------------------
        private void ApplyFilter( Experience experience ) {
            // If no toggle matches, filterToggle is null and SetFilterToggleActive turns every
            // toggle off, while the difficulty values below are still applied.
            Toggle filterToggle = GetFilterToggle( experience );
            // Setting isOn raises onValueChanged when the value changes, so the toggle being
            // turned on re-enters ApplyFilter with the same experience, which finds the toggles
            // already set and repeats the same assignments.
            SetFilterToggleActive( filterToggle);
            selectedExperience = experience;

            // Each preset sets all three difficulties to one level: Explorer to Easy, Pioneer to
            // Normal, Veteran to Hard. The tutorial and auto-resolve choices are kept.
            switch( experience ) {
                case Experience.Explorer:
                    experienceIcon.sprite = experienceSprites[ 0 ];
                    Difficulty.aiDifficulty = Data.EDifficulty.Easy;
                    Difficulty.missionDifficulty = Data.EDifficulty.Easy;
                    Difficulty.resourceDifficulty = Data.EDifficulty.Easy;
                    break;
                case Experience.Pioneer:
                    experienceIcon.sprite = experienceSprites[ 1 ];
                    Difficulty.aiDifficulty = Data.EDifficulty.Normal;
                    Difficulty.missionDifficulty = Data.EDifficulty.Normal;
                    Difficulty.resourceDifficulty = Data.EDifficulty.Normal;
                    break;
                case Experience.Veteran:
                    experienceIcon.sprite = experienceSprites[ 2 ];
                    Difficulty.aiDifficulty = Data.EDifficulty.Hard;
                    Difficulty.missionDifficulty = Data.EDifficulty.Hard;
                    Difficulty.resourceDifficulty = Data.EDifficulty.Hard;
                    break;
                default:
                    break;
            }

            // Refresh the text setter
            if( experienceNameTextSetter ) {
                // Keys are built from the enum name, so Veteran localises "Difficulty_Veteran"
                // here and "Difficulty_Description_Veteran" below.
                experienceNameTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise(
                    $"Difficulty_{experience}" );
            }

            if ( experienceDescriptionTextSetter ) {
                experienceDescriptionTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise(
                    $"Difficulty_Description_{experience}" );
            }
        }

        /// <summary>
        /// Makes the given toggle the only one switched on; passing null switches all of them off.
        /// </summary>
        private void SetFilterToggleActive( Toggle toggle ) {
            for( int i = 0; i < experienceToggles.Length; i++ ) {
                experienceToggles[ i ].toggle.isOn = ( experienceToggles[ i ].toggle == toggle );
            }
        }

        /// <summary>
        /// Linear search that returns the first matching toggle, or null when no pair lists the
        /// experience.
        /// </summary>
        private Toggle GetFilterToggle( Experience filter ) {
            for( int i = 0; i < experienceToggles.Length; i++ ) {
                if( experienceToggles[ i ].experience == filter ) {
                        return experienceToggles[ i ].toggle;
                }
            }
            return null;
        }

        // Tutorial
        private void SetupTutorialToggle( OptionsScreenToggle toggle,
                                          Action<bool> onValueChanged ) {
            // A missing tutorial toggle is allowed; DifficultyData's tutorialEnabled default of
            // true then stays in effect.
            if ( toggle == null ) {
                return;
            }

            // Registers the localisation keys for the label and its tooltip, plus the hover
            // handler.
            toggle.Initialise(
                "Options_General_Enable_Tutorial",
                "Options_General_Enable_Tutorial_Tooltip",
                OnTutorialToggleHovered
            );

            toggle.Setup( true, onValueChanged, true );
        }

        // Autoresolve
        private void SetupAutoresolveCarousel( OptionsScreenCarousel carousel,
                                               string prefix,
                                               Action<Data.EAutoResolve> onDifficultySelected,
                                               Func<int, string> onLocalise = null ) {
            // The default localiser turns an option index into a key: with prefix "AutoResolve_",
            // index i gives that prefix plus the name of autoResolves[i], such as
            // "AutoResolve_RequestMissions".
            if ( onLocalise == null ) {
                onLocalise = ( int index ) => ScriptableObjectSingleton<Localisation>.instance.Localise(
                                       $"{prefix}{autoResolves[ index ]}" );
            }
            // Registered before Initialise and Setup so the hover and change callbacks can find
            // the prefix.
            carouselPrefixLookup[ carousel ] = prefix;

            // Keeps the carousel's own name and tooltip tags and adds a hover handler that turns
            // the hovered index back into an auto-resolve value.
            carousel.Initialise(
                carousel.NameTag,
                carousel.TooltipTag,
                ( interactable, index ) => OnAutoResolveHovered(
                    interactable as OptionsScreenCarousel,
                    autoResolves[ index ] )
            );

            carousel.Setup(
                autoResolves.Length, 1,
                localise: onLocalise,
                onValueChanged: index => {
                    // On each change the carousel's tooltip key becomes prefix + "Tooltip_" +
                    // value name, the new value goes to the caller's callback, and then the title
                    // and description are refreshed to match.
                    carousel.TooltipTag = $"{prefix}Tooltip_{autoResolves[ index ]}";
                    onDifficultySelected(autoResolves[index]);
                    OnAutoResolveHovered( carousel, autoResolves[ index ] );
                }
            );
        }

        private void OnAutoResolveHovered( OptionsScreenCarousel carousel,
                                           Data.EAutoResolve autoResolve ) {
            // Carousels never registered in carouselPrefixLookup are ignored, and the current text
            // stays in place.
            if ( carouselPrefixLookup.TryGetValue( carousel, out string prefix ) ) {
                autoResolveTitle.tag = $"{prefix}{autoResolve}";
                autoResolveDescription.tag = $"{prefix}Tooltip_{autoResolve}";
                Tutorial.Tooltips.TutorialTooltipManager.Refresh();
            }
        }

        private void OnTutorialToggleHovered( OptionsScreenInteractable tutorialToggle ) {
        }

//-------------------------------------------------------------------------------------------------
//          Buttons
//-------------------------------------------------------------------------------------------------
        public void EditDifficulty() {
            // DifficultySelect is told to return here on back, since it can be reached from more
            // than one state.
            DifficultySelect difficultySelect = Screen.GetScreenElement<DifficultySelect>();
            Screen.GetScreenElement<DifficultySelect>().SetBackState( NewGameScreen.EState.DifficultySelect );
            
            Screen.SetState( NewGameScreen.EState.CustomiseDifficulty );
            // Rewrites this screen's preset values for the selected experience before the level is
            // copied across below.
            ApplyFilter( selectedExperience );

            // Explorer passes 1, Pioneer 2 and Veteran 3, each with the current auto-resolve value
            // cast to int; the tutorial choice is not passed.
            switch( selectedExperience ) {
                case Experience.Explorer:
                    difficultySelect.MatchAllDifficulties( 1,
                                                           ( int ) Difficulty.autoResolve );
                    break;
                case Experience.Pioneer:
                    difficultySelect.MatchAllDifficulties( 2,
                                                           ( int ) Difficulty.autoResolve );
                    break;
                case Experience.Veteran:
                    difficultySelect.MatchAllDifficulties( 3,
                                                           ( int ) Difficulty.autoResolve );
                    break;
            }
        }

        public void NextExperienceTab() {
            // Tab input is bound to this only in the DifficultySelect state, but it is still
            // ignored while this element is inactive.
            if( !IsActive ) {
                return;
            }
            List<Experience> experiences = Screen.ExperienceTypes;
            // Moves one step along Screen.ExperienceTypes without wrapping: Pioneer (index 1) goes
            // to Veteran (2), while from Veteran the index becomes 3, which is out of range, so
            // nothing changes. If selectedExperience is not in the list, FindIndex gives -1 and
            // this lands on index 0.
            int index = experiences.FindIndex( x => x == selectedExperience );
            index += 1;
            if( index < experiences.Count ) {
                RefreshExperience( experiences[index] );
            }
        }

        public void PreviousExperienceTab() {
            if ( !IsActive ) {
                return;
            }
            List<Experience> experiences = Screen.ExperienceTypes;
            // From Explorer (0) the index becomes -1 and nothing happens; an experience missing
            // from the list gives -2, which is also ignored.
            int index = experiences.FindIndex( x => x == selectedExperience );
            index -= 1;
            if ( index >= 0 ) {
                RefreshExperience( experiences[ index ] );
            }
        }

        /// <summary>
        /// Gives the matching toggle UI focus and switches it on, then applies the preset directly
        /// so the values update even when the toggle was already on and raised no change.
        /// </summary>
        public void RefreshExperience(Experience experience) {
            selectedExperience = experience;
            
            selectedExperienceToggle = experienceToggles.FirstOrDefault( x => x.experience == experience );
            selectedExperienceToggle.toggle.Select();
            selectedExperienceToggle.toggle.isOn = true;
            ApplyFilter( experience );
        }

        /// <summary>
        /// The tutorial tooltip binding exposes this screen itself.
        /// </summary>
        ExperienceSelect Tutorial.Tooltips.IDataBinding<ExperienceSelect>.GetBinding() {
            return this;
        }

        public Data.EAutoResolve GetAutoResolve() {
            return Difficulty.autoResolve;
        }

        // Navigation

        public override void OnBack() {
            // If SetBackState was never called, backState holds its default, AgencySelect, which
            // is the first EState member.
            Screen.SetState( backState );
        }

        public override void OnContinue() {
            // Starts with this screen's DifficultyData, not the custom values held by
            // DifficultySelect.
            Screen.StartNewGame( false );
        }

        public override string GetSubScreenTag() {
            // Localisation keys shown in NewGameScreen's header and continue button while this
            // element is active.
            return "Difficulty_Select_Title";
        }

        public override string GetContinueTag() {
            return "New_Game_Button_Start_Game";
        }
    }
}
