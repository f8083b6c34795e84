/*
 * Builds and runs a tabbed options menu. On initialisation it binds buttons and input actions,
 * hides categories the platform should not show, and fills each remaining category with
 * interactable prefabs (carousels, toggles, sliders, buttons and keybinding rows) wired to setters
 * on the user settings. EnterCategory is the central routine: it guards or saves the category
 * being left, switches view state, resyncs the entered category's widgets, shows only that
 * category's interactables and updates the restore and apply buttons. Game difficulty edits go
 * into a temporary Modification and are sent as a network message when that category is left.
 * Every other category calls its own save method on the settings. Display edits are guarded by
 * confirmation and countdown popups that keep or restore the previous values.
 */
using static Valrovel.Data.Scenario;
using Valrovel.View.Utility;
using Ixrevio.Utility.Quality;
using InControl;
using static Valrovel.View.NetMessages;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;

namespace Valrovel.View
{
    /// <summary>
    /// Screen element that owns every category and interactable of the options menu. GoBack and
    /// RestoreActiveCategoryDefaults read currentActiveCategory without a null check, so
    /// EnterDefaultState or EnterCategory must have set it before the buttons can be used.
    /// </summary>
    public class OptionsScreen : AstroViewElement
    {
        /// <summary>
        /// These three states are the only ones IsOptionsStateActive recognises. EnterCategory
        /// picks defaultState when no category is given, subSettingsState for sub-categories and
        /// settingsState for everything else.
        /// </summary>
        [Header("UI View States")]
        [SerializeField]
        private UIViewState defaultState;
        [SerializeField]
        private UIViewState settingsState;
        [SerializeField]
        private UIViewState subSettingsState;


        /// <summary>
        /// categoryParent holds the category list and is hidden while a sub-category is open.
        /// </summary>
        [Header("Categories")]
        [SerializeField]
        private GameObject categoryParent;
        /// <summary>
        /// The serialized order is the tab order. GetCategory returns the first entry of a given
        /// type, and categories[0] is the fallback highlight when returning to the default state
        /// with no current category.
        /// </summary>
        [SerializeField]
        private OptionsScreenCategory[] categories;


        /// <summary>
        /// Shown only while the Keybindings category is active.
        /// </summary>
        [Header("Content")]
        [SerializeField]
        private GameObject keybindingsHeader;

        /// <summary>
        /// Passed to every keybinding row so that the rows share one toggle group.
        /// </summary>
        [SerializeField]
        private ToggleGroup keybindingsToggleGroup;
        /// <summary>
        /// Shown only while the Keybindings category is active. EnterCategory hides it in every
        /// other case, including the default state.
        /// </summary>
        [SerializeField]
        private GameObject keybindingsTooltip;

        /// <summary>
        /// Hidden while the controller diagram is showing, and visible otherwise.
        /// </summary>
        [SerializeField]
        private GameObject optionsParent;

        /// <summary>
        /// The parent and subheader are both toggled on only for the ControllerDiagram category.
        /// </summary>
        [Space]
        [SerializeField]
        private GameObject controllerDiagramParent;
        [SerializeField]
        private GameObject controllerDiagramSubheader;
        [Space]
        [SerializeField]
        private GameObject controllerDiagramXbox;
        [SerializeField]
        private GameObject controllerDiagramPlaystation;
        [SerializeField]
        private GameObject controllerDiagramSwitch;

        [Header("Interactable Prefabs")]
        [SerializeField]
        private OptionsScreenInteractable[] interactablePrefabs;
        [Header("Settings Parents")]
        [SerializeField]
        private Transform settingsParent;


        [Header("Buttons")]
        [SerializeField]
        private Button backButton;
        [SerializeField]
        private Button restoreButton;
        [SerializeField]
        private Button applyButton;


        [Header("Dynamic Text")]
        [SerializeField]
        private AutoLocalise tooltipAutoLocalise;

        /// <summary>
        /// Used only as the list of view modes passed to SetAction, which decides where each input
        /// binding is live.
        /// </summary>
        private enum Mode
        {
            Default,
            Settings,
            SubSettings
        }

        /// <summary>
        /// Hashed once, then fired by SetTooltip each time a non-empty tooltip is shown.
        /// </summary>
        private static readonly int tooltipProperty = Animator.StringToHash("Tooltip Refresh");

        /// <summary>
        /// Categories that survive the platform filter, kept in serialized order. Tab navigation
        /// walks this list, not the full categories array.
        /// </summary>
        private readonly List<OptionsScreenCategory> activeCategories = new List<OptionsScreenCategory>();

        /// <summary>
        /// Replaced on every EnterDefaultState call, so it becomes null when the caller passes
        /// none. GoBack calls it when the current category has no parent.
        /// </summary>
        private Action onBack;
        /// <summary>
        /// Filled once in SetupDisplayInteractables. The resolution carousel's label and change
        /// callbacks index into it by option number.
        /// </summary>
        private List<UserSettings.Display.ScreenResolution> supportedDisplayResolutions;

        /// <summary>
        /// Null means the default state with no category open. It is assigned at the very end of
        /// EnterCategory, so anything earlier in that method still sees the outgoing category.
        /// </summary>
        private OptionsScreenCategory currentActiveCategory;
        /// <summary>
        /// The language carousel, kept so that RefreshGeneralInteractables can reselect the option.
        /// </summary>
        private OptionsScreenCarousel optionsScreenCarousel;
        /// <summary>
        /// These General-category widgets are kept as fields so that re-entering the category can
        /// push the current settings back into them.
        /// </summary>
        private OptionsScreenToggle turnWarningToggle;
        private OptionsScreenToggle completeTaskToggle;
        private OptionsScreenToggle researchWarningToggle;
        private OptionsScreenToggle advanceTurnConstructionWarningToggle;
        private OptionsScreenToggle advanceTurnLaunchDateWarningToggle;
        private OptionsScreenToggle autoResolveWarningToggle;
        private OptionsScreenToggle runInBackgroundToggle;
        private OptionsScreenSlider tooltipDelaySlider;


        /// <summary>
        /// The Game-category carousels, which RefreshGameInteractables reselects from the live
        /// scenario.
        /// </summary>
        private OptionsScreenCarousel missionDifficulty;
        private OptionsScreenCarousel resourceDifficulty;
        private OptionsScreenCarousel aiDifficulty;
        private OptionsScreenCarousel autoresolveDifficulty;


        /// <summary>
        /// Its label is overwritten with the quality name for -1 whenever an individual graphics
        /// setting changes. It stays null when the Graphics category is hidden.
        /// </summary>
        private OptionsScreenCarousel graphicsPresetCarousel;

        /// <summary>
        /// The Accessibility toggles, kept for RefreshAccessibilityInteractables.
        /// </summary>
        private OptionsScreenToggle disableScreenEffects;
        private OptionsScreenToggle disablePayloadParticles;


        /// <summary>
        /// A working copy of the scenario's four difficulty values, created by EnterDefaultState
        /// when game settings are shown. The carousel callbacks ignore changes while it is null,
        /// and SaveActiveCategoryChanges sends its values.
        /// </summary>
        private Modification tempModification;

        /// <summary>
        /// As a bool field it starts false. When true, the KBAM, Keybindings, Display and Graphics
        /// categories are dropped during initialisation, and Audio leaves out its run-in-background
        /// toggle.
        /// </summary>
        private bool isConsole;

        /// <summary>
        /// True when the game UI is in any one of this screen's three view states.
        /// </summary>
        public bool IsOptionsStateActive
        {
            get
            {
                UIViewState state = astroController.gameUI.state;
                return state == defaultState || state == settingsState || state == subSettingsState;
            }
        }

        private UserSettings Settings
        {
            get
            {
                return astroController.settings;
            }
        }

        /// <summary>
        /// Only the Display type counts here, not DisplayConsole. The value controls whether the
        /// apply button is shown at all.
        /// </summary>
        private bool IsDisplayCategory
        {
            get
            {
                return currentActiveCategory != null && currentActiveCategory.type == OptionsScreenCategory.Type.Display;
            }
        }


