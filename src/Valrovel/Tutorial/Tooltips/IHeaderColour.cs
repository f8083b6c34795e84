using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
    /// <summary>
    /// A tooltip header context that gives its own gradient colours.
    /// </summary>
    public interface IHeaderColour
    {
        Color GetTopColour();
        Color GetBottomColour();
    }
}
