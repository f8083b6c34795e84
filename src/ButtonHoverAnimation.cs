/*
 * Animates a highlight Image in response to hover events from a UIOnClicks component, with
 * listeners registered in Awake. Hover scales the image to scaleIn and fades it in. Unhover scales
 * it to scaleOut and fades it out starting halfway through. Only one sequence lives in activeTween
 * at a time, and each handler kills it before starting a new one.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ButtonHoverAnimation : MonoBehaviour
{
    [Header("On Clicks")]
    [SerializeField]
    private UIOnClicks onClicks;

    [Header("Highlight Objects")]
    [SerializeField]
    public Image highlighter;

    [SerializeField]
    private float scaleIn = 1f;
    [SerializeField]
    private float scaleOut = 1.05f;
    [SerializeField]
    private float time = 0.1f;

    private Sequence activeTween;

    private void Awake()
    {
        onClicks.onHover.AddListener(OnHover);
        onClicks.onUnhover.AddListener(OnUnhover);
    }

    public void OnHover()
    {
        // The previous tween is killed here, so a fast re-hover does not run alongside the old
        // sequence.
        if (activeTween != null)
            activeTween.Kill();

        activeTween = DOTween.Sequence();
        activeTween.Join(highlighter.rectTransform.DOScale(scaleIn, time));
        activeTween.Join(highlighter.DOFade(1f, time));
    }

    public void OnUnhover()
    {
        if (activeTween != null)
            activeTween.Kill();

        // Skips starting a tween once this component has been destroyed, since a destroyed Unity
        // object compares as false.
        if (this)
        {
            activeTween = DOTween.Sequence();
            activeTween.Join(highlighter.rectTransform.DOScale(scaleOut, time));
            activeTween.Insert(time * 0.5f, highlighter.DOFade(0f, time));
        }
    }

    public void OnEnable()
    {
        // Enabling resets the highlight to its unhovered, faded state by taking the same path as
        // disabling.
        OnDisable();
    }

    public void OnDisable()
    {
        OnUnhover();
    }

    public void OnDestroy()
    {
        if (activeTween != null)
            activeTween.Kill();
    }
}
