/*
 * Sidebar HUD that sends each option button to a client-viewer context and, for controller users,
 * opens as a navigable menu. AstroInitialise wires the button actions, a building-complete
 * listener, the dark-UI background callback and input bindings per mode. OpenMenu and CloseMenu
 * flip the static MenuOpen flag together with the input mode, so the open binding lives in Default
 * mode while the close and navigation bindings live in ScreenSelect. _Refresh recomputes which
 * buttons show and their info badges from agency state and GameStats entries. Update separately
 * forces controller glyphs off while a tutorial popup blocks input.
 */
using Valrovel.TechTrees;
using Valrovel.TechTrees.Runtime;
using Valrovel.Tutorial.Popups;
using DG.Tweening;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class HUDScreenSelect : AstroViewElement
    {
        [Header("Sidebar")]
        [SerializeField] private SidebarOption researchOption;
        [SerializeField] private SidebarOption missionsOption;
        [SerializeField] private SidebarOption hangarOption;
        [SerializeField] private SidebarOption crewOption;
        [SerializeField] private SidebarOption baseOption;
        [SerializeField] private SidebarOption marsOption;
        [SerializeField] private SidebarOption diplomacyOption;
        [SerializeField] private SidebarOption spacepediaOption;

        [Space]
        [SerializeField] private CanvasGroup missionLockedCg;
        [Space]
        [SerializeField] private RuntimeAnimatorController defaultController;
        [SerializeField] private RuntimeAnimatorController lockedController;

        [Header("Background")]
        [SerializeField] private Image backgroundImage;
        [SerializeField] private Color standardColor;
        [SerializeField] private Color darkerColor;
        [SerializeField] private float transitionTime = 0.2f;
        [SerializeField] private Ease transitionEase = Ease.Linear;

        [Header("Controller Input")]
        [SerializeField] private OnHoverSelectedTest menuAnimator;
        [SerializeField] private GameObject openGlyph;
        [SerializeField] private GameObject closeGlyph;
        [SerializeField] private UIInputDeviceDisable[] glyphs;


        /// <summary>
        /// Static, so it is shared by every instance; only OpenMenu sets it true and only CloseMenu
        /// sets it false.
        /// </summary>
        public static bool MenuOpen { get; private set; }

        private bool usingDarkUI;
        private Tween tween;
        /// <summary>
        /// Holds the last state pushed to the glyphs, so Update calls ForceDisabled only when the
        /// blocking state changes rather than every frame.
        /// </summary>
        private bool glyphsEnabled = true;

        /// <summary>
        /// Builds a new array on each access, in sidebar order; OpenMenu relies on this order to
        /// pick the first visible button for focus.
        /// </summary>
        private System.Collections.Generic.IEnumerable<SidebarOption> Options => new[]
        {
            researchOption,
            missionsOption,
            hangarOption,
            crewOption,
            baseOption,
            marsOption,
            diplomacyOption,
            spacepediaOption
        };

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            var cv = astroController.clientViewer;
            researchOption.AddAction(cv.EnterResearchContext);
            missionsOption.AddAction(() => cv.EnterMissionControl(MissionControl.EState.PlannedMissions));

            hangarOption.AddAction(cv.EnterVehicleDesignerContext);
            crewOption.AddAction(cv.EnterCrewContext);
            baseOption.AddAction(ClientViewer.GetViewElement<BaseScreen>().EnterMainState);
            marsOption.AddAction(cv.EnterRaceToMarsContext);
            diplomacyOption.AddAction(cv.EnterDiplomacyContext);
            spacepediaOption.AddAction(() => cv.EnterSpacepediaContext(ClientViewer.GetViewElement<SolarScreen>().EnterNavigateState));

            // Only this agency's buildings count: a completed building whose blueprint effect
            // raises the recruit talent tier by a positive strength removes the crew option's
            // GameStats entry, so the next refresh shows the crew badge again.
            Simulation.onBuildingComplete += (agency, building) =>
            {
                if (agency != this.agency)
                {
                    return;
                }

                if (building.Blueprint.effect != null
                    && building.Blueprint.effect.type == Data.Effect.Type.Recruit_Talent_Tier
                    && building.Blueprint.effect.strength > 0)
                {
                    GameStats.RemoveEntry(GetType().Name, crewOption.GameStatsId);
                }
            };

            // Clicking crew or mars records a GameStats entry under this type's name; _Refresh
            // gives that option a badge of 0 once the entry exists and 1 while it is absent.
            crewOption.AddAction(() => GameStats.Set(GetType().Name, crewOption.GameStatsId));
            marsOption.AddAction(() => GameStats.Set(GetType().Name, marsOption.GameStatsId));

            astroController.scenes.GetController<SolarSystemScene>().OnCameraMoveToDarkUIRange += UpdateScreenSelectBackground;

            // The open binding is registered for Default mode and the rest for ScreenSelect; the
            // MenuOpen checks inside the navigation handlers add a second guard on top of the
            // mode.
            SetAction(UIAction.Navigate_Additional_Action_7, OpenMenu, Mode.Default);
            SetAction(UIAction.Navigate_Cancel_2, () => CloseMenu(false), Mode.ScreenSelect);

            SetAction(UIAction.Navigate_Up, () =>
            {
                if (MenuOpen)
                {
                    NavigateUp();
                }
            }, Mode.ScreenSelect);

            SetAction(UIAction.Navigate_Alt_Up, () =>
            {
                if (MenuOpen)
                {
                    NavigateUp();
                }
            }, Mode.ScreenSelect);

            SetAction(UIAction.Navigate_Down, () =>
            {
                if (MenuOpen)
                {
                    NavigateDown();
                }
            }, Mode.ScreenSelect);

            SetAction(UIAction.Navigate_Alt_Down, () =>
            {
                if (MenuOpen)
                {
                    NavigateDown();
                }
            }, Mode.ScreenSelect);

            SetAction(UIAction.Navigate_Click, () =>
            {
                if (MenuOpen)
                {
                    ClickSelected();
                }
            }, Mode.ScreenSelect);

            // An AgencyCheat message triggers a full Refresh of button visibility and badges.
            ListenUpdate<NetMessages.AgencyCheat>(_ => Refresh());
        }

        private void Update()
        {
            // While a tutorial blocks, each glyph is disabled once on entering that state and the
            // method returns before the re-enable branch; the first frame after blocking ends
            // re-enables them once.
            if (TutorialPopupManager.IsBlocking())
            {
                if (glyphsEnabled)
                {
                    glyphsEnabled = false;

                    for (var i = 0; i < glyphs.Length; i++)
                    {
                        glyphs[i].ForceDisabled(true);
                    }
                }

                return;
            }

            if (!glyphsEnabled)
            {
                glyphsEnabled = true;

                for (var i = 0; i < glyphs.Length; i++)
                {
                    glyphs[i].ForceDisabled(false);
                }
            }
        }

        protected override void OnVisible()
        {
            base.OnVisible();

            // Force-closes each time the element becomes visible, with no sound, so it always
            // starts collapsed in Default mode.
            CloseMenu(true);
        }

        protected override void OnSourceSwitched(ActiveInputDeviceTracker.SourceType source)
        {
            base.OnSourceSwitched(source);

            // Switching to keyboard and mouse or to touch collapses the controller menu silently;
            // controller sources leave it as it is.
            if (source == ActiveInputDeviceTracker.SourceType.KeyboardAndMouse || source == ActiveInputDeviceTracker.SourceType.Touch)
            {
                CloseMenu(true);
            }
        }

        private void OpenMenu()
        {
            if (TutorialPopupManager.IsBlocking())
            {
                return;
            }

            // Opening also needs the last input to have come from a controller, the menu to be
            // closed, and the events log history to be hidden.
            if (!ActiveInputDeviceTracker.LastSourceWasController || MenuOpen || ClientViewer.GetViewElement<HUDEventsLog>().HistoryActive)
            {
                return;
            }

            // Only buttons active in the hierarchy join navigation, so hidden options are skipped
            // and the first visible one in sidebar order gets focus.
            var optionSelectables = new System.Collections.Generic.List<Selectable>();
            foreach (var option in Options)
            {
                if (option.Button.gameObject.activeInHierarchy)
                {
                    optionSelectables.Add(option.Button);
                }
            }

            optionSelectables.ClosedVerticalNavigation();

            optionSelectables[0].Select();
            // Besides Select, OnSelect is invoked with no event data so the button runs its own
            // selection handling at once.
            optionSelectables[0].OnSelect(null);

            openGlyph.SetActive(false);
            closeGlyph.SetActive(true);
            menuAnimator.Expand();

            // The sound depends on visibility, but MenuOpen and the mode switch happen either way.
            if (visible)
            {
                AudioManager.Instance.Play(AudioClipId.SFX_OpenActionBar);
            }

            MenuOpen = true;

            SetMode(Mode.ScreenSelect);
        }

        public void CloseMenu(bool force = false)
        {
            // force skips the already-closed check and mutes the close sound; clearing the
            // EventSystem selection removes controller focus from the sidebar buttons.
            if (!MenuOpen && !force)
            {
                return;
            }

            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

            openGlyph.SetActive(true);
            closeGlyph.SetActive(false);
            menuAnimator.Shrink();

            if (visible && !force)
            {
                AudioManager.Instance.Play(AudioClipId.SFX_CloseActionBar);
            }

            MenuOpen = false;

            SetMode(Mode.Default);
        }

        /// <summary>
        /// Called by the solar system scene when the camera enters or leaves the dark-UI range. A
        /// repeat of the current value returns early; otherwise any running colour tween is killed
        /// before the new one starts, so the latest target colour wins.
        /// </summary>
        private void UpdateScreenSelectBackground(bool setDarkUI)
        {
            if (setDarkUI == usingDarkUI)
            {
                return;
            }

            usingDarkUI = setDarkUI;
            tween?.Kill();

            var col = usingDarkUI ? darkerColor : standardColor;
            tween = backgroundImage.DOColor(col, transitionTime).SetEase(transitionEase);
        }

        protected override void _Refresh()
        {
            base._Refresh();

            // No button or badge state is computed until a client exists.
            if (client == null)
            {
                return;
            }

            // Crew shows once that research is completed for this agency, and mars once the agency
            // has unlocked mars preparation.
            SetOptionButtonIfResearched(crewOption, "Building_AstronautTraining");
            SetOptionButtonIfPredicate(hangarOption, () => false);
            SetOptionButtonIfPredicate(marsOption, HasAgencyUnlockedMars);

            SetOptionInfoIfPredicate(crewOption, () => GameStats.HasEntry(GetType().Name, crewOption.GameStatsId) ? 0 : 1);
            SetOptionInfoIfPredicate(marsOption, () => GameStats.HasEntry(GetType().Name, marsOption.GameStatsId) ? 0 : 1);

            var runningMissions = agency.missions.Where(m => !m.IsComplete);
            // Materialised once because the running missions are read twice, by Count and by Any;
            // the action count is also computed once and captured by the missions badge lambda.
            var runningMissionsArr= runningMissions as Mission[] ?? runningMissions.ToArray();
            var missionActions = runningMissionsArr.Count(MissionRequiresAction);
            // The research badge is 1 when nothing is being researched and research remains,
            // otherwise 0; e.g. with no active research and all research done it is 0.
            SetOptionInfoIfPredicate(researchOption, () => agency.activeResearch == null && agency.HasCompletedAllResearch() == false ? 1 : 0);
            SetOptionInfoIfPredicate(missionsOption, () => missionActions);
            SetOptionInfoIfPredicate(baseOption, BaseHasNewBuildings);
            SetOptionInfoIfPredicate(spacepediaOption, GetSpacepediaArticles);
            SetOptionInfoIfPredicate(diplomacyOption, () => 0);

            // The missions option locks when the agency has no incomplete missions and has not
            // started any installations.
            var lockMission = !runningMissionsArr.Any() && !client.simulation.AgencyHasStartedInstallations(agency);
            missionsOption.SetLockedState(lockMission, defaultController, lockedController, missionLockedCg);
        }

        private int BaseHasNewBuildings()
        {
            // Counts base tech-tree building nodes whose research this agency has completed but
            // which have no "BaseBuildingPurchaseElement" GameStats entry under that research id.
            // Non-building nodes, and nodes with no research for this agency type, are skipped.
            var newBuildingCount = 0;

            var sim = astroController.simulation;
            var baseTechTree = sim.GetTechTree(TechTree.Type.Base);
            foreach (var nodeData in baseTechTree.nodes)
            {
                if (nodeData is not BuildingTechNodeData building)
                {
                    continue;
                }

                var research = building.GetResearch(agency.type, sim);
                if (research != null
                    && agency.HasCompletedResearch(research)
                    && !GameStats.HasEntry("BaseBuildingPurchaseElement", research.id))
                {
                    newBuildingCount++;
                }
            }

            return newBuildingCount;
        }

        private static bool MissionRequiresAction(Mission mission)
        {
            // Except for sounding-rocket templates, a missing payload, or one that is neither
            // ready nor under construction, means action; a payload still being built gives false.
            // The vehicle follows the same pattern, with a refit also counting as work in
            // progress. With both ready, it needs action if not scheduled or flagged
            // RequiresAttention; e.g. ready payload with vehicle under refit gives false.
            if (mission == null || mission.IsComplete)
            {
                return false;
            }

            var payload = mission.Payload;
            var veh = mission.vehicle;

            if (!mission.template.IsSoundingRocking)
            {
                if (payload == null || !payload.IsReady)
                {
                    return payload == null || !payload.IsUnderConstruction;
                }
            }

            if (veh == null || !veh.isReady)
            {
                // && binds tighter than ||, so this is true for a missing vehicle, or for one that
                // is neither under construction nor under refit.
                return veh == null || !veh.isUnderConstruction && !veh.isUnderRefit;
            }

            return !mission.isScheduled || mission.RequiresAttention;
        }

        private bool HasAgencyUnlockedMars() => astroController.simulation.HasAgencyUnlockedMarsPreparation(agency);

        private static void SetOptionButtonIfPredicate(SidebarOption option, Func<bool> predicate)
        {
            var result = predicate();
            option.SetButtonActive(result);
        }

        private static void SetOptionInfoIfPredicate(SidebarOption option, Func<int> predicate)
        {
            var result = predicate();
            option.SetInfoActive(result);
        }

        private void SetOptionButtonIfResearched(SidebarOption option, string researchId)
        {
            var result = astroController.simulation.GetAgencyResearchCompleted(agency, researchId);
            option.SetButtonActive(result);
        }

        /// <summary>
        /// Counts the unlockedArticles entries whose value is false; that count becomes the
        /// spacepedia badge.
        /// </summary>
        private int GetSpacepediaArticles()
        {
            var articles = astroController.spacepedia.unlockedArticles;
            var numUnlocked = 0;
            foreach (var article in articles.Values)
            {
                if (!article)
                {
                    numUnlocked++;
                }
            }

            return numUnlocked;
        }

        public enum Mode
        {
            Default,
            AdvancingTime,
            ScreenSelect,
        }
    }
}
