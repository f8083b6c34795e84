using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using Valrovel.View;

/// <summary>
/// Runs the game's UI: makes one instance of every element the view states list and shows exactly
/// the elements of the current state; queues popups by priority and shows one at a time; and routes
/// the UI actions to the override, the open popup or the shown elements, in that order.
/// </summary>
public class UIStateController : MonoBehaviour
{
    private const string ViewStatesPath = "ViewStates";
    private const string ActionSetsPath = "ActionSets";

    public static event Action onAllowSkipStarted;
    public static event Action onAllowSkipFinished;
    public static event Action onControllerCursorReset;
    public static event Action onScaleRefresh;
    public static event Action<bool> OnControllerCursorStateChange;

    public event Action<UIViewState> OnStateChanging;
    public event Action<UIViewState> OnStateChanged;
    public event Action<object> OnActionTriggered;
    public event Action<UIPopupElement> OnPopupClosed;

    [SerializeField] private RebindableActionSets rebindableActionSets;
    [SerializeField] private RectTransform elementParent;
    [SerializeField] private RectTransform popupParent;
    [SerializeField] private RectTransform safeArea;
    [SerializeField] private Canvas canvas;
    [SerializeField] private GameObject fpsCounter;
    public Camera uICamera;

    private readonly List<UIViewElement> elements = new List<UIViewElement>();
    private readonly List<UIPopupElement> popups = new List<UIPopupElement>();
    private readonly Dictionary<UIViewElement, UIViewElement> elementPrefabInstances = new Dictionary<UIViewElement, UIViewElement>();
    private readonly List<UIPopupElement> waiting = new List<UIPopupElement>();
    private readonly HashSet<UIPopupElement> blurred = new HashSet<UIPopupElement>();
    private UIPopupElement activePopup;
    private IInputActionsOverride actionsOverride;
    private bool actionsBlocked;

    public UIViewState state { get; private set; }
    private readonly HashSet<UIViewElement> processing = new HashSet<UIViewElement>();
    private readonly List<GraphicRaycaster> raycasters = new List<GraphicRaycaster>();
    private bool changingState;

    /// <summary>
    /// True while the view state changes or an element is still building itself.
    /// </summary>
    public bool IsProcessing => changingState || processing.Count > 0;
    public List<UIViewElement> elementInstances => elements;
    public List<UIPopupElement> popupInstances => popups;

    /// <summary>
    /// The instance made for each element prefab.
    /// </summary>
    public Dictionary<UIViewElement, UIViewElement> ElementPrefabInstances => elementPrefabInstances;

    public UIActionSet actionSet { get; private set; }

    /// <summary>
    /// The set whose glyphs are shown: there is no gamepad, so the keyboard set in use.
    /// </summary>
    public UIActionSet glyphActionSet => actionSet;

    public RebindableActionSets RebindableActionSets => rebindableActionSets;

    public bool popupsActive => activePopup != null;
    public bool popupsWaiting => waiting.Count > 0;

    public float CanvasScale { get; private set; } = 1f;

    /// <summary>
    /// While set, no UI action is handled.
    /// </summary>
    public bool DisableInputAction { get; set; }

    public static void InvokeAllowSkipStart()
    {
        onAllowSkipStarted?.Invoke();
    }

    public static void InvokeAllowSkipFinished()
    {
        onAllowSkipFinished?.Invoke();
    }

    /// <summary>
    /// Applies the saved keybindings, then makes and initialises one instance of every element
    /// prefab that a view state under Resources/ViewStates lists; all start closed.
    /// </summary>
    public IEnumerator Initialise(Dictionary<string, Key[]> bindings)
    {
        actionSet = rebindableActionSets != null && rebindableActionSets.CustomActionSet != null
            ? rebindableActionSets.CustomActionSet
            : Resources.LoadAll<UIActionSet>(ActionSetsPath).FirstOrDefault();
        if (actionSet != null)
        {
            actionSet.ApplyBindings(bindings);
        }

        List<UIViewElement> created = new List<UIViewElement>();
        foreach (UIViewState viewState in Resources.LoadAll<UIViewState>(ViewStatesPath))
        {
            foreach (UIViewState.Entry entry in viewState.entries)
            {
                if (entry == null || entry.element == null || elementPrefabInstances.ContainsKey(entry.element))
                {
                    continue;
                }

                created.Add(CreateElement(entry.element));
            }
        }

        // Initialised and closed in the frame they are made, so that no element updates before it has its controller.
        foreach (UIViewElement element in created)
        {
            element.Initialise(this, elementPrefabInstances.First(p => p.Value == element).Key);
            element.SetRootActive(false);
        }

        foreach (UIViewElement element in created)
        {
            element.PostInitialise();
        }

        yield return null;
    }

    private UIViewElement CreateElement(UIViewElement prefab)
    {
        UIViewElement instance = Instantiate(prefab, elementParent != null ? elementParent : transform);
        instance.name = prefab.name;
        elementPrefabInstances.Add(prefab, instance);
        elements.Add(instance);
        return instance;
    }

    public T GetElement<T>() where T : UIViewElement
    {
        return elements.OfType<T>().FirstOrDefault();
    }

