/*
 * Shows the details panel for a building or blueprint on the base screen: name, descriptions,
 * build time and progress, cost, upkeep, count against limit, unmet dependencies and any issue
 * that blocks building. SetBuildingObject and SetBlueprint are the entry points. SetBlueprint
 * stores the blueprint, slides the panel in or out when it switches between showing something and
 * nothing, then runs the preview, info, requirement and prompt refreshes in that order.
 * RefreshPrompts calls RefreshIssueText, whose result CanBuild later reads back from the issue
 * text's visibility. AstroInitialise must run first: it builds the pooled lists and wires the
 * edit, remove and close buttons to Edit, Delete and GoBack, which hand the work to BaseScreen
 * states.
 */
using Valrovel.View;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Valrovel.Data;
using TMPro;

namespace Valrovel.View
{
    public class BaseBuildingSelectedElement : BaseScreenElement
    {
        [Header("Building Info")]
        [SerializeField] private Image buildingPreview;
        [SerializeField] private TextSetter buildingNameTextSetter;
        [SerializeField] private TextSetter buildingDescriptionTextSetter;
        [SerializeField] private TextSetter buildingRequirementTextSetter;
        [SerializeField] private TextSetter buildingEffectDescriptionTextSetter;
        [SerializeField] private TextSetter buildTimeTextSetter;
        [SerializeField] private TextSetter buildCostTextSetter;
        [SerializeField] private TextSetter buildingUpkeepCostTextSetter;
        [SerializeField] private TextSetter buildingIssueTextSetter;
        [SerializeField] private TextSetter editButtonDynamicText;
        [SerializeField] private TextSetter buildingLimitTextSetter;
        [SerializeField] private TextSetter buildingLimitValueTextSetter;
        [SerializeField] private LocalisationVariables buildingLimitVariables;

        [Header("Parent Objects")]
        [SerializeField] private GameObject requirementTextParent;
        [SerializeField] private GameObject criticalWarningTextParent;

        [Header("Modifier List")]
        [SerializeField] private TextSetter modifierListTitle;
        [SerializeField] private BuildingModifierElement modifierListPrefab;
        [SerializeField] private Transform modifierListParent;

        [Header("Edit Prompts")]
        [SerializeField] private GameObject standaloneEditPrompts;
        [SerializeField] private GameObject consoleEditPrompts;

        [Header("Buttons")]
        [SerializeField] private GameObject buttonsContainer;
        [SerializeField] private Button editButton;
        [SerializeField] private Button removeButton;
        [SerializeField] private Button closeButton;

        [Header("Warnings")]
        [SerializeField] private GameObject criticalWarning;

        [Header("Slider")]
        [SerializeField] private Slider progressSlider;

        [Header("Tween")]
        [SerializeField] private bool doTween;

        /// <summary>
        /// Set only through SetBlueprint. It can be non-null while BuildingObject is null, but
        /// clearing it also clears BuildingObject.
        /// </summary>
        public Blueprint Blueprint { get; private set; }
        /// <summary>
        /// Reads through BuildingObject, so it is valid only while a building object is set.
        /// RefreshBuildingInfo reads it only after isRebuild has confirmed that.
        /// </summary>
        public Building Building { get { return BuildingObject.building; } }
        public BuildingObject BuildingObject { get; private set; }
        /// <summary>
        /// Mirrors wasActive, which both SetActive and SetBlueprint update. After
        /// SetBlueprint(null) it is false even though the GameObject stays active while it slides
        /// out.
        /// </summary>
        public bool IsActive { get { return wasActive; } }
        /// <summary>
        /// True only for a placed object whose building is already in the agency's list. An object
        /// not yet in the list is treated as new construction, which changes the cost key, the cost
        /// value and which issue checks run.
        /// </summary>
        private bool isRebuild { get { return BuildingObject != null && agency.buildings.Contains(BuildingObject.building); } }
        /// <summary>
        /// Reflects whether the last RefreshIssueText left an issue showing, so it is current only
        /// after RefreshPrompts has run.
        /// </summary>
        public bool CanBuild { get { return !buildingIssueTextSetter.gameObject.activeSelf; } }

