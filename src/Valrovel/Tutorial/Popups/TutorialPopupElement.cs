/*
 * Drives one on-screen tutorial popup. It fills the localised header and description, sizes and
 * places itself through the popup's Align call, and plays DOTween intro, re-entry, exit and
 * looping pulse animations. Initialise must run first: it stores the TutorialPopupManager, wires
 * the continue and disable buttons, and maps two navigate actions onto those buttons so gamepad
 * input takes the same path. canInteract gates both buttons; it is cleared on Open and Close and
 * set only as an intro tween nears or reaches its end. Closing plays the exit tween, asks the
 * manager to open the next popup, and passes this element to a callback when the exit tween
 * finishes.
 */
using System;
using System.Collections.Generic;
using Valrovel.View;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.Tutorial.Popups
{
    public class TutorialPopupElement : MonoBehaviour
    {
        [SerializeField] private LayoutGroup         layoutGroup;
        [SerializeField] private UIContentFitterConstrained contentFitter;

        [Header("Animate Introduction")][SerializeField]
        private RectTransform rectIcon;
        [SerializeField] private CanvasGroup cgIcon;
        [SerializeField] private GameObject pulseParent;
        [Space][SerializeField] private Vector3      scaleIconStart;
        [SerializeField] private Vector3      scaleIconEnd;
        [SerializeField] private float        scaleIconTime;
        [Space][SerializeField] private float        fadeIconStart;
        [SerializeField] private float        fadeIconEnd;
        [SerializeField] private float        fadeIconTime;
        [Space][SerializeField] private float        delayTime;
        [Space][SerializeField] private RectTransform rectContent;
        [SerializeField] private CanvasGroup  cgContent;
        [Space][SerializeField] private RectTransform rectAnimationBg;

        /// <summary>
        /// The start sizes are the collapsed dimensions of the animation background. The max sizes
        /// clamp the layout group's preferred size both for alignment and for the intro.
        /// </summary>
        [Space][SerializeField] private float        contentWidthStart;
        [SerializeField] private float        contentWidthMax;
        [SerializeField] private float        contentHeightStart;
        [SerializeField] private float        contentHeightMax;
        [SerializeField] private float        contentInTime;
        [Space][SerializeField] private float        contentFadeStart;
        [SerializeField] private float        contentFadeEnd;
        [SerializeField] private float        contentFadeTime;
        [Space][SerializeField] private TextMeshProUGUI textHeader;
        [SerializeField] private TextMeshProUGUI textContent;
        [SerializeField] private CanvasGroup cgButtons;
        [SerializeField] private Image        imgArrow;
        [SerializeField] private Color        textFadeStart;
        [SerializeField] private Color        textFadeEnd;
        [SerializeField] private float        textFadeTime;

        [Header("Animate In")][SerializeField]
        private Vector3 inScaleStart;
        [SerializeField] private Vector3 inScaleEnd;
        [SerializeField] private float   inScaleTime;
        [SerializeField] private float   inFadeTime;

        [Header("Animation Out")][SerializeField]
        private float moveOutOffset;
        [SerializeField] private float moveOutTime;
        [SerializeField] private float moveOutFadeTime;

        [Header("Pulse")][SerializeField]
        private ImageInstancedMaterial pulseRing1;
        [SerializeField] private ImageInstancedMaterial pulseRing2;
        [SerializeField] private float                  pulseTime;
        [SerializeField] private float                  pulseRing2TimeOffset;
        [SerializeField] private float                  pulseLoopDelay;

        [Header("Interaction & Alignment")][SerializeField]
        private float          anchorOffset;
        public float           AnchorOffset => anchorOffset;
        [SerializeField] private RectTransform arrowAnchor;
        public RectTransform ArrowAnchor => arrowAnchor;
        [SerializeField] private Button        disableTutorialButton;
        [SerializeField] private Button        continueButton;
        [SerializeField] private AutoLocalise  headerText;
        [SerializeField] private AutoLocalise  descriptionText;

        [Header("Background")][SerializeField]
        private Image backgroundImage;
        [SerializeField] private Color defaultBackgroundColor;

        /// <summary>
        /// Property ids resolved per instance. _AnimationProgress drives both pulse rings, and
        /// _AnimationOffset staggers the second ring.
        /// </summary>
        private int m_pulseAnimationID = Shader.PropertyToID("_AnimationProgress");
        private int m_pulseOffset      = Shader.PropertyToID("_AnimationOffset");

        private float      m_pulseProgress;
        /// <summary>
        /// Both stay null until the first TweenPulse calls CacheMaterialReferences.
        /// </summary>
        private Material   m_matPulse1;
        private Material   m_matPulse2;
        /// <summary>
        /// tweenCurrent holds the running intro or exit tween, which is killed before another
        /// starts. tweenPulse holds the endless pulse loop.
        /// </summary>
        private Tween      tweenCurrent;
        private Tween      tweenPulse;
        private TutorialPopupManager manager;
        private bool                 canInteract;
        private ITutorialBackground   backgroundSetter;

        private readonly InputActions input = new InputActions();

        /// <summary>
        /// The setter pushes each value into both ring materials, so tweening this property
        /// animates the shaders. The materials must be cached before it is set.
        /// </summary>
        private float PulseAnimationProgress
        {
            get => m_pulseProgress;
            set
            {
                m_pulseProgress = value;
                m_matPulse1.SetFloat(m_pulseAnimationID, m_pulseProgress);
                m_matPulse2.SetFloat(m_pulseAnimationID, m_pulseProgress);
            }
        }

        /// <summary>
        /// Must run before Open or any button press, because DisableTutorial and Continue do
        /// nothing while manager is null.
        /// </summary>
        public void Initialise(TutorialPopupManager manager)
        {
            this.manager = manager;
            
            disableTutorialButton.onClick.AddListener(DisableTutorial);
            continueButton.onClick.AddListener(Continue);
            
            // Passing true includes inactive children, so glyphs under hidden objects also get the
            // controller.
            foreach (var glyph in GetComponentsInChildren<UIActionGlyph>(true))
                glyph.SetUIStateController(manager.GetController());
            
            // Gamepad actions press the buttons through InvokeIfEnabled, so they honour the same
            // interactable checks and also try to play button audio.
            SetAction(Valrovel.View.UIAction.Navigate_Additional_Action_1, () => InvokeIfEnabled(continueButton, true));
            SetAction(Valrovel.View.UIAction.Navigate_Additional_Action_2, () => InvokeIfEnabled(disableTutorialButton, true));
        }
        
        private void SetAction(object action, System.Action callback) => input.SetAction(action, callback);
        
        // Delegate input to the input helper class
        public bool OnActionTriggered(object action, UIActionSet.ETriggerType triggerType) => input.OnActionTriggered(action, 0, triggerType);

        private void DisableTutorial()
        {
            // Blocks presses while an intro has not yet unlocked interaction, or once Close has
            // started.
            if (manager == null || !canInteract)
                return;
            
            manager.DisableTutorial(this);
        }

        private void Continue()
        {
            if (manager == null || !canInteract)
                return;
            
            // MarkAsFree is passed as the close callback, so the manager gets this element back
            // only after the exit tween completes.
            Close(manager.MarkAsFree);
        }

        /// <summary>
        /// Stores only the ButtonAudio components that were found, so later lookups skip
        /// GetComponent.
        /// </summary>
        private readonly Dictionary<Button, ButtonAudio> cachedButtonAudio =
            new Dictionary<Button, ButtonAudio>();

        public void CacheBackgroundSetter(ITutorialBackground backgroundSetter)
        {
            this.backgroundSetter = backgroundSetter;
        }

        /// <summary>
        /// Clears canInteract, so the buttons stay locked until the chosen intro tween unlocks
        /// them.
        /// </summary>
        public void Open(TutorialPopup popup, bool newSequence)
        {
            canInteract = false;
            headerText.tag = popup.popupData.headerTag;

            // The gamepad description is used only when the last input came from a controller and
            // a gamepad tag is set; otherwise it falls back to the standard tag.
            descriptionText.tag = ActiveInputDeviceTracker.LastSourceWasController &&
                                  !string.IsNullOrEmpty(popup.popupData.descriptionTagGamepad)
                                      ? popup.popupData.descriptionTagGamepad
                                      : popup.popupData.descriptionTag;
            
            // Content stays hidden while the delayed callback measures the layout group. It clamps
            // each preferred dimension to its maximum: a preferred width of 800 with
            // contentWidthMax 600 gives w = 600. It then aligns the popup at that size.
            cgContent.alpha = 0.0f;
            this.Delay(1,
                       () =>
                       {
                           float w = Mathf.Min(contentWidthMax,  layoutGroup.preferredWidth);
                           float h = Mathf.Min(contentHeightMax, layoutGroup.preferredHeight);
                           
                           popup.Align(this, w, h);
                           // Uses the cached background setter's colour when one exists, otherwise
                           // the serialised default.
                           backgroundImage.color = backgroundSetter?.GetBackgroundColor() ?? defaultBackgroundColor;

                           // newSequence picks the full icon, pulse and expand intro; otherwise a
                           // short scale-and-fade is used.
                           if (newSequence)
                               TweenSequenceIn();
                           else
                               TweenIn();
                       });
        }
        
        public void Close(Action<TutorialPopupElement> callback)
        {
            canInteract = false;
            TweenOut(callback);
            // OpenNext is called right away, not from the tween callback, so the next popup can
            // start while this one is still animating out.
            manager.OpenNext(false);
        }

        [ContextMenu("Tween Sequence In")]
        public void TweenSequenceIn()
        {
            tweenCurrent?.Kill();
            Sequence seq = DOTween.Sequence();

            // Every animated value is reset to its start state first, so the sequence replays
            // correctly from any point, including from the context menu.
            rectContent.localScale = Vector3.one;
            rectIcon.localScale    = scaleIconStart;
            cgIcon.alpha           = fadeIconStart;
            cgContent.alpha        = fadeIconStart;
            
            textHeader.color = textFadeStart;
            textContent.color = textFadeStart;
            cgButtons.alpha = textFadeStart.a;
            imgArrow.color = textFadeStart;

            float w = Mathf.Min(contentWidthMax,  layoutGroup.preferredWidth);
            float h = Mathf.Min(contentHeightMax, layoutGroup.preferredHeight);
            
            // sizeDelta is added to the size the anchors give. The background therefore starts w −
            // contentWidthStart narrower and h − contentHeightStart shorter, and grows to full
            // size as it tweens to zero. For example, w = 500 and contentWidthStart = 100 give
            // -400.
            Vector2 size = new Vector2(-(w - contentWidthStart), -(h - contentHeightStart));
            rectAnimationBg.sizeDelta = size;

            // Lets the icon fade on its own while the content group is still faded out.
            cgIcon.ignoreParentGroups = true;
            pulseParent.SetActive(false);
            // Order: icon scale and fade run together, then the pulse starts, a pulseTime wait
            // follows, the background expands, and finally content alpha, text colours, buttons
            // and arrow fade in together.
            seq
               .Join(rectIcon.DOScale(scaleIconEnd, scaleIconTime).SetEase(Ease.OutQuad))
               .Join(cgIcon.DOFade(fadeIconEnd,    fadeIconTime).SetEase(Ease.OutQuad))
               .AppendCallback(() =>
                               {
                                   pulseParent.SetActive(true);
                                   TweenPulse();
                               })
               .AppendInterval(pulseTime)
               .Append(rectAnimationBg.DOSizeDelta(Vector2.zero, contentInTime))
               .Append(cgContent.DOFade(contentFadeEnd, contentFadeTime))
               .Join(textHeader.DOColor(textFadeEnd, textFadeTime))
               .Join(textContent.DOColor(textFadeEnd, textFadeTime))
               .Join(cgButtons.DOFade(textFadeEnd.a, textFadeTime))
               .Join(imgArrow.DOColor(textFadeEnd, textFadeTime));

            // Interaction unlocks once playback passes 66% of the full duration: a 3-second
            // sequence unlocks at 1.98 s. onComplete also sets it as a fallback.
            seq.onUpdate += () =>
                            {
                                float seqTimeThreshold = seq.Duration(true) * 0.66f;
                                if (seq.position >= seqTimeThreshold)
                                    canInteract = true;
                            };
            
            seq.onComplete += () => canInteract = true;
            tweenCurrent = seq;
        }

        [ContextMenu("Tween In")]
        public void TweenIn()
        {
            // The short re-entry starts from inScaleStart with content hidden. The icon follows
            // the content group again, and the pulse restarts at the end. Interaction unlocks only
            // on completion.
            tweenCurrent?.Kill();
            Sequence seq = DOTween.Sequence();

            pulseParent.SetActive(false);
            rectContent.localScale = inScaleStart;
            cgContent.alpha        = 0.0f;
            cgIcon.ignoreParentGroups = false;
            
            seq
               .Join(rectContent.DOScale(inScaleEnd, inScaleTime).SetEase(Ease.OutQuad))
               .Join(cgContent.DOFade(1.0f, inFadeTime))
               .AppendCallback(() =>
                               {
                                   pulseParent.SetActive(true);
                                   TweenPulse();
                               });

            tweenCurrent = seq;
            seq.onComplete += () => canInteract = true;
        }
        
        [ContextMenu("Tween Out")]
        public void TweenOut()
        {
            TweenOut(null);
        }

        /// <summary>
        /// Scale and alpha are snapped to their shown state before the popup moves up by
        /// moveOutOffset in local Y and fades. The pulse is stopped at the end. DOTween does not
        /// run onComplete for a killed tween, so the callback is skipped if a later tween replaces
        /// this one first.
        /// </summary>
        private void TweenOut(Action<TutorialPopupElement> callback)
        {
            tweenCurrent?.Kill();

            rectContent.localScale    = Vector3.one;
            cgContent.alpha           = 1.0f;
            cgIcon.ignoreParentGroups = false;
            
            Sequence seq = DOTween.Sequence();

            seq
               .Join(rectContent
                        .DOLocalMoveY(rectContent.localPosition.y + moveOutOffset, moveOutTime)
                        .SetEase(Ease.InQuad))
               .Join(cgContent.DOFade(0.0f, moveOutFadeTime))
               .AppendCallback(() =>
                               {
                                   pulseParent.SetActive(false);
                                   KillTween(tweenPulse);
                               });

            seq.onComplete += () => callback?.Invoke(this);
            
            tweenCurrent = seq;
        }
        
        private void TweenPulse()
        {
            // Unity's object bool check also treats destroyed materials as missing, so they are
            // fetched again.
            if (!m_matPulse1 || !m_matPulse2)
                CacheMaterialReferences();
            
            tweenPulse?.Kill();

            // Each loop resets progress to 0, tweens it to 1 over pulseTime, then waits
            // pulseLoopDelay. The -1 loop count repeats it until killed. Both rings share this
            // progress and differ only by their shader offset.
            tweenPulse = DOTween.Sequence()
                                  .PrependCallback(() => PulseAnimationProgress = 0.0f)
                                  .Join(DOTween.To(() =>
                                                       PulseAnimationProgress,
                                                   x => PulseAnimationProgress = x,
                                                   1.0f,
                                                   pulseTime))
                                  .AppendInterval(pulseLoopDelay)
                                  .SetLoops(-1, LoopType.Restart);
        }

        private static void KillTween(Tween tween) { tween?.Kill(); }

        private void CacheMaterialReferences()
        {
            // Ring 1 gets offset 0 and ring 2 gets pulseRing2TimeOffset, so the two rings pulse
            // out of step.
            m_matPulse1 = pulseRing1.CustomMaterial;
            m_matPulse2 = pulseRing2.CustomMaterial;
            m_matPulse1.SetFloat(m_pulseOffset, 0.0f);
            m_matPulse2.SetFloat(m_pulseOffset, pulseRing2TimeOffset);
        }

        [ContextMenu("Test Pivot")] public void TestPivot() { SetPivot(rectContent, new Vector2(0.5f, 0.5f)); }

        /// <summary>
        /// Changes the pivot without moving the rect on screen. The pivot shift is scaled by the
        /// rect size, converted to a world offset, and the position is set to match. For example,
        /// moving a 200×100 rect from pivot (0,0) to (0.5,0.5) gives a local offset of (100,50).
        /// </summary>
        private static void SetPivot(RectTransform target, Vector2 pivot)
        {
            var offset = pivot - target.pivot;
            offset.Scale(target.rect.size);
            Vector3 worldPos = target.position + target.TransformVector(offset);
            target.pivot    = pivot;
            target.position = worldPos;
        }
        
        /// <summary>
        /// Audio is tried even when the button cannot be invoked, and Select is told whether the
        /// button is interactable.
        /// </summary>
        private void InvokeIfEnabled(Button button, bool tryPlayButtonAudio = false)
        {
            bool canInvoke = button.interactable && button.isActiveAndEnabled;
            if (canInvoke)
                button.onClick.Invoke();

            if (tryPlayButtonAudio && TryGetButtonAudio(button, out var audio))
                audio.Select(button.interactable);
        }
        
        
        /// <summary>
        /// Only a found component is cached. A button without one is looked up again on each call
        /// and returns false.
        /// </summary>
        private bool TryGetButtonAudio(Button button, out ButtonAudio audio)
        {
            if (cachedButtonAudio.ContainsKey(button))
                audio = cachedButtonAudio[button];
            else
            {
                audio = button.GetComponent<ButtonAudio>();
                if (audio != null)
                    cachedButtonAudio.Add(button, audio);
            }

            return audio != null;
        }
    }
}
