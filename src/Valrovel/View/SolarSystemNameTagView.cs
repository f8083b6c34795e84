/*
 * Drives a name tag over a solar system body: it follows a target transform, fades in and out,
 * shows objects for the mission state and swaps sprites the way a button does on hover and press.
 * The pointer handlers set isPointerInside and isPointerDown and then re-evaluate
 * CurrentSelectionState. DoStateTransition turns that state into a glyph tween plus arrow and
 * background sprites. A check passed to Initialise keeps the tag highlighted while it returns
 * true, and Refresh re-evaluates the state without needing a pointer event. Hover is also
 * forwarded through OnHoverBegin and OnHoverEnd.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class SolarSystemNameTagView : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        #region INSPECTOR

        [Header("Name Tag")]

        [SerializeField]
        private UIFollowTransform uiFollowTransform;
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private float displayTime = 0.2f;
        [SerializeField]
        private Ease displayEase = Ease.InOutQuad;

        [Header("Action Glyph")]

        [SerializeField]
        private Image glyphIcon;
        [SerializeField]
        private LayoutElement glyphLayout;
        [SerializeField]
        private float tweenTime = 0.2f;
        [SerializeField]
        private Ease tweenEase = Ease.InOutSine;

        [Header("Highlights")]

        [SerializeField]
        private Sprite defaultArrowSprite;
        [SerializeField]
        private Sprite defaultBackgroundSprite;
        [SerializeField]
        private Sprite highlightedArrowSprite;
        [SerializeField]
        private Sprite highlightedBackgroundSprite;
        [SerializeField]
        private Sprite pressedArrowSprite;
        [SerializeField]
        private Sprite pressedBackgroundSprite;
        [SerializeField]
        private Image arrowImage;
        [SerializeField]
        private Image backgroundImage;


        [Header("Button")]

        public Button button;

        [Header("Text")]

        [SerializeField]
        private AutoLocalise nameAutoLocalise;

        [Header("States")]

        [SerializeField]
        private MissionStateMapper[] missionStateMappers;
        /// <summary>
        /// Lists the objects to show for one mission state.
        /// </summary>
        [Serializable] private struct MissionStateMapper
        {
            public SolarSystemScene.PlanetaryBodyData.MissionState missionState;
            public GameObject[] activeObjects;
        }

        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Disabled
        }

        #endregion

        private IDictionary<SolarSystemScene.PlanetaryBodyData.MissionState, Sprite> iconLookup;
        private Func<bool> validateIsSelected;

        public string nameTag
        {
            set => this.nameAutoLocalise.tag = value;
        }

        public Transform target
        {
            set => uiFollowTransform.target = value;
        }

        /// <summary>
        /// Activates each mapper's objects only when its state matches and deactivates the rest; an
        /// object listed under several mappers ends with the value from the last one.
        /// </summary>
        public void SetState(SolarSystemScene.PlanetaryBodyData.MissionState missionState)
        {
            foreach (var mapper in this.missionStateMappers)
                foreach (var o in mapper.activeObjects)
                    o.SetActive(missionState == mapper.missionState);
        }

        public void Initialise(Func<bool> validateIsSelected)
        {
            this.validateIsSelected = validateIsSelected;
        }

        /// <summary>
        /// Fades the canvas group to full or zero opacity; instant uses a zero-length tween rather
        /// than setting alpha directly.
        /// </summary>
        public void DisplayNameTag(bool active, bool instant = false)
        {
            DOTweenModuleUI.DOFade(this.canvasGroup, active ? 1f : 0f, instant ? 0f : this.displayTime).SetEase(this.displayEase);
        }

        private bool showing;
        private Tween glyphTween;

        /// <summary>
        /// Ignores requests for the visibility already shown unless force is set. It also kills any
        /// running glyph tween, so the new fade and resize (to 24 by 28, or to zero) do not compete
        /// with it.
        /// </summary>
        public void DisplayGlyph(bool show, bool force = false)
        {
            if (this.showing == show && !force)
                return;

            this.showing = show;

            var fadeToAlpha = show ? 1f : 0f;
            var toSize = show ? new Vector2(24, 28) : Vector2.zero;

            if (glyphTween != null)
                glyphTween.Kill();

            glyphTween = DOTween.Sequence()
                .Join(DOTweenModuleUI.DOFade(this.glyphIcon, fadeToAlpha, this.tweenTime))
                .Join(DOTweenModuleUI.DOPreferredSize(this.glyphLayout, toSize, this.tweenTime))
                .SetEase(this.tweenEase);
        }

        public void Refresh()
        {
            EvaluateAndTransitionToSelectionState();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            EvaluateAndTransitionToSelectionState();

            AudioManager.Instance.Play(AudioClipId.SFX_PlanetHover);

            OnHoverBegin?.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            EvaluateAndTransitionToSelectionState();

            OnHoverEnd?.Invoke();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Only the left button presses or releases the tag, while enter and exit react to any
            // pointer.
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            isPointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            isPointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }

        /// <summary>
        /// While the button is inactive or not interactable nothing changes, so the sprites stay as
        /// they were.
        /// </summary>
        private void EvaluateAndTransitionToSelectionState()
        {
            if (!this.button.IsActive() || !this.button.IsInteractable())
                return;

            DoStateTransition(this.CurrentSelectionState, false);
        }


        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // Objects that are inactive in the hierarchy skip the transition entirely.
            if (!gameObject.activeInHierarchy) return;

            switch (state)
            {
                case SelectionState.Highlighted:

                    DisplayGlyph(true);
                    arrowImage.sprite = highlightedArrowSprite;
                    backgroundImage.sprite = highlightedBackgroundSprite;
                    break;

                case SelectionState.Pressed:

                    DisplayGlyph(true);
                    arrowImage.sprite = pressedArrowSprite;
                    backgroundImage.sprite = pressedBackgroundSprite;
                    break;

                case SelectionState.Normal:
                case SelectionState.Disabled:

                    DisplayGlyph(false);
                    arrowImage.sprite = defaultArrowSprite;
                    backgroundImage.sprite = defaultBackgroundSprite;
                    break;
            }
        }

        /// <summary>
        /// Order matters: a non-interactable button is Disabled even while pressed, a press beats
        /// hover, and hover or the selection check gives Highlighted.
        /// </summary>
        protected SelectionState CurrentSelectionState
        {
            get
            {
                if (!this.button.IsInteractable())
                    return SelectionState.Disabled;

                if (this.isPointerDown)
                    return SelectionState.Pressed;

                if (this.isPointerInside || this.validateIsSelected != null && this.validateIsSelected())
                    return SelectionState.Highlighted;

                return SelectionState.Normal;
            }
        }

        private bool isPointerInside;
        private bool isPointerDown;

        public event Action OnHoverBegin, OnHoverEnd;

        /// <summary>
        /// Clears a press whose release may have been missed while the object was inactive, so the
        /// tag does not come back as Pressed.
        /// </summary>
        private void OnEnable()
        {
            this.isPointerDown = false;
        }
    }
} 
