/*
 * Shows an approval popup for a payload, vehicle or launch. Two SetupContent overloads fill the
 * diagram from either a sprite or a texture, and both pass into SetupCommonContent. That method
 * picks the localisation tags, completion date and stamp look from the type and stores the back
 * and continue callbacks. On focus a DOTween sequence slides the content up and then stamps it,
 * and it is kept in activeTween until it completes. Back, confirm and Skip all check activeTween
 * and skippingActiveTween, so input during the animation speeds it up instead of acting at once.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class ApprovalPopupElement : AstroPopupElement
    {
        /// <summary>
        /// Chooses the tags, diagram rotation and stamp scale in SetupCommonContent; its name is
        /// spliced into localisation tags, e.g. Launch gives "ApprovalPopup_Header_Launch".
        /// </summary>
        public enum EType
        {
            Payload,
            Vehicle,
            Launch
        }
        
        #region Classes
        /// <summary>
        /// Inspector values for the stamp animation; PlayInTween reads timeFadeIn, initialPosition,
        /// rotation and timeScaleIn from it.
        /// </summary>
        [Serializable] public class ApprovalTweenData
        {
            [Header("Animate In")]
            public float timeFadeIn;
            [Space]
            public Vector3 initialPosition;
            public Vector3 rotation;
            public float timeScaleIn;

            [Header("Pause")]
            public float timeHold;
            [Header("Animate Out")]
            public float timeOut;
        }
        #endregion Classes

        #region Editor
        [Header("Icon")] 
        [SerializeField] Sprite fallbackSprite;
        [SerializeField] Image iconEvent;
        
        [Header("Content")] 
        [SerializeField] AutoLocalise textCategory;
        [SerializeField] TextSetter textName;
        [SerializeField] AutoLocalise textDescription;
        [SerializeField] TextSetter textCompletionDate;
        [SerializeField] TextSetter textCompletionTime;
        [Space]
        [SerializeField] RawImage blueprintRawImage;
        [SerializeField] Image trainingImage;

        [Space]
        [SerializeField] RectTransform contentRt;
        [SerializeField] CanvasGroup contentCg;
        
        [Header("Preview Texture Rotation")]
        [SerializeField] Vector3 payloadRotation;
        [SerializeField] Vector3 vehicleRotation;
        
        [Header("Buttons")] 
        [SerializeField] CanvasGroup buttonsCg;
        [Space]
        [SerializeField] Button backButton;
        [SerializeField] Button acceptButton;

        [Header("Glyphs")] 
        [SerializeField] AstroActionGlyph backGlyph;
        [SerializeField] AstroActionGlyph acceptGlyph;

        [Header("Tween Approval Stamp")] 
        [SerializeField] AutoLocalise textStamp;
        [Space]
        [SerializeField] ApprovalTweenData approvalTimings;
        [SerializeField] CanvasGroup stampContentCg;
        [SerializeField] GameObject stampObject;
        [Space]
        [SerializeField] CanvasGroup stampCg;
        [SerializeField] RectTransform stampRt;
        [Space]
        [SerializeField] Vector3 stampVehicleScale;
        [SerializeField] Vector3 stampLaunchScale;
        #endregion Editor

        #region Private Fields
        // Target Action Integration
        private Action onBack;
        private Action onContinue;
        
        // Internal State
        private EType currentType;
        /// <summary>
        /// Holds the sequence from PlayInTween while it runs; the sequence's OnComplete sets it
        /// back to null, which is how the actions tell "animating" from "finished".
        /// </summary>
        private Tween activeTween;
        /// <summary>
        /// True from the moment Skip speeds a tween up until that tween completes; back and confirm
        /// do nothing during that window.
        /// </summary>
        private bool skippingActiveTween;
        #endregion Private Fields
        
        public override void AstroInitialise(Controller ac)
        {
            base.AstroInitialise(ac);
            
            // Button Bindings
            backButton.onClick.AddListener(BackAction);
            acceptButton.onClick.AddListener(ConfirmAction);
            
            // Glyph Bindings
            backGlyph.SetUIStateController(controller);
            acceptGlyph.SetUIStateController(controller);

            backGlyph.action = UIAction.Navigate_Cancel.ToString();
            acceptGlyph.action = UIAction.Navigate_Confirm.ToString();

            backGlyph.Refresh();
            acceptGlyph.Refresh();
            
            // Controller Action Bindings
            SetAction(UIAction.Navigate_Cancel, () => InvokeIfEnabled(backButton));
            // Controller input is routed through the buttons, so it only acts when the matching
            // button is enabled and then passes the same tween checks as a click.
            SetAction(UIAction.Navigate_Confirm, () => InvokeIfEnabled(acceptButton));
            // Skip only speeds up a running tween and never closes the popup.
            SetAction(UIAction.Skip, Skip);
        }

        public override void Initialise(UIStateController controller)
        {
            base.Initialise(controller);
        }
        
        // Action Bindings
        #region Action Bindings

        private void BackAction()
        {
            // During the animation, back fast-forwards it and closes once it finishes:
            // ExitContextBack is appended after the sequence's own OnComplete handler, so
            // activeTween is already null when the popup closes.
            if (activeTween != null && !skippingActiveTween)
            {
                activeTween.onComplete += ExitContextBack;
                Skip();
            }
            else if (!skippingActiveTween)
            {
                // With no tween running, back closes straight away; while a skip is in progress
                // the press does nothing, because ExitContextBack is not queued in that case.
                ExitContextBack();
            }
        }
        
        private void ConfirmAction()
        {
            // Unlike back, confirm during the animation only skips it, so a second confirm after
            // it finishes is needed to continue.
            if (activeTween != null && !skippingActiveTween)
            {
                Skip();
            }
            else if (!skippingActiveTween)
            {
                ExitContextContinue();                
            }
        }

        private void Skip()
        {
            // The flag check keeps a second skip from adding another reset callback or reapplying
            // the speed-up.
            if (activeTween != null && !skippingActiveTween)
            {
                skippingActiveTween = true;
                // The flag clears only when the sequence completes, so back and confirm stay
                // ignored until the sped-up tween ends.
                activeTween.onComplete += () => skippingActiveTween = false;
                // The rest of the sequence plays five times faster instead of jumping to the end,
                // so the stamp still lands; e.g. 1 s left takes 0.2 s.
                activeTween.timeScale = 5f;
            }
        }
        #endregion Action Bindings
        
        // Actions & FX
        #region Actions & FX
        protected override void OnFocused()
        {
            // The stamp is hidden before the sequence starts and OnTweenStart reveals it once the
            // sequence plays; storing the new sequence makes later input count as a skip.
            base.OnFocused();
            
            // Audio Bindings
            AudioManager.Instance.Play(AudioClipId.SFX_EventOpen);
            
            // Clear Tween Components
            stampObject.SetActive(false);
            
            // Activate Tween
            activeTween = PlayInTween();
        }
        
        /// <summary>
        /// Sprite diagram variant; isCrewed only changes the description when the type is Launch.
        /// </summary>
        public void SetupContent(EType type, string name, Sprite sprite, int currentTurn, int turnsUntilComplete, bool isCrewed, Action onBack = null, Action onContinue = null)
        {
            // Diagram
            if (sprite == null)
            {
                // A missing sprite makes the image transparent rather than hiding it, so its
                // object stays active while nothing is drawn.
                trainingImage.color = Color.clear;
            }
            else
            {
                trainingImage.sprite = sprite;
                trainingImage.color = Color.white;
            }
            // Only one of the two diagram images is shown at a time; this overload uses
            // trainingImage.
            trainingImage.gameObject.SetActive(true);
            blueprintRawImage.gameObject.SetActive(false);
            
            SetupCommonContent(type, name, currentTurn, turnsUntilComplete, isCrewed, onBack, onContinue);
        }

        /// <summary>
        /// This overload always passes isCrewed as false, so a Launch set up with a texture never
        /// gets the crewed description.
        /// </summary>
        public void SetupContent(EType type, string name, Texture2D tex, int currentTurn, int turnsUntilComplete, Action onBack = null, Action onContinue = null)
        {
            // Diagram
            blueprintRawImage.texture = tex;
            // A null texture disables the RawImage component but leaves its object active.
            blueprintRawImage.enabled = tex != null;
            blueprintRawImage.gameObject.SetActive(true);
            trainingImage.gameObject.SetActive(false);
            
            SetupCommonContent(type, name, currentTurn, turnsUntilComplete, false, onBack, onContinue);
        }
        
        /// <summary>
        /// Expected to run before the popup is focused so the tags, date and callbacks are in
        /// place; callbacks left null make the matching exit just close the popup.
        /// </summary>
        private void SetupCommonContent(EType type, string name, 
            int currentTurn, int turnsUntilComplete, bool isCrewed = false, Action onBack = null, Action onContinue = null)
        {
            currentType = type;
            
            // Header
            PopulateIcon();
            textCategory.tag = $"ApprovalPopup_Header_{currentType}";
            
            // Description
            textName.text = name;
            // Only Launch has a crewed variant: a crewed Launch gives
            // "ApprovalPopup_Description_Launch_Crewed", while a crewed Vehicle still gets
            // "ApprovalPopup_Description_Vehicle".
            var descriptionTag = isCrewed && currentType == EType.Launch
                ? $"ApprovalPopup_Description_{currentType}_Crewed"
                : $"ApprovalPopup_Description_{currentType}";
            
            textDescription.tag = descriptionTag;
            // Besides writing it to textName, the name is stored under the key "name" in the
            // popup's variables.
            variables.Set("name", name);
            
            // Arrival Date
            textCompletionDate.text = Data.instance.FormatDate(currentTurn + turnsUntilComplete);
            // The date line shows the turn the item completes, e.g. currentTurn 10 plus
            // turnsUntilComplete 4 formats turn 14, and this line shows the 4-turn duration in
            // parentheses.
            textCompletionTime.text = $"({Data.instance.FormatTurnDuration(turnsUntilComplete, true)})";
            
            // Tween
            textStamp.tag = $"MissionControl_ApprovedStamp_{currentType}";
            // Only Vehicle uses vehicleRotation; Payload and Launch both use payloadRotation.
            blueprintRawImage.rectTransform.rotation = type == EType.Vehicle ? Quaternion.Euler(vehicleRotation) : Quaternion.Euler(payloadRotation);
            // Only Launch uses stampLaunchScale; Payload and Vehicle share stampVehicleScale.
            stampRt.localScale = type == EType.Launch ? stampLaunchScale : stampVehicleScale;

            // Commit
            this.onBack = onBack;
            this.onContinue = onContinue;
        }
        
        /// <summary>
        /// Uses the agency's sprite when TryGetSprite succeeds, otherwise fallbackSprite.
        /// </summary>
        private void PopulateIcon()
        {
            // Icon
            iconEvent.sprite = client.agency.TryGetSprite(out var sprite) ? sprite : fallbackSprite;
        }
        
        /// <summary>
        /// Kills any earlier sequence and clears the skip flag, so a re-focus starts from scratch
        /// rather than stacking two animations.
        /// </summary>
        private Tween PlayInTween()
        {
            activeTween?.Kill();
            skippingActiveTween = false;
            // Content fades in over 0.33 s while its anchors rise from (0,-1)-(1,0) to
            // (0,0)-(1,1), one parent height; then the stamp sound plays and the stamp fades in,
            // moves from initialPosition to its resting spot and turns to the configured rotation.
            var sequence = DOTween.Sequence()
                .OnPlay(OnTweenStart)
                .Append(contentCg.DOFade(1f, 0.33f))
                .SetEase(Ease.Linear)
                .Join(contentRt.DOAnchorMin(new Vector2(0f, 0f), 0.33f))
                .SetEase(Ease.Linear)
                .Join(contentRt.DOAnchorMax(new Vector2(1f, 1f), 0.33f))
                .SetEase(Ease.Linear)
                .AppendCallback(() => AudioManager.Instance.Play(AudioClipId.SFX_ApprovedStamp))
                .AppendInterval(0.15f)
                .Join(stampContentCg.DOFade(0.5f, approvalTimings.timeFadeIn).SetEase(Ease.InQuad))
                .Join(stampCg.DOFade(1f, approvalTimings.timeFadeIn).SetEase(Ease.InQuad))
                .Join(stampRt.DOLocalMove(approvalTimings.initialPosition, approvalTimings.timeScaleIn).From().SetEase(Ease.InQuad))
                .Join(stampRt.DOLocalRotate(approvalTimings.rotation, approvalTimings.timeScaleIn))
                .SetEase(Ease.InQuad)
                .OnComplete(() => activeTween = null);
            
            return sequence;
        }
        
        /// <summary>
        /// Sets every animated property to its start value; without this a second showing would
        /// begin from the previous run's end state.
        /// </summary>
        private void OnTweenStart()
        {
            // Reveal Stamp
            stampObject.SetActive(true);
            
            // Clear Tween UI
            contentCg.alpha = 0f;
            // These anchors sit one parent height below the final (0,0)-(1,1) rect that the
            // sequence moves to.
            contentRt.anchorMin = new Vector2(0f, -1f);
            contentRt.anchorMax = new Vector2(1f, 0f);
            
            stampContentCg.alpha = 0f;
            stampCg.alpha = 0f;

            stampRt.localRotation = Quaternion.Euler(Vector3.zero);
            // A zero-length tween that sets the stamp's local Z to 0.
            stampRt.DOLocalMoveZ(0f, 0f);
        }
        
        protected override void PlayClose()
        {
            // After the base closing behaviour, the close sound is played.
            base.PlayClose();
            
            // Audio Bindings
            AudioManager.Instance.Play(AudioClipId.SFX_EventClose);
        }

        private void ExitContextContinue()
        {
            // Closes the popup first, then runs the continue callback, if one was given.
            Close(false, null);
            onContinue?.Invoke();
        }
        
        private void ExitContextBack()
        {
            // Closes the popup first, then runs the back callback, if one was given.
            Close(false, null);
            onBack?.Invoke();
        }
        #endregion Actions & FX
    }
}