        private Tween tween;
        /// <summary>
        /// The last shown or hidden state. SetBlueprint compares against it so the slide plays only
        /// on a change.
        /// </summary>
        private bool wasActive;
        /// <summary>
        /// Pooled rows keyed by unmet dependency id.
        /// </summary>
        private MonoBehaviourPooler<string, TextSetter> requirementList;
        /// <summary>
        /// Pooled rows keyed by adjacency link.
        /// </summary>
        private MonoBehaviourPooler<Building.AdjacencyLink, BuildingModifierElement> modifierList;
        /// <summary>
        /// Scratch list reused across refreshes and cleared before each fill.
        /// </summary>
        private List<string> requirements = new List<string>();
        private List<Building.AdjacencyLink> adjacencyLinks = new List<Building.AdjacencyLink>();

        /// <summary>
        /// Moves the panel's anchored x to 0 with an ease-out over the given seconds. When doTween
        /// is off, the panel stays wherever its layout puts it.
        /// </summary>
        private void TweenIn(float duration)
        {
            if (!doTween)
                return;
            GetComponent<RectTransform>().DOAnchorPosX(0, duration).SetEase(Ease.OutQuad);
        }

        /// <summary>
        /// Moves the anchored x to 756 in the same way. The GameObject itself is left active.
        /// </summary>
        private void TweenOut(float duration)
        {
            if (!doTween)
                return;
            GetComponent<RectTransform>().DOAnchorPosX(756f, duration).SetEase(Ease.OutQuad);
        }

        /// <summary>
        /// Creates the pools before any refresh can use them, hooks up the buttons, and starts the
        /// panel at its tweened-out position.
        /// </summary>
        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            // The modifier pool is built only when both the prefab and the parent are assigned.
            // RefreshModifierList returns early while it is null.
            if (modifierListPrefab != null && modifierListParent != null)
            {
                modifierList = new MonoBehaviourPooler<Building.AdjacencyLink, BuildingModifierElement>(modifierListPrefab, modifierListParent);
                // The prefab is hidden after being handed to the pool, so it never shows as a
                // stray row.
                modifierListPrefab.gameObject.SetActive(false);
            }
            if (buildingRequirementTextSetter != null)
            {
                // The requirement text setter acts as its own pool template, cloned into its
                // parent. The original is then hidden so only pooled rows appear.
                requirementList = new MonoBehaviourPooler<string, TextSetter>(buildingRequirementTextSetter, buildingRequirementTextSetter.transform.parent);
                buildingRequirementTextSetter.gameObject.SetActive(false);
            }

            if (editButton != null)
                editButton.onClick.AddListener(Edit);
            if (removeButton != null)
                removeButton.onClick.AddListener(Delete);
            if (closeButton != null)
                closeButton.onClick.AddListener(GoBack);

            // A duration of 0 is passed, so the slide out is given no easing time.
            TweenOut(0);

            BaseInteractableGridObject.onBaseInteractableUpdated += BaseInteractableGridObject_OnBaseInteractableUpdated;
        }

        private void BaseInteractableGridObject_OnBaseInteractableUpdated(BaseInteractableGridObject baseObject)
        {
        }

        /// <summary>
        /// Recording the state keeps SetBlueprint's transition check in step. For example, after
        /// SetActive(false), a later SetBlueprint with a blueprint sees a change, reactivates the
        /// object and tweens in. After SetActive(true), it skips the tween.
        /// </summary>
        public override void SetActive(bool isActive)
        {
            base.SetActive(isActive);
            wasActive = isActive;
        }

