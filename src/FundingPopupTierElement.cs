/*
 * Fills one funding tier row: the tier number and required support go into text, the monthly
 * budget is formatted through the shared Data instance, and the tier's Type is sent to the
 * Animator as an integer.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using Valrovel;

public class FundingPopupTierElement : MonoBehaviour {
    [SerializeField] private Animator animator = null;
    [SerializeField] private AutoLocalise tierAutoLocalise = null;
    [SerializeField] private TextSetter monthlyBudgetTextSetter = null;
    [SerializeField] private TextSetter requiredSupportTextSetter = null;

    public bool isAnimatorInitialised {
        get {
            return animator.isInitialized;
        }
    }

    public int tier {
        set {
            tierAutoLocalise.variables.Set ("tier_number", value);
        }
    }

    /// <summary>
    /// Inside this class Type means the nested enum, not System.Type. Its cast gives Current 0,
    /// Previous 1 and Next 2, so reordering the enum changes the value the Animator receives.
    /// </summary>
    public Type type {
        set {
            animator.SetInteger ("Funding Tier", (int) value);
        }
    }

    public int monthlyBudget {
        set {
            monthlyBudgetTextSetter.text = Data.instance.FormatCost (value, false, true);
        }
    }

    public int requiredSupport {
        set {
            requiredSupportTextSetter.text = value.ToString ();
        }
    }

    public enum Type {
        Current,
        Previous,
        Next
    }
}
