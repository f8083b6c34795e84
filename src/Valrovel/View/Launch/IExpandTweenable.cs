using UnityEngine;

namespace Valrovel.View.Launch
{
    /// <summary>
    /// A card in a row that expands and fades; the selected card is found by its id.
    /// </summary>
    public interface IExpandTweenable
    {
        CanvasGroup CanvasGroup { get; }
        string Id { get; }
    }
}
