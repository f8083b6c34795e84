/*
 * Two UI components for the tutorial objective panel. TutorialObjectiveList pools one
 * TutorialObjectiveElement for each objective of the shown set; it rebuilds the rows only when the
 * set changes and otherwise refreshes them in place. The list plays an intro animation on Show and
 * fades the panel out on Hide. Each element shows one objective row: it plays a one-time
 * completion animation when its objective becomes complete, and it returns to the incomplete look
 * when the objective is not complete. Initialise must run on the list before Show, because Show
 * and TrySetup use the pooler it creates.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.Tutorial.Objectives
{
    public class TutorialObjectiveElement : MonoBehaviour
    {
        [SerializeField] private AutoLocalise textObjective = default;
        [Space]
        [SerializeField] private GameObject goTipIcon = default;
        
        [Header("Animated Properties")]
        [SerializeField] private Image objectiveCheckbox = default;
        [SerializeField] private Sprite objectiveCheckboxIncomplete = default;
        [SerializeField] private Sprite objectiveCheckboxComplete = default;
        [Space]
        [SerializeField] private Image imageCheckmark = default;
        [SerializeField] private RectTransform rectCheckmark = default;
        [SerializeField] private Vector3 checkmarkScaleStart = default;
        [SerializeField] private Vector3 checkmarkScaleEnd = default;
        [SerializeField] private AnimationCurve checkmarkScaleCurve = default;
        [SerializeField] private float checkmarkScaleTime = default;
        [Space]
        [SerializeField] private Color checkmarkColorStart = default;
        [SerializeField] private Color checkmarkColorEnd = default;
        [SerializeField] private float checkmarkFadeTime = default;
        [Space]
        [SerializeField] private Coffee.UIExtensions.UIShiny shine = default;
        [Space]
        [SerializeField] private Color textColorStart = default;
        [SerializeField] private Color textColorEnd = default;
        [SerializeField] private float fadeTime = default;

        /// <summary>
        /// Holds the latest completion sequence so it can be killed when the animation replays and
        /// awaited by the list's HideRoutine. It stays null until the row first completes.
        /// </summary>
        public Tween CurrentTween { get; private set; }

        public void Initialise()
        {
            Reset();
        }

        /// <summary>
        /// Returns the row to its incomplete look. Hiding the checkmark here is what lets Refresh
        /// replay the completion animation if the objective completes again.
        /// </summary>
        public void Reset()
        {
            goTipIcon.SetActive(false);
            
            rectCheckmark.gameObject.SetActive(false);
            objectiveCheckbox.sprite = objectiveCheckboxIncomplete;
            textObjective.color = textColorStart;
        }

        public void Refresh(TutorialObjective objective, bool isComplete)
        {
            textObjective.tag = objective.descriptionTag;
            
            if (isComplete)
            {
                // An active checkmark means the row has already been animated, so repeated
                // refreshes of a complete objective do not restart the animation.
                if (!rectCheckmark.gameObject.activeSelf)
                {
                    TweenCompleteObjective();
                }
            }
            else
            {
                Reset();
            }
        }

        [ContextMenu("Animate Objective Complete")]
        public void TweenCompleteObjective()
        {
            // Stops any earlier completion sequence, so two sequences never drive the same
            // checkmark and text.
            CurrentTween?.Kill();
            
            // Timeline: the checkmark scale and the checkmark colour run together from time zero,
            // and the text fade starts after the longer of the two ends. For example, with times
            // of 0.3 and 0.5, the text starts fading at 0.5.
            var seq = DOTween.Sequence()
            
                .PrependCallback(() =>
                {
                    // The start values are set inside the sequence's first callback, so they are
                    // applied when the sequence starts playing, not when it is built.
                    textObjective.color = textColorStart;
                    objectiveCheckbox.sprite = objectiveCheckboxComplete;
                    
                    imageCheckmark.color = textColorStart;
                    rectCheckmark.gameObject.SetActive(true);
                    rectCheckmark.localScale = checkmarkScaleStart;
                    
                    shine.effectFactor = 0;
                    shine.Play();
                })
            
                .Join(rectCheckmark.DOScale(checkmarkScaleEnd, checkmarkScaleTime).SetEase(checkmarkScaleCurve))
                .Join(imageCheckmark.DOColor(checkmarkColorEnd, checkmarkFadeTime).SetEase(Ease.Flash))
                .Append(textObjective.DOColor(textColorEnd, fadeTime).SetEase(Ease.OutQuad));
            
            // An independent update makes the sequence ignore Time.timeScale, so it still plays
            // while the game is paused.
            seq.SetUpdate(true);
            
            CurrentTween = seq;
        }
    }

    public class TutorialObjectiveList : MonoBehaviour
    {
        [SerializeField] private LayoutGroup layoutGroup = default;
        [SerializeField] private UIContentFitterConstrained contentFitter = default;
        
        [Header("Animate In")]
        [SerializeField] private RectTransform rectIcon = default;
        [SerializeField] private CanvasGroup cgIcon = default;
        [SerializeField] private GameObject objectPulse = default;
        [Space]
        [SerializeField] private Vector3 scaleIconStart = default;
        [SerializeField] private Vector3 scaleIconEnd = default;
        [SerializeField] private float scaleIconTime = default;
        [Space]
        [SerializeField] private float fadeIconStart = default;
        [SerializeField] private float fadeIconEnd = default;
        [SerializeField] private float fadeIconTime = default;
        [Space]
        [SerializeField] private float delayTime = default;
        [Space]
        [SerializeField] private RectTransform rectContent = default;
        [SerializeField] private CanvasGroup cgContent = default;
        [Space]
        [SerializeField] private float contentWidthStart = default;
        [SerializeField] private float contentWidthMax = default;
        [SerializeField] private float contentHeightStart = default;
        [SerializeField] private float contentHeightMax = default;
        [SerializeField] private float contentInTime = default;
        [Space]
        [SerializeField] private float contentFadeStart = default;
        [SerializeField] private float contentFadeEnd = default;
        [SerializeField] private float contentFadeTime = default;
        [Space]
        [SerializeField] private TMPro.TextMeshProUGUI textHeader = default;
        [SerializeField] private CanvasGroup cgObjectiveList = default;
        [SerializeField] private Color textFadeStart = default;
        [SerializeField] private Color textFadeEnd = default;
        [SerializeField] private float textFadeTime = default;
        
        [Header("Animation Out")]
        [SerializeField] private float moveOutOffset = default;
        [SerializeField] private float moveOutTime = default;
        [SerializeField] private float moveOutFadeTime = default;
        
        [Header("Contet")]
        [SerializeField] private AutoLocalise headerText = default;
        [SerializeField] private TutorialObjectiveElement objectiveTemplate = default;
        [SerializeField] private RectTransform objectiveParent = default;

        private Tween tweenIn;
        private Tween tweenOut;

        /// <summary>
        /// The set the pooled rows were last built for. TrySetup compares against it to skip
        /// rebuilding, and Prepare clears it so the next Show rebuilds even for the same set.
        /// </summary>
        private TutorialObjectiveSet cachedSet;

        private Valrovel.View.SimplePooler<TutorialObjectiveElement> objectivesPooler = default;
        
        public TutorialObjectiveSet ActiveSet { get; private set; }

        public void Initialise()
        {
            // The pool starts with no rows. The callback given to the pooler calls Initialise on
            // elements, so they begin in the reset state.
            objectivesPooler = new Valrovel.View.SimplePooler<TutorialObjectiveElement>(
                objectiveTemplate, objectiveParent, 0, (i => i.Initialise()));
        }
        
        public void Prepare()
        {
            gameObject.SetActive(false);
            cachedSet = null;
        }

        public void Show(Agency agency, Valrovel.View.Simulation simulation, TutorialObjectiveSet set)
        {
            ActiveSet = set;
            
            if (!TrySetup(agency, simulation, set))
            {
                // The set is the same as last time, so the rows already exist in objective order.
                // Index i of the pool maps to set.objectives[i], and only the completion state is
                // refreshed.
                objectivesPooler.ForEach((element, index) =>
                {
                    var objective = set.objectives[index];
                    var complete = objective.IsComplete(agency, simulation);
                    
                    element.Refresh(objective, complete);
                });
            }

            // A running fade-out is killed before its onComplete can switch the panel off. A panel
            // that was fading out counts as inactive, so a Show that arrives mid-fade restarts
            // TweenSequenceIn from its start values.
            var hiding = tweenOut != null && tweenOut.IsActive();
            if (hiding)
            {
                tweenOut.Kill();
            }
            var wasActive = gameObject.activeSelf && !hiding;
            
            gameObject.SetActive(true);

            // A panel that is already fully shown keeps its layout; only its rows update.
            if (!wasActive)
            {
                TweenSequenceIn();
            }
        }

        public void Hide()
        {
            ActiveSet = null;

            // The fade-out is stored in tweenOut, so a Show that arrives while it is still running
            // stops it and the panel is not switched off partway through.
            tweenOut = cgContent.DOFade(0, contentFadeTime);
            // The panel is switched off only when the fade finishes. A plain Kill, as Show uses,
            // stops the fade without running this callback.
            tweenOut.onComplete += () =>
            {
                gameObject.SetActive(false);
            };
        }
        
        /// <summary>
        /// Waits for each row's completion animation before hiding. Because the rows animate at the
        /// same time, waiting on them one after another ends once the last one finishes.
        /// </summary>
        public IEnumerator HideRoutine()
        {
            foreach (var element in objectivesPooler.Active)
            {
                yield return element.CurrentTween.WaitForCompletion();
            }
            Hide();
        }

        private bool TrySetup(Agency agency, Valrovel.View.Simulation simulation, TutorialObjectiveSet set)
        {
            // Reference comparison: returning false tells Show to refresh the existing rows
            // instead of rebuilding them.
            if (cachedSet == set)
            {
                return false;
            }
            
            // Returns all pooled rows before rebuilding, so the loop below leaves one row for each
            // objective of the new set.
            objectivesPooler.FreeAll();
            
            headerText.tag = set.headerTag;
            foreach (var objective in set.objectives)
            {
                var objectiveComplete = objective.IsComplete(agency, simulation);
                var element = objectivesPooler.Get();
                element.Refresh(objective, objectiveComplete);
            }
            cachedSet = set;
            return true;
        }

        [ContextMenu("Tween Sequence In")]
        public void TweenSequenceIn()
        {
            // Kill(true) jumps a running intro to its end before the start values below are
            // applied.
            tweenIn?.Kill(true);
            
            var seq = DOTween.Sequence();

            rectContent.localScale = Vector3.one;
            rectIcon.localScale = scaleIconStart;
            
            cgIcon.alpha = fadeIconStart;
            cgContent.alpha = fadeIconStart;
            
            textHeader.color = textFadeStart;
            cgObjectiveList.alpha = textFadeStart.a;
            
            contentFitter.MaxWidth = contentWidthStart;
            contentFitter.MaxHeight = contentHeightStart;

            // The height target is measured once, before the animation starts, and capped. For
            // example, a contentHeightMax of 400 with a preferred height of 250 grows the content
            // to 250.
            var targetHeight = Mathf.Min(contentHeightMax, layoutGroup.preferredHeight);
            
            // The icon ignores parent canvas groups, so its fade is driven only by its own alpha
            // and not by a faded parent group.
            cgIcon.ignoreParentGroups = true;
            objectPulse.SetActive(false);
        
            // Timeline: the icon scale and fade start together, and the pulse turns on at
            // scaleIconTime. The pulse stays on for delayTime after the icon part ends. Then the
            // width, height and content fade run together, and last come the header colour and
            // list alpha. For example, with scaleIconTime 0.3, fadeIconTime 0.2 and delayTime 0.5,
            // the pulse turns on at 0.3 and turns off at 0.8, when the content starts to grow.
            seq
                .Join(rectIcon.DOScale(scaleIconEnd, scaleIconTime).SetEase(Ease.OutQuad))
                .Join(cgIcon.DOFade(fadeIconEnd, fadeIconTime).SetEase(Ease.OutQuad))

                .InsertCallback(scaleIconTime, () => objectPulse.SetActive(true))
                .AppendInterval(delayTime)
                .AppendCallback(() => objectPulse.SetActive(false))
                .Append(DOTween.To(() => contentFitter.MaxWidth, x => contentFitter.MaxWidth = x, contentWidthMax, contentInTime).SetEase(Ease.OutQuad))
                .Join(DOTween.To(() => contentFitter.MaxHeight, x => contentFitter.MaxHeight = x, targetHeight, contentInTime).SetEase(Ease.OutQuad))
                .Join(cgContent.DOFade(contentFadeEnd, contentFadeTime))
                .Append(textHeader.DOColor(textFadeEnd, textFadeTime))
                .Join(cgObjectiveList.DOFade(textFadeEnd.a, textFadeTime));

            tweenIn = seq;
        }
    }
}
