/*
 * Drives the payload selection screen. Setup stores the mission and callbacks, switches to the
 * vehicle hangar scene and builds a PayloadSelectState whose events refresh the stats panel, the
 * continue cost label, the shown payload model and its variant swatch. Button clicks and mapped UI
 * actions pass through guards that return while the state's BlockInput flag is set, then go to the
 * standard selector or the advanced view depending on View. Switching view cross-fades two canvas
 * groups, enables only that view's elements and toggles the hangar preview rotator.
 * AstroInitialise must run before Setup, and Setup before any input handler, because the handlers
 * read payloadState.
 */
using System;
using System.Collections.Generic;
using Valrovel.Model.Modifiers;
using Valrovel.Tutorial;
using Valrovel.Tutorial.Tooltips;
using Valrovel.View.Payload;
using Valrovel.View.VehicleHangar;
using DG.Tweening;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XNode;

namespace Valrovel.View
{
    public class PayloadSelectScreen : AstroViewElement, IHeaderData, IFooterData, IDataBinding<Agency>, IDataBinding<Data.Payload>, IDataBinding<Mission>, IDataBinding<List<ValueModifier>>, ITutorialBackground
    {
        /// <summary>
        /// Which panel is shown: Standard pairs with the basic canvas group and the stats, selector
        /// and request modifier elements, and Advanced pairs with the advanced canvas group and the
        /// advanced view.
        /// </summary>
        public enum EView
        {
            Standard,
            Advanced
        }

        /// <summary>
        /// MissionFlow shows the briefing, launch dates and continue buttons and allows payload and
        /// variant changes; Preview hides those buttons and the payload and variant handlers ignore
        /// input.
        /// </summary>
        public enum Mode
        {
            MissionFlow,
            Preview
        }

        /// <summary>
        /// Set by OpenStandardView, OpenAdvancedView and ToggleShowStats, and read by Transition to
        /// decide which canvas group ends up visible.
        /// </summary>
        public EView View { get; private set; }

        /// <summary>
        /// Looked up from the scene controller on every access rather than cached.
        /// </summary>
        private VehicleHangarScene VehicleScene => astroController.scenes.GetController<VehicleHangarScene>();

        [Header("Elements")]
        [SerializeField] private PayloadSelectPayloadStats payloadStats = null;
        [SerializeField] private PayloadSelector payloadSelector = null;
        [SerializeField] private PayloadSelectRequestModifier requestModifier = null;
        [SerializeField] private PayloadAdvancedView advancedView = null;

        [Header("Animation")]
        [SerializeField] private float tweenTime = 0.25f;
        [SerializeField] private Ease tweenEase = Ease.InOutQuad;

        [Header("State")]
        [SerializeField] private Button showStatsButton = null;
        [SerializeField] private Button hideStatsButton = null;
        [SerializeField] private CanvasGroup basicCanvasGroup = null;
        [SerializeField] private CanvasGroup advancedCanvasGroup = null;

        [Header("Footer")]
        [SerializeField] private Button backButton = null;
        [SerializeField] private Button briefingButton = null;
        [SerializeField] private Button launchDatesButton = null;
        [SerializeField] private Button continueButton = null;
        [SerializeField] private LocalisationVariables continueVariables = null;

        [Header("Vehicle Hangar Scene")]
        [SerializeField] private VehiclePreviewRotator.ScreenInputRegion mainInteractionRegion = null;
        [SerializeField] private VehiclePreviewRotator.ScreenInputRegion previewInteractionRegion = null;

        [Header("Tooltips")]
        [SerializeField] private Color tooltipBackgroundColor = Color.black;

        /// <summary>
        /// Created anew by each Setup call; its BlockInput flag gates every input handler, and
        /// Transition holds it true for the length of an animated view change.
        /// </summary>
        private PayloadSelectState payloadState = null;

        private Mission mission = null;
        private Action onBack = null;
        private Action onContinue = null;

        /// <summary>
        /// Every view element, so that SetInteractionElements can disable the ones that do not
        /// belong to the current view.
        /// </summary>
        private IPayloadSelectElement[] allElements = null;

        /// <summary>
        /// Non-null only while an animated transition runs; cleared by the sequence's completion
        /// callback or by an instant transition.
        /// </summary>
        private Tween transitionTween = null;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            backButton.onClick.AddListener(Back);
            continueButton.onClick.AddListener(Continue);
            briefingButton.onClick.AddListener(ViewBriefing);
            showStatsButton.onClick.AddListener(ToggleShowStats);
            hideStatsButton.onClick.AddListener(ToggleShowStats);

