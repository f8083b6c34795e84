/*
 * Drives one entry in a building list: preview sprite, name, cost, build time, and the new, locked
 * and limit markers. Setup stores the building ID and rewires click and double-click handlers.
 * Most properties skip their work when the serialized reference they need is unassigned. Name and
 * cost are each written to two text setters, one for the normal look and one for the toggled look,
 * so both states show the same values.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BuildingListToggle : MonoBehaviour
{
    [SerializeField]
    private Toggle toggle;
    [SerializeField]
    private UIOnClicks clicks;
    [SerializeField]
    private Image preview;
    [SerializeField]
    private TextSetter nameTextSetter;
    [SerializeField]
    private TextSetter toggledNameTextSetter;
    [SerializeField]
    private GameObject newIcon;
    [SerializeField]
    private GameObject lockIcon;
    [SerializeField]
    private GameObject costParent;
    [SerializeField]
    private TextSetter buildTimeTextSetter;
    [SerializeField]
    private TextSetter buildCostTextSetter;
    [SerializeField]
    private TextSetter toggledBuildCostTextSetter;
    [SerializeField]
    private Color limitReachedColor;

    /// <summary>
    /// Hidden in the inspector and exposed only through the read-only animator property.
    /// </summary>
    [SerializeField, HideInInspector] private Animator _animator;

    private bool _buildLimitReached = false;
    /// <summary>
    /// Cost text colour restored when the build limit is cleared.
    /// </summary>
    private readonly Color defaultLimitReachedColor = Color.white;

    #region Properties

    /// <summary>
    /// Is this entry in an <i>on</i> state, i.e. the subject of a Toggle, Button press or similar?
    /// </summary>
    public bool isOn
    {
        get
        {
            // With no toggle assigned the entry reads as off. Writes are then ignored.
            return toggle != null ? toggle.isOn : false;
        }
        set
        {
            if (toggle != null)
            {
                toggle.isOn = value;
            }
        }
    }

    /// <summary>
    /// Can this entry be interacted with?
    /// </summary>
    public bool interactable
    {
        get
        {
            return toggle != null ? toggle.interactable : false;
        }
        set
        {
            if (toggle != null)
            {
                toggle.interactable = value;
            }
        }
    }

    public string nameText
    {
        get
        {
            return nameTextSetter != null ? nameTextSetter.text : string.Empty;
        }
        set
        {
            if (nameTextSetter != null)
            {
                // Both the normal and toggled name labels get the same string, so the name doesn't
                // change when the entry switches state.
                nameTextSetter.text = value;
                toggledNameTextSetter.text = value;
            }
        }
    }

    /// <summary>
    /// Method wrapper for setting the name text
    /// </summary>
    public void setNameText(string name)
    {
        nameText = name;
    }

    public void SetCostText(string cost)
    {
        buildCostTextSetter.text = cost;
        // Keeps the toggled cost label in step with the normal one.
        toggledBuildCostTextSetter.text = cost;
    }

    public Sprite previewImage
    {
        set
        {
            if (preview != null)
            {
                preview.sprite = value;
            }
        }
    }

    /// <summary>
    /// Should the entry be marked as "new?"
    /// </summary>
    public bool isNew
    {
        get
        {
            // Uses activeInHierarchy, so this reads false whenever the icon's parent is inactive,
            // even just after being set to true.
            return newIcon && newIcon.activeInHierarchy;
        }
        set
        {
            if (newIcon)
            {
                newIcon.SetActive(value);
            }
        }
    }

    public bool isLocked
    {
        get
        {
            return lockIcon != null ? lockIcon.activeInHierarchy : false;
        }

        set
        {
            if (lockIcon != null)
            {
                // The lock icon and the cost block are mutually exclusive: locking hides the cost,
                // and unlocking shows it again.
                lockIcon.SetActive(value);
                costParent.SetActive(!value);
            }
        }
    }

    public string buildTimeText
    {
        set
        {
            if (buildTimeTextSetter != null)
            {
                buildTimeTextSetter.text = value;
            }
        }
    }

    public string buildLimitText
    {
        set
        {
            if (buildCostTextSetter != null)
            {
                // Writes into the same setter that SetCostText uses, so whichever is called last
                // wins. The toggled cost label is not updated here.
                buildCostTextSetter.text = value;
            }
        }
    }

    public bool buildLimitReached
    {
        get
        {
            return _buildLimitReached;
        }

        set
        {
            // The flag is stored even without a cost label, so the getter stays correct either
            // way.
            _buildLimitReached = value;
            if (buildCostTextSetter != null)
            {
                if (_buildLimitReached)
                {
                    buildCostTextSetter.color = limitReachedColor;
                }
                else
                {
                    buildCostTextSetter.color = defaultLimitReachedColor;
                }
            }
        }
    }

    public Animator animator
    {
        get
        {
            return _animator;
        }
    }

    /// <summary>
    /// The ID of the building this represents
    /// </summary>
    public string BuildingId { get; private set; }

    #endregion

    #region Methods

    public void Setup(string nameText, string buildingId, Action onClick = null, Action onDouble = null)
    {
        this.nameText = nameText;
        BuildingId = buildingId;

        // Only click and double-click are rewired. Both lists are cleared first, so a repeated
        // Setup replaces the previous handlers.
        if (clicks != null)
        {
            clicks.onClick.RemoveAllListeners();
            clicks.onDouble.RemoveAllListeners();

            if (onClick != null)
            {
                clicks.onClick.AddListener(() => onClick());
            }

            if (onDouble != null)
            {
                clicks.onDouble.AddListener(() => onDouble());
            }
        }
    }

    /// <summary>
    /// Simulates clicking on this toggle/button.
    /// </summary>
    public void Select()
    {
        if (toggle != null)
        {
            toggle.SelectAndSetOn();
        }
    }

    #endregion
}