        /// <summary>
        /// Runs once. It binds the buttons and inputs, then walks every serialized category, hiding
        /// the tabs of excluded ones and initialising only the kept ones.
        /// </summary>
        public override void AstroInitialise(Controller ac)
        {
            base.AstroInitialise(ac);

            backButton.onClick.AddListener(GoBack);
            restoreButton.onClick.AddListener(RestoreActiveCategoryDefaults);
            applyButton.onClick.AddListener(OnApplyButtonClicked);

            // Cancel, apply and restore inputs are bound in all three modes and go through the
            // matching buttons.
            SetAction(UIAction.Navigate_Cancel, () =>
            {
                InvokeIfEnabled(backButton);
            }, Mode.Default, Mode.Settings, Mode.SubSettings);
            SetAction(UIAction.Navigate_Additional_Action_1, () =>
            {
                InvokeIfEnabled(applyButton);
            }, Mode.Default, Mode.Settings, Mode.SubSettings);
            SetAction(UIAction.Navigate_Additional_Action_2, () =>
            {
                InvokeIfEnabled(restoreButton);
            }, Mode.Default, Mode.Settings, Mode.SubSettings);
            // Tab switching is bound only in the Default and Settings modes, so it does nothing
            // while a sub-category is open.
            SetAction(UIAction.Navigate_Tab_Prev, GoToPreviousCategory, Mode.Default, Mode.Settings);
            SetAction(UIAction.Navigate_Tab_Next, GoToNextCategory, Mode.Default, Mode.Settings);

            for (int i = 0; i < categories.Length; ++i)
            {
                OptionsScreenCategory category = categories[i];

                // On console, the keyboard-and-mouse, keybinding, display and graphics categories
                // are excluded.
                bool isConsoleDisabled = isConsole && (category.type == OptionsScreenCategory.Type.KBAM ||
                                         category.type == OptionsScreenCategory.Type.Keybindings ||
                                         category.type == OptionsScreenCategory.Type.Display ||
                                         category.type == OptionsScreenCategory.Type.Graphics);

                // DisplayConsole is excluded on every platform, so it is never initialised and
                // never joins activeCategories.
                if (category.type == OptionsScreenCategory.Type.DisplayConsole)
                {
                    isConsoleDisabled = true;
                }

                // The tab can be null, for example on sub-categories that are reached through a
                // button rather than a tab.
                if (category.tab != null)
                {
                    category.tab.gameObject.SetActive(!isConsoleDisabled);
                }

                // An excluded category is neither initialised nor listed, so its interactables are
                // never built and tab navigation cannot land on it.
                if (!isConsoleDisabled)
                {
                    activeCategories.Add(category);

                    InitialiseCategory(category);
                }
            }

            SetControllerDiagramForPlatform();

            // A null tag hides the tooltip label until something is hovered.
            SetTooltip(null);
        }


        /// <summary>
        /// Turns on the Xbox diagram and turns off the other two on every platform.
        /// </summary>
        private void SetControllerDiagramForPlatform()
        {
            controllerDiagramXbox.SetActive(true);
            controllerDiagramPlaystation.SetActive(false);
            controllerDiagramSwitch.SetActive(false);
        }

        /// <summary>
        /// IndexOf gives -1 when no category is open or the open one is not listed.
        /// GetNextIndex(-1, 1) then scans from index 0, so from the default state this enters the
        /// first active category.
        /// </summary>
        private void GoToNextCategory()
        {
            int currentIndex = activeCategories.IndexOf(currentActiveCategory);
            int nextIndex = GetNextIndex(currentIndex, 1);
            if (nextIndex != currentIndex)
            {
                OptionsScreenCategory nextCategory = activeCategories[nextIndex];
                EnterCategory(nextCategory);
            }
        }


        /// <summary>
        /// From -1 the first step would be -2 + 1 = -1 &lt; 0, so GetNextIndex returns -1 unchanged
        /// and nothing happens when no category is open. At the first active entry it also stays
        /// put, because there is no wrap-around.
        /// </summary>
        private void GoToPreviousCategory()
        {
            int currentIndex = activeCategories.IndexOf(currentActiveCategory);
            int nextIndex = GetNextIndex(currentIndex, -1);
            if (nextIndex != currentIndex)
            {
                OptionsScreenCategory nextCategory = activeCategories[nextIndex];
                EnterCategory(nextCategory);
            }
        }


        /// <summary>
        /// Steps by increment past categories whose IsActive is false, such as sub-categories and a
        /// hidden Game category, and returns the first active one. If it runs off either end it
        /// returns the original index. Example: with [Game (inactive), General, Audio], at General
        /// with -1 it checks index 0, finds it inactive, stops at the lower bound and returns 1.
        /// </summary>
        private int GetNextIndex(int index, int increment)
        {
            int currentSearchIndex = index;
            while (currentSearchIndex + increment >= 0 && currentSearchIndex + increment < activeCategories.Count)
            {
                currentSearchIndex += increment;

                OptionsScreenCategory checkCategory = activeCategories[currentSearchIndex];
                if (checkCategory.IsActive)
                {
                    return currentSearchIndex;
                }
            }
            return index;
        }


        private void InitialiseCategory(OptionsScreenCategory category)
        {
            // Only top-level categories (parentType None) start active. This keeps sub-categories
            // out of tab stepping, since GetNextIndex skips inactive ones.
            category.SetActive(category.parentType == OptionsScreenCategory.Type.None);

            if (category.buttonEvents != null)
            {
                // The lambdas capture the category itself, so each tab's hover and click always
                // refer to its own category.
                category.buttonEvents.onHover.AddListener(() => OnCategoryHovered(category));
                category.buttonEvents.onClick.AddListener(() => OnCategoryClicked(category));
            }

            SetupInteractables(category);

            // Find the parent category for this one:
            if (category.parentType != OptionsScreenCategory.Type.None)
            {
                // The lookup goes through the full categories array, so a parent is found even if
                // it was excluded on this platform. GoBack uses the link to return to the parent.
                category.parentCategory = GetCategory(category.parentType);
            }
        }

        /// <summary>
        /// Type None maps to null, which EnterCategory treats as the default state. Otherwise it
        /// returns the first category of that type, or null if there is none.
        /// </summary>
        private OptionsScreenCategory GetCategory(OptionsScreenCategory.Type type)
        {
            if (type == OptionsScreenCategory.Type.None)
            {
                return null;
            }

            return Array.Find(categories, (t) => t.type == type);
        }


        /// <summary>
        /// Re-enters the current category. Because the category is unchanged, EnterCategory skips
        /// the save-and-guard step and only refreshes. With no current category it shows the
        /// default state.
        /// </summary>
        public void EnterLastState()
        {
            EnterCategory(currentActiveCategory);
        }


        /// <summary>
        /// Opens the menu on Game or General. The onBack argument replaces any earlier callback,
        /// including with null.
        /// </summary>
        public void EnterDefaultState(bool switchScenes, bool showGameSettings, Action onBack = null)
        {
            this.onBack = onBack;

            // Game settings are offered only when the caller asks for them and a client is active.
            bool showGame = showGameSettings && Controller.Instance.activeClient != null;

            if (showGame)
            {
                Modification modification = astroController.simulation.universe.scenarioModification;
                // Copies just the four difficulty fields, so carousel edits never touch the live
                // scenario until SaveActiveCategoryChanges sends them.
                tempModification = new Modification()
                {
                    aiDifficulty = modification.aiDifficulty,
                    missionDifficulty = modification.missionDifficulty,
                    resourceDifficulty = modification.resourceDifficulty,
                    autoResolve = modification.autoResolve
                };
            }

            OptionsScreenCategory gameSettingsCategory = GetCategory(OptionsScreenCategory.Type.Game);
            // The Game tab is active only during a game, and General is indented under it when it
            // is shown.
            gameSettingsCategory.SetActive(showGame);
            OptionsScreenCategory generalCategory = GetCategory(OptionsScreenCategory.Type.General);
            generalCategory.SetIndent(showGame);
            // If another category was open, EnterCategory first saves it, or for Display with
            // unsaved edits, shows the unsaved-changes popup and stops here.
            EnterCategory(showGame ? gameSettingsCategory : generalCategory);

            if (switchScenes)
            {
                // The scene switch happens after the category has been entered.
                astroController.scenes.Switch<TitleScene>();
            }
        }




        #region Setup Settings

        /// <summary>
        /// Chooses the setup routine by category type. ControllerDiagram adds no interactables, so
        /// EnterCategory never calls RefreshInteractables for it.
        /// </summary>
        private void SetupInteractables(OptionsScreenCategory category)
        {
            switch (category.type)
            {
                case OptionsScreenCategory.Type.Game:
                    SetupGameInteractables(category);
                    break;
                case OptionsScreenCategory.Type.General:
                    SetupGeneralInteractables(category);
                    break;
                case OptionsScreenCategory.Type.Controller:
                    SetupControllerInteractables(category);
                    break;
                case OptionsScreenCategory.Type.KBAM:
                    SetupKbamInteractables(category);
                    break;
                case OptionsScreenCategory.Type.Keybindings:
                    SetupKeybindingsInteractables(category);
                    break;
                case OptionsScreenCategory.Type.Audio:
                    SetupAudioInteractables(category);
                    break;
                case OptionsScreenCategory.Type.Display:
                    SetupDisplayInteractables(category);
                    break;
                case OptionsScreenCategory.Type.DisplayConsole:
                    SetupConsoleDisplayInteractables(category);
                    break;
                case OptionsScreenCategory.Type.Graphics:
                    SetupGraphicsInteractables(category);
                    break;
                case OptionsScreenCategory.Type.Accessibility:
                    SetupAccessibilityInteractables(category);
                    break;
                case OptionsScreenCategory.Type.ControllerDiagram:
                    // Nothing required here
                    break;
            }

        }

