/*
 * Abstract base for a mission-plan element that builds a payload or vehicle. It wires the edit,
 * build and scrap buttons to abstract handlers that subclasses implement, and it exposes setters
 * that push a name, preview texture, trait, reliability, cost, progress and remaining time into
 * child widgets. SetConstuctionState chooses which of the confirm, cancel and scrap buttons is
 * visible. AstroInitialise must run before any button responds, because it attaches the listeners
 * and registers for the controller's GUI callback. Subclasses that draw IMGUI call
 * DrawConstructionTraitPicker, which lists eligible construction traits and, on a click, assigns a
 * copy to the mission's payload or vehicle.
 */
using System.Collections.Generic;
using System.Linq;
using Valrovel.Model.ConstructionTraits;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public abstract class MissionPlanConstruction : MissionPlanScreenElement
    {
        /// <summary>
        /// Each state maps to one visible button in SetConstuctionState: Confirm shows confirm,
        /// Constructing shows cancel, and Ready shows scrap.
        /// </summary>
        public enum EConstructionState
        {
            Confirm,
            Constructing,
            Ready
        }

        // View State //

        [Header("View State")] public UIViewState viewState;

        // Build Elements //

        [Header("Build Elements")] public GameObject buildObject;

        public Button buildEditButton;

        // Info Elements //

        [Header("Info Elements")] public GameObject infoObject;

        public TextSetter infoPreviewHeader;

        public RawImage infoPreview;

        public Button infoPreviewEditButton;

        public ConstructionReport constructionReport;

        // Construction Status //

        [Header("Construction Status")] public Button confirmConstructionButton;

        public AutoLocalise confirmConstructionText;
        [Space] public Button cancelConstructionButton;

        public AutoLocalise cancelConstructionText;

        public Slider constructionProgressSlider;

        // Recycle Elements //
        [Space] public Button scrapButton;

        public AutoLocalise scrapText;

        // Variables //

        protected Mission mission;

        protected bool showConstructionTraitSelector;

        /// <summary>
        /// Kept between IMGUI passes because BeginScrollView returns the updated offset, which must
        /// be fed back on the next pass or the list would snap back to the top.
        /// </summary>
        private Vector2 scrollPos;

        // Methods //

        public abstract void OnEdit();

        public abstract void OnBuild();

        public abstract void OnScrap();

        /// <summary>
        /// Each call adds another set of listeners, so a second call would make one click run a
        /// handler twice. Both edit buttons share OnEdit, and the cancel and scrap buttons both
        /// route to OnScrap.
        /// </summary>
        public override void AstroInitialise(Controller astroController, MissionPlanScreen screen)
        {
            base.AstroInitialise(astroController, screen);

            buildEditButton.onClick.AddListener(OnEdit);
            infoPreviewEditButton.onClick.AddListener(OnEdit);
            confirmConstructionButton.onClick.AddListener(OnBuild);
            cancelConstructionButton.onClick.AddListener(OnScrap);
            scrapButton.onClick.AddListener(OnScrap);

            // Registers for the controller's GUI callback so this element receives IMGUI passes.
            Controller.onGUI += OnSafeGUIInternal;
        }

        public override void SetActive(bool isActive)
        {
            base.SetActive(isActive);
        }

        /// <summary>
        /// Confirm takes priority: it is clicked if shown and interactable, otherwise the edit
        /// button is tried, and if neither qualifies the gamepad press does nothing.
        /// </summary>
        public override void GamepadConfirmAction()
        {
            if (confirmConstructionButton.isActiveAndEnabled && confirmConstructionButton.IsInteractable())
            {
                confirmConstructionButton.onClick.Invoke();
            }
            else if (buildEditButton.isActiveAndEnabled && buildEditButton.IsInteractable())
            {
                buildEditButton.onClick.Invoke();
            }
        }

        public void SetPreviewName(string name)
        {
            infoPreviewHeader.text = name;
        }

        public void SetPreviewTexture(Texture2D texture)
        {
            infoPreview.texture = texture;
            // Disabling the RawImage when the texture is null avoids drawing a plain white box in
            // its place.
            infoPreview.enabled = texture != null;
        }

        public void SetContructionTrait(ConstructionTrait constructionTrait, string type = "")
        {
            constructionReport.SetContructionTrait(constructionTrait, type);
        }

        public void SetReliability(int reliability)
        {
            constructionReport.SetReliability(reliability);
        }

        public void SetReliabilityTag(string localisationTag)
        {
            constructionReport.SetReliabilityTag(localisationTag);
        }

        public void SetCost(int cost)
        {
            // The cost is formatted by Data.instance.FormatCost and fed into the "value" variable
            // of the localised confirm label.
            confirmConstructionText.variables.Set(
                "value", Data.instance.FormatCost(cost, false, false));
        }

        public void SetConstructionProgress(float progress)
        {
            constructionProgressSlider.value = progress;
        }

        public void SetConstructionTimeRemaining(int months)
        {
            // Feeds the "months" variable of the localised cancel label.
            cancelConstructionText.variables.Set("months", months);
        }

        // Confirm, Constructing, Ready
        public void SetConstuctionState(EConstructionState state)
        {
            // Exactly one of the three buttons is active for each state, and a value outside the
            // enum leaves the buttons as they were.
            switch (state)
            {
                case EConstructionState.Confirm:
                    confirmConstructionButton.gameObject.SetActive(true);
                    cancelConstructionButton.gameObject.SetActive(false);
                    scrapButton.gameObject.SetActive(false);
                    break;
                case EConstructionState.Constructing:
                    confirmConstructionButton.gameObject.SetActive(false);
                    cancelConstructionButton.gameObject.SetActive(true);
                    scrapButton.gameObject.SetActive(false);
                    break;
                case EConstructionState.Ready:
                    confirmConstructionButton.gameObject.SetActive(false);
                    cancelConstructionButton.gameObject.SetActive(false);
                    scrapButton.gameObject.SetActive(true);
                    break;
            }
        }

        public void SetScrapTag(string tag)
        {
            scrapText.tag = tag;
        }

        // IMGUI
        private void OnSafeGUIInternal(Rect screenRect)
        {
        }

        // Derived GUI.
        protected virtual void OnSafeGUI(Rect screenRect)
        {
        }

        /// <summary>
        /// Returns without drawing when there is no mission, or when the requested slot (payload or
        /// vehicle) is not set on it.
        /// </summary>
        protected void DrawConstructionTraitPicker(ConstructionTrait.EType type, Rect position)
        {
            if (mission == null)
            {
                return;
            }

            if (type == ConstructionTrait.EType.Payload && mission.Payload == null)
            {
                return;
            }

            if (type == ConstructionTrait.EType.Vehicle && mission.vehicle == null)
            {
                return;
            }

            List<ConstructionTrait> constructionTraits = new List<ConstructionTrait>();
            // A trait is offered only if its type matches, the agency's era and the universe turn
            // have reached its own, its weighting is positive, and it reports itself valid for
            // this agency, simulation, mission, payload and vehicle.
            foreach (var ct in simulation.gamedata.constructionTraits)
            {
                if (ct.Type == type && ct.Era <= agency.era && ct.Turn <= simulation.universe.turn &&
                    ct.Weighting > 0 && ct.IsValid(agency, simulation, mission, mission.Payload, mission.vehicle))
                {
                    constructionTraits.Add(ct);
                }
            }

            Rect listRect = new Rect();
            listRect.width = position.width + 10;
            // Rows are 20 high and spaced 22 apart, so the content height is the count times 22.
            // The content is also 10 wider than the view.
            listRect.height = constructionTraits.Count * 22;
            Rect listItemRect = new Rect();
            listItemRect.width = position.width;
            listItemRect.height = 20;

            float listHeight = position.height;
            // The view shrinks to fit the content and moves down by the freed space, so its bottom
            // edge stays in place. For example, a 200-high area with 5 traits gives a 110-high
            // list shifted down by 90.
            position.height = Mathf.Min(position.height, listRect.height);
            position.y += listHeight - position.height;



            scrollPos = UnityEngine.GUI.BeginScrollView(position, scrollPos, listRect, GUIStyle.none, UnityEngine.GUI.skin.verticalScrollbar);
            foreach (var ct in constructionTraits)
            {
                if (UnityEngine.GUI.Button(listItemRect, ct.Id))
                {
                    // The selected entry is copied before it is assigned, and the setters below
                    // act on that copy rather than on the gamedata list entry.
                    ConstructionTrait copy = ct.Copy();
                    switch (type)
                    {
                        case ConstructionTrait.EType.Payload:
                            mission.payload.ConstructionTrait = copy;
                            break;
                        case ConstructionTrait.EType.Vehicle:
                            mission.vehicle.ConstructionTrait = copy;
                            break;
                    }

                    copy.SetAgency(agency);
                    if (mission.IsJointMission)
                    {
                        copy.SetJointAgency(mission.templateInstance.jointMission.friendlyAgency);
                    }


                    // A trait with any crew-based effect gets a random astronaut from the agency.
                    // With no astronauts, no crew member is set.
                    if (copy.HasEffect(ConstructionTraitEffect.EType.CrewXLaunchReliability) ||
                        copy.HasEffect(ConstructionTraitEffect.EType.CrewXPayloadReliability) ||
                        copy.HasEffect(ConstructionTraitEffect.EType.CrewXScience) || copy.HasEffect(
                            ConstructionTraitEffect.EType.CrewXSupport))
                    {
                        if (agency.astronauts.Count > 0)
                        {
                            copy.SetCrewMember(agency.astronauts.RandomElement());
                        }
                    }

                    // Re-applies the mission through SetMission so the element reflects the newly
                    // assigned trait.
                    SetMission(mission);
                }

                // Moves to the next row. The step of 22 matches the spacing used for the content
                // height.
                listItemRect.y += 22;
            }

            UnityEngine.GUI.EndScrollView();
        }
    }
}
