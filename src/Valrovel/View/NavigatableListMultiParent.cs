/*
 * Keeps one MonoBehaviourPooler of instances for each parent Transform and moves a single
 * selection across them as if they were one list in parent order. Setup stores the prefab and
 * callbacks, and it must run before any pooler is created, because GetPooler hands those values to
 * each new pooler. SetActiveParents sets the parent order used by Prev, Next and Select(shortcut),
 * and SetActive fills one parent's pooler with shortcuts. The selection is kept as a parent index,
 * an item index and a shortcut. Only the private Select changes it, and that method also fires
 * onSelected. Confirm passes the current shortcut to onConfirmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

namespace Valrovel.View
{
  public class NavigatableListMultiParent<TShortcut, TInstance> where TInstance : MonoBehaviour
  {
    public TShortcut current { get { return currentShortcut; } }

    private TInstance prefab;
    private MonoBehaviourPooler<TShortcut, TInstance>.Process initialise;
    private MonoBehaviourPooler<TShortcut, TInstance>.Process cleanup;
    private Action<TInstance> onSelected;
    private Action<TShortcut> onConfirmed;
    private Func<TShortcut, bool> isNavigable;
    private bool looping;

    private Dictionary<Transform, MonoBehaviourPooler<TShortcut, TInstance>> poolers =
      new Dictionary<Transform, MonoBehaviourPooler<TShortcut, TInstance>>();
    private List<Transform> _parents = new List<Transform>();
    private int currentParentIndex;
    private int currentShortcutIndex;
    private TShortcut currentShortcut;

    public void Setup(TInstance prefab, MonoBehaviourPooler<TShortcut, TInstance>.Process initialise = null, MonoBehaviourPooler<TShortcut, TInstance>.Process cleanup = null,
      Action<TInstance> onSelected = null, Action<TShortcut> onconfirmed = null, Func<TShortcut, bool> isNavigable = null, bool looping = false)
    {
      this.prefab = prefab;
      this.initialise = initialise;
      this.cleanup = cleanup;
      // Missing callbacks become no-ops, and isNavigable defaults to accepting every item, so
      // later calls need no null checks.
      this.onSelected = onSelected ?? (a => { });
      this.onConfirmed = onconfirmed ?? (a => { });
      this.isNavigable = isNavigable ?? (a => true);
      this.looping = looping;

      prefab.gameObject.SetActive(false);
    }

    /// <summary>
    /// The poolers dictionary is not cleared here, so replacing the parents keeps any existing
    /// poolers and their items.
    /// </summary>
    public void SetActiveParents(IEnumerable<Transform> parents)
    {
      _parents.Clear();
      _parents.AddRange(parents);
    }

    public void SetActive(IEnumerable<TShortcut> shortcuts, int parentIndex)
    {
      // An out-of-range index falls back to a null parent, which then gets its own pooler kept
      // apart from the dictionary.
      Transform parent = parentIndex < _parents.Count ? _parents[parentIndex] : null;
      SetActive(shortcuts, parent);
    }

    public void SetActive(IEnumerable<TShortcut> shortcuts, Transform parent)
    {
      MonoBehaviourPooler<TShortcut, TInstance> pooler = GetPooler(parent);
      pooler.SetActive(shortcuts, true);
    }

    /// <summary>
    /// Parents that have no pooler yet are skipped, so this method never creates one.
    /// </summary>
    public void MapActive(MonoBehaviourPooler<TShortcut, TInstance>.Process mapping)
    {
      MonoBehaviourPooler<TShortcut, TInstance> pooler;
      for (int i = 0; i < _parents.Count; i++)
      {
        Transform parent = _parents[i];
        if (poolers.TryGetValue(parent, out pooler))
          pooler.MapActive(mapping);
      }
    }

    public int CountActive(int parentIndex)
    {
      // Uses the same out-of-range fallback to the null-parent pooler as SetActive, so this call
      // can create that pooler.
      Transform parent = parentIndex < _parents.Count ? _parents[parentIndex] : null;
      return GetPooler(parent).active;
    }

    public int CountActive(Transform parent)
    {
      return GetPooler(parent).active;
    }

    private MonoBehaviourPooler<TShortcut, TInstance> nullParentPooler;

    private MonoBehaviourPooler<TShortcut, TInstance> GetPooler(Transform parent)
    {
      // ReferenceEquals bypasses Unity's overloaded ==, so only a real null reference takes this
      // branch. A Dictionary key cannot be null, so that case gets one lazily created pooler of
      // its own.
      if (ReferenceEquals(parent, null))
        return nullParentPooler ?? (nullParentPooler = new MonoBehaviourPooler<TShortcut, TInstance>(prefab, parent, initialise, cleanup));
      MonoBehaviourPooler<TShortcut, TInstance> pooler;
      if (!poolers.TryGetValue(parent, out pooler))
      {
        pooler = new MonoBehaviourPooler<TShortcut, TInstance>(prefab, parent, initialise, cleanup);
        poolers[parent] = pooler;
      }
      return pooler;
    }

    public void Prev()
    {
      int parentCount = _parents.Count;

      if (parentCount <= 0)
        return;

      // isNav is false when nothing is selected or the current item is not navigable. In that case
      // the non-looping limits below do not apply.
      bool isNav = currentShortcut != null && isNavigable(currentShortcut);
      // k runs up to parentCount inclusive, so after a full wrap the current parent is visited a
      // second time. That second visit starts from its last item and so reaches items past the
      // selection.
      for (int k = 0; k <= parentCount; k++)
      {
        // Example: currentParentIndex 0, k 1, parentCount 3. In C#, (0 - 1) % 3 is -1; adding 3
        // gives 2, and 2 % 3 is 2, so the walk moves to the last parent.
        int i = ((currentParentIndex - k) % parentCount + parentCount) % parentCount; // Index wrapping trick.
        // Without looping, wrapped-to parents with a higher index and the second pass over the
        // current parent are skipped, so Prev stops at the first navigable item.
        if (!looping && isNav && (i > currentParentIndex || k == parentCount))
          continue;

        Transform parent = _parents[i];

        // Unity's == also treats destroyed Transforms as null, so those are skipped too.
        if (parent == null)
          continue;

        MonoBehaviourPooler<TShortcut, TInstance> pooler;
        if (!poolers.TryGetValue(parent, out pooler))
          continue;

        if (pooler.active <= 0)
          continue;

        // On the first visit to the current parent the search starts just before the selected item;
        // otherwise it starts from the last active item.
        for (int j = (i == currentParentIndex && k == 0 ? currentShortcutIndex - 1 : pooler.active - 1); j >= 0; j--)
        {
          TShortcut shortcut = pooler.Shortcuts.ElementAt(j);
          if (!isNavigable(shortcut))
            continue;

          Select(parent, j);
          return;
        }
      }
    }

    public void Next()
    {
      int parentCount = _parents.Count;

      if (parentCount <= 0)
        return;

      bool isNav = currentShortcut != null && isNavigable(currentShortcut);
      for (int k = 0; k <= parentCount; k++)
      {
        // Unlike Prev, the start index here also requires a current shortcut. With nothing
        // selected, search begins at item 0 of parent 0.
        int i = (currentParentIndex + k + parentCount) % parentCount;
        // This mirrors Prev: without looping, wrapped-to lower parents and the second pass are
        // skipped, so Next stops at the last navigable item.
        if (!looping && isNav && (i < currentParentIndex || k == parentCount))
          continue;

        Transform parent = _parents[i];

        if (parent == null)
          continue;

        MonoBehaviourPooler<TShortcut, TInstance> pooler;
        if (!poolers.TryGetValue(parent, out pooler))
          continue;

        if (pooler.active <= 0)
          continue;

        // On the first visit to the current parent the search starts just after the selected item;
        // otherwise it starts at the first one.
        for (int j = (i == currentParentIndex && k == 0 && currentShortcut != null ? currentShortcutIndex + 1 : 0); j < pooler.active; j++)
        {
          TShortcut shortcut = pooler.Shortcuts.ElementAt(j);
          if (!isNavigable(shortcut))
            continue;

          Select(parent, j);
          return;
        }
      }
    }

    /// <summary>
    /// Parents are searched in order and the first pooler containing the shortcut wins. Parents
    /// without a pooler are skipped.
    /// </summary>
    public void Select(TShortcut shortcut)
    {
      MonoBehaviourPooler<TShortcut, TInstance> pooler;
      for (int i = 0; i < _parents.Count; i++)
      {
        Transform parent = _parents[i];
        if (poolers.TryGetValue(parent, out pooler) && pooler.Contains(shortcut))
        {
          // Counts the items before the first Equals match, so for [a, b, c] and b the index is 1.
          int index = pooler.Shortcuts.TakeWhile(item => !item.Equals(shortcut)).Count();
          Select(parent, index, shortcut, pooler.Get(shortcut));
          return;
        }
      }
    }

    /// <summary>
    /// Does nothing for a parent without a pooler. The index must lie within pooler.Shortcuts for
    /// ElementAt to succeed.
    /// </summary>
    public void Select(Transform parent, int index)
    {
      MonoBehaviourPooler<TShortcut, TInstance> pooler;
      if (!poolers.TryGetValue(parent, out pooler))
        return;
      TShortcut shortcut = pooler.Shortcuts.ElementAt(index);
      Select(parent, index, shortcut, pooler.Get(shortcut));
    }

    private void Select(Transform parent, int index, TShortcut shortcut, TInstance instance)
    {
      // IndexOf returns -1 for a parent that is not in _parents.
      currentParentIndex = _parents.IndexOf(parent);
      currentShortcutIndex = index;
      currentShortcut = shortcut;
      onSelected(instance);
    }

    public void Confirm()
    {
      onConfirmed(currentShortcut);
    }

    /// <summary>
    /// If the shortcut is in no listed parent's pooler, Select leaves the selection unchanged, so
    /// the previous selection is confirmed.
    /// </summary>
    public void Confirm(TShortcut shortcut)
    {
      Select(shortcut);
      Confirm();
    }

    public void Confirm(Transform parent, int index)
    {
      Select(parent, index);
      Confirm();
    }
  }
}
