/*
 * Shows an astronaut's status during a mission with a portrait, a module icon, and two Animator
 * flags for being blocked and for being assigned to a module.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MissionGameplayAstronautStatusElement : MonoBehaviour {
    [SerializeField] private Animator animator = null;
    [SerializeField] private TextSetter energyTextSetter = null;
    [SerializeField] private Image portraitImage = null;
    [SerializeField] private Image moduleIconImage = null;

    public bool isBlocked {
        set {
            animator.SetBool ("Blocked", value);
        }
    }

    /// <summary>
    /// Drives the "Assigned To Module" parameter, whose name must match the Animator Controller
    /// exactly.
    /// </summary>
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

    public Sprite moduleIcon {
        set {
            moduleIconImage.sprite = value;
        }
    }
}
