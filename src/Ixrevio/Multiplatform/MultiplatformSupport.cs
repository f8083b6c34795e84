using System;
using UnityEngine;

namespace Ixrevio.Multiplatform
{
    /// <summary>
    /// What differs between the platforms the game runs on: the platform's own text entry and the
    /// share of the screen the UI must keep clear. On a desktop there is no platform text entry,
    /// so callers fall back to their own popup.
    /// </summary>
    public class MultiplatformSupport : MonoBehaviourSingleton<MultiplatformSupport>
    {
        [SerializeField, Range(0f, 1f)] private float canvasSafeZone = 1f;

        /// <summary>
        /// The fraction of the screen the UI may use (1 = all of it).
        /// </summary>
        public float CanvasSafeZone => canvasSafeZone;

        /// <summary>
        /// Opens the platform's text entry if it has one; false when it has none and the caller
        /// must ask for the text itself.
        /// </summary>
        public static bool OpenPlatformTextInput(string text, string title, string description, Action<string> onConfirm, int maxCharLength)
        {
            return false;
        }
    }

    /// <summary>
    /// The platform-level input actions a hotkey prompt can show.
    /// </summary>
    public enum EInputAction
    {
        None
    }
}
