using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

//Controls multiple tabs and their visual states
public class TabGroup : MonoBehaviour
{
    #region Variables
    
    [Header("Configuration")]
    [SerializeField] private bool autoManageTabs = true;
    
    [Header("Tween Settings")]
    [SerializeField] private float tweenTime = 0.1f;

    [Header("Controls")]
    [SerializeField] private RectTransform selection;

    [SerializeField] private ToggleGroup toggleGroup;
    [SerializeField] private bool toggleTabOnSelected;

    private Tab[] tabs;
    private Tab activeTab;
    private int activeTabIndex;

    private Sequence sequence;

    /// <summary>
    /// Holds only tabs that have a ButtonAudio; a tab without one is looked up again on every call.
    /// </summary>
    private readonly Dictionary<Tab, ButtonAudio> cachedTabAudio = new Dictionary<Tab, ButtonAudio>();

    private bool m_initialised;
    
    #endregion Variables
    
    /// <summary>
    /// With auto management off, Setup must be called from elsewhere before the group is used.
    /// </summary>
    public void Awake()
    {
        if (autoManageTabs) Setup();
    }

    /// <summary>
    /// Runs once until Refresh clears the flag. Tabs are gathered including inactive ones, so their
    /// order follows the hierarchy.
    /// </summary>
    public void Setup()
    {
        if (m_initialised) return;

        sequence = DOTween.Sequence();
        tabs = GetComponentsInChildren<Tab>(true);

        foreach (Tab tab in tabs)
        {
            if (autoManageTabs) tab.onValueChanged.AddListener(isOn => { SetSelectionObject(tab, isOn); });
            if (toggleTabOnSelected)
            {
                // Clears earlier handlers first so that repeated setups do not stack selection
                // callbacks.
                tab.onTabSelected = null;
                tab.onTabSelected += () => { tab.isOn = true; };
            }

            // Assignment rather than +=, so each tab keeps only this handler.
            tab.onTabDisabled = SetSelectionToActiveTab;
        }

        // The handler is removed before it is added, so repeated setups keep a single subscription.
        ScriptableObjectSingleton<Localisation>.instance.localisationChanged -= OnLocalisationChanged;
        ScriptableObjectSingleton<Localisation>.instance.localisationChanged += OnLocalisationChanged;

        // Returns early with nothing done when no tab is on, active and interactable.
        SetSelectionToActiveTab();

        m_initialised = true;
    }

    /// <summary>
    /// Listeners are only cleared when auto management is on; otherwise the tab delegates stay as
    /// they are.
    /// </summary>
    public void Refresh()
    {
        if (autoManageTabs) ClearAllListenersAndDelegates();

        sequence = null;
        tabs = null;
        m_initialised = false;

        Setup();
    }

    //Clears all listeners from Tabs that where applied by AutoManageTabs, and all delegates from the Tabs.
    private void ClearAllListenersAndDelegates()
    {
        foreach (Tab tab in tabs)
        {
            tab.onValueChanged.RemoveAllListeners();
            tab.onTabDisabled = null;
        }
    }

    private void OnLocalisationChanged()
    {
        if (Application.isPlaying) SetSelectionToActiveTab();
    }

    private void OnDestroy()
    {
        ScriptableObjectSingleton<Localisation>.instance.localisationChanged -= OnLocalisationChanged;
    }

    //Re-sets the selection when enabling the tab group
    private void OnEnable()
    {
        if (m_initialised) SetSelectionToActiveTab();
    }

    //Re-sets the selection to the currently highlighted tab
    private void SetSelectionToActiveTab()
    {
        activeTabIndex = GetActiveTabIndex();

        // -1 means no tab qualifies, and the selection is left where it is.
        if (activeTabIndex == -1) return;

        SetTab(activeTabIndex, true);
    }

