/*
 * Presents one contractor entry. Most of its state lives as Animator parameters, such as relation,
 * contract type, effect count and bidding flags, so setting a property both stores the value and
 * drives the visuals. Text fields are filled either by setting tags on the localising components
 * or by formatting numbers through Data.instance. Setup rewires the hover, unhover, click and
 * double-click callbacks, and the wrapped properties forward to the Toggle.
 */
using System;
using Valrovel;
using UnityEngine;
using UnityEngine.UI;

public class ContractorListElement : MonoBehaviour
{
    [SerializeField]
    private Toggle toggle;
    [SerializeField]
    private UIOnClicks uiEvents;
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private AutoLocalise nameAutoLocalise;
    [SerializeField]
    private AutoLocalise typeAutoLocalise;
    [SerializeField]
    private Image logoImage;
    [SerializeField]
    private Image alliedFlagImage;
    [SerializeField]
    private TextSetter costTextSetter;
    [SerializeField]
    private TextSetter deliveryDateTextSetter;
    [SerializeField]
    private AutoLocalise statusAutoLocalise;
    [SerializeField]
    private AutoLocalise descriptionAutoLocalise;
    [SerializeField]
    private AutoLocalise effect1AutoLocalises;
    [SerializeField]
    private AutoLocalise effect2AutoLocalises;
    [SerializeField]
    private AutoLocalise openBiddingRequiredFundsAutoLocalise;

    public int favour
    {
        get
        {
            // The animator stores relation as 0..1. The getter scales it back to a whole percent:
            // 0.456 becomes 45.6, rounds to 46, and is then clamped to 0..100.
            return Mathf.Clamp(Mathf.RoundToInt(animator.GetFloat("Contractor Relation") * 100), 0, 100);
        }

        set
        {
            // The float cast keeps this from being integer division: 37 becomes 0.37 rather than
            // 0. Values above 100 clamp to 1 and negatives clamp to 0.
            animator.SetFloat("Contractor Relation", Mathf.Clamp01((float)value / 100));
        }
    }

    public void SetType(int type)
    {
        // The animator parameter is set for any integer. The type label is only changed for 0, 1
        // and 2; other values leave the previous tag in place.
        animator.SetInteger("Contract Type", type);

        if (type == 0)
        {
            typeAutoLocalise.tag = "Contractor_State";
        }
        else if (type == 1)
        {
            typeAutoLocalise.tag = "Contractor_Private";
        }
        else if (type == 2)
        {
            typeAutoLocalise.tag = "Contractor_Allied";
        }
    }

    public int numEffects
    {
        get
        {
            // The animator holds the effect count minus one, so this adds the one back.
            return animator.GetInteger("Effects") + 1;
        }
        set
        {
            // Clamping value - 1 to 0..1 stores only 0 or 1. Setting 1 reads back 1, while setting
            // 5 reads back 2; 0 or any negative value reads back 1.
            animator.SetInteger("Effects", Mathf.Clamp(value - 1, 0, 1));
        }
    }

    public bool biddingActive
    {
        get
        {
            return animator.GetBool("Bidding Is Active");
        }
        set
        {
            animator.SetBool("Bidding Is Active", value);
        }
    }

    public bool isOpenBiddingButton
    {
        get
        {
            return animator.GetBool("Bidding Button");
        }
        set
        {
            animator.SetBool("Bidding Button", value);
        }
    }

    public bool biddingLocked
    {
        get
        {
            return animator.GetBool("Bidding Is Locked");
        }
        set
        {
            animator.SetBool("Bidding Is Locked", value);
        }
    }

    public string nameTag
    {
        get
        {
            return nameAutoLocalise.tag;
        }

        set
        {
            nameAutoLocalise.tag = value;
        }
    }

    public Sprite logoSprite
    {
        get
        {
            return logoImage.sprite;
        }

        set
        {
            logoImage.sprite = value;
        }
    }

    public Sprite alliedFlagSprite
    {
        get
        {
            return alliedFlagImage.sprite;
        }

        set
        {
            alliedFlagImage.sprite = value;
        }
    }

    public int buildCost
    {
        set
        {
            // The integer cost is formatted by Data.instance before it reaches the label, so
            // callers pass raw numbers, not text.
            costTextSetter.text = Data.instance.FormatCost(value, false, true);
        }
    }

    public int completionTurn
    {
        set
        {
            deliveryDateTextSetter.text = Data.instance.FormatDate(value);
        }
    }

    public string descriptionTag
    {
        set
        {
            descriptionAutoLocalise.tag = value;
        }
    }

    public string effect1Tag
    {
        set
        {
            effect1AutoLocalises.tag = value;
        }
    }

    /// <summary>
    /// Returns the localiser's own variables object, so callers fill the effect text's placeholders
    /// by setting values on what they get back.
    /// </summary>
    public LocalisationVariables effect1Variables
    {
        get
        {
            return effect1AutoLocalises.variables;
        }
    }

    public string effect2Tag
    {
        set
        {
            effect2AutoLocalises.tag = value;
        }
    }

    public LocalisationVariables effect2Variables
    {
        get
        {
            return effect2AutoLocalises.variables;
        }
    }

    public int openBiddingRequiredFunds
    {
        set
        {
            // Fills only the required_funds variable of the existing localiser; the tag itself is
            // left unchanged.
            openBiddingRequiredFundsAutoLocalise.variables.Set("required_funds", Data.instance.FormatCost(value, false, false));
        }
    }

    public void Setup(Action onClick = null, Action onDouble = null, Action onHover = null, Action onUnhover = null)
    {
        // Every event list is cleared first, so repeat calls replace the handlers. Events whose
        // callback is null end up with none.
        if (uiEvents != null)
        {
            uiEvents.onHover.RemoveAllListeners();
            uiEvents.onUnhover.RemoveAllListeners();
            uiEvents.onClick.RemoveAllListeners();
            uiEvents.onDouble.RemoveAllListeners();

            if (onHover != null)
            {
                uiEvents.onHover.AddListener(() => onHover());
            }
            if (onUnhover != null)
            {
                uiEvents.onUnhover.AddListener(() => onUnhover());
            }
            if (onClick != null)
            {
                uiEvents.onClick.AddListener(() => onClick());
            }
            if (onDouble != null)
            {
                uiEvents.onDouble.AddListener(() => onDouble());
            }
        }
    }

    #region Wrapped Values

    /// <summary>
    /// Convenience wrapper for toggle isOn value
    /// </summary>
    public bool isOn
    {
        get
        {
            return toggle.isOn;
        }
        set
        {
            toggle.isOn = value;
        }
    }

    /// <summary>
    /// Convenience wrapper for toggle interactable value
    /// </summary>
    public bool interactable
    {
        get
        {
            return toggle.interactable;
        }
        set
        {
            toggle.interactable = value;
        }
    }

    #endregion

    /// <summary>
    /// Simulates clicking on this toggle/button.
    /// </summary>
    public void Select()
    {
        // Does nothing when no toggle is assigned.
        if (toggle != null)
        {
            toggle.SelectAndSetOn();
        }
    }
}