        /// <summary>
        /// Only Game, General, Accessibility and Graphics resync on entry. The other categories
        /// keep whatever values their widgets hold.
        /// </summary>
        private void RefreshInteractables(OptionsScreenCategory category)
        {
            switch (category.type)
            {
                case OptionsScreenCategory.Type.Game:
                    RefreshGameInteractables();
                    // Recording after loading the live values makes HasChanged measure edits
                    // against the scenario's current difficulty, not against earlier visits.
                    category.RecordPrevious();
                    break;
                case OptionsScreenCategory.Type.General:
                    RefreshGeneralInteractables();
                    break;
                case OptionsScreenCategory.Type.Accessibility:
                    RefreshAccessibilityInteractables();
                    break;
                case OptionsScreenCategory.Type.Graphics:
                    // Deferred through this.Delay with an argument of 1. When the stored preset is
                    // -1 it rewrites the preset label with the -1 quality name.
                    this.Delay(1, () =>
                    {
                        if (Settings.graphics.graphicsPreset == -1)
                        {
                            graphicsPresetCarousel.SetText("Options_Graphics_Preset_" + QualityManager.GetQualityName(-1));
                        }
                    });
                    break;
            }
        }


        #region Game

        /// <summary>
        /// Each carousel gets one option per EDifficulty name, with 2 as both its starting index
        /// and its default. The label localises the enum name, and the change callback writes only
        /// into tempModification.
        /// </summary>
        private void SetupGameInteractables(OptionsScreenCategory category)
        {
            Localisation loc = Localisation.instance;

            missionDifficulty = AddInteractableToCategory<OptionsScreenCarousel>("Options_Game_MissionDifficulty", "Options_Game_MissionDifficulty_Tooltip", category);
            missionDifficulty.Setup(Enum.GetNames(typeof(Data.EDifficulty)).Length, 2, (value) => loc.Localise(((Data.EDifficulty)value).ToString()),
                (value) =>
                {
                    if (tempModification != null)
                    {
                        tempModification.missionDifficulty = (Data.EDifficulty)value;
                    }
                }, 2);

            resourceDifficulty = AddInteractableToCategory<OptionsScreenCarousel>("Options_Game_ResourceDifficulty", "Options_Game_ResourceDifficulty_Tooltip", category);
            resourceDifficulty.Setup(Enum.GetNames(typeof(Data.EDifficulty)).Length, 2, (value) => loc.Localise(((Data.EDifficulty)value).ToString()),
                (value) =>
                {
                    if (tempModification != null)
                    {
                        tempModification.resourceDifficulty = (Data.EDifficulty)value;
                    }
                }, 2);

            aiDifficulty = AddInteractableToCategory<OptionsScreenCarousel>("Options_Game_AIDifficulty", "Options_Game_AIDifficulty_Tooltip", category);
            aiDifficulty.Setup(Enum.GetNames(typeof(Data.EDifficulty)).Length, 2, (value) => loc.Localise(((Data.EDifficulty)value).ToString()),
                (value) =>
                {
                    if (tempModification != null)
                    {
                        tempModification.aiDifficulty = (Data.EDifficulty)value;
                    }
                }, 2);

            autoresolveDifficulty = AddInteractableToCategory<OptionsScreenCarousel>("Options_Game_AutoresolveDifficulty", "Options_Game_AutoresolveDifficulty_Tooltip", category);
            // Auto-resolve uses the EAutoResolve names, 1 as its starting index and default, and
            // labels built as "Autoresolve_" plus the enum name.
            autoresolveDifficulty.Setup(Enum.GetNames(typeof(Data.EAutoResolve)).Length, 1, (value) => loc.Localise(string.Format("Autoresolve_{0}", (Data.EAutoResolve)value)),
                (value) =>
                {
                    if (tempModification != null)
                    {
                        tempModification.autoResolve = (Data.EAutoResolve)value;
                    }
                }, 1);
        }
        /// <summary>
        /// Reads the live scenario modification and selects each carousel by casting the enum value
        /// to its option index.
        /// </summary>
        private void RefreshGameInteractables()
        {
            var currentScenario = astroController.simulation.universe.scenarioModification;
            missionDifficulty.SelectOption((int)currentScenario.missionDifficulty, false);
            resourceDifficulty.SelectOption((int)currentScenario.resourceDifficulty, false);
            aiDifficulty.SelectOption((int)currentScenario.aiDifficulty, false);
            autoresolveDifficulty.SelectOption((int)currentScenario.autoResolve, false);
        }
        #endregion
        #region General

        /// <summary>
        /// Builds the language carousel, six warning and background toggles and the tooltip-delay
        /// slider, each wired directly to a UserSettings setter.
        /// </summary>
        private void SetupGeneralInteractables(OptionsScreenCategory category)
        {
            // Language
            optionsScreenCarousel = AddInteractableToCategory<OptionsScreenCarousel>("Options_General_Language_Select", "Options_General_Language_Select_Tooltip", category);

            int currentSetting = (int)Settings.general.language;
            // The system language is mapped to a locale and then to a Language value. It serves as
            // the carousel's default and stands in for the current value when the stored setting
            // is UNSET.
            int currentLanguage = (int)Settings.GetLanguageFromCode(Localisation.GetLocaleFromLanguage(astroController.GetSystemLanguage()));
            if (Settings.general.language == UserSettings.Language.UNSET)
            {
                currentSetting = currentLanguage;
            }

            // The option count is one less than the number of Language names, so indices run from
            // 0 to n-2. Each label is localised from "Options_General_Language_" plus the enum
            // name.
            optionsScreenCarousel.Setup(Enum.GetNames(typeof(UserSettings.Language)).Length - 1, currentSetting,
                value => Localisation.instance.Localise(string.Format("Options_General_Language_{0}", (UserSettings.Language)value)),
                value => Settings.SetLanguage((UserSettings.Language)value), currentLanguage);


            turnWarningToggle = AddInteractableToCategory<OptionsScreenToggle>("Options_General_Gameplay_Turn_Warning", "Options_General_Gameplay_Turn_Warning_Tooltip", category);
            turnWarningToggle.Setup(Settings.general.gameplayTurnWarning, Settings.SetGameTurnWarning, true);

            completeTaskToggle = AddInteractableToCategory<OptionsScreenToggle>("Options_General_CompleteTask_Confirm_Warning", "Options_General_CompleteTask_Confirm_Warning_Tooltip", category);
            completeTaskToggle.Setup(Settings.general.completeTaskWarning, Settings.SetCompleteTaskWarning, true);

            researchWarningToggle = AddInteractableToCategory<OptionsScreenToggle>("Options_General_Research_Confirm_Warning", "Options_General_Research_Confirm_Warning_Tooltip", category);
            researchWarningToggle.Setup(Settings.general.researchActiveWarning, Settings.SetResearchActiveWarning, true);

            advanceTurnConstructionWarningToggle = AddInteractableToCategory<OptionsScreenToggle>("Options_General_MissionControlConstruction_Confirm_Warning", "Options_General_MissionControlConstruction_Confirm_Warning_Tooltip", category);
            advanceTurnConstructionWarningToggle.Setup(Settings.general.advanceTurnConstructionWarning, Settings.SetAdvanceTurnConstructionActiveWarning, true);

            advanceTurnLaunchDateWarningToggle = AddInteractableToCategory<OptionsScreenToggle>("Options_General_MissionControl_Confirm_Warning", "Options_General_MissionControl_Confirm_Warning_Tooltip", category);
            advanceTurnLaunchDateWarningToggle.Setup(Settings.general.advanceTurnLaunchDateWarning, Settings.SetAdvanceTurnLaunchDateActiveWarning, true);

            autoResolveWarningToggle = AddInteractableToCategory<OptionsScreenToggle>("Options_General_AutoResolve_Confirm_Warning", "Options_General_AutoResolve_Confirm_Warning_Tooltip", category);
            autoResolveWarningToggle.Setup(Settings.general.autoResolveWarning, Settings.SetAutoResolveWarning, true);

            runInBackgroundToggle = AddInteractableToCategory<OptionsScreenToggle>("Options_General_RunInBackground", "Options_General_RunInBackground_Tooltip", category);
            runInBackgroundToggle.Setup(Settings.general.runInBackground, Settings.SetGeneralRunInBackground, true);

            tooltipDelaySlider = AddInteractableToCategory<OptionsScreenSlider>("Options_General_Tooltip_Delay", "Options_General_Tooltip_Delay_Tooltip", category);
            // A range of 0 to 1 in steps of 0.1, with 0 as the default.
            tooltipDelaySlider.Setup(0f, 1f, Settings.general.tooltipDelay, 0.1f, Settings.SetTooltipDelay, 0f);
        }