        /// <summary>
        /// Returns early when the same object is passed with forceRefresh false. Otherwise it
        /// stores the object and always calls SetBlueprint with forceRefresh true, so the panel
        /// redraws even if the blueprint is unchanged. A null object leads to SetBlueprint(null),
        /// which hides the panel.
        /// </summary>
        public void SetBuildingObject(BuildingObject buildingObject, bool forceRefresh = true)
        {
            if (BuildingObject == buildingObject && !forceRefresh)
                return;

            BuildingObject = buildingObject;

            if (buildingObject != null)
            {
                SetBlueprint(buildingObject.building.Blueprint, true);
            }
            else
            {
                SetBlueprint(null, true);
            }
        }

        public void SetBlueprint(Blueprint blueprint, bool forceRefresh = true)
        {
            if (Blueprint == blueprint && !forceRefresh)
                return;

            Blueprint = blueprint;
            // Keeps BuildingObject in step with the blueprint, so a hidden panel holds no
            // building.
            if (blueprint == null)
                BuildingObject = null;

            bool isActive = blueprint != null;
            // Only a switch between shown and hidden triggers the slide. Swapping one blueprint
            // for another while shown skips this block and goes straight to the refreshes.
            if (isActive != wasActive)
            {
                wasActive = isActive;

                if (!isActive)
                {
                    TweenOut(0.25f);
                    // Hiding returns before the refreshes, so the last contents stay in place
                    // while the panel slides out.
                    return;
                }
                else
                {
                    // Reactivates the object in case SetActive(false) had turned it off.
                    gameObject.SetActive(true);
                    TweenIn(0.25f);
                }
            }

            // Order matters. RefreshBuildingInfo may write the critical-building message into the
            // issue text, and RefreshPrompts runs last so that RefreshIssueText can keep or
            // replace that message.
            RefreshPreview();
            RefreshBuildingInfo();
            RefreshRequirementsList();
            RefreshPrompts();
        }