            // Each action is registered for the modes listed after its handler, so continue,
            // variant and briefing exist only in MissionFlow. Back, continue and briefing go
            // through InvokeIfEnabled with the matching button rather than calling the handler
            // directly.
            SetAction(UIAction.Navigate_Cancel, () => InvokeIfEnabled(backButton, true), Mode.MissionFlow, Mode.Preview);
            SetAction(UIAction.Navigate_Additional_Action_1, () => InvokeIfEnabled(continueButton, true), Mode.MissionFlow);
            SetAction(UIAction.Navigate_Additional_Action_9, PreviousPayload, Mode.MissionFlow, Mode.Preview);
            SetAction(UIAction.Navigate_Additional_Action_8, NextPayload, Mode.MissionFlow, Mode.Preview);
            SetAction(UIAction.Navigate_Tab_Prev, PreviousVariant, Mode.MissionFlow);
            SetAction(UIAction.Navigate_Tab_Next, NextVariant, Mode.MissionFlow);
            SetAction(UIAction.Navigate_Alt_Left, PreviousPhase, Mode.MissionFlow, Mode.Preview);
            SetAction(UIAction.Navigate_Alt_Right, NextPhase, Mode.MissionFlow, Mode.Preview);
            SetAction(UIAction.Navigate_Additional_Action_6, () => InvokeIfEnabled(briefingButton, true), Mode.MissionFlow);
            SetAction(UIAction.Navigate_Additional_Action_2, ToggleShowStats, Mode.MissionFlow, Mode.Preview);

            // This order is the order in which SetInteractionElements visits elements when
            // disabling them.
            allElements = new IPayloadSelectElement[]
            {
                payloadStats,
                payloadSelector,
                requestModifier,
                advancedView
            };

            // Only the selector and advanced view get one-time initialisation here; every element
            // receives the state later through Enable when its view opens.
            payloadSelector.Initialise();
            advancedView.Initialise();
        }

        protected override void OnVisible()
        {
            base.OnVisible();
            Refresh();
            RefreshGlyphs();
        }

        private void PreviousPayload()
        {
            // Payload cycling is ignored in Preview even though the action is registered for that
            // mode, and otherwise goes to whichever control owns the current view.
            if (payloadState.BlockInput || GetMode<Mode>() == Mode.Preview) { return; }

            if (View == EView.Advanced)
            {
                advancedView.PreviousPayload();
            }
            else
            {
                payloadSelector.PreviousPayload();
            }
        }

        private void NextPayload()
        {
            if (payloadState.BlockInput || GetMode<Mode>() == Mode.Preview) { return; }

            if (View == EView.Advanced)
            {
                advancedView.NextPayload();
            }
            else
            {
                payloadSelector.NextPayload();
            }
        }

        private void PreviousVariant()
        {
            // Same guards as the payload handlers, so in Preview the variant cannot be changed.
            if (payloadState.BlockInput || GetMode<Mode>() == Mode.Preview) { return; }

            if (View == EView.Advanced)
            {
                advancedView.PreviousVariant();
            }
            else
            {
                payloadSelector.PreviousVariant();
            }
        }

        private void NextVariant()
        {
            if (payloadState.BlockInput || GetMode<Mode>() == Mode.Preview) { return; }

            if (View == EView.Advanced)
            {
                advancedView.NextVariant();
            }
            else
            {
                payloadSelector.NextVariant();
            }
        }

        private void PreviousPhase()
        {
            // Phases can be stepped in both modes, but only the advanced view handles them, so in
            // the standard view the action does nothing.
            if (payloadState.BlockInput) { return; }

            if (View == EView.Advanced)
            {
                advancedView.PreviousPhase();
            }
        }

        private void NextPhase()
        {
            if (payloadState.BlockInput) { return; }

            if (View == EView.Advanced)
            {
                advancedView.NextPhase();
            }
        }