        /// <summary>
        /// Pushes the stored General values back into the widgets whenever the category is entered.
        /// </summary>
        private void RefreshGeneralInteractables()
        {
            int currentLanguage = (int)Settings.general.language;
            if (Settings.general.language == UserSettings.Language.UNSET) {
                // Unlike setup, which falls back to the system language, UNSET here resolves
                // through the locale currently active in Localisation.
                currentLanguage = (int)Settings.GetLanguageFromCode(Localisation.instance.locale);
            }
            optionsScreenCarousel.SelectOption(currentLanguage, true);

            turnWarningToggle.SetValue(Settings.general.gameplayTurnWarning);
            completeTaskToggle.SetValue(Settings.general.completeTaskWarning);
            researchWarningToggle.SetValue(Settings.general.researchActiveWarning);
            advanceTurnConstructionWarningToggle.SetValue(Settings.general.advanceTurnConstructionWarning);
            advanceTurnLaunchDateWarningToggle.SetValue(Settings.general.advanceTurnLaunchDateWarning);
            autoResolveWarningToggle.SetValue(Settings.general.autoResolveWarning);
            tooltipDelaySlider.SetValue(Settings.general.tooltipDelay);
        }

        #endregion

        #region Controller

        /// <summary>
        /// Adds the diagram button, two cursor-sensitivity sliders and a rumble toggle.
        /// </summary>
        private void SetupControllerInteractables(OptionsScreenCategory category)
        {
            // Controller Diagram:
            OptionsScreenButton controllerDiagramButton = AddInteractableToCategory<OptionsScreenButton>("Options_Controller_ControllerDiagram", "Options_Controller_ControllerDiagram_Tooltip", category);
            controllerDiagramButton.Setup(
                () =>
                {
                    // Enters the diagram by type. EnterCategory then hides the options list and
                    // shows the diagram parent and subheader.
                    EnterCategory(OptionsScreenCategory.Type.ControllerDiagram);
                }, false);

            OptionsScreenSlider defaultSensitivity = AddInteractableToCategory<OptionsScreenSlider>("Options_Controller_DefaultCursorSensitivity", "Options_Controller_DefaultCursorSensitivity_Tooltip", category);
            defaultSensitivity.Setup(0.1f, 2f, Settings.controller.defaultCursorSensitivity, 0.1f, Settings.SetDefaultCursorSensitivity, 1f);

            OptionsScreenSlider hoveredSensitivity = AddInteractableToCategory<OptionsScreenSlider>("Options_Controller_HoveredCursorSensitivity", "Options_Controller_HoveredCursorSensitivity_Tooltip", category);
            // The hovered sensitivity ranges from 0.1 to 1 with a default of 0.3. The default
            // sensitivity above ranges from 0.1 to 2 with a default of 1.
            hoveredSensitivity.Setup(0.1f, 1f, Settings.controller.hoveredCursorSensitivity, 0.1f, Settings.SetHoveredCursorSensitivity, defaultValue: 0.3f);

            OptionsScreenToggle rumbleToggle = AddInteractableToCategory<OptionsScreenToggle>("Options_Controller_Use_Rumble", "Options_Controller_Use_Rumble_Tooltip", category);
            rumbleToggle.Setup(Settings.controller.useRumble, Settings.SetControllerRumbleActive, true);
        }

        #endregion

        #region KBAM

        /// <summary>
        /// Mouse-confinement toggles, pan, zoom and rotate speed sliders (each 0.1 to 2 in steps of
        /// 0.1, default 1), and edge panning. The keybindings entry point is added last.
        /// </summary>
        private void SetupKbamInteractables(OptionsScreenCategory category)
        {
            OptionsScreenToggle mouseLockWindow = AddInteractableToCategory<OptionsScreenToggle>("Options_KBAM_Mouse_Lock_Windowed", "Options_KBAM_Mouse_Lock_Windowed_Tooltip", category);
            mouseLockWindow.Setup(Settings.kbam.mouseConfinedWindowedMode, (bool active) => Settings.SetMouseConfinedWindowed(active), false);

            OptionsScreenToggle mouseLockFullscreen = AddInteractableToCategory<OptionsScreenToggle>("Options_KBAM_Mouse_Lock_Fullscreen", "Options_KBAM_Mouse_Lock_Fullscreen_Tooltip", category);
            mouseLockFullscreen.Setup(Settings.kbam.mouseConfinedFullscreenMode, (bool active) => Settings.SetMouseConfinedFullscreen(active), true);

            OptionsScreenSlider mouseScrollSpeed = AddInteractableToCategory<OptionsScreenSlider>("Options_KBAM_Mouse_Scroll_Speed", "Options_KBAM_Mouse_Scroll_Speed_Tooltip", category);
            mouseScrollSpeed.Setup(0.1f, 2f, Settings.kbam.mouseScrollSensitivity, 0.1f, Settings.SetMouseScrollSpeed, 1f);

            OptionsScreenSlider mouseZoomSpeed = AddInteractableToCategory<OptionsScreenSlider>("Options_KBAM_Mouse_Zoom_Speed", "Options_KBAM_Mouse_Zoom_Speed_Tooltip", category);
            mouseZoomSpeed.Setup(0.1f, 2f, Settings.kbam.mouseWheelZoomSensitivity, 0.1f, Settings.SetMouseWheelZoomSpeed, 1f);

            OptionsScreenSlider keyboardScrollSpeed = AddInteractableToCategory<OptionsScreenSlider>("Options_KBAM_Keyboard_Scroll_Speed", "Options_KBAM_Keyboard_Scroll_Speed_Tooltip", category);
            keyboardScrollSpeed.Setup(0.1f, 2f, Settings.kbam.keyboardPanSensitivity, 0.1f, Settings.SetKeyboardPanSensitivity, 1f);

            OptionsScreenSlider keyboardRotateSpeed = AddInteractableToCategory<OptionsScreenSlider>("Options_KBAM_Keyboard_Rotate_Speed", "Options_KBAM_Keyboard_Rotate_Speed_Tooltip", category);
            keyboardRotateSpeed.Setup(0.1f, 2f, Settings.kbam.keyboardRotateSensitivity, 0.1f, Settings.SetKeyboardRotateSensitivity, 1f);

            OptionsScreenSlider keyboardZoomSpeed = AddInteractableToCategory<OptionsScreenSlider>("Options_KBAM_Keyboard_Zoom_Speed", "Options_KBAM_Keyboard_Zoom_Speed_Tooltip", category);
            keyboardZoomSpeed.Setup(0.1f, 2f, Settings.kbam.keyboardZoomSensitivity, 0.1f, Settings.SetKeyboardZoomSensitivity, 1f);

            OptionsScreenToggle mouseEdgePan = AddInteractableToCategory<OptionsScreenToggle>("Options_KBAM_Enable_Edge_Panning", "Options_KBAM_Enable_Edge_Panning_Tooltip", category);
            mouseEdgePan.Setup(Settings.kbam.edgePanningEnabled, (bool active) => Settings.SetEdgePanningActive(active), true);

            OptionsScreenSlider edgeScrollSpeed = AddInteractableToCategory<OptionsScreenSlider>("Options_KBAM_Edge_Panning_Speed", "Options_KBAM_Edge_Panning_Speed_Tooltip", category);
            edgeScrollSpeed.Setup(0.1f, 2f, Settings.kbam.edgePanningSensitivity, 0.1f, Settings.SetEdgePanningSensitivity, 1f);

            // The keybindings button is added only when rebindable action sets exist, the same
            // condition under which SetupKeybindingsInteractables builds any rows.
            if (astroController.gameUI.RebindableActionSets != null)
            {
                OptionsScreenButton keybindingsButton = AddInteractableToCategory<OptionsScreenButton>("Options_KBAM_Keybindings", "Options_KBAM_Keybindings_Tooltip", category);
                keybindingsButton.Setup(
                    () =>
                    {
                        EnterCategory(OptionsScreenCategory.Type.Keybindings);
                    }, false);
            }
        }

        #endregion

        #region Keybindings

