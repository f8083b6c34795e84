/*
 * Drives the payload picker UI: arrow buttons step through the state's AvailablePayloads, and a
 * pooled row of variant toggles lets the player choose a variant. Each choice is passed to
 * PayloadSelectState first and then redrawn here by updating localisation tags, arrow visibility
 * and which toggle is on. Initialise has to run before Enable, since it creates the pool and hooks
 * up the buttons, and SetMode should come before Enable because the mode decides what
 * RefreshPayload builds. Preview mode hides the arrows and shows only the chosen variant, while
 * Default shows every variant as an interactive toggle.
 */
using Valrovel.Model.PayloadVariation;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.Payload
{
    public class PayloadSelector : MonoBehaviour, IPayloadSelectElement
    {
        #region UI Elements
        
        [Header("Payload")]
        [SerializeField] private AutoLocalise payloadName;
        [SerializeField] private Button previousButton;
        [SerializeField] private Button nextButton;
        [Space]
        [SerializeField] private GameObject previousGlyph;
        [SerializeField] private GameObject nextGlyph;
        
        [Header("Variant")]
        [SerializeField] private PayloadSelectorVariant variantTemplate;
        [SerializeField] private RectTransform variantParent;
        [SerializeField] private AutoLocalise variantName;
        [SerializeField] private AutoLocalise variantPos;
        [SerializeField] private AutoLocalise variantNeg;
        [SerializeField] private GameObject[] glyphs;
        
        [Header("Animation")]
        [SerializeField] private float tweenTime = .25f;
        [SerializeField] private Ease tweenEase = Ease.InOutQuad;

        [Header("Canvas Groups")] 
        [SerializeField] private CanvasGroup mainCanvasGroup;

        /// <summary>
        /// Pool of variant toggles; each entry is wired at creation to report choices through
        /// SelectVariant.
        /// </summary>
        private ReusableSimplePooler<PayloadSelectorVariant> variantPooler;

        #endregion

        public enum Mode
        {
            Default,
            Preview
        }

        #region Pubic Functions
        
        private PayloadSelectState state;
        /// <summary>
        /// Position of the shown payload in state.AvailablePayloads; maxPayloadIndex is Count - 1,
        /// so -1 when the list is empty.
        /// </summary>
        private int currentPayloadIndex;
        private int maxPayloadIndex;

        private Mode mode;

        public void SetMode(Mode mode)
        {
            this.mode = mode;
        }

        public void Initialise()
        {
            // The template itself is hidden next, so only pooled copies appear in the row.
            variantPooler = new ReusableSimplePooler<PayloadSelectorVariant>(variantTemplate, variantParent, 6, i => { i.Initialise(SelectVariant); });
            
            variantTemplate.gameObject.SetActive(false);
            
            previousButton.onClick.AddListener(PreviousPayload);
            nextButton.onClick.AddListener(NextPayload);
        }

        /// <summary>
        /// Does nothing at the first entry; otherwise it moves back one, lets the state rebuild and
        /// raise its events, then redraws.
        /// </summary>
        public void PreviousPayload()
        {
            if (currentPayloadIndex <= 0)
                return;
            
            currentPayloadIndex--;
            state.UpdatePayload(state.AvailablePayloads[currentPayloadIndex]);
            RefreshPayload(state);
        }
        
        /// <summary>
        /// Stops at maxPayloadIndex; with an empty list that is -1, so index 0 never advances.
        /// </summary>
        public void NextPayload()
        {
            if (currentPayloadIndex >= maxPayloadIndex)
                return;
            
            currentPayloadIndex++;
            state.UpdatePayload(state.AvailablePayloads[currentPayloadIndex]);
            RefreshPayload(state);
        }
        
        /// <summary>
        /// Starts from the state's existing temporary payload when there is one, otherwise from the
        /// first available payload. With no payload and an empty list nothing is drawn, but the
        /// panel still fades in.
        /// </summary>
        public void Enable(PayloadSelectState state)
        {
            this.state = state;
            maxPayloadIndex = state.AvailablePayloads.Count - 1;
            currentPayloadIndex = 0;
            
            if (state.TempPayload != null)
            {
                // FindIndex returns -1 when the payload is not in the available list; the previous
                // arrow is then disabled and the next arrow steps to the first entry.
                currentPayloadIndex = state.AvailablePayloads.FindIndex(p => p.id == state.TempPayload.id);
                RefreshPayload(state);
                RefreshVariant(state.TempPayload.SelectedVaration);
            }
            else
            {
                if (state.AvailablePayloads.Count > 0)
                {
                    state.UpdatePayload(state.AvailablePayloads[currentPayloadIndex]);
                    RefreshPayload(state);
                    RefreshVariant(state.TempPayload.SelectedVaration);
                }
            }
            
            
            EnableCanvasGroup(mainCanvasGroup);
        }

        #endregion

        #region Private Functions
        
        /// <summary>
        /// Redraws the whole panel for the current payload: name label, arrows, and one pooled
        /// toggle per variation.
        /// </summary>
        private void RefreshPayload(PayloadSelectState state)
        {   
            payloadName.tag = state.Mission.PayloadLocalisationNameTag(state.TempPayload);

            // Arrows vanish when there is at most one payload or in preview; otherwise they stay
            // visible and only stop being interactive at either end, e.g. with three payloads at
            // index 2 only previous works.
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
            
            // refresh payload variants
            variantPooler.SetDirty();

            var variantIndex = state.VariantIndex;

            for (int i = 0; i < state.PayloadVariations.Count; i++)
            {
                // Preview builds only the chosen variant's toggle, so at most one appears.
                if (mode == Mode.Preview && i != variantIndex)
                    continue;

                var instance = variantPooler.Reuse();
                var variant = state.PayloadVariations[i];
                
                // Callbacks are blocked while the toggle is reset and selected, so redrawing does
                // not call SelectVariant and push a change back into the state.
                instance.SetCallbacksBlocked(true);
                
                // The standard entry uses icon index -1; the other variants use their VariantType
                // as the icon index.
                if (variant is PayloadStandard)
                    instance.Set(variant, -1);
                else
                    instance.Set(variant, (int)((PayloadVariant)variant).VariantType);
                
                if (i == variantIndex)
                {
                    instance.Select(true);
                    instance.SetInteractable(true);
                    RefreshVariant(variant);
                }
                else
                {
                    // Unchosen toggles can be clicked only in Default mode; the chosen one is
                    // always interactable.
                    instance.SetInteractable(mode == Mode.Default);
                }

                instance.SetCallbacksBlocked(false);
            }

            variantPooler.Clean();
            // Variant glyphs appear only in Default mode when the pool holds more than one entry,
            // so a payload with just the standard variant shows none.
            SetGlyphsActive(mode == Mode.Default && variantPooler.Count > 1);
        }

        /// <summary>
        /// Sets the name tag and derives the two effect tags from it, e.g. a tag "X" gives "X_Pos"
        /// and "X_Neg".
        /// </summary>
        private void RefreshVariant(IPayloadVariation variant)
        {
            var localisationTag = variantName.tag = variant.LocalisationTag();
            variantPos.tag = localisationTag + "_Pos";
            variantNeg.tag = localisationTag + "_Neg";
        }

        /// <summary>
        /// Moves one position right in PayloadVariations, and nothing happens from the last
        /// position. newIndex is 0 only when VariantIndex is -1, and that case is skipped.
        /// </summary>
        public void NextVariant()
        {
            var newIndex = state.VariantIndex + 1;
            
            // don't shift if we're out of range or we're at base level (-1)
            if (newIndex > 0 && newIndex < state.PayloadVariations.Count)
            {
                var variant = state.PayloadVariations[newIndex];
                state.UpdateVariant(variant, newIndex);
                RefreshVariant(variant);

                // The matching toggle is turned on with callbacks blocked, since the state is
                // already updated and SelectVariant must not run again.
                variantPooler.ForEach(instance =>
                {
                    if (instance.Variant == variant)
                    {
                        instance.Select(true);
                    }
                });
            }
        }

        /// <summary>
        /// Moves one position left, down to position 0, the standard variant; no upper check is
        /// needed because the index only falls.
        /// </summary>
        public void PreviousVariant()
        {
            var newIndex = state.VariantIndex - 1;
            
            if (newIndex >= 0)
            {
                var variant = state.PayloadVariations[newIndex];
                state.UpdateVariant(variant, newIndex);
                RefreshVariant(variant);
                
                variantPooler.ForEach(instance =>
                {
                    if (instance.Variant == variant)
                    {
                        instance.Select(true);
                    }
                });
            }
        }
        
        /// <summary>
        /// Called by a toggle when the player turns it on; the position comes from IndexOf in the
        /// current list, and the state ignores a variation that is already selected.
        /// </summary>
        private void SelectVariant(IPayloadVariation variant)
        {
            state.UpdateVariant(variant, state.PayloadVariations.IndexOf(variant));
            RefreshVariant(variant);
        }
        
        private void SetGlyphsActive(bool active)
        {
            foreach (var glyph in glyphs)
                glyph.SetActive(active);
        }

        public void Disable()
        {
            DisableCanvasGroup(mainCanvasGroup);
        }
        
        /// <summary>
        /// Killing tweens first stops an unfinished fade-out, whose completion would otherwise
        /// deactivate the object after it has been shown again.
        /// </summary>
        private void EnableCanvasGroup(CanvasGroup cg, bool instant = false)
        {
            cg.DOKill();
            if (instant)
            {
                cg.alpha = 1f;
                cg.gameObject.SetActive(true);
            }
            else
            {
                cg.gameObject.SetActive(true);
                cg.DOFade(1f, tweenTime).SetEase(tweenEase);
            }
        }

        private void DisableCanvasGroup(CanvasGroup cg, bool instant = false)
        {
            if (instant)
            {
                cg.alpha = 0f;
                cg.gameObject.SetActive(false);
            }
            else
            {
                // The object is deactivated only once the fade reaches 0, so it stays active while
                // fading.
                cg.DOFade(0f, tweenTime).SetEase(tweenEase)
                    .onComplete += () => cg.gameObject.SetActive(false);
            }
        }
        
        #endregion
    }
}
