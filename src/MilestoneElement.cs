/*
 * Drives a milestone row's Animator and localised texts: the name, the rank and victory points,
 * and an optional achieved-by label.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MilestoneElement : MonoBehaviour {
    [SerializeField] private Animator animator = null;
    [SerializeField] private AutoLocalise nameAutoLocalise = null;

    [SerializeField] private AutoLocalise rankVPAutoLocalise;

    [SerializeField] private GameObject achievedByGameObject = null;
    [SerializeField] private TextSetter achievedByText = null;

    public bool isAnimatorInitialised {
        get {
            return animator.isInitialized;
        }
    }

    /// <summary>
    /// Inverted: setting isRequest to true sets the Animator's "Milestone" flag to false.
    /// </summary>
    public bool isRequest {
        set {
            animator.SetBool ("Milestone", !value);
        }
    }

    public bool isComplete {
        set {
            animator.SetBool ("Completed", value);
        }
    }

    /// <summary>
    /// Only the Animator value is clamped to 1–5; the localisation key uses the raw rank, so rank 7
    /// looks up "Position_7" while the Animator gets 5.
    /// </summary>
    public int rank {
        set {
            int clampedRank = Mathf.Clamp (value, 1, 5);
            rankVPAutoLocalise.variables.Set ("rank", ScriptableObjectSingleton<Localisation>.instance.Localise ("Position_" + value));
            animator.SetInteger ("Milestone Rank", clampedRank);
        }
    }

    /// <summary>
    /// Passed as a string, while rank is passed as a string localised through Localisation.
    /// </summary>
    public int victoryPoints {
        set {
            rankVPAutoLocalise.variables.Set ("victory_points", value.ToString ());
        }
    }

    public string nameTag {
        set {
            nameAutoLocalise.tag = value;
        }
    }

    /// <summary>
    /// Also inverted: true deactivates the achieved-by object.
    /// </summary>
    public bool hideAchieve {
        set {
            achievedByGameObject.SetActive (!value);
        }
    }

    public string achievedBy {
        get {
            return achievedByText.text;
        }
        set {
            achievedByText.text = value;
        }
    }
}