    /// <summary>
    /// Shows exactly the elements the state lists and closes the rest. Entering the current state
    /// again does nothing unless forced.
    /// </summary>
    public void SetViewState(UIViewState next, bool force = false)
    {
        if (next == null)
        {
            Debug.LogError("Cannot enter a null view state");
            return;
        }

        if (next == state && !force)
        {
            return;
        }

        changingState = true;
        OnStateChanging?.Invoke(next);
        state = next;

        HashSet<UIViewElement> shown = new HashSet<UIViewElement>();
        foreach (UIViewState.Entry entry in next.entries)
        {
            if (entry == null || entry.element == null)
            {
                continue;
            }

            if (elementPrefabInstances.TryGetValue(entry.element, out UIViewElement instance))
            {
                shown.Add(instance);
                instance.SetMode(entry.mode);
            }
            else
            {
                Debug.LogErrorFormat("View state '{0}' lists '{1}', which has no instance", next.name, entry.element.name);
            }
        }

        foreach (UIViewElement element in elements)
        {
            if (!shown.Contains(element) && element.visible)
            {
                element.SetState(UIViewElement.State.Closed);
            }
        }

        UIViewElement.State open = activePopup != null ? UIViewElement.State.HoverDisable : UIViewElement.State.Active;
        foreach (UIViewElement element in elements)
        {
            if (shown.Contains(element))
            {
                element.SetState(open);
            }
        }

        PassData<IHeaderData>(shown);
        PassData<IFooterData>(shown);

        changingState = false;
        OnStateChanged?.Invoke(next);
    }

    /// <summary>
    /// Gives the receivers among the shown elements the data of the first shown element that has
    /// it (null if none does), e.g. the screen's title to the header.
    /// </summary>
    private static void PassData<T>(HashSet<UIViewElement> shown) where T : class
    {
        T data = shown.OfType<T>().FirstOrDefault();
        foreach (IDataReceiver<T> receiver in shown.OfType<IDataReceiver<T>>())
        {
            receiver.SetData(data);
        }
    }

    /// <summary>
    /// Marks the element busy (e.g. loading its scene) until FinishedProcessing.
    /// </summary>
    public void SetProcessing(UIViewElement element)
    {
        processing.Add(element);
    }

    public void FinishedProcessing(UIViewElement element)
    {
        processing.Remove(element);
    }

    /// <summary>
    /// Registers a raycaster of an element's own canvas, so it stops taking pointer input while a
    /// popup covers the elements or actions are blocked.
    /// </summary>
    public void CacheRaycaster(GraphicRaycaster raycaster)
    {
        if (raycaster != null && !raycasters.Contains(raycaster))
        {
            raycasters.Add(raycaster);
            raycaster.enabled = activePopup == null && !actionsBlocked;
        }
    }

    private void RefreshRaycasters()
    {
        raycasters.RemoveAll(r => r == null);
        foreach (GraphicRaycaster raycaster in raycasters)
        {
            raycaster.enabled = activePopup == null && !actionsBlocked;
        }
    }

    /// <summary>
    /// A free instance of the popup prefab (neither open nor queued), made and initialised the
    /// first time; onCreated runs once for each new instance.
    /// </summary>
    public T GetPopup<T>(T prefab, Action<UIPopupElement> onCreated = null) where T : UIPopupElement
    {
        T popup = popups.OfType<T>().FirstOrDefault(p => p.prefab == prefab && !p.open && !waiting.Contains(p));
        if (popup != null)
        {
            return popup;
        }

        popup = Instantiate(prefab, popupParent != null ? popupParent : transform);
        popup.name = prefab.name;
        popup.prefab = prefab;
        popups.Add(popup);
        popup.Initialise(this);
        onCreated?.Invoke(popup);
        // Hidden once set up (the subclasses find their parts while it is active), until shown.
        popup.gameObject.SetActive(false);
        return popup;
    }

    /// <summary>
    /// Queues the popup; with openNow it shows at once if no other popup is open.
    /// </summary>
    public void OpenPopup(UIPopupElement popup, bool openNow = true, bool showBlur = true)
    {
        if (popup == null || popup == activePopup || waiting.Contains(popup))
        {
            return;
        }

        waiting.Add(popup);
        if (showBlur)
        {
            blurred.Add(popup);
        }
        else
        {
            blurred.Remove(popup);
        }

        if (openNow)
        {
            RefreshPopups();
        }
    }

    /// <summary>
    /// Shows the waiting popup of highest priority (the earliest queued among equals) if none is
    /// open. With force, an open popup of lower priority goes back to the queue for it.
    /// </summary>
    public void RefreshPopups(bool force = false, bool immediate = false)
    {
        if (waiting.Count == 0)
        {
            return;
        }

        UIPopupElement next = waiting.OrderByDescending(p => p.Priority).First();
        if (activePopup != null)
        {
            if (!force || activePopup.Priority >= next.Priority)
            {
                return;
            }

            UIPopupElement previous = activePopup;
            activePopup = null;
            previous.gameObject.SetActive(false);
            waiting.Insert(0, previous);
        }

        waiting.Remove(next);
        activePopup = next;
        SetBlur(blurred.Contains(next));
        SetElementsCovered(true);
        next.Show();
    }

