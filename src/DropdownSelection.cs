/*
 * Runs a dropdown whose entries are spawned from a prefab at runtime. AddOption instantiates an
 * entry, puts its toggle in the shared ToggleGroup and wires it so turning it on selects the
 * option, raises OnOptionSelected and hides the list. Select keeps selectedOption and the open
 * button's label together. Clear destroys the entries and drops every subscriber, so listeners
 * must subscribe again after a rebuild.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class DropdownSelection : MonoBehaviour
{
    [Header("Button")]
    [SerializeField] protected Button openButton;
    [SerializeField] protected TextSetter selectedText;
    [SerializeField] protected TooltipTrigger tooltip;

    [Header("Content")]
    [SerializeField] protected ToggleGroup toggleGroup;
    [SerializeField] protected GameObject listDisable;
    [SerializeField] protected RectTransform itemContainer;

    [Header("Prefabs")]
    [SerializeField] protected DropdownOption optionPrefab;

    public DropdownOption selectedOption { get; protected set; }
    /// <summary>
    /// Starts with an empty delegate so it can be invoked without a null check; Clear resets it the
    /// same way.
    /// </summary>
    public event Action<DropdownOption> OnOptionSelected = delegate { };

    protected List<GameObject> items = new List<GameObject>();
    protected List<DropdownOption> options = new List<DropdownOption>();

    protected void Awake()
    {
        listDisable.SetActive(false);

        openButton.onClick.AddListener(OnClickedOpen);

        // Falls back to a TooltipTrigger among the children when none is assigned.
        if (tooltip == null)
        {
            tooltip = GetComponentInChildren<TooltipTrigger>();
        }

        // Hooks OnDeselect onto an existing PointerClick entry of the list's EventTrigger; without
        // one, nothing is added.
        var trigger = listDisable.GetComponentInChildren<EventTrigger>();
        if (trigger != null)
        {
            var entry = trigger.triggers.Find(d => d.eventID == EventTriggerType.PointerClick);
            if (entry != null)
            {
                entry.callback.AddListener(OnDeselect);
            }
        }
    }

    public void OnClickedOpen()
    {
    }

    public void Clear()
    {
        foreach (var item in items)
        {
            Destroy(item);
        }

        items.Clear();
        options.Clear();
        OnOptionSelected = delegate { };
    }

    public void AddOption(string text, string id, string tooltip = "")
    {
        var option = Instantiate(optionPrefab);
        // Acts only when the toggle turns on, so a toggle switched off by the group does nothing.
        UnityAction<bool> optionSelected = (bool active) =>
        {
            if (active)
            {
                Select(option);
                OnOptionSelected(option);
                listDisable.SetActive(false);
            }
        };

        option.selectText.text = text;

        option.selectToggle.group = toggleGroup;
        option.selectToggle.onValueChanged.AddListener(optionSelected);

        option.id = id;

        option.transform.SetParent(itemContainer, false);

        options.Add(option);
        items.Add(option.gameObject);

        // The first option added becomes the selection without raising OnOptionSelected.
        if (options.Count == 1)
        {
            Select(option);
        }
    }

    /// <summary>
    /// Selects the first option with a matching id and raises OnOptionSelected only when trigger is
    /// true; an unknown id changes nothing.
    /// </summary>
    public void Select(string id, bool trigger = false)
    {
        foreach (var option in options)
        {
            if (option.id == id)
            {
                Select(option);

                if (!trigger)
                {
                    break;
                }

                OnOptionSelected(option);
                break;
            }
        }
    }

    public void Select(DropdownOption option)
    {
        selectedOption = option;
        selectedText.text = option.selectText.text;
    }

    public void OnDeselect(BaseEventData data)
    {
        if (tooltip != null)
        {
            tooltip.enabled = true;
        }
    }

    public string GetText(string id)
    {
        return options.Find(op => op.id == id).selectText.text;
    }
}