    //Returns the tab that is currently highlighted
    private int GetActiveTabIndex()
    {
        // Returns the first qualifying tab, so if several are on, the lowest index wins.
        for (int i = 0; i < tabs.Length; i++)
        {
            Tab tab = tabs[i];

            if (tab.isOn && tab.gameObject.activeSelf && tab.interactable) return i;
        }

        return -1;
    }

    public void NextTab(bool instant = false, bool tryPlayAudio = true)
    {
        SetTab(GetNextTabNum(), instant, tryPlayAudio);
    }

    public void PreviousTab(bool instant = false, bool tryPlayAudio = true)
    {
        SetTab(GetPreviousTabNum(), instant, tryPlayAudio);
    }

    /// <summary>
    /// No bounds check: tabNumb must be a valid index into tabs.
    /// </summary>
    private void SetTab(int tabNumb, bool instant = false, bool tryPlayAudio = false)
    {
        activeTabIndex = tabNumb;
        activeTab = tabs[activeTabIndex];
        activeTab.isOn = true;

        SetSelectionObject(activeTab, activeTab.isOn, instant, tryPlayAudio);
    }

    //Gets the next active tab
    private int GetNextTabNum()
    {
        // Stops at the last tab without wrapping; if nothing later qualifies, the current index is
        // returned.
        for (int i = activeTabIndex + 1; i < tabs.Length; i++)
        {
            Tab tab = tabs[i];
            if (tab.gameObject.activeSelf && tab.interactable) return i;

        }

        return activeTabIndex;
    }

    //Gets the previous active tab
    private int GetPreviousTabNum()
    {
        // Stops at the first tab without wrapping; if nothing earlier qualifies, the current index
        // is returned.
        for (int i = activeTabIndex - 1; i >= 0; i--)
        {
            Tab tab = tabs[i];
            if (tab.gameObject.activeSelf && tab.interactable) return i;
        }

        return activeTabIndex;
    }

    //Moves the selector to the toggle that's highlighted
    public void SetSelectionObject(Tab tab, bool isOn, bool instant = false, bool tryPlayAudio = false)
    {
        // Turning a tab off does nothing, so only the newly on tab moves the highlight.
        if (isOn)
        {
            //If set to 'instant' then immediatly set the selection object to the needed place
            //Else use DOTween to slide the image as an animation
            if (instant)
            {
                //Wait before assigning the new transform to avoid changing target mid tween.
                MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(2, () =>
                {
                    selection.anchoredPosition = new Vector2(tab.rectT.anchoredPosition.x, 0);
                    selection.sizeDelta = new Vector2(tab.rectT.sizeDelta.x, 0);
                });
            }
            else
            {
                // Completing the running sequence snaps the highlight to its last target before
                // the new width and position tweens are queued one after the other.
                MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(2, () =>
                {
                    sequence.Kill(true);
                    sequence = DOTween.Sequence();
                    sequence.Append(selection.DOSizeDelta(new Vector2(tab.rectT.sizeDelta.x, 0), tweenTime));
                    sequence.Append(selection.DOAnchorPosX(tab.rectT.anchoredPosition.x, tweenTime));
                });
            }
            
            //Try to play a SFX when a tab is selected
            if (tryPlayAudio && TryGetTabAudio(tab, out ButtonAudio audio))
            {
                // A non-interactable tab still calls Select, with the flag passed through.
                audio.Select(tab.interactable);
            }
        }
    }

    //Try to get a ButtonAudio component on the Tab, caching it
    private bool TryGetTabAudio(Tab tab, out ButtonAudio audio)
    {
        if (cachedTabAudio.ContainsKey(tab))
        {
            audio = cachedTabAudio[tab];
        }
        else
        {
            audio = tab.GetComponent<ButtonAudio>();
            if (audio != null)
            {
                cachedTabAudio.Add(tab, audio);
            }
        }
        
        return audio != null;
    }
    
    public void SetActiveTabIndex()
    {
        activeTabIndex = GetActiveTabIndex();
    }
}