        /// <summary>
        /// Builds one row per rebindable action in the custom action set. Where a second UIAction
        /// is given, the row is set up with both. All rows share this screen and the keybindings
        /// toggle group.
        /// </summary>
        private void SetupKeybindingsInteractables(OptionsScreenCategory category)
        {
            RebindableActionSets rebindableActionSets = astroController.gameUI.RebindableActionSets;
            if (rebindableActionSets == null)
            {
                // With no rebindable sets the category stays empty, so EnterCategory skips
                // refreshing it.
                return;
            }
            UIActionSet actionSet = rebindableActionSets.CustomActionSet;

            OptionsScreenKeybinding navigateUpKeybindingEntry = AddInteractableToCategory<OptionsScreenKeybinding>("Keybinding_Up", "Keybinding_Up_Tooltip", category);
            navigateUpKeybindingEntry.Setup(this, keybindingsToggleGroup, actionSet, UIAction.Navigate_Up, UIAction.Camera_Up);

            OptionsScreenKeybinding navigateDownKeybindingEntry = AddInteractableToCategory<OptionsScreenKeybinding>("Keybinding_Down", "Keybinding_Down_Tooltip", category);
            navigateDownKeybindingEntry.Setup(this, keybindingsToggleGroup, actionSet, UIAction.Navigate_Down, UIAction.Camera_Down);

            OptionsScreenKeybinding navigateLeftKeybindingEntry = AddInteractableToCategory<OptionsScreenKeybinding>("Keybinding_Left", "Keybinding_Left_Tooltip", category);
            navigateLeftKeybindingEntry.Setup(this, keybindingsToggleGroup, actionSet, UIAction.Navigate_Left, UIAction.Camera_Left);

            OptionsScreenKeybinding navigateRightKeybindingEntry = AddInteractableToCategory<OptionsScreenKeybinding>("Keybinding_Right", "Keybinding_Right_Tooltip", category);
            navigateRightKeybindingEntry.Setup(this, keybindingsToggleGroup, actionSet, UIAction.Navigate_Right, UIAction.Camera_Right);

            OptionsScreenKeybinding navigateCancelKeybindingEntry = AddInteractableToCategory<OptionsScreenKeybinding>("Keybinding_Cancel", "Keybinding_Cancel_Tooltip", category);
            navigateCancelKeybindingEntry.Setup(this, keybindingsToggleGroup, actionSet, UIAction.Navigate_Cancel);

            OptionsScreenKeybinding navigatePreviousTabKeybindingEntry = AddInteractableToCategory<OptionsScreenKeybinding>("Keybinding_Prev_Tab", "Keybinding_Prev_Tab_Tooltip", category);
            navigatePreviousTabKeybindingEntry.Setup(this, keybindingsToggleGroup, actionSet, UIAction.Navigate_Tab_Prev, UIAction.Camera_Rotate_Left);

            OptionsScreenKeybinding navigateNextTabKeybindingEntry = AddInteractableToCategory<OptionsScreenKeybinding>("Keybinding_Next_Tab", "Keybinding_Prev_Tab_Tooltip", category);
            navigateNextTabKeybindingEntry.Setup(this, keybindingsToggleGroup, actionSet, UIAction.Navigate_Tab_Next, UIAction.Camera_Rotate_Right);

            OptionsScreenKeybinding navigatePrevKeybindingEntry = AddInteractableToCategory<OptionsScreenKeybinding>("Keybinding_Prev", "Keybinding_Prev_Tooltip", category);
            navigatePrevKeybindingEntry.Setup(this, keybindingsToggleGroup, actionSet, UIAction.Navigate_Additional_Action_9);

            OptionsScreenKeybinding navigateNextKeybindingEntry = AddInteractableToCategory<OptionsScreenKeybinding>("Keybinding_Next", "Keybinding_Next_Tooltip", category);
            navigateNextKeybindingEntry.Setup(this, keybindingsToggleGroup, actionSet, UIAction.Navigate_Additional_Action_8);

            OptionsScreenKeybinding zoomInKeybindingEntry = AddInteractableToCategory<OptionsScreenKeybinding>("Keybinding_ZoomIn", "Keybinding_ZoomIn_Tooltip", category);
            zoomInKeybindingEntry.Setup(this, keybindingsToggleGroup, actionSet, UIAction.Zoom_In);

            OptionsScreenKeybinding zoomOutKeybindingEntry = AddInteractableToCategory<OptionsScreenKeybinding>("Keybinding_ZoomOut", "Keybinding_ZoomOut_Tooltip", category);
            zoomOutKeybindingEntry.Setup(this, keybindingsToggleGroup, actionSet, UIAction.Zoom_Out);

            OptionsScreenKeybinding menuKeybindingEntry = AddInteractableToCategory<OptionsScreenKeybinding>("Keybinding_OpenMenu", "Keybinding_OpenMenu_Tooltip", category);
            menuKeybindingEntry.Setup(this, keybindingsToggleGroup, actionSet, UIAction.Navigate_Open_Menu);

            OptionsScreenKeybinding skipKeybindingEntry = AddInteractableToCategory<OptionsScreenKeybinding>("Keybinding_Skip", "Keybinding_Skip_Tooltip", category);
            skipKeybindingEntry.Setup(this, keybindingsToggleGroup, actionSet, UIAction.Mission_Gameplay_Skip, UIAction.Skip);

            OptionsScreenKeybinding resetCalendarKeybindingEntry = AddInteractableToCategory<OptionsScreenKeybinding>("Keybinding_ResetCalendar", "Keybinding_ResetCalendar_Tooltip", category);
            resetCalendarKeybindingEntry.Setup(this, keybindingsToggleGroup, actionSet, UIAction.Calendar_Reset);
        }

        #endregion

        #region Audio

        /// <summary>
        /// The four volume sliders each range from 0 to 100 in steps of 5 and default to 100.
        /// </summary>
        private void SetupAudioInteractables(OptionsScreenCategory category)
        {
            OptionsScreenSlider masterVolume = AddInteractableToCategory<OptionsScreenSlider>("Options_Audio_Master", "Options_Audio_Master_Tooltip", category);
            masterVolume.Setup(0, 100, Settings.audio.masterVolume, 5, Settings.SetMasterVolume, 100, false);

            OptionsScreenSlider musicVolume = AddInteractableToCategory<OptionsScreenSlider>("Options_Audio_Music", "Options_Audio_Music_Tooltip", category);
            musicVolume.Setup(0, 100, Settings.audio.musicVolume, 5, Settings.SetMusicVolume, 100, false);

            OptionsScreenSlider effectsVolume = AddInteractableToCategory<OptionsScreenSlider>("Options_Audio_Effects", "Options_Audio_Effects_Tooltip", category);
            effectsVolume.Setup(0, 100, Settings.audio.effectsVolume, 5, Settings.SetEffectsVolume, 100, false);

            OptionsScreenSlider ambientVolume = AddInteractableToCategory<OptionsScreenSlider>("Options_Audio_Ambient", "Options_Audio_Ambient_Tooltip", category);
            ambientVolume.Setup(0, 100, Settings.audio.ambientVolume, 5, Settings.SetAmbientVolume, 100, false);

            // The audio run-in-background toggle exists only off console.
            if (!isConsole)
            {
                OptionsScreenToggle runInBackgroundToggle = AddInteractableToCategory<OptionsScreenToggle>("Options_Audio_RunInBackground", "Options_Audio_RunInBackground_Tooltip", category);
                runInBackgroundToggle.Setup(Settings.audio.runInBackground, Settings.SetRunInBackground, false);
            }
        }

        #endregion

        #region Display

        /// <summary>
        /// Adds nothing. DisplayConsole is excluded in AstroInitialise, so this is not reached from
        /// there.
        /// </summary>
        private void SetupConsoleDisplayInteractables(OptionsScreenCategory category)
        {
        }

