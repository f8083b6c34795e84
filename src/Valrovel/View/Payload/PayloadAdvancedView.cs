/*
 * Shows one mission's payload choice: the payload name with previous and next controls, a row of
 * variant selectors, the payload's modules, and the current phase's objectives and resource
 * modifiers. Initialise must run once before Enable, because it builds the three poolers and hooks
 * up the buttons and the schedule's phase-change event that the refresh methods rely on. Enable
 * takes a PayloadSelectState that every later step both reads and updates. Changing payload or
 * variant writes to the state first, and RefreshPayload or RefreshVariant then redraws from it.
 * Each variant change redraws the module list, and each phase change redraws modules and
 * objectives together.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using static Valrovel.Data;
using System.Text;
using Valrovel.Model.PayloadVariation;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.Payload
{
    public class PayloadAdvancedView : MonoBehaviour, IPayloadSelectElement
    {
        /// <summary>
        /// Preview shows only the selected variant and hides the payload navigation and variant
        /// glyphs; Default shows everything and lets the player change both.
        /// </summary>
        public enum Mode { Default, Preview }

        [Header("Animation")]

        [SerializeField] private float tweenTime = 0.25f;
        [SerializeField] private Ease tweenEase = Ease.InOutQuad;

        [Header("Payload")]

        [SerializeField] private AutoLocalise payloadName;
        [SerializeField] private Button previousButton;
        [SerializeField] private Button nextButton;
        [SerializeField] private GameObject previousGlyph;
        [SerializeField] private GameObject nextGlyph;

        [Header("Variant")]

        [SerializeField] private PayloadSelectorVariant variantTemplate;
        [SerializeField] private RectTransform variantParent;
        [SerializeField] private LocalisationVariables variantName;
        /// <summary>
        /// Shown only when variants can be cycled, which means Default mode with more than one
        /// variant instance placed.
        /// </summary>
        [SerializeField] private GameObject[] glyphs;

        [Header("Modules")]

        [SerializeField] private PayloadSelectModule moduleTemplate;
        [SerializeField] private RectTransform moduleParent;

        [Header("Phases")]

        [SerializeField] private MissionScheduleView scheduleView;
        [SerializeField] private LocalisationVariables phaseName;
        [SerializeField] private PayloadSelectPhaseObjective objectiveTemplate;
        [SerializeField] private RectTransform objectiveParent;

        [SerializeField] private GameObject modifiersHeader;
        [SerializeField] private TextSetter modifiersTooltip;

        [Header("Colours")]

        [SerializeField] private Color colorA;
        [SerializeField] private Color colorB;

        [Header("Canvas Groups")]

        [SerializeField] private CanvasGroup mainCanvasGroup;

        private ReusableSimplePooler<PayloadSelectorVariant> variantPooler;
        private SimplePooler<PayloadSelectModule> modulesPooler;
        private SimplePooler<PayloadSelectPhaseObjective> objectivesPooler;

        private PayloadSelectState state;

        /// <summary>
        /// Position of the current payload in state.AvailablePayloads; PreviousPayload and
        /// NextPayload keep it between 0 and maxPayloadIndex.
        /// </summary>
        private int currentPayloadIndex;
        private int maxPayloadIndex;

        private Mode mode;

        /// <summary>
        /// Read at every refresh, so it has to be set before Enable to affect the first draw.
        /// </summary>
        public void SetMode(Mode mode) => this.mode = mode;

        public void Initialise()
        {
            // Six variant instances are prepared up front, and each one is handed SelectVariant as
            // its callback.
            variantPooler = new ReusableSimplePooler<PayloadSelectorVariant>(variantTemplate, variantParent, 6, (PayloadSelectorVariant i) =>
            {
                i.Initialise(SelectVariant);
            });

            modulesPooler = new SimplePooler<PayloadSelectModule>(moduleTemplate, moduleParent, 8);
            objectivesPooler = new SimplePooler<PayloadSelectPhaseObjective>(objectiveTemplate, objectiveParent, 2);

            previousButton.onClick.AddListener(PreviousPayload);
            nextButton.onClick.AddListener(NextPayload);

            // Whenever the schedule's active phase changes, the phase details and modules are
            // redrawn for the new index.
            scheduleView.OnActiveInstanceUpdate += RefreshPhaseDetails;
        }

        public void PreviousPayload()
        {
            // At the first payload nothing changes. Otherwise the state is updated before
            // redrawing, because RefreshPayload reads the name and variations from the state.
            if (currentPayloadIndex <= 0)
            {
                return;
            }

            currentPayloadIndex--;
            state.UpdatePayload(state.AvailablePayloads[currentPayloadIndex]);

            RefreshPayload(state);
        }

        public void NextPayload()
        {
            // At the last payload this is a no-op; for example, with three payloads
            // maxPayloadIndex is 2, and index 2 stays put.
            if (currentPayloadIndex >= maxPayloadIndex)
            {
                return;
            }

            currentPayloadIndex++;
            state.UpdatePayload(state.AvailablePayloads[currentPayloadIndex]);

            RefreshPayload(state);
        }

        public void Enable(PayloadSelectState state)
        {
            this.state = state;
            // With one payload this is 0 and with none it is -1; both hide the previous and next
            // controls in RefreshPayload, which is not run with none and no earlier choice.
            maxPayloadIndex = state.AvailablePayloads.Count - 1;

            currentPayloadIndex = 0;

            if (state.TempPayload != null)
            {
                // An earlier choice kept in the state is restored by finding its payload by id, so
                // the navigation buttons reflect its position.
                currentPayloadIndex = state.AvailablePayloads.FindIndex(p => p.id == state.TempPayload.id);

                RefreshPayload(state);
                RefreshVariant(state.TempPayload.SelectedVaration);
            }
            else if (state.AvailablePayloads.Count > 0)
            {
                // With no earlier choice, the first available payload becomes the temporary
                // choice; with no payloads at all, nothing payload-related is drawn here.
                state.UpdatePayload(state.AvailablePayloads[currentPayloadIndex]);

                RefreshPayload(state);
                RefreshVariant(state.TempPayload.SelectedVaration);
            }

            EnableCanvasGroup(mainCanvasGroup);

            // The schedule is pointed at the mission before RefreshPhaseDetails(0) draws the first
            // phase's name and objectives.
            scheduleView.Set(state.Mission);
            RefreshPhaseDetails(0);
        }

        private void RefreshPayload(PayloadSelectState state)
        {
            // The mission supplies the localisation tag for the chosen payload's name.
            payloadName.tag = state.Mission.PayloadLocalisationNameTag(state.TempPayload);

            // Navigation is hidden when there is at most one payload or in Preview. Otherwise both
            // buttons show and only their interactability tracks the bounds: with three payloads
            // at index 0, previous is disabled and next is enabled.
            if (maxPayloadIndex <= 0 || mode == Mode.Preview)
            {
                previousButton.gameObject.SetActive(false);
                nextButton.gameObject.SetActive(false);

                previousGlyph.SetActive(false);
                nextGlyph.SetActive(false);
            }
            else
            {
                previousButton.interactable = currentPayloadIndex > 0;
                nextButton.interactable = currentPayloadIndex != maxPayloadIndex;

                previousButton.gameObject.SetActive(true);
                nextButton.gameObject.SetActive(true);

                previousGlyph.SetActive(true);
                nextGlyph.SetActive(true);
            }

            // SetDirty and Clean bracket the Reuse calls for this pass, and Count is read after
            // Clean as the number of variants shown.
            variantPooler.SetDirty();

            var index = state.VariantIndex;
            for (int i = 0; i < state.PayloadVariations.Count; i++)
            {
                // In Preview only the selected variation gets an instance; in Default every
                // variation does.
                if (mode != Mode.Preview || i == index)
                {
                    var variantInstance = variantPooler.Reuse();

                    var variant = state.PayloadVariations[i];

                    // The instance is configured with its callbacks blocked and unblocked
                    // afterwards; the selected variation is refreshed directly through
                    // RefreshVariant instead.
                    variantInstance.SetCallbacksBlocked(true);

                    // PayloadStandard is passed -1 as its type; any other variation is cast to
                    // PayloadVariant and its VariantType enum is passed as an int.
                    if (variant is PayloadStandard)
                    {
                        variantInstance.Set(variant, -1);
                    }
                    else
                    {
                        variantInstance.Set(variant, (int)((PayloadVariant)variant).VariantType);
                    }

                    if (i == index)
                    {
                        variantInstance.Select(true);
                        variantInstance.SetInteractable(true);
                        RefreshVariant(variant);
                    }
                    else
                    {
                        // Unselected instances can be chosen only in Default mode.
                        variantInstance.SetInteractable(mode == Mode.Default);
                    }

                    variantInstance.SetCallbacksBlocked(false);
                }
            }

            variantPooler.Clean();

            // Glyphs for cycling appear only with two or more placed variants in Default mode.
            SetGlyphsActive(mode == Mode.Default && variantPooler.Count > 1);
        }

        private void RefreshVariant(IPayloadVariation variant)
        {
            // Called after each variant change, so the module list is redrawn from
            // state.PayloadModules at the schedule's current phase.
            var variantGeneralSetting = variant.LocalisationTag();

            variantName.Set("variant", variantGeneralSetting);

            RefreshModules(state.TempPayload, scheduleView.CurrentIndex);
        }

        public void NextVariant()
        {
            // The index > 0 test means nothing happens while VariantIndex is below 0. With three
            // variations and VariantIndex 2, the next index is 3, which is out of range, so
            // nothing changes.
            var index = state.VariantIndex + 1;
            if (index > 0 && index < state.PayloadVariations.Count)
            {
                var variant = state.PayloadVariations[index];

                state.UpdateVariant(variant, index);
                RefreshVariant(variant);

                // Marks the pooled instance holding the new variation as selected, matched by
                // reference.
                variantPooler.ForEach((i) =>
                {
                    if (i.Variant == variant)
                    {
                        i.Select(true);
                    }
                });
            }
        }

        public void PreviousVariant()
        {
            // At the first variation the index becomes -1 and the call does nothing.
            var index = state.VariantIndex - 1;

            if (index >= 0)
            {
                var variant = state.PayloadVariations[index];

                state.UpdateVariant(variant, index);
                RefreshVariant(variant);

                variantPooler.ForEach((i) =>
                {
                    if (i.Variant == variant)
                    {
                        i.Select(true);
                    }
                });
            }
        }

        private void RefreshModules(Data.Payload payload, int phaseIndex)
        {
            // With no payload chosen yet, the current module rows are left as they are.
            if (payload == null)
            {
                return;
            }

            var baseModules = payload.BaseModules;
            // All rows are released and rebuilt each time, in the order of state.PayloadModules.
            modulesPooler.FreeAll();

            var modules = state.PayloadModules;
            for (int i = 0, count = modules.Count; i < count; i++)
            {
                var module = modules[i];

                // Each module is paired with the payload's base module of the same type, which
                // decides whether the module is hidden and supplies the base rating.
                var baseModule = Array.Find(baseModules, m => m.type == module.module.type);

                if (baseModule.isHiddenAtStart)
                {
                    continue;
                }

                var instance = modulesPooler.Get();

                // The row is at full strength only when the module is used in the given phase;
                // PayloadSelectModule dims it otherwise.
                instance.Set(module, baseModule, module.phases.Contains(phaseIndex));
            }

            // Backgrounds alternate by row position after hidden modules are skipped, so the
            // visible rows stripe evenly.
            modulesPooler.ForEach((module, index) =>
            {
                module.SetBackgroundColor(index % 2 == 0 ? colorA : colorB);
            });
        }

        private void RefreshPhaseDetails(int currentPhase)
        {
            // Phases are shown 1-based, so phase 0 is labelled 1.
            var index = currentPhase + 1;

            phaseName.Set("phase", index, "phaseName", state.Mission.PhaseLocalisationTag(currentPhase));

            // Modules follow scheduleView.CurrentIndex, while the phase name and objectives use
            // currentPhase.
            RefreshModules(state.TempPayload, scheduleView.CurrentIndex);

            var tasks = state.Mission.template.phases[currentPhase].tasks;

            // Each objective row appends its task's modifiers to this shared list, keeping one per
            // resource name across all tasks of the phase, so the header and tooltip below cover
            // the whole phase.
            List<MissionResourceModifier> missionResourceModifiers = new List<MissionResourceModifier>();

            objectivesPooler.FreeAll();
            for (int i = 0, count = tasks.Length; i < count; i++)
            {
                var task = tasks[i];

                var instance = objectivesPooler.Get();

                instance.Set(state.Mission, task, missionResourceModifiers);
            }

            objectivesPooler.ForEach((ob, index) =>
            {
                ob.SetBackgroundColor(index % 2 == 0 ? colorA : colorB);
            });

            // The header is shown only when at least one modifier was collected; an empty list
            // gives an empty tooltip.
            modifiersHeader.SetActive(missionResourceModifiers.Count > 0);
            modifiersTooltip.text = CompileModifiersTooltip(missionResourceModifiers);
        }

        public void PreviousPhase() => scheduleView.DecrementActive();

        public void NextPhase() => scheduleView.IncrementActive();

        private string CompileModifiersTooltip(List<MissionResourceModifier> modifiers)
        {
            var builder = new StringBuilder();

            for (int i = 0, count = modifiers.Count; i < count; i++)
            {
                // Entries are separated by four spaces. For example, two modifiers named A and B
                // give "<sprite name=A> " plus A's localised name, four spaces, and then the same
                // for B.
                if (i > 0)
                {
                    builder.Append("    ");
                }

                var modifier = modifiers[i];

                builder.Append("<sprite name=");
                builder.Append(modifier.resourceName);
                builder.Append("> ");
                // The display name is looked up under the key Mission_Gameplay_Resource_ followed
                // by the resource name.
                builder.Append(ScriptableObjectSingleton<Localisation>.instance.Localise("Mission_Gameplay_Resource_" + modifier.resourceName));
            }

            return builder.ToString();
        }

        private void SelectVariant(IPayloadVariation variant)
        {
            // Called from a variant instance; the index is the variation's position in
            // state.PayloadVariations, found by IndexOf.
            state.UpdateVariant(variant, state.PayloadVariations.IndexOf(variant));
            RefreshVariant(variant);
        }

        private void SetGlyphsActive(bool active)
        {
            foreach (var glyph in glyphs)
            {
                glyph.SetActive(active);
            }
        }

        public void Disable() => DisableCanvasGroup(mainCanvasGroup);

        private void EnableCanvasGroup(CanvasGroup cg, bool instant = false)
        {
            cg.DOKill();
            // With instant, alpha jumps to 1. Otherwise the object is activated before fading so
            // the fade-in is visible, starting from whatever alpha the group currently has.
            if (instant)
            {
                cg.alpha = 1f;
                cg.gameObject.SetActive(true);
                return;
            }

            cg.gameObject.SetActive(true);
            cg.DOFade(1f, tweenTime).SetEase(tweenEase);
        }

        private void DisableCanvasGroup(CanvasGroup cg, bool instant = false)
        {
            // The instant path skips the fade and hides the group at once.
            if (instant)
            {
                cg.alpha = 0f;
                cg.gameObject.SetActive(false);
                return;
            }

            // The object is deactivated only once the fade finishes; a later EnableCanvasGroup
            // kills this fade, so its callback cannot hide the object after it is enabled again.
            cg.DOFade(0f, tweenTime).SetEase(tweenEase).onComplete += () => cg.gameObject.SetActive(false);
        }
    }
}
