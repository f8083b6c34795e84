/*
 * Holds the inspector settings for a NavigatableList. Finalise builds the list from the configured
 * prefab, parent, scroll components and flags, then forwards the list's navigate and confirm
 * events to the serialized UnityEvents. Each call creates a new list, so calling it twice gives
 * two separate lists that share the same parent.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Valrovel.View
{
  public class NavigatableListSetup : MonoBehaviour
  {
    [Serializable]
    public class Event : UnityEvent { }

    [SerializeField]
    private GameObject prefab = null;
    [SerializeField]
    private Transform parent = null;
    [Space]
    [SerializeField]
    private bool looping = false;
    [SerializeField]
    private bool autoSelectFirst = true;
    [Header("Auto-Scrolling")]
    [SerializeField]
    private ScrollRect scrollRect = null;
    [SerializeField]
    private ScrollRectTweener scrollRectTweener = null;
    [Space]
    public Event onNavigate = null;
    public Event onConfirm = null;
    private Action NavigatePrev = null;
    private Action NavigateNext = null;
    private Action NavigateConfirm = null;

    public Transform Parent { get { return parent; } }

    /// <summary>
    /// Overload that assigns the new list straight into the caller's field.
    /// </summary>
    public void Finalise<TShortcut, TInstance>(ref NavigatableList<TShortcut, TInstance> list) where TInstance : MonoBehaviour
    {
      list = Finalise<TShortcut, TInstance>();
    }

    public NavigatableList<TShortcut, TInstance> Finalise<TShortcut, TInstance>() where TInstance : MonoBehaviour
    {
      // The prefab GameObject must carry a TInstance component; otherwise GetComponent returns
      // null and that null is passed to Setup.
      TInstance prefab = this.prefab.GetComponent<TInstance>();
      NavigatableList<TShortcut, TInstance> list = new NavigatableList<TShortcut, TInstance>();
      list.Setup(prefab, parent, scrollRect, scrollRectTweener, looping, autoSelectFirst);
      list.onNavigate += () => { onNavigate.Invoke(); };
      list.onConfirm += () => { onConfirm.Invoke(); };
      return list;
    }
  }
}
