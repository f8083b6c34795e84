using InControl;
using UnityEngine;

namespace Valrovel.View
{
    /// <summary>
    /// The keyboard action sets the options screen rebinds: the live (custom) set and an untouched
    /// copy of its defaults to restore from.
    /// </summary>
    public class RebindableActionSets : ScriptableObject
    {
        /// <summary>
        /// Keys fixed to their actions; they are never offered for rebinding.
        /// </summary>
        public static readonly Key[] NonRebindableKeys = { Key.Escape, Key.Return, Key.Tab };

        [SerializeField] private UIActionSet customActionSet;
        public UIActionSet defaultActionSet;

        public UIActionSet CustomActionSet => customActionSet;
    }
}
