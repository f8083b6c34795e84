// Stand-in for the EasyTween UI animation script: moves a RectTransform between two anchored positions along curves.
using UnityEngine;

public class EasyTween : MonoBehaviour
{
    public RectTransform rectTransform;
    public float animationDuration = 1f;

    Vector2 startPosition;
    Vector2 endPosition;
    AnimationCurve entryCurve;
    AnimationCurve exitCurve;
    bool opened;
    bool animating;
    float elapsed;

    public void SetAnimationPosition(Vector2 startAnchoredPos, Vector2 endAnchoredPos, AnimationCurve entryTween, AnimationCurve exitTween)
    {
        startPosition = startAnchoredPos;
        endPosition = endAnchoredPos;
        entryCurve = entryTween;
        exitCurve = exitTween;
    }

    public bool IsObjectOpened() => opened;

    /// <summary>Opens (start to end, entry curve) when closed, closes (end to start, exit curve) when open.</summary>
    public void OpenCloseObjectAnimation()
    {
        opened = !opened;
        elapsed = 0f;
        animating = true;
        Apply(0f);
    }

    void Update()
    {
        if (!animating) return;
        elapsed += Time.deltaTime;
        float t = animationDuration > 0f ? Mathf.Clamp01(elapsed / animationDuration) : 1f;
        Apply(t);
        if (t >= 1f) animating = false;
    }

    void Apply(float t)
    {
        var target = rectTransform != null ? rectTransform : transform as RectTransform;
        if (target == null) return;
        var curve = opened ? entryCurve : exitCurve;
        float k = curve != null ? curve.Evaluate(t) : t;
        target.anchoredPosition = opened
            ? Vector2.LerpUnclamped(startPosition, endPosition, k)
            : Vector2.LerpUnclamped(endPosition, startPosition, k);
    }
}