        public void SetCloseButtonActive(bool isActive)
        {
            if (closeButton)
                closeButton.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// If no sprite is found for the blueprint id, the previous sprite stays.
        /// </summary>
        private void RefreshPreview()
        {
            if (buildingPreview && ViewData.TryGetBuildingSprite(Blueprint.id, out var buildingSprite))
            {
                buildingPreview.sprite = buildingSprite;
            }
        }

        /// <summary>
        /// Localisation keys are built from the blueprint id. An id "Mine" gives "Name_Mine",
        /// "Base_Screen_Description_Mine" and "Description_Mine". The "value" placeholder is filled
        /// with the effect strength only when the blueprint has an effect; otherwise no variables
        /// are passed.
        /// </summary>
        private void RefreshBuildingInfo()
        {
            if (Blueprint == null)
                return;

            string buildingName = ScriptableObjectSingleton<Localisation>.instance.Localise($"Name_{Blueprint.id}");
            buildingNameTextSetter.text = buildingName;
            buildingDescriptionTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise($"Base_Screen_Description_{Blueprint.id}", Blueprint.effect != null ? new Dictionary<string, string>() { { "value", Blueprint.effect.strength.ToString() } } : null);
            if(buildingEffectDescriptionTextSetter)
                buildingEffectDescriptionTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise($"Description_{Blueprint.id}", Blueprint.effect != null ? new Dictionary<string, string>() { { "value", Blueprint.effect.strength.ToString() } } : null);

            // A placed building counts as still being built while its age is below the agency's
            // build time. With a build time of 6 and an age of 2, this is true.
            bool doingRebuild = isRebuild && Building.age < Simulation.GetAgencyBuildingBuildTime(agency, Blueprint);
            // && binds before ||. Build time shows for a new building outside the selected state,
            // or for any building still under construction. A complete placed building in the
            // selected state hides it.
            buildTimeTextSetter.gameObject.SetActive(!Screen.IsBuildingSelectedState && !isRebuild || doingRebuild);
            if (doingRebuild)
            {
                // Shows the remaining turns. With a build time of 6 and an age of 2, it shows 4.
                buildTimeTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Remaining_Time_Header") + " " + Data.instance.FormatTurnDuration(Simulation.GetAgencyBuildingBuildTime(agency, Blueprint) - Building.age, true);
                if (progressSlider != null)
                {
                    progressSlider.gameObject.SetActive(true);
                    // The float cast keeps the division from truncating when both values are
                    // integers. Age 2 of 6 gives about 0.33 rather than 0.
                    float n = (float)Building.age / Simulation.GetAgencyBuildingBuildTime(agency, Blueprint);
                    progressSlider.value = n;
                    print(progressSlider.value);
                }
            }
            else
            {
                // Otherwise it shows the full build time and hides the slider.
                buildTimeTextSetter.text = Data.instance.FormatTurnDuration(Simulation.GetAgencyBuildingBuildTime(agency, Blueprint), true);
                if (progressSlider != null)
                {
                    progressSlider.gameObject.SetActive(false);
                }
            }

            if (buildCostTextSetter != null)
            {
                // In the selected state the cost row is hidden, but its text is still written. A
                // rebuild uses the rebuild key and asks the simulation for the rebuild cost.
                buildCostTextSetter.gameObject.SetActive(!Screen.IsBuildingSelectedState);
                buildCostTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise(isRebuild ? "Building_Cost_Rebuild" : "Building_Cost") + " " + Data.instance.FormatCost(Simulation.GetAgencyBuildingCost(agency, Blueprint, isRebuild), false, false);
            }
            // A critical blueprint writes its message into the shared issue text and shows the
            // warning parent. The later RefreshIssueText decides whether that message survives.
            if (Blueprint.isCritical)
            {
                if (buildingIssueTextSetter && criticalWarningTextParent)
                {
                    criticalWarningTextParent.SetActive(true);
                    buildingIssueTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Building_CannotRemoveCriticalBuildings");
                }
            }
            else if (!Blueprint.isCritical && criticalWarningTextParent)
            {
                criticalWarningTextParent.SetActive(false);
            }
            // Counts the agency's buildings with the same blueprint id, ignoring case and
            // regardless of completion. Two placed against a limit of 3 fills "current" with 2 and
            // "limit" with 3.
            int currentBuildingCount = agency.buildings.Count(building => string.Equals(building.Blueprint.id, Blueprint.id, StringComparison.OrdinalIgnoreCase));
            int buildingCountLimit = Simulation.GetAgencyBuildingLimit(agency, Blueprint);

            buildingLimitValueTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Building_LimitValues", new Dictionary<string, string>()
            {
                {"current", currentBuildingCount.ToString()},
                {"limit", buildingCountLimit.ToString()}
            });
            buildingUpkeepCostTextSetter.text = string.Format("{0}", Data.instance.FormatCost(Simulation.GetAgencyBuildingUpkeepCost(agency, Blueprint), false, false));
        }

        /// <summary>
        /// Lists each dependency with no complete building yet. The requirement parent is shown
        /// first and then hidden again when nothing is missing.
        /// </summary>
        private void RefreshRequirementsList()
        {
            if (requirementTextParent)
            {
                requirementTextParent.SetActive(true);
            }

            if (requirementList == null)
                return;

            if (Blueprint == null)
            {
                // With no blueprint, the pool is called with no items.
                requirementList.SetActive();
                return;
            }

            requirements.Clear();
            foreach (string dependency in Blueprint.dependencies)
            {
                // Blank entries in the dependency list are ignored.
                if (string.IsNullOrEmpty(dependency))
                    continue;

                //check if the building you need is already complete
                if (!agency.buildings.Any(building => building.blueprintId == dependency && building.IsComplete))
                {
                    // The match on blueprintId is exact, unlike the case-insensitive count above.
                    // For dependencies "A", "" and "B", where A is complete and B is still being
                    // built, only B is listed.
                    requirements.Add(dependency);
                }
            }

            //hides it if there are no requirements
            if (requirements.Count > 0 && requirementTextParent)
            {
                requirementTextParent.SetActive(true);
            }
            else if (requirementTextParent)
            {
                requirementTextParent.SetActive(false);
            }

            // First sets which items have active rows, then fills each active row.
            requirementList.SetActive(requirements);
            requirementList.MapActive(RefreshRequirementListElement);


        }

