/*
 * Fills an AutoLocalise prompt with the key bound to an input action. Awake checks that the text
 * and its variables exist and sets the text's tag. OnEnable and SetAction then call UpdateKeyCode,
 * which writes the key into the "keycode" variable, or hides the text when the action has no
 * active key.
 */
using UnityEngine;

namespace Ixrevio.Multiplatform
{
    public class UIHotkeyLoader : MonoBehaviour
    {
        private AutoLocalise text;
        public EInputAction action;
        private bool hasVariables;

        private void Awake()
        {
            text = GetComponent<AutoLocalise>();
            // Worked out once in Awake. OnEnable depends on it, so variables added later are never
            // detected.
            hasVariables = text != null && text.variables;
            if (!text)
            {
                Debug.LogError(
                    "UIHotkeyLoader requires an attached autolocalize component");
            }
            else
            {
                text.tag = "Prompt_Keycode_Action_Pair";
            }

            if (!hasVariables)
            {
                Debug.LogError(
                    "UIHotkeyLoader requires an attached LocalisationVariables component");
            }
        }

        public void OnEnable()
        {
            if (text && hasVariables)
            {
                UpdateKeyCode();
            }
        }

        public void SetAction(EInputAction a)
        {
            action = a;
            UpdateKeyCode();
        }

        public void UpdateKeyCode()
        {
            // None leaves both the text and its enabled state as they were.
            if (action != EInputAction.None)
            {
                KeyCode key;
                if (InputManager.TryGetActiveKeyCode(action, out key))
                {
                    // For example, KeyCode.Space gives "Keycode_Space", and the variable is set to
                    // "{Keycode_Space}", wrapped in braces.
                    string tag = $"Keycode_{key}";
                    text.variables.Set("keycode", "{" + tag + "}");
                    text.enabled = true;
                }
                else
                {
                    // Hiding the text keeps a prompt with no bound key off screen.
                    text.enabled = false;
                }
            }
        }
    }
}