        public void Setup(Mode mode, Mission mission, Action onBack = null, Action onContinue = null)
        {
            // Either callback may be null: BackAction then falls back to Mission Control, and
            // Continue only commits the selection.
            this.mission = mission;
            this.onBack = onBack;
            this.onContinue = onContinue;

            // Mode must be set before SetPayloadModel below, which reads it to pick the
            // interaction region.
            SetMode(mode);

            // The hangar scene is switched to first because VehicleScene is used right after for
            // the background, the model and the swatches.
            astroController.scenes.Switch<VehicleHangarScene>();
            VehicleScene.SetBlueprintBackgroundIfNotOn();

            // mission must not be null, since its Payload seeds the state. Each call replaces the
            // previous state, and the handlers below are attached to the new object only.
            payloadState = new PayloadSelectState(agency, astroController.simulation, mission, mission.Payload);
            payloadState.OnStateChanged += payloadStats.Refresh;
            payloadState.OnStateChanged += state =>
            {
                continueVariables.Set("cost", Data.instance.FormatCost(state.Cost));
            };
            payloadState.OnPayloadChanged += SetPayloadModel;
            // The variant argument is not used; the swatch is reapplied from TempPayload rather
            // than CurrentPayload.
            payloadState.OnVariantChanged += variant =>
            {
                RefreshVariant(payloadState.TempPayload);
            };

            // Applied once by hand so the model, swatch and cost label are set before any state
            // event fires.
            SetPayloadModel(payloadState.CurrentPayload);
            RefreshVariant(payloadState.CurrentPayload);

            continueVariables.Set("cost", Data.instance.FormatCost(payloadState.Cost));

            // Each mode sets footer visibility and element modes, then opens the standard view
            // instantly.
            switch (mode)
            {
                case Mode.MissionFlow: SetupForMissionFlow(); break;
                case Mode.Preview: SetupForPreview(); break;
            }
        }

        protected override Mission GetTutorialPopupMission() => mission;

        private void SetupForMissionFlow()
        {
            SetFooterButtonsActive(true);

            payloadStats.SetMode(PayloadSelectPayloadStats.Mode.Default);
            payloadSelector.SetMode(PayloadSelector.Mode.Default);
            advancedView.SetMode(PayloadAdvancedView.Mode.Default);

            OpenStandardView(true);
        }

        private void SetupForPreview()
        {
            SetFooterButtonsActive(false);

            payloadStats.SetMode(PayloadSelectPayloadStats.Mode.Preview);
            payloadSelector.SetMode(PayloadSelector.Mode.Preview);
            advancedView.SetMode(PayloadAdvancedView.Mode.Preview);

            OpenStandardView(true);
        }

        /// <summary>
        /// instant skips the cross-fade; the setup paths use it so the screen appears already in
        /// its final layout.
        /// </summary>
        private void OpenStandardView(bool instant = false)
        {
            View = EView.Standard;
            Transition(instant);

            // Only the three standard elements receive the state, and the advanced view is
            // disabled.
            SetInteractionElements(payloadStats, payloadSelector, requestModifier);

            // The model can be rotated in the standard view; OpenAdvancedView turns the rotator
            // off.
            VehicleScene.SetPreviewRotatorActive(true);

            RefreshTutorialPopups();
        }

        private void OpenAdvancedView(bool instant = false)
        {
            View = EView.Advanced;
            Transition(instant);

            SetInteractionElements(advancedView);

            VehicleScene.SetPreviewRotatorActive(false);

            RefreshTutorialPopups();
        }

        private void SetPayloadModel(Data.Payload payload)
        {
            // Preview passes its own input region to the scene, while MissionFlow uses the main
            // one.
            var interactionRegion = GetMode<Mode>() == Mode.Preview ? previewInteractionRegion : mainInteractionRegion;
            VehicleScene.SetPayloadModel(payload, interactionRegion);
            VehicleScene.UpdateVehicleHeight(30f);
        }

        private void RefreshVariant(Data.Payload payload)
        {
            // Every active module renderer gets the payload's swatch, so the model shows the
            // chosen variant.
            foreach (var moduleView in VehicleScene.activeRenderers)
            {
                ViewData.ApplySwatchToPayload(moduleView, payload);
            }
        }

        private void ToggleShowStats()
        {
            if (payloadState.BlockInput) { return; }

            // View flips first, and the Open method then sets it again and starts a non-instant
            // transition; for example Standard becomes Advanced and the groups cross-fade over
            // tweenTime.
            View = View == EView.Advanced ? EView.Standard : EView.Advanced;

            if (View == EView.Advanced)
            {
                OpenAdvancedView();
            }
            else
            {
                OpenStandardView();
            }
        }

        private void Continue()
        {
            if (payloadState.BlockInput) { return; }

            // The selection is committed to the state before the continue callback runs.
            payloadState.SelectPayload();
            onContinue?.Invoke();
        }

        private void Back()
        {
            if (payloadState.BlockInput) { return; }

            onBack?.Invoke();
        }