        /// <summary>
        /// Each row shows the requirements prefix followed by the dependency's localised name. It
        /// also reactivates the template's parent, which is the row container.
        /// </summary>
        private void RefreshRequirementListElement(string dependency, TextSetter textSetter)
        {
            string buildingName = ScriptableObjectSingleton<Localisation>.instance.Localise($"Building_Requirements") + " " + ScriptableObjectSingleton<Localisation>.instance.Localise($"Name_{dependency}");
            textSetter.text = buildingName;
            buildingRequirementTextSetter.transform.parent.gameObject.SetActive(true);
        }

        /// <summary>
        /// Gathers the adjacency links between the shown building and each agency building, and
        /// shows one row per link. The title is shown only when at least one link exists.
        /// </summary>
        private void RefreshModifierList()
        {
            if (modifierList == null)
                return;

            if (BuildingObject == null)
            {
                // With no building object, the title is hidden and all rows are released.
                if (modifierListTitle)
                {
                    modifierListTitle.gameObject.SetActive(false);
                }
                modifierList.SetActive();
                return;
            }

            adjacencyLinks.Clear();
            foreach (Building building in agency.buildings)
            {
                if (Building.TryGetAdjacencyLink(Building, building, out Building.AdjacencyLink link, true))
                {
                    adjacencyLinks.Add(link);
                }
            }

            if (modifierListTitle)
            {
                modifierListTitle.gameObject.SetActive(adjacencyLinks.Count > 0);
            }
            modifierList.SetActive(adjacencyLinks);
            modifierList.MapActive(RefreshModifierListElement);

            modifierListParent.gameObject.SetActive(true);
        }

        private void RefreshModifierListElement(Building.AdjacencyLink adjacencyLink, BuildingModifierElement element)
        {
            // The bonus amount comes from the simulation. The sign is written explicitly before
            // the absolute value: -3 gives "-3", 0 gives "+0" and 5 gives "+5".
            int value = Simulation.GetAgencyAdjacencyLinkBonus(agency, adjacencyLink.bonus);
            string prefix = value >= 0 ? "+" : "-";
            string valueText = prefix + Mathf.Abs(value);

            string buildingModifierText = ScriptableObjectSingleton<Localisation>.instance.Localise($"Building_Effect_{adjacencyLink.bonus.effect.type}", new Dictionary<string, string>() { { "value", valueText } });
            element.buildingModifierText = buildingModifierText;


            // Colouring follows whether the effect is negative, not the sign of the number.
            element.SetState(adjacencyLink.bonus.effect.IsEffectNegative() ? BuildingModifierElement.EState.Negative : BuildingModifierElement.EState.Positive);
        }

