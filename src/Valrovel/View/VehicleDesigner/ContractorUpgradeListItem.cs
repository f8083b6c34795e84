/*
 * Base for one entry in a selectable list: subclasses supply the name, sprite, identity check and
 * "new" tracking, and this class handles the toggle, hover highlight and double click. Initialise
 * wires listeners once, then Setup binds each entry to its data and callbacks. Turning the toggle
 * on invokes the selection callback, marks the previously selected entry as seen and remembers
 * this one in a static field. The highlight is a short DOTween scale-and-fade sequence, and only
 * one is kept running per entry.
 */
using Valrovel.Model;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Valrovel.View.VehicleDesigner
{
    public abstract class ContractorUpgradeListItem<T> : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Static per closed generic type, so each T keeps its own last selected entry, shared by
        /// every entry of that type.
        /// </summary>
        private static ContractorUpgradeListItem<T> currentlySelectedItem;
        
        #region UI Elements
        
        [Header("Button")]
        [SerializeField] private GameObject highlightObject;
        [SerializeField] private Image image;
        [SerializeField] private TextSetter text;
        [SerializeField] private TextSetter textToggled;
        
        [Header("Events")] 
        [SerializeField] private UIOnClicks events;
        
        [Header("Additional")] 
        [SerializeField] private Image selectionBackground;
        [SerializeField] private Image selectionIcon;
        [SerializeField] private GameObject newIcon;
        
        [Header("Interaction")]
        [SerializeField] protected ToggleMultistate toggle;
        [SerializeField] protected ScriptableSpriteBlock defaultBlock;
        [SerializeField] protected ScriptableSpriteBlock warningBlock;
        [SerializeField] protected ScriptableSpriteBlock invalidBlock;

        [Header("UI Materials")]
        [SerializeField] protected Material defaultMaterial;
        [SerializeField] protected Material stencilMaterial;

        #endregion

        #region Private Fields

        private bool isFocused;

        protected T data;

        private System.Action<T> callback;
        private System.Action onDouble;

        private bool initialised;

        protected abstract Sprite GetSprite();
        protected abstract string GetName(Agency agency);
        public abstract bool CompareData(T other);
        protected abstract bool IsNew();
        protected abstract void MarkAsSeen();

        public T Data => data;
        
        #endregion

        #region Public Functions
        
        /// <summary>
        /// Wires up internal callbacks, allowing extension classes to register further callbacks in Setup.
        /// </summary>
        public void Initialise()
        {
            // Guards against registering the same listeners twice when an entry is reused.
            if (initialised)
                return;
            
            toggle.onValueChanged.AddListener(FireCallback);
            initialised = true;
            
            // wire up hover events
            events.onHover.AddListener(OnHover);
            events.onUnhover.AddListener(OnUnhover);
            
            highlighter.gameObject.SetActive(false);
        }

        /// <summary>
        /// Sets up the internal state of each item in the list
        /// </summary>
        public virtual void Setup(VehicleDesignerState state, T data, System.Action<T> callback, System.Action onDouble)
        {
            // Can be called again on a reused entry; every displayed value is replaced.
            this.data = data;
            this.callback = callback;
            this.onDouble = onDouble;
            var sprite = GetSprite();

            text.text = textToggled.text = GetName(state.Agency);

            // A null sprite hides the image rather than showing an empty one.
            if (sprite != null)
            {
                image.sprite = sprite;
                image.gameObject.SetActive(true);
            }
            else
            {
                image.gameObject.SetActive(false);
            }

            SetNew();
            // Each setup starts with the toggle off and the highlight hidden.
            toggle.isOn = false;
            highlighter.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the selection marker when this entry's data matches current, independent of the
        /// toggle state.
        /// </summary>
        public void SetSelected(T current)
        {
            var selected = CompareData(current);
            selectionBackground.gameObject.SetActive(selected);
            selectionIcon.gameObject.SetActive(selected);
        }

        private void SetNew()
        {
            newIcon.gameObject.SetActive(IsNew());
        }

        public ContractorUpgradeListItem<T> Select()
        {
            // An already-on toggle would not change, so the callback is fired directly.
            if (toggle.isOn)
                FireCallback(true);
            else
                toggle.SelectAndSetOn();

            return this;
        }

        /// <summary>
        /// On selection the callback runs first, then the previous entry is marked seen and its new
        /// icon refreshed, then this entry becomes current; selecting the same entry twice marks it
        /// seen and clears its own new icon.
        /// </summary>
        private void FireCallback(bool isOn)
        {
            if (isOn)
            {
                callback?.Invoke(data);
                
                if (currentlySelectedItem != null)
                {
                    currentlySelectedItem.MarkAsSeen();
                    currentlySelectedItem.SetNew();
                }
                
                currentlySelectedItem = this;
                
                HighlightInAnimation();
            }
            else
            {
                highlighter.gameObject.SetActive(false);
            }

            // While focused, hover and unhover leave the highlight alone.
            isFocused = isOn;
        }
        
        public void OnPointerClick(PointerEventData eventData)
        {
            // Only left double clicks are handled here; single clicks reach the entry through the
            // toggle.
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            
            // Handle double clicks separately from button callback logic
            if (eventData.clickCount == 2 && onDouble != null)
            {
                onDouble();
                FireCallback(true); // without this, the new list usually doesn't correctly select
            }
        }

        /// <summary>
        /// Only the selection background switches material; the selection icon keeps its own.
        /// </summary>
        protected virtual void SetMaterialOnSelectionGraphics(bool useStencilMaterial)
        {
            var material = useStencilMaterial ? stencilMaterial : defaultMaterial;
            selectionBackground.material = material;
        }
        
        /// <summary>
        /// Resets the current selection
        /// </summary>
        public static void ResetSelected()
        {
            // Forgets the last selected entry without marking it seen, unlike MarkSelectedAsSeen.
            currentlySelectedItem = null;
        }

        /// <summary>
        /// Marks the last selected item as having been seen
        /// </summary>
        public static void MarkSelectedAsSeen()
        {
            // Marks the entry seen but does not refresh its new icon, then clears the reference.
            if (currentlySelectedItem != null)
            {
                currentlySelectedItem.MarkAsSeen();
                currentlySelectedItem = null;
            }
        }
        
        #endregion

        #region Animations

        [Header("Highlight Objects")]
        [SerializeField] public Image highlighter;

        /// <summary>
        /// The highlight scales in to 1 and out to 1.1, each scale taking time seconds.
        /// </summary>
        [SerializeField] private float scaleIn = 1f;
        [SerializeField] private float scaleOut = 1.1f;
        [SerializeField] private float time = .1f;

        private DG.Tweening.Tween activeTween;
        
        public void OnHover()
        {
            if (!isFocused)
                HighlightInAnimation();
        }

        
        public void OnUnhover()
        {
            if (!isFocused)
                HighlightOutAnimation();
        }

    
        public void HighlightInAnimation()
        {
            // Killing the running sequence stops an earlier HighlightOut from hiding the
            // highlighter after this one starts.
            activeTween?.Kill();

            Sequence seq = DOTween.Sequence();
            activeTween = seq;

            highlighter.gameObject.SetActive(true);
            seq.Join(highlighter.rectTransform.DOScale(scaleIn, time));
            seq.Join(highlighter.DOFade(1f, time));
        }


        public void HighlightOutAnimation()
        {
            activeTween?.Kill();

            // Activated first so the fade-out is visible even if the highlighter was hidden.
            highlighter.gameObject.SetActive(true);

            Sequence seq = DOTween.Sequence();
            activeTween = seq;

            seq.Join(highlighter.rectTransform.DOScale(scaleOut, time));
            // With time 0.1 the fade starts at 0.05 s and ends at 0.15 s, after the scale; the
            // appended callback then hides the highlighter at 0.15 s.
            seq.Insert(time * 0.5f, highlighter.DOFade(0f, time));
            seq.AppendCallback(() => highlighter.gameObject.SetActive(false));
        }

        #endregion
    }
}
