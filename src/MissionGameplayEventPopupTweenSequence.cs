/*
 * Moves an event icon between rectOrigin and rectTarget with the tweenPositive EasyTween, using
 * eventIconCurve for both of its curves.
 */
using Valrovel.View;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI.Extensions;

public class MissionGameplayEventPopupTweenSequence : MonoBehaviour
{
    public AnimationCurve eventIconCurve;

    public EasyTween tweenPositive;
    public EasyTween tweenNegative;

    public Transform RootCanvas;

    public Transform origin;
    public Transform target;

    public RectTransform rectOrigin;
    public RectTransform rectTarget;

    public void TweenEventIcon()
    { 
        var targetPos = rectTarget.switchToRectTransform(rectOrigin);

        var tween = tweenPositive;
        // While the tween is not open, the icon runs from rectOrigin's anchored position to
        // targetPos. Otherwise it runs back from targetPos, and OpenCloseObjectAnimation then
        // plays the chosen direction.
        if (!tween.IsObjectOpened())
        {
            tween.SetAnimationPosition(rectOrigin.anchoredPosition, targetPos, eventIconCurve, eventIconCurve);
        }
        else
        {
            tween.SetAnimationPosition(targetPos, rectOrigin.anchoredPosition, eventIconCurve, eventIconCurve);
        }

        tween.OpenCloseObjectAnimation();
    }
}
