/*
 * Describes a continuous operation with an icon and three localised texts; the outcome and cost
 * texts can also receive variables.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MissionGameplayContinuousOperationDescriptionElement : MonoBehaviour {
    [SerializeField] private Image iconImage = null;
    [SerializeField] private AutoLocalise nameAutoLocalise = null;
    [SerializeField] private AutoLocalise outcomeAutoLocalise = null;
    [SerializeField] private AutoLocalise costAutoLocalise = null;

    /// <summary>
    /// Disabling the Image when the sprite is null stops Unity from drawing an empty Image as a
    /// plain coloured rectangle.
    /// </summary>
    public Sprite icon {
        set {
            if (iconImage != null) {
                iconImage.sprite = value;
                iconImage.enabled = value != null;
            }
        }
    }

    public string nameTag {
        set {
            if (nameAutoLocalise != null)
                nameAutoLocalise.tag = value;
        }
    }

    public string outcomeTag {
        set {
            if (outcomeAutoLocalise != null)
                outcomeAutoLocalise.tag = value;
        }
    }

    public string costTag {
        set {
            if (costAutoLocalise != null)
                costAutoLocalise.tag = value;
        }
    }

    /// <summary>
    /// Unlike the tag setters, these variable setters have no null check, so the outcome and cost
    /// AutoLocalise references must be assigned. The params array is passed to variables.Set as is.
    /// </summary>
    public void SetOutcomeVariables (params object[] mappings) {
        outcomeAutoLocalise.variables.Set (mappings);
    }

    public void SetCostVariables (params object[] mappings) {
        costAutoLocalise.variables.Set (mappings);
    }
}