    /// <summary>
    /// Called by a popup as it closes.
    /// </summary>
    public void OnClosed(UIPopupElement popup, bool refreshPopups)
    {
        waiting.Remove(popup);
        if (activePopup == popup)
        {
            activePopup = null;
            SetBlur(false);
            SetElementsCovered(false);
        }

        OnPopupClosed?.Invoke(popup);

        if (refreshPopups)
        {
            RefreshPopups();
        }
    }

    public bool TryCloseActive()
    {
        if (activePopup == null)
        {
            return false;
        }

        activePopup.Close(false);
        return true;
    }

    /// <summary>
    /// Drops every queued popup and closes the open one.
    /// </summary>
    public void CloseAndDequeuePopups()
    {
        waiting.Clear();
        TryCloseActive();
    }

    private void SetElementsCovered(bool covered)
    {
        RefreshRaycasters();
        foreach (UIViewElement element in elements)
        {
            if (element.visible)
            {
                element.SetState(covered ? UIViewElement.State.HoverDisable : UIViewElement.State.Active);
            }
        }
    }

    private static void SetBlur(bool active)
    {
        if (Controller.Instance != null && Controller.Instance.blurBehind != null)
        {
            Controller.Instance.blurBehind.enabled = active;
        }
    }

    /// <summary>
    /// Raises a UI action, as its key or button would: the override takes it if set, else the open
    /// popup, else the shown elements, the last listed first. True if something answered.
    /// </summary>
    public bool TriggerAction(object action, UIActionSet.ETriggerType triggerType = UIActionSet.ETriggerType.Down)
    {
        if (action == null || actionsBlocked || DisableInputAction)
        {
            return false;
        }

        if (action is string name && Enum.TryParse(name, out UIAction parsed))
        {
            action = parsed;
        }

        OnActionTriggered?.Invoke(action);

        if (actionsOverride != null)
        {
            return actionsOverride.OnActionTriggered(action, triggerType);
        }

        if (activePopup != null)
        {
            return activePopup.OnActionTriggered(action, triggerType);
        }

        if (state == null)
        {
            return false;
        }

        // Elements read the action by its name.
        string actionName = UIActionSet.CachedToString(action);
        for (int i = state.entries.Length - 1; i >= 0; i--)
        {
            UIViewElement prefab = state.entries[i]?.element;
            if (prefab != null && elementPrefabInstances.TryGetValue(prefab, out UIViewElement element)
                && element.state == UIViewElement.State.Active && element.OnActionTriggered(actionName, triggerType))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Raises the actions of the set whose bindings changed state this frame.
    /// </summary>
    private void Update()
    {
        if (actionSet == null || !actionSet.Initialised)
        {
            return;
        }

        foreach (UIActionSet.ButtonEntry entry in actionSet.buttons)
        {
            PlayerAction playerAction = entry.playerAction;
            if (playerAction == null)
            {
                continue;
            }

            if (playerAction.WasPressed)
            {
                TriggerAction(entry.action, UIActionSet.ETriggerType.Down);
            }
            else if (playerAction.WasReleased)
            {
                TriggerAction(entry.action, UIActionSet.ETriggerType.Up);
            }
            else if (playerAction.IsPressed)
            {
                TriggerAction(entry.action, UIActionSet.ETriggerType.Hold);
            }
        }
    }

    public void SetActionsBlocked(bool blocked)
    {
        actionsBlocked = blocked;
        RefreshRaycasters();
    }

    public void SetActionsOverride(IInputActionsOverride actionsOverride)
    {
        this.actionsOverride = actionsOverride;
    }

    /// <summary>
    /// Scales the UI; safeAreaMargin is the fraction of the screen left empty on each side.
    /// </summary>
    public void SetUIScale(float scale, float safeAreaMargin)
    {
        CanvasScale = scale;
        if (canvas != null)
        {
            canvas.scaleFactor = scale;
        }

        if (safeArea != null)
        {
            safeArea.anchorMin = new Vector2(safeAreaMargin, safeAreaMargin);
            safeArea.anchorMax = new Vector2(1f - safeAreaMargin, 1f - safeAreaMargin);
        }

        onScaleRefresh?.Invoke();
    }

    public void FpsSetActive(bool active)
    {
        if (fpsCounter != null)
        {
            fpsCounter.SetActive(active);
        }
    }

    /// <summary>
    /// Allows or hides the gamepad cursor; it shows only while the last input came from a
    /// controller.
    /// </summary>
    public void SetControllerUICursorActive(bool active)
    {
        GamepadUICursor.instance.SetVisible(active && ActiveInputDeviceTracker.LastSourceWasController);
        OnControllerCursorStateChange?.Invoke(active);
    }

    /// <summary>
    /// Allows the gamepad cursor again, then lets the screens restrict it for their mode.
    /// </summary>
    public void ResetControllerUICursor()
    {
        SetControllerUICursorActive(true);
        onControllerCursorReset?.Invoke();
    }
}
