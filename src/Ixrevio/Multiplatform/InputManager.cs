using UnityEngine;

namespace Ixrevio.Multiplatform
{
    /// <summary>
    /// The platform input layer: the key bound to a platform input action. No key is bound to
    /// these actions on the desktop build, so callers hide their key prompt.
    /// </summary>
    public static class InputManager
    {
        public static bool TryGetActiveKeyCode(EInputAction action, out KeyCode key)
        {
            key = KeyCode.None;
            return false;
        }
    }
}
