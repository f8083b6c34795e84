/*
 * Holds one dropdown entry's id, label and toggle.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Toggle = UnityEngine.UI.Toggle;

public class DropdownOption : MonoBehaviour
{
    public string id;
    public TextSetter selectText;
    public Toggle selectToggle;
}
