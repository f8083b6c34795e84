/*
 * Shows one module error as an icon and a localised message: set textTag, and when the message
 * needs values, pass them through SetVariables.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MissionGameplayModuleErrorElement : MonoBehaviour {
    [SerializeField] private Image iconImage = null;
    [SerializeField] private AutoLocalise textAutoLocalise = null;

    public Sprite icon {
        set {
            iconImage.sprite = value;
        }
    }

    public string textTag {
        set {
            textAutoLocalise.tag = value;
        }
    }

    public void SetVariables (params object[] mappings) {
        textAutoLocalise.variables.Set (mappings);
    }
}