        /// <summary>
        /// The resolution, window mode, scale and VSync widgets write straight into
        /// Settings.display. Nothing is applied until the apply button calls ApplyDisplaySettings,
        /// and each change calls RefreshButtons so that apply becomes clickable.
        /// </summary>
        private void SetupDisplayInteractables(OptionsScreenCategory category)
        {

            OptionsScreenCarousel displayResolutions = AddInteractableToCategory<OptionsScreenCarousel>("Options_Display_Resolution", "Options_Display_Resolution_Tooltip", category);
            supportedDisplayResolutions = ResolutionUtility.GetSupportedResolutions();
            // Searches from the end for the stored resolution, so the last match wins if the list
            // holds duplicates. Example: with [1280x720, 1920x1080, 2560x1440] and a stored
            // 1920x1080, index stops at 1. With a stored 1366x768, the loop ends at -1.
            int index = supportedDisplayResolutions.Count - 1;
            UserSettings.Display.ScreenResolution current = Settings.display.resolution;
            int currentWidth = current.width;
            int currentHeight = current.height;
            for (; index >= 0; --index)
            {
                UserSettings.Display.ScreenResolution target = supportedDisplayResolutions[index];
                if (target.width == currentWidth && target.height == currentHeight)
                {
                    break;
                }
            }

            // Math.Max turns a missing match (-1) into option 0. The default option is also 0, the
            // first supported resolution.
            displayResolutions.Setup(supportedDisplayResolutions.Count, Math.Max(index, 0), (value) => FormatResolution(supportedDisplayResolutions[value]),
                (value) =>
                {
                    Settings.display.resolution = supportedDisplayResolutions[value];
                    RefreshButtons();
                }, 0);

            OptionsScreenCarousel displayModes = AddInteractableToCategory<OptionsScreenCarousel>("Options_Display_Window_Mode", "Options_Display_Window_Mode_Tooltip", category);
            // One option per FullScreenMode name, with the option index cast directly to the enum.
            displayModes.Setup(Enum.GetNames(typeof(FullScreenMode)).Length, (int)Settings.display.windowMode, (value) => Localisation.instance.Localise(string.Format("Options_Display_Window_Mode_{0}", (FullScreenMode)value)),
                (value) =>
                {
                    Settings.display.windowMode = (FullScreenMode)value;
                    RefreshButtons();
                }, 0);

            OptionsScreenSlider displayScale = AddInteractableToCategory<OptionsScreenSlider>("Options_Display_Scale", "Options_Display_Scale_Tooltip", category);
            // The slider runs from 75 to 100 in steps of 5. Its default is the scale as loaded at
            // setup, so restoring goes back to that value. The onRestoreValue callback reapplies
            // it through SetScale.
            displayScale.Setup(75, 100, Settings.display.scale, 5, (value) =>
            {
                Settings.display.scale = value;
                RefreshButtons();
            }, Settings.display.scale, onRestoreValue: (isDefault) => Settings.SetScale(Settings.display.scale));
            // Applies the stored scale once at setup, independently of the apply button.
            Settings.SetScale(Settings.display.scale);

            OptionsScreenCarousel displayVSync = AddInteractableToCategory<OptionsScreenCarousel>("Options_Display_VSync", "Options_Display_VSync_Tooltip", category);
            displayVSync.Setup(Enum.GetNames(typeof(UserSettings.VSyncCount)).Length, (int)Settings.display.vSyncCount, (value) => Localisation.instance.Localise(string.Format("Options_Display_VSync_{0}", (UserSettings.VSyncCount)value)),
                (value) =>
                {
                    Settings.display.vSyncCount = (UserSettings.VSyncCount)value;
                    RefreshButtons();
                }, defaultValue: 1);
        }

        /// <summary>
        /// The preset carousel drives six individual controls. Picking a preset writes each value
        /// and moves its widget to match. Changing any individual control writes only that value
        /// and relabels the preset with the -1 quality name.
        /// </summary>
        private void SetupGraphicsInteractables(OptionsScreenCategory category)
        {
            // The defaults of the individual controls come from this default quality settings
            // object. The preset carousel defaults to GraphicsPresetDefault instead.
            QualitySettingsManager.Settings defaultGraphics = QualitySettingsManager.instance.GetDefaultSettings();

            // The individual widgets are created before any Setup call because the preset callback
            // closes over them.
            graphicsPresetCarousel = AddInteractableToCategory<OptionsScreenCarousel>("Options_Graphics_Preset", "Options_Graphics_Preset_Tooltip", category);

            OptionsScreenCarousel msaaCarousel = AddInteractableToCategory<OptionsScreenCarousel>("Options_Graphics_MSAA", "Options_Graphics_MSAA_Tooltip", category);
            OptionsScreenCarousel antialiasingCarousel = AddInteractableToCategory<OptionsScreenCarousel>("Options_Graphics_Anti_Aliasing", "Options_Graphics_Anti_Aliasing_Tooltip", category);
            OptionsScreenCarousel shadowCarousel = AddInteractableToCategory<OptionsScreenCarousel>("Options_Graphics_Shadows", "Options_Graphics_Shadows_Tooltip", category);

            OptionsScreenToggle aoToggle = AddInteractableToCategory<OptionsScreenToggle>("Options_Graphics_Ambient_Occlusion", "Options_Graphics_Ambient_Occlusion_Tooltip", category);
            OptionsScreenToggle bloomToggle = AddInteractableToCategory<OptionsScreenToggle>("Options_Graphics_Bloom", "Options_Graphics_Bloom_Tooltip", category);
            OptionsScreenToggle optimisedParticlesToggle = AddInteractableToCategory<OptionsScreenToggle>("Options_Graphics_OptimiseParticles", "Options_Graphics_OptimiseParticles_Tooltip", category);

            string[] names = QualitySettingsManager.instance.Names;

            graphicsPresetCarousel.Setup(names.Length, Settings.graphics.graphicsPreset,
                (value) => Localisation.instance.Localise("Options_Graphics_Preset_" + QualityManager.GetQualityName(value)),
                (value) =>
                {
                    // The setters are called with false here, while the individual callbacks below
                    // pass true. Each value is written first and then reflected in its widget.
                    Settings.SetGraphicsPreset(value);

                    QualitySettingsManager.Settings settings = QualitySettingsManager.instance.GetSettings(value);

                    Settings.SetMsaa(settings.msaaLevel, false);
                    msaaCarousel.SelectOption((int) settings.msaaLevel, true);
                    Settings.SetAntiAliasing(settings.antialiasing, false);
                    antialiasingCarousel.SelectOption((int)settings.antialiasing, true);
                    Settings.SetShadows(settings.shadowResolution, false);
                    shadowCarousel.SelectOption((int)settings.shadowResolution, true);
                    Settings.SetAmbientOcclusion(settings.ambientOcclusion, false);
                    aoToggle.SetValue(settings.ambientOcclusion);
                    Settings.SetBloomEnabled(settings.bloom, false);
                    bloomToggle.SetValue(settings.bloom);
                    Settings.SetOptimisedParticles(settings.optimisedParticles, false);
                    optimisedParticlesToggle.SetValue(settings.optimisedParticles);
                }, UserSettings.Graphics.GraphicsPresetDefault);

            // A stored preset of -1 has no carousel option of its own, so its label is set
            // directly after setup.
            if (Settings.graphics.graphicsPreset == -1)
            {
                graphicsPresetCarousel.SetText("Options_Graphics_Preset_" + QualityManager.GetQualityName(-1));
            }

            msaaCarousel.Setup(Enum.GetNames(typeof(UserSettings.Msaa)).Length, (int)Settings.graphics.msaa, (value) => Localisation.instance.Localise(string.Format("Options_Graphics_MSAA_{0}", (UserSettings.Msaa)value)),
                 (value) =>
                {
                    Settings.SetMsaa((UserSettings.Msaa)value, true);
					// Editing MSAA by hand leaves the preset label showing the -1 quality name.
					// The anti-aliasing, shadow, ambient occlusion, bloom and particle callbacks
					// below do the same.
					graphicsPresetCarousel.SetText("Options_Graphics_Preset_" + QualityManager.GetQualityName(-1));
                }, (int)defaultGraphics.msaaLevel);

            // Only the length of this array is used. That gives three options, indices 0 to 2,
            // each cast straight to PostProcessLayer.Antialiasing, so enum members beyond
            // SubpixelMorphologicalAntialiasing are not offered.
            PostProcessLayer.Antialiasing[] antialiasingOptions =
            {
                PostProcessLayer.Antialiasing.None,
                PostProcessLayer.Antialiasing.FastApproximateAntialiasing,
                PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing
            };

            antialiasingCarousel.Setup(antialiasingOptions.Length, (int)Settings.graphics.antiAliasing, (value) => Localisation.instance.Localise(string.Format("Options_Graphics_Anti_Aliasing_{0}", (PostProcessLayer.Antialiasing)value)),
                (value) =>
                {
                    Settings.SetAntiAliasing((PostProcessLayer.Antialiasing)value, true);
                    graphicsPresetCarousel.SetText("Options_Graphics_Preset_" + QualityManager.GetQualityName(-1));
                }, (int)defaultGraphics.antialiasing);

            shadowCarousel.Setup(Enum.GetNames(typeof(ShadowResolution)).Length, (int)Settings.graphics.shadowResolution, (value) => Localisation.instance.Localise(string.Format("Options_Graphics_Shadows_{0}", (ShadowResolution)value)),
                (value) =>
                {
                    Settings.SetShadows((ShadowResolution)value, true);
                    graphicsPresetCarousel.SetText("Options_Graphics_Preset_" + QualityManager.GetQualityName(-1));
                }, (int)defaultGraphics.shadowResolution);

            aoToggle.Setup(Settings.graphics.ambientOcclusion,
                (bool value) =>
                {
                    Settings.SetAmbientOcclusion(value, true);
                    graphicsPresetCarousel.SetText("Options_Graphics_Preset_" + QualityManager.GetQualityName(-1));
                }, defaultGraphics.ambientOcclusion);

            bloomToggle.Setup(Settings.graphics.bloom,
                (bool value) =>
                {
                    Settings.SetBloomEnabled(value, true);
                    graphicsPresetCarousel.SetText("Options_Graphics_Preset_" + QualityManager.GetQualityName(-1));
                }, defaultGraphics.bloom);

            optimisedParticlesToggle.Setup(Settings.graphics.optimisedParticles,
                (bool value) =>
                {
                    Settings.SetOptimisedParticles(value, true);
                    graphicsPresetCarousel.SetText("Options_Graphics_Preset_" + QualityManager.GetQualityName(-1));
                }, defaultGraphics.optimisedParticles);

        }

