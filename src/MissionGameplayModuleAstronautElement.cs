/*
 * Shows an astronaut inside a mission module: a portrait, an energy value, an effect text with
 * variables and an EVA status text, with energy and state flags also fed to the Animator.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MissionGameplayModuleAstronautElement : MonoBehaviour {
    [SerializeField] private Animator animator = null;
    [SerializeField] private TextSetter energyTextSetter = null;
    [SerializeField] private Image portraitImage = null;
    [SerializeField] private AutoLocalise effectAutoLocalise = null;
    [SerializeField] private AutoLocalise evaStatusAutoLocalise = null;

    /// <summary>
    /// Energy goes to both the Animator's integer parameter and the text, so transitions keyed on
    /// "Energy" and the number shown stay in step.
    /// </summary>
    public int energy {
        set {
            animator.SetInteger ("Energy", value);
            energyTextSetter.text = value.ToString ();
        }
    }

    public bool isBlocked {
        set {
            animator.SetBool ("Blocked", value);
        }
    }

    public bool isAssigned {
        set {
            animator.SetBool ("Assigned To Module", value);
        }
    }

    public Sprite portrait {
        set {
            portraitImage.sprite = value;
        }
    }

    public string effectTag {
        set {
            effectAutoLocalise.tag = value;
        }
    }

    /// <summary>
    /// isEVAModule only flips the Animator flag; the EVA status text changes only through
    /// evaStatusTag.
    /// </summary>
    public bool isEVAModule {
        set {
            animator.SetBool ("In EVA Module", value);
        }
    }

    public string evaStatusTag {
        set {
            evaStatusAutoLocalise.tag = value;
        }
    }

    public void SetEffectVariables (params object[] mappings) {
        effectAutoLocalise.variables.Set (mappings);
    }
}
