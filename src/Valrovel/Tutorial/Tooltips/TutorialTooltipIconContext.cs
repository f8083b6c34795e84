using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// A base tooltip context for an icon sprite.
    /// </summary>
    public abstract class TutorialTooltipIconContext : BaseTutorialTooltipContext
    {
        /// <summary>
        /// May return null, which means no icon is shown.
        /// </summary>
        public abstract Sprite GetSprite();
    }
}
