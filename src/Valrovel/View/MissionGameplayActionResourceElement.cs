/*
 * Displays one resource icon inside an action, with an optional count label, a removed overlay and
 * a faded potential state. Show activates the object, hides the count, and either pops the icon in
 * from zero scale or snaps it to full size. ShowResourceCount must come after Show to make the
 * number visible again, coloured by the entry's ModifierState. DOTextScale returns a count-text
 * tween for the caller to sequence and loop.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using static Valrovel.View.MissionGameplayActionElement;

namespace Valrovel.View
{
    public class MissionGameplayActionResourceElement : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private Image resourceIcon;
        [SerializeField] private Transform removedIcon;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private TextSetter resourceCount;

        [Header("Colours")]
        [SerializeField] private Color defaultTextColor;
        [SerializeField] private Color negativeTextColor;
        [SerializeField] private Color positiveTextColor;
        [SerializeField] private Color potentialTextColor;

        [Header("Tween")] 
        [SerializeField] private float tweenTime = 0.2f;
        [SerializeField] private Ease tweenEase = Ease.InOutBounce;
        [SerializeField] private float textTweenScale = 1.25f;
        [SerializeField] private float textTweenTime = 0.5f;
        
        public void Show(Sprite sprite, bool tween = true)
        {
            resourceIcon.sprite = sprite;
            Show(tween);
        }
        
        /// <summary>
        /// Changes only the icon and hides the count; the active state and scale are left as they
        /// are.
        /// </summary>
        public void SetSprite(Sprite sprite)
        {
            resourceIcon.sprite = sprite;
            if (resourceCount != null) resourceCount.gameObject.SetActive(false);
        }
        
        public void Show(bool tween = true)
        {
            gameObject.SetActive(true);
            
            if (resourceCount != null)
                resourceCount.gameObject.SetActive(false);
            
            // Scale starts at zero and grows to one over tweenTime, so a shown icon pops in rather
            // than appearing at once.
            if (tween)
            {
                transform.localScale = Vector3.zero;
                transform.DOScale(Vector3.one, tweenTime).SetEase(tweenEase);
            }
            else
            {
                transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Shrinks to zero scale but leaves the object active. Scale is reset to one first, so the
        /// shrink always starts from full size.
        /// </summary>
        public void Hide()
        {
            transform.localScale = Vector3.one;
            transform.DOScale(Vector3.zero, tweenTime).SetEase(tweenEase);
        }

        public void ShowResourceCount(int count, ResourceElement.ModifierState state)
        {
            // Elements without a count label ignore counts entirely.
            if (resourceCount == null) return;
            
            resourceCount.text = count.ToString();
            resourceCount.gameObject.SetActive(true);
            // Reset so that a count left mid-pulse by an old sequence starts at normal size.
            resourceCount.transform.localScale = Vector3.one;
            
            // New uses the potential colour; any other value, including None, falls to the default
            // colour.
            switch (state)
            {
                case ResourceElement.ModifierState.Negative: 
                    resourceCount.color = negativeTextColor;
                    break;
                case ResourceElement.ModifierState.Positive: 
                    resourceCount.color = positiveTextColor;
                    break;
                case ResourceElement.ModifierState.New: 
                    resourceCount.color = potentialTextColor;
                    break;
                default:
                    resourceCount.color = defaultTextColor;
                    break;
            }
        }

        /// <summary>
        /// Returns the tween instead of managing it here. MissionGameplayActionElement joins it
        /// into a looping yoyo sequence, so the count swings between 1 and textTweenScale, which is
        /// 1.25 by default.
        /// </summary>
        public Tween DOTextScale()
        {
            resourceCount.transform.localScale = Vector3.one;
            return resourceCount.transform.DOScale(textTweenScale, textTweenTime);
        }

        public bool Removed
        {
            set { removedIcon.gameObject.SetActive(value); }
        }

        /// <summary>
        /// Half opacity for potential and full otherwise, applied to the whole canvas group.
        /// </summary>
        public bool Potential
        {
            set { canvasGroup.alpha = value ? 0.5f : 1.0f; }
        }
    }
}