        #endregion

        #region Accessibility

        /// <summary>
        /// Both toggles default to false, and the fields are kept for
        /// RefreshAccessibilityInteractables.
        /// </summary>
        private void SetupAccessibilityInteractables(OptionsScreenCategory category)
        {
            disableScreenEffects = AddInteractableToCategory<OptionsScreenToggle>("Options_Accessibility_DisableScreenEffects", "Options_Accessibility_DisableScreenEffects_Tooltip", category);
            disableScreenEffects.Setup(Settings.general.disableScreenEffects, Settings.SetDisableScreenEffects, false);

            disablePayloadParticles = AddInteractableToCategory<OptionsScreenToggle>("Options_Accessibility_DisablePayloadParticles", "Options_Accessibility_DisablePayloadParticles_Tooltip", category);
            disablePayloadParticles.Setup(Settings.general.disablePayloadParticles, Settings.SetDisablePayloadParticles, false);
        }
        private void RefreshAccessibilityInteractables()
        {
            disableScreenEffects.SetValue(Settings.general.disableScreenEffects);

            disablePayloadParticles.SetValue(Settings.general.disablePayloadParticles);
        }
        #endregion

        #endregion

        /// <summary>
        /// Instantiates the first matching prefab under settingsParent as its last child, so the
        /// order of calls in each setup routine is the on-screen order. The hover callback is set
        /// to OnInteractableHovered and the instance is added to the category's list.
        /// </summary>
        private T AddInteractableToCategory<T>(string nameTag, string tooltipTag, OptionsScreenCategory category)
            where T : OptionsScreenInteractable
        {
            // If GetInteractable returns null, Unity's Instantiate throws here, which stops setup
            // of that category.
            T interactable = Instantiate(GetInteractable<T>(), settingsParent, false);
            interactable.Initialise(nameTag, tooltipTag, OnInteractableHovered);

            category.interactables.Add(interactable);

            return interactable;
        }


        private T GetInteractable<T>()
            where T : OptionsScreenInteractable
        {
            for (int i = 0, length = interactablePrefabs.Length; i < length; ++i)
            {
                // Finds the prefab with a safe cast, so a prefab of a derived type also satisfies
                // a request for its base type.
                T target = interactablePrefabs[i] as T;
                if (target != null)
                {
                    return target;
                }
            }
            Debug.LogErrorFormat("[Options Screen] No interactable of type {0} available.", typeof(T));
            return null;
        }

        /// <summary>
        /// Shows a popup with no title. Cancel is bound to Navigate_Cancel and confirm to
        /// Additional_Action_1, the same inputs as the back and apply buttons. Either callback may
        /// be null.
        /// </summary>
        private void ConfirmUnsavedChangesPopup(Action onCancel, Action onConfirm)
        {
            GenericPopupElement popupElement = astroController.clientViewer.GetPopup(astroController.clientViewer.genericPopupPrefab, true, true);
            popupElement.Setup("", "Options_Unsaved_Popup_Content",
                new GenericPopupElement.Option("Options_Unsaved_Popup_Cancel", UIAction.Navigate_Cancel, onCancel),
                new GenericPopupElement.Option("Options_Unsaved_Popup_Confirm", UIAction.Navigate_Additional_Action_1, onConfirm));
            controller.RefreshPopups(true, true);
        }

        private void ConfirmDisplayChangePopup()
        {
            // Opens a 15-second countdown popup after the display settings have already been
            // applied.
            astroController.clientViewer.GetPopup(astroController.clientViewer.countdownPopupElement, true, true).Setup("Options_Countdown_Popup_Content", 15.0f,
                new GenericPopupElement.Option("Options_Countdown_Popup_Cancel", UIAction.Navigate_Cancel, () =>
                {
                    // Cancelling restores the Display category's recorded values and then saves.
                    // Confirming saves as they stand. Both paths reset the baseline through
                    // RecordPrevious.
                    GetCategory(OptionsScreenCategory.Type.Display).RestorePrevious();
                    SaveActiveCategoryChanges();
                }),
                new GenericPopupElement.Option("Options_Countdown_Popup_Confirm", UIAction.Navigate_Additional_Action_1, SaveActiveCategoryChanges));
            controller.RefreshPopups(true, true);
        }


        private void OnCategoryHovered(OptionsScreenCategory category)
        {
            HighlightCategory(category);
        }


        private void OnCategoryClicked(OptionsScreenCategory category)
        {
            EnterCategory(category);
        }


        /// <summary>
        /// Builds the tooltip tag from the type name. For example, Type.Audio gives
        /// "Options_Audio_Tooltip".
        /// </summary>
        private void HighlightCategory(OptionsScreenCategory category)
        {
            SetTooltip($"Options_{category.type}_Tooltip");
        }


        private void EnterCategory(OptionsScreenCategory.Type categoryType)
        {
            EnterCategory(GetCategory(categoryType));
        }


        /// <summary>
        /// Changes the open category, or refreshes it when the same one is passed. Null means the
        /// default state.
        /// </summary>
        private void EnterCategory(OptionsScreenCategory category)
        {
            bool wasInCategory = currentActiveCategory != null;
            // The guard and save run only when leaving a category, which includes going to the
            // default state. Re-entering the same category skips them.
            if (wasInCategory && (category == null || category != currentActiveCategory)) // Only do this checking if it's changing, not refreshing
            {
                if (currentActiveCategory.type == OptionsScreenCategory.Type.Display && currentActiveCategory.HasChanged())
                {
                    // Leaving Display with edits that differ from the baseline asks first. Cancel
                    // re-enters Display, which only refreshes. Confirm restores the baseline and
                    // retries, and because HasChanged is then false the retry goes through.
                    ConfirmUnsavedChangesPopup(
                        () => EnterCategory(currentActiveCategory),
                        () =>
                        {
                            currentActiveCategory.RestorePrevious();
                            EnterCategory(category);
                        });
                    return;
                }
                // Saves the outgoing category while currentActiveCategory still points at it.
                SaveActiveCategoryChanges();
            }

            SetTooltip(null);
            if (category == null)
            {
                SwitchViewState(defaultState);

                // Falls back to the first serialized category when there was no current category.
                HighlightCategory(currentActiveCategory ?? categories[0]);
            }
            else
            {
                SwitchViewState(category.IsSubCategory ? subSettingsState : settingsState);

                // The category list is hidden inside sub-categories and shown at the top level.
                categoryParent.SetActive(!category.IsSubCategory);
                keybindingsHeader.SetActive(category.type == OptionsScreenCategory.Type.Keybindings);

                if (category.tab != null)
                {
                    // Selects the tab and also calls OnSelect(null), so the tab shows its selected
                    // look.
                    category.tab.Select();
                    category.tab.OnSelect(null);
                }

                // Empty categories, such as the controller diagram, are not refreshed.
                if (category.interactables.Count > 0)
                {
                    RefreshInteractables(category);
                }

                // Shows the interactables of only the entered category. All of them share
                // settingsParent, so every other category must be turned off.
                for (int i = 0, length = categories.Length; i < length; ++i)
                {
                    categories[i].SetInteractablesActive(categories[i] == category);
                }
            }

            keybindingsTooltip.SetActive(category != null && category.type == OptionsScreenCategory.Type.Keybindings);

            bool isControllerDiagram = category != null && category.type == OptionsScreenCategory.Type.ControllerDiagram;

            optionsParent.SetActive(!isControllerDiagram);
            controllerDiagramParent.SetActive(isControllerDiagram);
            controllerDiagramSubheader.SetActive(isControllerDiagram);

            // Assigned only after everything above, so SaveActiveCategoryChanges and the guard
            // both act on the category being left.
            currentActiveCategory = category;

            // Runs after the assignment, because the button states depend on the new current
            // category.
            RefreshButtons();
        }


