using DG.Tweening;

namespace Valrovel.View.Elements.MissionGameplay
{
    /// <summary>
    /// An element whose tween a TweenSynchroniser plays in step with others.
    /// </summary>
    public interface ITweenSync
    {
        Tween GetTween();
        void ResetTween();
    }
}