        /// <summary>
        /// Checks issues in a fixed order and shows only the first one found, returning true when
        /// an issue is showing. The limit, income and unlock checks apply only to new construction;
        /// affordability applies to both cases, using the rebuild cost for a rebuild. A new
        /// building that is both at its limit and unaffordable shows only the limit message.
        /// </summary>
        private bool RefreshIssueText()
        {
            if (!buildingIssueTextSetter)
                return false;

            if (Blueprint == null)
            {
                buildingIssueTextSetter.text = string.Empty;
                buildingIssueTextSetter.gameObject.SetActive(false);
                return false;
            }
            if (!isRebuild && Simulation.GetAgencyIsBuildingLimitReached(agency, Blueprint))
            {
                buildingIssueTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Building_BuildingLimitReached");
                buildingIssueTextSetter.gameObject.SetActive(true);
                return true;
            }
            if (!Simulation.GetAgencyIsBuildingAffordable(agency, Blueprint, isRebuild))
            {
                if (isRebuild)
                {
                    // For a rebuild the message includes the required rebuild cost as "value".
                    buildingIssueTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Building_InsufficientFunds_Edit", new Dictionary<string, string>() { { "value", Simulation.GetAgencyBuildingCost(agency, Blueprint, true).ToString() } });
                }
                else
                {
                    buildingIssueTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Building_InsufficientFunds");
                }
                buildingIssueTextSetter.gameObject.SetActive(true);
                return true;
            }
            if (!isRebuild && !Simulation.GetAgencyIsBuildingSustainable(agency, Blueprint))
            {
                buildingIssueTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Building_InsufficientIncome");
                buildingIssueTextSetter.gameObject.SetActive(true);
                return true;
            }
            if (!isRebuild && !Simulation.GetAgencyIsBlueprintUnlocked(agency, Blueprint))
            {
                buildingIssueTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Building_BuildingDependency");
                buildingIssueTextSetter.gameObject.SetActive(true);
                return true;
            }
            // When there is a critical-warning parent and the blueprint is critical, the text is
            // left as is, so a critical-building message written earlier stays visible.
            if (!criticalWarningTextParent || !Blueprint.isCritical)
            {
                buildingIssueTextSetter.text = string.Empty;
                buildingIssueTextSetter.gameObject.SetActive(false);
            }
            return false;
        }

        /// <summary>
        /// The edit and console prompts follow the edit state, and the buttons follow the selected
        /// state. The edit button is disabled, and its dynamic text hidden, while an issue shows.
        /// </summary>
        private void RefreshPrompts()
        {
            if (Blueprint == null)
                return;

            if (standaloneEditPrompts)
            {
                standaloneEditPrompts.SetActive(Screen.IsBuildingEditState);
            }
            if (consoleEditPrompts)
            {
                consoleEditPrompts.SetActive(Screen.IsBuildingEditState);
            }
            if (buttonsContainer)
            {
                buttonsContainer.SetActive(Screen.IsBuildingSelectedState);
            }

            bool hasIssueText = RefreshIssueText();
            if (editButton)
            {
                editButton.interactable = !hasIssueText;
                if (editButtonDynamicText)
                {
                    editButtonDynamicText.gameObject.SetActive(!hasIssueText);
                }
            }
            if (removeButton)
            {
                // Uses the placed building's blueprint when there is one, else the shown
                // blueprint.
                bool canRemove = !(BuildingObject != null ? Building.Blueprint : Blueprint).isCritical;
                removeButton.interactable = canRemove;
                // When a critical warning object exists, the remove button is swapped for the
                // warning instead of only being made non-interactable.
                if (criticalWarning)
                {
                    removeButton.gameObject.SetActive(canRemove);
                    criticalWarning.gameObject.SetActive(!canRemove);
                }
            }
        }

        /// <summary>
        /// Does nothing without a building object. The object is cached so the callback returns to
        /// the selected state for the same object, even if BuildingObject has changed by then.
        /// </summary>
        public void Edit()
        {
            if (BuildingObject != null)
            {
                BuildingObject buildingObjectCached = BuildingObject;
                Screen.EnterBuildingEditState(true, BuildingObject, () =>
                {
                    Screen.EnterBuildingSelectedState(buildingObjectCached);
                });
            }
        }

        /// <summary>
        /// Deletion is handled by the edit element, which is first given this panel's building
        /// object.
        /// </summary>
        public void Delete()
        {
            Screen.buildingEditElement.SetBuildingObject(BuildingObject);
            Screen.buildingEditElement.Delete();
        }

        /// <summary>
        /// Needs a building object set. A building not yet in the agency's list, or any building
        /// while in edit mode, has its edit element reset before the screen returns to the main
        /// state.
        /// </summary>
        public void GoBack()
        {
            if (!agency.buildings.Contains(BuildingObject.building))
            {
                Screen.buildingEditElement.ResetBuildingObject();
            }
            else if (Screen.Mode == BaseScreen.EMode.BuildingEdit)
            {
                Screen.buildingEditElement.ResetBuildingObject();
            }
            Screen.EnterMainState();
        }
    }
}