        /// <summary>
        /// Shows a two-option popup with a cancel option that does nothing, and returns the popup
        /// to the caller.
        /// </summary>
        public GenericPopupElement ShowConfirmationPopup(string title, string prompt, string cancel, string confirm, Action onConfirm)
        {
            ClientViewer clientViewer = astroController.clientViewer;
            GenericPopupElement prefab = clientViewer.genericPopupPrefab;
            GenericPopupElement popupElement = clientViewer.GetPopup(prefab, true, true);
            popupElement.Setup(title, prompt,
                               new GenericPopupElement.Option(cancel, UIAction.Navigate_Cancel, null),
                               new GenericPopupElement.Option(confirm, UIAction.Navigate_Additional_Action_1, onConfirm));
            return popupElement;
        }


        /// <summary>
        /// Both branches ask for confirmation first. The callbacks read currentActiveCategory at
        /// the moment of confirming, not when the popup opened.
        /// </summary>
        private void RestoreActiveCategoryDefaults()
        {
            if (currentActiveCategory.type == OptionsScreenCategory.Type.Keybindings)
            {
                ShowConfirmationPopup(
                    "Options_Keybindings_RestoreDefaults_Title",
                    "Options_Keybindings_RestoreDefaults_Description",
                    "Options_Keybindings_RestoreDefaults_Cancel",
                    "Options_Keybindings_RestoreDefaults_Accept",
                    () => currentActiveCategory?.RestoreDefault());
            }
            else
            {
                ShowConfirmationPopup(
                    "Options_RestoreDefault_Title",
                    "Options_RestoreDefault_Content",
                    "Options_RestoreDefault_Cancel",
                    "Options_RestoreDefault_Confirm",
                    () =>
                    {
                        // Graphics defaults are restored by selecting the preset that
                        // CheckSystemInfo returns, rather than by RestoreDefault on each widget.
                        // The null check covers platforms where the Graphics category was never
                        // built.
                        if (currentActiveCategory.type == OptionsScreenCategory.Type.Graphics)
                        {
                            if(graphicsPresetCarousel != null)
                            graphicsPresetCarousel.SelectOption(QualitySettingsManager.instance.CheckSystemInfo(), false);
                        }
                        else
                        {
                            currentActiveCategory?.RestoreDefault();
                        }
                    });
            }
        }


        /// <summary>
        /// Applies the pending display values immediately, then asks through the countdown popup
        /// whether to keep them.
        /// </summary>
        private void OnApplyButtonClicked()
        {
            Settings.ApplyDisplaySettings();
            ConfirmDisplayChangePopup();
        }


        /// <summary>
        /// Saves the settings section that belongs to the open category, then makes the current
        /// widget values the new baseline for HasChanged.
        /// </summary>
        private void SaveActiveCategoryChanges()
        {
            if (currentActiveCategory == null)
            {
                return;
            }
            switch (currentActiveCategory.type)
            {
                case OptionsScreenCategory.Type.Game:
                    {
                        // A difficulty change is sent only if the carousels differ from the values
                        // recorded on entry. With no active client the send is skipped. The agency
                        // value is the inherited agency field, and resourceDifficult is the
                        // message field as named.
                        if (currentActiveCategory.HasChanged())
                        {
                            astroController.activeClient?.Send(new ChangeDifficulty()
                            {
                                agency = agency,
                                aiDifficulty = tempModification.aiDifficulty,
                                resourceDifficult = tempModification.resourceDifficulty,
                                missionDifficulty = tempModification.missionDifficulty,
                                autoResolve = tempModification.autoResolve
                            }, true);
                        }
                    }
                    break;
                case OptionsScreenCategory.Type.General:
                    Settings.SaveGeneralSettings();
                    break;
                case OptionsScreenCategory.Type.Controller:
                    Settings.SaveControllerSettings();
                    break;
                case OptionsScreenCategory.Type.KBAM:
                // Keybindings are saved together with the keyboard-and-mouse section.
                case OptionsScreenCategory.Type.Keybindings:
                    Settings.SaveKbamSettings();
                    break;
                case OptionsScreenCategory.Type.Audio:
                    Settings.SaveAudioSettings();
                    break;
                case OptionsScreenCategory.Type.Display:
                case OptionsScreenCategory.Type.DisplayConsole:
                    Settings.SaveDisplaySettings();
                    break;
                case OptionsScreenCategory.Type.Graphics:
                    Settings.SaveGraphicsSettings();
                    break;
            }
            // Types without a case, such as Accessibility and ControllerDiagram, only have their
            // baseline recorded here.
            currentActiveCategory.RecordPrevious();
            RefreshButtons();
        }


        /// <summary>
        /// Restore is hidden in the default state and on the diagram. Apply is shown only for
        /// Display and is clickable only when Display differs from its recorded baseline.
        /// </summary>
        private void RefreshButtons()
        {
            restoreButton.gameObject.SetActive(currentActiveCategory != null && currentActiveCategory.type != OptionsScreenCategory.Type.ControllerDiagram);
            applyButton.gameObject.SetActive(IsDisplayCategory);
            applyButton.interactable = IsDisplayCategory && GetCategory(OptionsScreenCategory.Type.Display).HasChanged();
        }


        private void OnInteractableHovered(OptionsScreenInteractable interactable)
        {
            HighlightInteractable(interactable);
        }


        private void HighlightInteractable(OptionsScreenInteractable interactable)
        {
            SetTooltip(interactable.TooltipTag);
        }


        /// <summary>
        /// A null or empty tag hides the label. Any other tag fires the refresh trigger before the
        /// label's tag is swapped and the label is shown.
        /// </summary>
        private void SetTooltip(string tag)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                animator.SetTrigger(tooltipProperty);

                tooltipAutoLocalise.tag = tag;
                tooltipAutoLocalise.gameObject.SetActive(true);
            }
            else
            {
                tooltipAutoLocalise.gameObject.SetActive(false);
            }
        }


        /// <summary>
        /// Handles the back button and cancel input. It uses the same Display guard as
        /// EnterCategory, then saves and leaves to the parent category or to the onBack callback.
        /// </summary>
        private void GoBack()
        {
            if (currentActiveCategory.type == OptionsScreenCategory.Type.Display && currentActiveCategory.HasChanged())
            {
                // Cancel is null, so dismissing the popup simply stays put. Confirm restores the
                // baseline and calls GoBack again, which passes the guard now that HasChanged is
                // false.
                ConfirmUnsavedChangesPopup(null,
                    () =>
                    {
                        currentActiveCategory.RestorePrevious();
                        GoBack();
                    });
                return;
            }

            SaveActiveCategoryChanges();

            // A sub-category returns to its parent. A top-level category hands control to onBack,
            // and with neither available an error is logged.
            if (currentActiveCategory.parentCategory != null)
            {
                EnterCategory(currentActiveCategory.parentCategory);
            }
            else if (onBack != null)
            {
                onBack();
            }
            else
            {
                Debug.LogError("No 'Back' function defined for Options Screen.");
            }
        }


        /// <summary>
        /// For example, a 1920 x 1080 resolution is shown as "1920 x 1080 (16:9)".
        /// </summary>
        private static string FormatResolution(UserSettings.Display.ScreenResolution resolution)
        {
            return $"{resolution.width} x {resolution.height} ({FormatAspect(resolution.width, resolution.height)})";
        }


        private static string FormatAspect(float width, float height)
        {
            // The ratio is rounded to two decimals and then matched against each known ratio with
            // a tolerance of 0.05. Example: 1920/1080 rounds to 1.78, which is about 0.002 from
            // 16/9, so the result is "16:9". 1280/1024 is 1.25, which matches "5:4".
            float target = (float)Math.Round(width / height, 2, MidpointRounding.AwayFromZero);
            if (Mathf.Abs(target - (16f / 9f)) < 0.05f)
            {
                return "16:9";
            }
            else if (Mathf.Abs(target - (16f / 10f)) < 0.05f)
            {
                return "16:10";
            }
            else if (Mathf.Abs(target - (4f / 3f)) < 0.05f)
            {
                return "4:3";
            }
            else if (Mathf.Abs(target - (5f / 4f)) < 0.05f)
            {
                return "5:4";
            }
            else if (Mathf.Abs(target - (3f / 2f)) < 0.05f)
            {
                return "3:2";
            }
            else if (Mathf.Abs(target - (21f / 9f)) < 0.05f)
            {
                return "21:9";
            }
            // Anything else gets the localised "General_Other" text. For example, 3440/1440 rounds
            // to 2.39, which is about 0.057 from 21/9 and so misses every ratio.
            return Localisation.instance.Localise("General_Other");
        }
    }
}
