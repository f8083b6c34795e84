/*
 * Drives a building list screen: filter toggles choose a category, and a navigable grid of
 * blueprints is given callbacks to initialise, select and confirm its elements. AstroInitialise
 * must run first. It wires each filter toggle to ApplyFilter through OnFilterToggleChanged, builds
 * the grid, hooks the buttons and starts recording blueprint ids from initial BuildingCreateLegacy
 * messages. ApplyFilter stores currentFilter, and both validity checks read it, so results depend
 * on the last filter applied. The recorded ids decide which blueprints count as new, and selecting
 * another element or going back retires the "new" flag on the current toggle and records its id in
 * GameStats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Valrovel.Data;
using Valrovel.Model;
using static Valrovel.View.NetMessages;

namespace Valrovel.View
{
    public class BaseBuildingListElementLegacy : ScreenElement
    {
        // Filters Elements
        enum Filter
        {
            All,
            Mission,
            Research,
            Utility,
            PR,
            Engineering,
            Training,
            UnderConstruction
        }

        /// <summary>
        /// Serializable so the array of toggle and filter pairs can be filled in the Unity
        /// inspector.
        /// </summary>
        [Serializable]
        private struct FilterToggle
        {
            public Toggle toggle;
            public Filter filter;
        }

        [Header("Filter Toggles")]
        [SerializeField]
        private FilterToggle[] filterToggles;
        [SerializeField]
        private TextSetter filterNameTextSetter;
        /// <summary>
        /// Passed as the wrap-around argument to SelectPrevToggle and SelectNextToggle.
        /// </summary>
        [SerializeField]
        private bool loopFilterToggles = true;

        // Building Elements
        [Header("Building List")]
        [SerializeField]
        private NavigatableGridSetup buildingGridSetup;
        [SerializeField]
        private ToggleGroup buildingListToggleGroup;

        [Header("Buttons")]
        public Button backButton;
        public Button confirmButton;
        [SerializeField]
        private GameObject buildText;

        // Active Elements
        private NavigatableGrid<Blueprint, BuildingListToggle> buildingBlueprints;

        private Simulation simulation => client.simulation;

        /// <summary>
        /// Same toggles in the same order as filterToggles, kept as a plain array for PrevFilter
        /// and NextFilter to step through.
        /// </summary>
        private Toggle[] filterTogglesActual;
        private Filter currentFilter;
        private BuildingListToggle currentToggle;
        /// <summary>
        /// The default HashSet comparer is case-sensitive, while the id checks against research and
        /// buildings ignore case.
        /// </summary>
        private HashSet<string> cachedBuildings = new HashSet<string>();

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            filterTogglesActual = new Toggle[filterToggles.Length];
            for (int i = 0; i < filterToggles.Length; i++)
            {
                // Copied to a local because a C# for loop has a single i shared by every lambda.
                // Capturing i would make each listener read the final index, which equals Length
                // and is out of range.
                var filter = filterToggles[i].filter;

                filterToggles[i].toggle.onValueChanged.AddListener(
                    isOn =>
                    {
                        OnFilterToggleChanged(isOn, filter);
                    });
                filterTogglesActual[i] = filterToggles[i].toggle;
            }

            buildingBlueprints =
                buildingGridSetup.Finalise<Blueprint, BuildingListToggle>();
            // The second callback slot is passed as null.
            buildingBlueprints.Initialise(InitialiseBuildingBlueprintElement, null,
                OnBuildingBlueprintElementSelected, OnBuildingBlueprintElementConfirmed);

            backButton.onClick.AddListener(GoBack);
            confirmButton.onClick.AddListener(Confirm);

            // Replacing the set drops ids cached by any earlier initialisation before the new
            // listener starts filling it.
            cachedBuildings = new HashSet<string>();
            astroController.clientStream.Listen<BuildingCreateLegacy>((message) =>
            {
                // Only messages flagged initial add ids. Buildings created later do not clear a
                // blueprint's "new" status.
                if (message.initial)
                    cachedBuildings.Add(message.building.Blueprint.id);
            }, GetType().Name);
        }

        public void GoBack()
        {
            // Unlike selection, this writes the GameStats entry even if one already exists.
            if (currentToggle != null)
            {
                currentToggle.isNew = false;
                GameStats.Set(GetType().Name, currentToggle.BuildingId);
            }
        }

        public bool AreNewBuildingsAvailable()
        {
            // Returns on the first blueprint that passes IsBuildingBlueprintValid and is not
            // cached. Because that check reads currentFilter, with Mission applied an uncached
            // Research blueprint does not count.
            foreach (var blueprint in astroController.GameData.blueprints)
            {
                if (IsBuildingBlueprintValid(agency, blueprint))
                    if (!cachedBuildings.Contains(blueprint.id))
                        return true;
            }

            return false;
        }

        private void InitialiseBuildingBlueprintElement(Blueprint blueprint, BuildingListToggle toggle)
        {
            var nameText = ScriptableObjectSingleton<Localisation>.instance.Localise($"Name_{blueprint.id}", null);
            // The toggle's callbacks route back through the grid, so clicks reach
            // OnBuildingBlueprintElementSelected and OnBuildingBlueprintElementConfirmed.
            toggle.Setup(nameText, blueprint.id,
                () => { buildingBlueprints.Select(blueprint); },
                () => { buildingBlueprints.Confirm(blueprint); });
        }

        public void RefreshAll()
        {
            ApplyFilter(Filter.All);
        }

        private void OnFilterToggleChanged(bool isOn, Filter filter)
        {
            if (isOn)
                ApplyFilter(filter);
        }

        private void ApplyFilter(Filter filter)
        {
            // Returns null if no entry maps to the filter. SetFilterToggleActive then turns every
            // toggle off.
            var toggle = GetFilterToggle(filter);
            // Turning this toggle on can fire onValueChanged and re-enter ApplyFilter for the same
            // filter once. The nested call finds it already on, so no further event fires. The
            // toggles switched off send false, which OnFilterToggleChanged ignores.
            SetFilterToggleActive(toggle);

            currentFilter = filter;

            if (filterNameTextSetter)
            {
                // For example, Filter.PR gives the key "Building_Filter_PR".
                filterNameTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise($"Building_Filter_{filter.ToString()}", null);
            }

            RefreshBuildings();
        }

        private void SetFilterToggleActive(Toggle toggle)
        {
            for (int i = 0; i < filterToggles.Length; i++)
            {
                // Leaves at most one toggle on, the one matching the argument.
                filterToggles[i].toggle.isOn = filterToggles[i].toggle == toggle;
            }
        }

        private Toggle GetFilterToggle(Filter filter)
        {
            for (var i = 0; i < filterToggles.Length; i++)
            {
                // If two entries share a filter, the first one wins.
                if (filterToggles[i].filter == filter)
                    return filterToggles[i].toggle;
            }

            return null;
        }

        public void SetActive(bool isActive)
        {
            gameObject.SetActive(isActive);
            // Showing the screen resets it to All. Hiding it keeps currentFilter.
            if (isActive)
                ApplyFilter(Filter.All);
        }

        public void RefreshBuildings()
        {
        }

        private bool IsBuildingValid(Building building)
        {
            if (currentFilter != Filter.All)
            {
                // Category filters compare the building's blueprint category. UnderConstruction,
                // below, rejects only completed buildings.
                if (currentFilter == Filter.Engineering && building.Blueprint.category != Blueprint.Group.Engineering)
                    return false;

                if (currentFilter == Filter.Mission && building.Blueprint.category != Blueprint.Group.Mission)
                    return false;

                if (currentFilter == Filter.PR && building.Blueprint.category != Blueprint.Group.PR)
                    return false;

                if (currentFilter == Filter.Research && building.Blueprint.category != Blueprint.Group.Research)
                    return false;

                if (currentFilter == Filter.Training && building.Blueprint.category != Blueprint.Group.Training)
                    return false;

                if (currentFilter == Filter.Utility && building.Blueprint.category != Blueprint.Group.Utility)
                    return false;

                if (currentFilter == Filter.UnderConstruction && building.IsComplete)
                    return false;
            }

            return true;
        }

        private bool IsBuildingBlueprintValid(Agency agency, Blueprint blueprint)
        {
            // An empty dependency list, or one containing Type.None, admits every agency;
            // otherwise the agency's type must be listed. For example, [None] passes any agency,
            // and [X] passes only type X.
            if (blueprint.agencyTypeDependencies.Count > 0 && !blueprint.agencyTypeDependencies.Contains(Agency.Type.None) && !blueprint.agencyTypeDependencies.Contains(agency.type))
                return false;

            // The blueprint id must appear among the agency's completed research, compared
            // ignoring case.
            if (!agency.researchCompleted.Any(r => string.Equals(r, blueprint.id, StringComparison.OrdinalIgnoreCase)))
                return false;

            if (currentFilter != Filter.All)
            {
                if (currentFilter == Filter.Engineering && blueprint.category != Blueprint.Group.Engineering)
                    return false;

                if (currentFilter == Filter.Mission && blueprint.category != Blueprint.Group.Mission)
                    return false;

                if (currentFilter == Filter.PR && blueprint.category != Blueprint.Group.PR)
                    return false;

                if (currentFilter == Filter.Research && blueprint.category != Blueprint.Group.Research)
                    return false;

                if (currentFilter == Filter.Training && blueprint.category != Blueprint.Group.Training)
                    return false;

                if (currentFilter == Filter.Utility && blueprint.category != Blueprint.Group.Utility)
                    return false;

                // No blueprint is under construction, so this filter rejects every blueprint.
                if (currentFilter == Filter.UnderConstruction)
                    return false;
            }

            return true;
        }

        private void RefreshBuildingBlueprintElement(Blueprint blueprint, BuildingListToggle toggle)
        {
            toggle.setNameText(ScriptableObjectSingleton<Localisation>.instance.Localise($"Name_{blueprint.id}", null));
            toggle.isOn = false;

            // If no sprite is found, the preview from an earlier refresh stays.
            if (ViewData.TryGetBuildingSprite(blueprint.id, out Sprite sprite))
                toggle.previewImage = sprite;

            var isValid = IsBuildingBlueprintValid(agency, blueprint);
            // Invalid blueprints are hidden rather than removed, so the grid keeps an element for
            // each one.
            toggle.gameObject.SetActive(isValid);

            toggle.isLocked = !simulation.GetAgencyIsBlueprintUnlocked(agency, blueprint);

            // Example: 2 matching buildings against a limit of 3 shows "2/3" with the limit not
            // reached. At 3 of 3 the limit is reached.
            var buildCount = agency.buildings.Count(building => string.Equals(building.Blueprint.id, blueprint.id, StringComparison.OrdinalIgnoreCase));
            var buildCountMax = simulation.GetAgencyBuildingLimit(agency, blueprint);
            toggle.buildLimitText = string.Format("{0}/{1}", buildCount, buildCountMax);
            toggle.buildLimitReached = buildCount >= buildCountMax;

            // A blueprint is marked new only if more can still be built and its id was not cached.
            toggle.isNew = !toggle.buildLimitReached && !cachedBuildings.Contains(blueprint.id);
        }

        private void OnBuildingBlueprintElementSelected(BuildingListToggle toggle)
        {
            if (currentToggle != null)
            {
                currentToggle.isNew = false;
                
                // The entry is written only the first time, whereas GoBack overwrites it.
                if(!GameStats.HasEntry(GetType().Name, currentToggle.BuildingId))
                    GameStats.Set(GetType().Name, currentToggle.BuildingId);
            }

            // Clearing the group first leaves only the newly selected toggle on.
            buildingListToggleGroup.SetAllTogglesOff();
            toggle.Select();
            currentToggle = toggle;
        }

        private void OnBuildingBlueprintElementConfirmed(Blueprint blueprint)
        {
            var isLimitReached = simulation.GetAgencyIsBuildingLimitReached(agency, blueprint);
            var isAvailable = simulation.GetAgencyIsBlueprintAvailable(agency, blueprint);
        }

        public void Confirm()
        {
        }

        public void NavigateUp()
        {
        }

        public void NavigateDown()
        {
        }

        public void NavigateLeft()
        {
        }

        public void NavigateRight()
        {
        }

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
