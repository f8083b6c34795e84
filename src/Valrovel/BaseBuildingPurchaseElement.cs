/*
 * Runs the base screen's building purchase menu. Filter toggles narrow the blueprint list, a
 * navigatable list shows one toggle per valid blueprint, and a selected-building panel plus the
 * confirm button decide whether building can start. AstroInitialise must run first: it wires
 * toggle listeners, list callbacks and buttons, then tweens the menu out of view. SetActive(true)
 * reapplies the stored filter, which rebuilds the list through RefreshBuildings. Selecting an
 * entry updates the panel, the confirm button and the build label, and confirming hands the
 * current blueprint to the screen's building edit state. Viewed blueprints are recorded in
 * GameStats under this class's type name so they stop showing as new.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using DG.Tweening;
using System;

namespace Valrovel
{
    namespace View
    {
        public class BaseBuildingPurchaseElement : BaseScreenElement
        {
            /// <summary>
            /// UnderConstruction matches no blueprint category in IsBuildingBlueprintValid, so with
            /// that filter the list comes out empty; All skips the category check entirely.
            /// </summary>
            public enum Filter
            {
                All,
                Mission,
                Research,
                Utility,
                PR,
                Engineering,
                Training,
                UnderConstruction,
            }

            /// <summary>
            /// Pairs an inspector toggle with the filter it applies. The array order also sets the
            /// order PrevFilter and NextFilter step through.
            /// </summary>
            [System.Serializable]
            private struct FilterToggle
            {
                public Toggle toggle;
                public Filter filter;
            }

            [Header("Filter Toggles")]
            [SerializeField] private FilterToggle[] filterToggles = null;
            /// <summary>
            /// Optional; ApplyFilter only writes the filter name when this is assigned.
            /// </summary>
            [SerializeField] private TextSetter filterNameTextSetter = null;

            [Header("Building List")]
            [SerializeField] private BaseBuildingSelectedElement buildingSelectedElement = null;
            [SerializeField] private NavigatableListSetup buildingListSetup = null;
            [SerializeField] private ToggleGroup buildingListToggleGroup = null;

            [Header("Buttons")]
            public Button backButton = null;
            public Button confirmButton = null;

            /// <summary>
            /// Its tag is switched between localisation keys that name why the selected building
            /// can or cannot be built.
            /// </summary>
            [SerializeField]
            private AutoLocalise buildText;

            /// <summary>
            /// Holds the running menu animation so that starting a new one kills the old, keeping
            /// two sequences from driving position and alpha at once.
            /// </summary>
            private Tween activeTween;

            [SerializeField] private bool loopFilterToggles = true;

            [Header("Animate In")]
            [SerializeField] private RectTransform buildingListRt = null;
            [SerializeField] private float buildingListTweenTime = 0.25f;
            /// <summary>
            /// Hidden x anchor position of the list; the shown position is Vector2.zero, so the
            /// default slides the list 702 units to the left.
            /// </summary>
            [SerializeField] private float buildingListOffset = -702f;

            [SerializeField] private CanvasGroup cgList = null;
            [SerializeField] private CanvasGroup cgPanel = null;

            /// <summary>
            /// Built from buildingListSetup in AstroInitialise and null until then.
            /// </summary>
            private NavigatableList<Data.Blueprint, BuildingListToggle> buildingList = null;
            /// <summary>
            /// Same index order as filterToggles, holding just the toggles for prev/next
            /// navigation.
            /// </summary>
            private Toggle[] filterTogglesActual = null;

            /// <summary>
            /// Last selected list entry; its blueprint is marked as seen on back, on the next
            /// selection or on confirm.
            /// </summary>
            private BuildingListToggle currentToggle;

            /// <summary>
            /// Starts as All, the first enum member, until a filter is applied.
            /// </summary>
            private Filter currentFilter;

            public override void AstroInitialise(Controller astroController)
            {
                base.AstroInitialise(astroController);

                buildingSelectedElement.AstroInitialise(astroController);

                filterTogglesActual = new Toggle[filterToggles.Length];

                for (int i = 0; i < filterToggles.Length; i++)
                {
                    // Copied into a local so each lambda keeps its own filter; capturing the
                    // shared loop variable i would make every listener read i after the loop,
                    // which is out of range.
                    Filter filter = filterToggles[i].filter;
                    filterToggles[i].toggle.onValueChanged.AddListener((bool isOn) => { OnFilterToggleChanged(isOn, filter); });
                    filterTogglesActual[i] = filterToggles[i].toggle;
                }

                buildingList = buildingListSetup.Finalise<Data.Blueprint, BuildingListToggle>();
                // Registers the per-element initialiser plus the selection and confirmation
                // callbacks used by the list.
                buildingList.Initialise(InitialiseBuildingBlueprintElement, null, OnBuildingBlueprintElementSelected, OnBuildingBlueprintElementConfirmed);

                backButton.onClick.AddListener(GoBack);
                confirmButton.onClick.AddListener(Confirm);

                // The menu starts hidden: slid off to the offset, faded out, and the selected
                // panel turned off when the tween ends.
                TweenBuildMenuOut();
            }

            /// <summary>
            /// Only acts in purchase mode. It marks the current entry as seen, writing it even if
            /// an entry already exists, then hides the menu and returns the screen to its main
            /// state.
            /// </summary>
            public void GoBack()
            {
                if (Screen.Mode != BaseScreen.EMode.Purchase) return;

                if (currentToggle != null)
                {
                    currentToggle.isNew = false;
                    GameStats.Set(GetType().Name, currentToggle.BuildingId);
                }

                TweenBuildMenuOut();
                Screen.EnterMainState();
            }
            
            /// <summary>
            /// Returns true as soon as one blueprint passes IsBuildingBlueprintValid and has no
            /// GameStats entry. The validity check reads currentFilter, so the answer depends on
            /// the filter last set.
            /// </summary>
            public bool AreNewBuildingsAvailable()
            {
                foreach (Data.Blueprint blueprint in astroController.GameData.blueprints)
                {
                    if (IsBuildingBlueprintValid(agency, blueprint) && !GameStats.HasEntry(GetType().Name, blueprint.id))
                    {
                        return true;
                    }
                }
                
                return false;
            }

            /// <summary>
            /// A click selects the blueprint in the list; the second action attempts an immediate
            /// confirm.
            /// </summary>
            private void InitialiseBuildingBlueprintElement(Data.Blueprint blueprint, BuildingListToggle toggle)
            {
                toggle.Setup(Localisation.instance.Localise("Name_" + blueprint.id),
                    blueprint.id, () => { buildingList.Select(blueprint); }, () => { TryConfirm(blueprint); });
            }

            /// <summary>
            /// Only stores the filter and clears the selection. Toggles, label and list stay as
            /// they are until ApplyFilter runs, for example through SetActive(true).
            /// </summary>
            public void SetCurrentFilter(Filter filter)
            {
                currentFilter = filter;
                buildingList.ClearCurrentSelection();
            }

            /// <summary>
            /// Toggles fire for both on and off. Only the toggle turning on applies its filter, so
            /// the off events raised by SetFilterToggleActive do not re-enter here.
            /// </summary>
            private void OnFilterToggleChanged(bool isOn, Filter filter)
            {
                if (isOn)
                {
                    ApplyFilter(filter);
                }
            }

            private void ApplyFilter(Filter filter)
            {
                // When no toggle maps to the filter, this is null and every filter toggle is
                // turned off.
                Toggle filterToggle = GetFilterToggle(filter);
                SetFilterToggleActive(filterToggle);

                currentFilter = filter;

                if (filterNameTextSetter)
                {
                    // The key is built from the enum name, so Filter.PR looks up
                    // "Building_Filter_PR".
                    filterNameTextSetter.text = Localisation.instance.Localise($"Building_Filter_{filter}");
                }

                // Runs after currentFilter is set because the list filtering reads that field.
                RefreshBuildings();
            }

            private void SetFilterToggleActive(Toggle toggle)
            {
                for (int i = 0; i < filterToggles.Length; i++)
                {
                    filterToggles[i].toggle.isOn = (filterToggles[i].toggle == toggle);
                }
            }

            /// <summary>
            /// With duplicate filters in the array, the first matching toggle wins.
            /// </summary>
            private UnityEngine.UI.Toggle GetFilterToggle(Filter filter)
            {
                for (int i = 0; i < filterToggles.Length; i++)
                {
                    if (filterToggles[i].filter == filter)
                    {
                        return filterToggles[i].toggle;
                    }
                }

                return null;
            }

            /// <summary>
            /// Reapplying the stored filter on activation refreshes toggles, label and list against
            /// the agency's current state.
            /// </summary>
            public override void SetActive(bool isActive)
            {
                base.SetActive(isActive);

                if (isActive)
                {
                    ApplyFilter(currentFilter);
                }
            }

            /// <summary>
            /// Does nothing outside the purchase state. Valid blueprints become the list's active
            /// set, each active element is refreshed, and then the panel and confirm button follow
            /// the list's current item.
            /// </summary>
            public void RefreshBuildings()
            {
                if (Screen.IsPurchaseState)
                {
                    var buildings = astroController.GameData.blueprints.Where((building) => IsBuildingBlueprintValid(agency, building)).ToArray();
    
                    int buildingsCount = buildings.Length;
                    
                    buildingList.SetActive(buildings);
                    buildingList.MapActive(RefreshBuildingBlueprintElement);
    
                    // With an empty list the selected-building panel keeps its previous state and
                    // the confirm button is disabled.
                    if (buildingsCount > 0)
                    {
                        buildingSelectedElement.SetBlueprint(buildingList.current);
                        confirmButton.interactable = buildingSelectedElement.CanBuild;
                    }
                    else
                    {
                        confirmButton.interactable = false;
                    }
                }
            }
            
            /// <summary>
            /// Rejects a blueprint on three checks in order. The agency-type dependencies pass when
            /// empty or containing None; otherwise the agency's type must be listed. The blueprint
            /// id must then appear in researchCompleted, compared ignoring case. Finally, the
            /// category must match the current filter.
            /// </summary>
            private bool IsBuildingBlueprintValid(Agency agency, Data.Blueprint blueprint)
            {
                if (blueprint.agencyTypeDependencies.Count > 0 && !blueprint.agencyTypeDependencies.Contains(Agency.Type.None) && !blueprint.agencyTypeDependencies.Contains(agency.type))
                {
                    return false;
                }
                if (!agency.researchCompleted.Any((string r) => string.Equals(r, blueprint.id, StringComparison.OrdinalIgnoreCase)))
                {
                    return false;
                }
    
                // For example, Filter.Research keeps only blueprints in Group.Research, while any
                // other category fails the whole condition and returns false.
                if (currentFilter != Filter.All)
                {
                    if (!(
                        (currentFilter == Filter.Engineering && blueprint.category == Data.Blueprint.Group.Engineering)
                        || (currentFilter == Filter.Mission && blueprint.category == Data.Blueprint.Group.Mission)
                        || (currentFilter == Filter.PR && blueprint.category == Data.Blueprint.Group.PR)
                        || (currentFilter == Filter.Research && blueprint.category == Data.Blueprint.Group.Research)
                        || (currentFilter == Filter.Training && blueprint.category == Data.Blueprint.Group.Training)
                        || (currentFilter == Filter.Utility && blueprint.category == Data.Blueprint.Group.Utility)))
                    {
                        return false;
                    }
                }
    
                return true;
            }

            /// <summary>
            /// Rewrites one list entry from the current agency state: name, cost, preview,
            /// visibility, lock, limit and new flags.
            /// </summary>
            private void RefreshBuildingBlueprintElement(Data.Blueprint blueprint, BuildingListToggle toggle)
            {
                toggle.setNameText(Localisation.instance.Localise("Name_" + blueprint.id));

                // Clears any checked state left from an earlier refresh of this pooled element.
                toggle.isOn = false;
                toggle.SetCostText(Data.instance.FormatCost(Simulation.GetAgencyBuildingCost(agency, blueprint, false)));

                // When no sprite is found, the preview keeps whatever image it had before.
                if (ViewData.TryGetBuildingSprite(blueprint.id, out var previewSprite))
                {
                    toggle.previewImage = previewSprite;
                }

                bool isBuildAvailable = IsBuildingBlueprintValid(agency, blueprint);
                toggle.gameObject.SetActive(isBuildAvailable);

                // Locked when the blueprint is not unlocked or the agency's building limit for it
                // is reached.
                if (Simulation.GetAgencyIsBlueprintUnlocked(agency, blueprint) && !Simulation.GetAgencyIsBuildingLimitReached(agency, blueprint))
                {
                    toggle.isLocked = false;
                }
                else
                {
                    toggle.isLocked = true;
                }

                // Counts the agency's existing buildings of this blueprint, ignoring case. With 2
                // built and a limit of 2, buildLimitReached is true and the entry is not shown as
                // new.
                int buildingCount = agency.buildings.Count((building) => string.Equals(building.Blueprint.id, blueprint.id, StringComparison.OrdinalIgnoreCase));
                int buildingLimit = Simulation.GetAgencyBuildingLimit(agency, blueprint);

                toggle.buildLimitReached = buildingCount >= buildingLimit;

                toggle.isNew = (!toggle.buildLimitReached && !GameStats.HasEntry(GetType().Name, blueprint.id));
            }

            /// <summary>
            /// Marks the previously selected entry as seen, writing only when no entry exists yet,
            /// then makes the new toggle the only active one in the group.
            /// </summary>
            private void OnBuildingBlueprintElementSelected(BuildingListToggle toggle)
            {
                if (currentToggle != null)
                {
                    currentToggle.isNew = false;
                    if (!GameStats.HasEntry(GetType().Name, currentToggle.BuildingId)) 
                    {
                        GameStats.Set(GetType().Name, currentToggle.BuildingId);
                    }
                }

                buildingListToggleGroup.SetAllTogglesOff();
                toggle.Select();

                currentToggle = toggle;

                buildingSelectedElement.SetBlueprint(buildingList.current);
                confirmButton.interactable = buildingSelectedElement.CanBuild;

                // Picks the first failing reason in the order unlocked, limit, sustainable,
                // affordable. If CanBuild is false while all four pass, the label keeps its
                // previous tag.
                if (!buildingSelectedElement.CanBuild)
                {
                    if (!Simulation.GetAgencyIsBlueprintUnlocked(agency, buildingSelectedElement.Blueprint))
                    {
                        buildText.tag = "Building_BuildingDependency";
                    }
                    else if (Simulation.GetAgencyIsBuildingLimitReached(agency, buildingSelectedElement.Blueprint))
                    {
                        buildText.tag = "Building_BuildingLimitReached";
                    }
                    else if (!Simulation.GetAgencyIsBuildingSustainable(agency, buildingSelectedElement.Blueprint))
                    {
                        buildText.tag = "Building_InsufficientIncome";
                    }
                    else if (!Simulation.GetAgencyIsBuildingAffordable(agency, buildingSelectedElement.Blueprint, false))
                    {
                        buildText.tag = "Building_InsufficientFunds";
                    }
                }
                else
                {
                    buildText.tag = "general_build";
                }
            }

            /// <summary>
            /// Returns silently when the limit is reached or the blueprint is unavailable.
            /// Otherwise it enters the building edit state with the current item and a callback
            /// that re-enters the purchase state.
            /// </summary>
            private void OnBuildingBlueprintElementConfirmed(Data.Blueprint blueprint)
            {
                bool isBuildingLimitReached = Simulation.GetAgencyIsBuildingLimitReached(agency, blueprint);
                bool isBlueprintAvailable = Simulation.GetAgencyIsBlueprintAvailable(agency, blueprint);

                if (isBuildingLimitReached || !isBlueprintAvailable)
                    return;

                Screen.EnterBuildingEditState(buildingList.current, () => Screen.EnterPurchaseState());
            }

            /// <summary>
            /// CanBuild is read from the selected-building panel, so the blueprint is selected
            /// before the check.
            /// </summary>
            private void TryConfirm(Data.Blueprint blueprint)
            {
                buildingList.Select(blueprint);
                
                if (buildingSelectedElement.CanBuild)
                    Confirm();
            }

            /// <summary>
            /// Marks the current entry as seen. Then, only in the purchase state, it confirms the
            /// list and turns off both the panel and this element's game object.
            /// </summary>
            private void Confirm()
            {
                if (currentToggle != null)
                {
                    currentToggle.isNew = false;
                    if (!GameStats.HasEntry(GetType().Name, currentToggle.BuildingId)) 
                    {
                        GameStats.Set(GetType().Name, currentToggle.BuildingId);
                    }
                }

                if (Screen.IsPurchaseState)
                {
                    buildingList.Confirm();
                    
                    buildingSelectedElement.SetActive(false);
                    gameObject.SetActive(false);
                }
            }

            /// <summary>
            /// Kills any running tween, then slides the list to zero and fades the panel to full
            /// alpha, both at once over buildingListTweenTime. It does not reactivate the selected
            /// panel.
            /// </summary>
            public void TweenBuildMenuIn()
            {
                activeTween?.Kill();

                Sequence seq = DOTween.Sequence();
                seq.SetEase(Ease.InSine);
                seq.Join(buildingListRt.DOAnchorPos(Vector2.zero, buildingListTweenTime)).Join(cgPanel.DOFade(1, buildingListTweenTime));

                activeTween = seq;
            }

            /// <summary>
            /// Slides the list to the offset and fades the panel out together, then turns off the
            /// selected panel once both finish. Killing the sequence early with DOTween's Kill
            /// skips that callback.
            /// </summary>
            private void TweenBuildMenuOut()
            {
                activeTween?.Kill();

                Sequence seq = DOTween.Sequence();
                seq.SetEase(Ease.InSine);
                seq.Join(buildingListRt.DOAnchorPos(new Vector2(buildingListOffset, 0), buildingListTweenTime)).Join(cgPanel.DOFade(0, buildingListTweenTime)).AppendCallback(() =>
                {
                    buildingSelectedElement.SetActive(false);
                });

                activeTween = seq;
            }

            public void ExitPurchaseElement()
            {
                TweenBuildMenuOut();
            }

            /// <summary>
            /// Steps through filterTogglesActual, passing loopFilterToggles along. A toggle turning
            /// on reaches ApplyFilter through its listener.
            /// </summary>
            public void PrevFilter()
            {
                SelectPrevToggle(filterTogglesActual, loopFilterToggles);
            }

            public void NextFilter()
            {
                SelectNextToggle(filterTogglesActual, loopFilterToggles);
            }
        }
    }
}
