/*
 * New-game difficulty page. Three area carousels (AI, mission, resource) write into a shared
 * DifficultyData. An overall carousel sets all three at once, and an auto-resolve carousel and a
 * tutorial toggle fill in the rest. Selecting or hovering any control rewrites the one shared
 * title and description, using tags built from a prefix looked up per carousel. AstroInitialise
 * must run first, because it builds the enum arrays that every carousel callback indexes. Back
 * asks for confirmation; Continue starts the game.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel
{
    namespace View
    {
        public class DifficultySelect : NewGameScreenElement
        {
            [SerializeField] private OptionsScreenCarousel defaultDifficultyCarousel = null;
            [SerializeField] private OptionsScreenCarousel aiDifficultyCarousel = null;
            [SerializeField] private OptionsScreenCarousel missionDifficultyCarousel = null;
            [SerializeField] private OptionsScreenCarousel resourceDifficultyCarousel = null;
            [SerializeField] private OptionsScreenCarousel autoresolveCarousel = null;

            [SerializeField] private OptionsScreenToggle tutorialEnabledToggle = null;

            [Space]
            // Only viewable difficulty element (no interactables in this list)
            [SerializeField] private AutoLocalise difficultyTitle = null;
            [SerializeField] private AutoLocalise difficultyDescription = null;

            /// <summary>
            /// Maps each carousel to the prefix used to build its hover tags; the Setup methods
            /// fill it.
            /// </summary>
            private Dictionary<OptionsScreenCarousel, string> carouselPrefixLookup = new Dictionary<OptionsScreenCarousel, string>();

            /// <summary>
            /// Carousel indices look values up in these arrays, while SelectOption calls pass (int)
            /// of an enum value, so an index and the enum's integer value are treated as the same
            /// number.
            /// </summary>
            private Data.EDifficulty[] difficulties = null;
            private Data.EAutoResolve[] autoResolves = null;

            /// <summary>
            /// Target of the confirmed Back; it stays on this page unless SetBackState changes it.
            /// </summary>
            private NewGameScreen.EState backState = NewGameScreen.EState.DifficultySelect;

            public DifficultyData Difficulty { get; private set; } = null;

            public class DifficultyData
            {
                public Data.EDifficulty aiDifficulty = Data.EDifficulty.Normal;
                public Data.EDifficulty missionDifficulty = Data.EDifficulty.Normal;
                public Data.EDifficulty resourceDifficulty = Data.EDifficulty.Normal;
                public bool tutorialEnabled = true;
                // Default to "Request Missions" because we want to test missions functionalities
                public Data.EAutoResolve autoResolve = Data.EAutoResolve.RequestMissions;
                public void SetAll(Data.EDifficulty difficulty)
                {
                    // Chained assignment gives all three areas the same difficulty.
                    aiDifficulty = missionDifficulty = resourceDifficulty = difficulty;
                }
            }

            public override void AstroInitialise(Controller astroController)
            {
                base.AstroInitialise(astroController);

                difficulties = (Data.EDifficulty[])System.Enum.GetValues(typeof(Data.EDifficulty));
                autoResolves = (Data.EAutoResolve[])System.Enum.GetValues(typeof(Data.EAutoResolve));

                Difficulty = new DifficultyData();
                
                // The overall label reads "Custom" when the three areas differ, and otherwise the
                // localised name at the carousel's index. For example, AI Normal with a different
                // mission difficulty shows Custom.
                SetupDifficultyCarousel(defaultDifficultyCarousel, "Overall", SetAllDifficulties, index => 
                {
                    string difficultyName = "Custom";

                    if(!IsDifficultyCustom())
                    {
                        difficultyName = difficulties[index].ToString();
                    }

                    return ScriptableObjectSingleton<Localisation>.instance.Localise(difficultyName);
                });

                // Each area carousel stores its value and moves the overall carousel to the same
                // index with silent set to true, unlike SetAllDifficulties, which passes false.
                SetupDifficultyCarousel(aiDifficultyCarousel, "AI", difficulty => { Difficulty.aiDifficulty = difficulty; defaultDifficultyCarousel.SelectOption((int)difficulty, true); });
                SetupDifficultyCarousel(missionDifficultyCarousel, "Mission", difficulty => { Difficulty.missionDifficulty = difficulty; defaultDifficultyCarousel.SelectOption((int)difficulty, true); });
                SetupDifficultyCarousel(resourceDifficultyCarousel, "Resource", difficulty => { Difficulty.resourceDifficulty = difficulty; defaultDifficultyCarousel.SelectOption((int)difficulty, true); });
                // The auto-resolve selection stores the value and then selects that same index
                // again on its own carousel, with silent set to true.
                SetupAutoresolveCarousel(autoresolveCarousel, "AutoResolve_", autoResolve => { Difficulty.autoResolve = autoResolve; autoresolveCarousel.SelectOption((int)autoResolve, true); });

                // SetupToggle also calls the callback with true, so tutorialEnabled matches the
                // toggle's starting state.
                SetupToggle(tutorialEnabledToggle, isOn => Difficulty.tutorialEnabled = isOn);

                // Setup difficulty title and difficulty text based off the "default" carousel (carousel that holds all difficultys state)
                OnDifficultyHovered(defaultDifficultyCarousel, Data.EDifficulty.Normal);
            }

            private bool IsDifficultyCustom()
            {
                // True when any of the three differ; e.g. Normal, Normal and a third value other
                // than Normal gives true.
                return !(Difficulty.aiDifficulty == Difficulty.missionDifficulty && Difficulty.aiDifficulty == Difficulty.resourceDifficulty);
            }

            public void SetBackState(NewGameScreen.EState backState)
            {
                this.backState = backState;
            }

            private void SetupDifficultyCarousel(OptionsScreenCarousel carousel, string prefix, System.Action<Data.EDifficulty> onDifficultySelected, System.Func<int, string> onLocalise = null)
            {
                // By default an option's label is the localised enum name.
                onLocalise = onLocalise ?? (System.Func<int, string>)delegate (int index) { return ScriptableObjectSingleton<Localisation>.instance.Localise(difficulties[index].ToString()); };

                // Overwrites any earlier prefix for the same carousel.
                carouselPrefixLookup[carousel] = prefix;

                carousel.Initialise(carousel.NameTag, carousel.TooltipTag, delegate (OptionsScreenInteractable interactable, int index)
                {
                    OnDifficultyHovered(interactable as OptionsScreenCarousel, difficulties[index]);
                });

                carousel.Setup(difficulties.Length, 2, onLocalise, delegate (int index)
                {
                    // Builds the tooltip tag from the prefix and the chosen value, e.g.
                    // "Mission_Difficulty_Tooltip_Normal", before running the caller's action and
                    // refreshing the shared text.
                    carousel.TooltipTag = string.Concat(prefix, "_Difficulty_Tooltip_", difficulties[index]);
                    onDifficultySelected(difficulties[index]);
                    OnDifficultyHovered(carousel, difficulties[index]);
                }, 2, true, true);
            }

            private void SetupAutoresolveCarousel(OptionsScreenCarousel carousel, string prefix, System.Action<Data.EAutoResolve> onDifficultySelected, System.Func<int, string> onLocalise = null)
            {
                // Label keys join the prefix and the value name, e.g.
                // "AutoResolve_RequestMissions".
                onLocalise = onLocalise ?? (System.Func<int, string>)delegate (int index) { return ScriptableObjectSingleton<Localisation>.instance.Localise(prefix+autoResolves[index]); };

                carouselPrefixLookup[carousel] = prefix;

                carousel.Initialise(carousel.NameTag, carousel.TooltipTag, delegate (OptionsScreenInteractable interactable, int index)
                {
                    OnAutoResolveHovered(interactable as OptionsScreenCarousel, autoResolves[index]);
                });

                carousel.Setup(autoResolves.Length, 1, onLocalise, delegate (int index)
                {
                    // For example, this gives "AutoResolve_Tooltip_RequestMissions".
                    carousel.TooltipTag = string.Format("{0}Tooltip_{1}", prefix, autoResolves[index]);
                    onDifficultySelected(autoResolves[index]);
                    OnAutoResolveHovered(carousel, autoResolves[index]);
                }, 1, true, true);
            }

            private void SetupToggle(OptionsScreenToggle toggle, System.Action<bool> onValueChanged)
            {
                // A missing toggle is skipped, so tutorialEnabled keeps its default of true.
                if(toggle == null) return;
                toggle.Initialise("Options_General_Enable_Tutorial", "Options_General_Enable_Tutorial_Tooltip",OnTutorialToggleHovered);
                toggle.Setup(true, onValueChanged);
                onValueChanged(true);
            }

            public void SetAllDifficulties(Data.EDifficulty difficulty)
            {
                // Passes silent as false for each area carousel; each area's handler then stores
                // its value and moves the overall carousel.
                aiDifficultyCarousel.SelectOption((int)difficulty, silent: false);
                missionDifficultyCarousel.SelectOption((int)difficulty, silent: false);
                resourceDifficultyCarousel.SelectOption((int)difficulty, silent: false);
            }

            /// <summary>
            /// autoresolveIndex picks the auto-resolve index and defaults to 2.
            /// </summary>
            public void MatchAllDifficulties(int difficultyIndex, int autoresolveIndex = 2)
            {
                // difficultyIndex is used directly as the option index on all three area
                // carousels, and autoresolveIndex indexes autoResolves.
                aiDifficultyCarousel.SelectOption(difficultyIndex, silent: false);
                missionDifficultyCarousel.SelectOption(difficultyIndex, silent: false);
                resourceDifficultyCarousel.SelectOption(difficultyIndex, silent: false);
                autoresolveCarousel.SelectOption(autoresolveIndex, silent: false);
            }

            private void OnDifficultyHovered(OptionsScreenCarousel carousel, Data.EDifficulty difficulty)
            {
                // Only carousels in the lookup update the text; e.g. prefix "AI" gives the title
                // "AI_Difficulty".
                if(carouselPrefixLookup.TryGetValue(carousel, out string prefix))
                {
                    difficultyTitle.tag = prefix + "_Difficulty";
                    difficultyDescription.tag = string.Concat(prefix, "_Difficulty_Tooltip_", difficulty);
                }
            }

            private void OnAutoResolveHovered(OptionsScreenCarousel carousel, Data.EAutoResolve autoResolve)
            {
                if(carouselPrefixLookup.TryGetValue(carousel, out string prefix))
                {
                    // Concat with the enum gives e.g. "AutoResolve_RequestMissions".
                    difficultyTitle.tag = string.Concat(prefix, autoResolve);
                    difficultyDescription.tag = prefix + "Tooltip_" + autoResolve;
                }
            }

            private void OnTutorialToggleHovered(OptionsScreenInteractable tutorialToggle)
            {
                // The toggle shows its own name and tooltip tags in the shared title and
                // description.
                difficultyTitle.tag = tutorialToggle.NameTag;
                difficultyDescription.tag = tutorialToggle.TooltipTag;
            }

            public override void OnBack()
            {
                // Leaving asks for confirmation first; only Confirm returns to backState, which is
                // DifficultySelect unless SetBackState changed it.
                astroController.clientViewer.GetPopup<GenericPopupElement>(astroController.clientViewer.genericPopupPrefab, true, true).Setup
                (
                    "Custom_Difficulty_Exit_Title",
                    "Custom_Difficulty_Exit_Description",
                    new GenericPopupElement.Option("General_Cancel", UIAction.Navigate_Cancel),
                    new GenericPopupElement.Option("General_Confirm", UIAction.Navigate_Additional_Action_1, () => Screen.SetState(backState))
                );
            }

            public override void OnContinue()
            {
                // Unlike OnBack, Continue starts the game at once, with no confirmation popup.
                Screen.StartNewGame(true, null);
            }

            public override string GetSubScreenTag()
            {
                return "Custom_Difficulty_Title";
            }

            public override string GetContinueTag()
            {
                return "New_Game_Button_Start_Game";
            }
        }
    }
}