        private void ViewBriefing()
        {
            if (payloadState.BlockInput) { return; }
        }

        private void SetFooterButtonsActive(bool active)
        {
            briefingButton.gameObject.SetActive(active);
            launchDatesButton.gameObject.SetActive(active);
            continueButton.gameObject.SetActive(active);
        }

        private void SetInteractionElements(params IPayloadSelectElement[] elements)
        {
            // Every element not in the passed list is disabled, and a null or empty list disables
            // all of them; then each passed element is enabled with the current state.
            foreach (var element in allElements)
            {
                if (elements == null
                    || elements.Length == 0
                    || (Array.IndexOf(elements, element) < 0 && element != null))
                {
                    element.Disable();
                }
            }

            if (elements != null)
            {
                foreach (var element in elements)
                {
                    element.Enable(payloadState);
                }
            }
        }

        private void Transition(bool instant = false)
        {
            // The instant path kills any running fade and sets active flags and alphas directly,
            // so Standard leaves basic active at alpha 1 and advanced inactive at alpha 0.
            if (instant)
            {
                if (transitionTween != null)
                {
                    transitionTween.Kill();
                    transitionTween = null;
                }

                basicCanvasGroup.gameObject.SetActive(View == EView.Standard);
                basicCanvasGroup.alpha = View == EView.Advanced ? 0f : 1f;

                advancedCanvasGroup.gameObject.SetActive(View == EView.Advanced);
                advancedCanvasGroup.alpha = View == EView.Advanced ? 1f : 0f;
            }
            else
            {
                // If a fade is already running it is left to finish and this call does nothing.
                if (transitionTween != null) { return; }

                // Both fades start at time zero and run together for tweenTime. With the default
                // 0.25, the incoming group is activated and input blocked at 0, and at 0.25 the
                // outgoing group is deactivated and input released.
                var sequence = DOTween.Sequence();

                if (View == EView.Advanced)
                {
                    sequence.InsertCallback(0f, () =>
                    {
                        advancedCanvasGroup.gameObject.SetActive(true);
                        payloadState.BlockInput = true;
                    });

                    sequence.Join(
                        advancedCanvasGroup.DOFade(1f, tweenTime)
                            .SetEase(tweenEase));

                    sequence.Join(
                        basicCanvasGroup.DOFade(0f, tweenTime)
                            .SetEase(tweenEase));

                    sequence.InsertCallback(tweenTime, () =>
                    {
                        basicCanvasGroup.gameObject.SetActive(false);
                        payloadState.BlockInput = false;
                    });
                }
                else
                {
                    sequence.InsertCallback(0f, () =>
                    {
                        basicCanvasGroup.gameObject.SetActive(true);
                        payloadState.BlockInput = true;
                    });

                    sequence.Join(
                        advancedCanvasGroup.DOFade(0f, tweenTime)
                            .SetEase(tweenEase));

                    sequence.Join(
                        basicCanvasGroup.DOFade(1f, tweenTime)
                            .SetEase(tweenEase));

                    sequence.InsertCallback(tweenTime, () =>
                    {
                        advancedCanvasGroup.gameObject.SetActive(false);
                        payloadState.BlockInput = false;
                    });
                }


                transitionTween = sequence;

                // Clearing the reference on completion lets the next animated transition start.
                transitionTween.onComplete += () => transitionTween = null;
            }
        }

        /// <summary>
        /// Without an onBack callback, going back opens Mission Control on planned missions for
        /// this mission at its payload state.
        /// </summary>
        public Action BackAction() => onBack ?? (() => MissionControl.Open(MissionControl.EState.PlannedMissions, mission, MissionPlanScreen.EState.Payload));

        public IFooterActionData ContinueAction() => default;

        string IHeaderData.GetTitle(out bool localise)
        {
            localise = true;
            return "Payload_Select_Title";
        }

        public bool ShowResources() => true;

        Agency IDataBinding<Agency>.GetBinding() => agency;

        /// <summary>
        /// The payload binding exposes TempPayload, not CurrentPayload.
        /// </summary>
        Data.Payload IDataBinding<Data.Payload>.GetBinding() => payloadState.TempPayload;

        Mission IDataBinding<Mission>.GetBinding() => mission;

        List<ValueModifier> IDataBinding<List<ValueModifier>>.GetBinding() => payloadState.GetModifiers();

        Color ITutorialBackground.GetBackgroundColor() => tooltipBackgroundColor;
    }
}
