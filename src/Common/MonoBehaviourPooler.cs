using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Shows one view per data item. SetActive keeps the view of an item that stays, gives new items
/// a view made from the template (or one freed earlier), and hides the views of items that went.
/// Shortcuts and Instances list the active items and their views in the order given.
/// </summary>
public class MonoBehaviourPooler<TData, TView> where TView : Component
{
    public delegate void Process(TData data, TView view);
    public delegate void OnSort(TView view, int index);

    /// <summary>
    /// Called for each active view with its position after every SetActive.
    /// </summary>
    public OnSort onSorted;

    public Transform Parent { get; }
    public List<TData> Shortcuts { get; } = new List<TData>();
    public List<TView> Instances { get; } = new List<TView>();
    public int active => Instances.Count;

    readonly TView template;
    readonly Process process;
    readonly Process cleanup;
    readonly Stack<TView> free = new Stack<TView>();

    /// <summary>
    /// process runs when a view is given an item, cleanup when it loses it. The template is
    /// hidden, so only the copies show.
    /// </summary>
    public MonoBehaviourPooler(TView template, Transform parent, Process process = null, Process cleanup = null)
    {
        this.template = template;
        this.process = process;
        this.cleanup = cleanup;
        Parent = parent;

        if (template != null && template.gameObject.activeSelf)
        {
            template.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// With sort the views are also moved so their order under the parent follows the items. No
    /// items hides every view.
    /// </summary>
    public void SetActive(IEnumerable<TData> data = null, bool sort = false)
    {
        List<TData> items = data != null ? data.ToList() : new List<TData>();
        var comparer = EqualityComparer<TData>.Default;

        var oldShortcuts = new List<TData>(Shortcuts);
        var oldInstances = new List<TView>(Instances);
        var kept = new bool[oldShortcuts.Count];
        var views = new TView[items.Count];

        for (int i = 0; i < items.Count; i++)
        {
            for (int j = 0; j < oldShortcuts.Count; j++)
            {
                if (!kept[j] && comparer.Equals(oldShortcuts[j], items[i]))
                {
                    kept[j] = true;
                    views[i] = oldInstances[j];
                    break;
                }
            }
        }

        for (int j = 0; j < oldShortcuts.Count; j++)
        {
            if (!kept[j])
            {
                Release(oldShortcuts[j], oldInstances[j]);
            }
        }

        Shortcuts.Clear();
        Instances.Clear();
        Shortcuts.AddRange(items);

        for (int i = 0; i < items.Count; i++)
        {
            if (views[i] == null)
            {
                views[i] = Take();
                Instances.Add(views[i]);
                process?.Invoke(items[i], views[i]);
            }
            else
            {
                Instances.Add(views[i]);
            }
        }

        for (int i = 0; i < views.Length; i++)
        {
            if (sort)
            {
                views[i].transform.SetAsLastSibling();
            }
            onSorted?.Invoke(views[i], i);
        }
    }

    public TView Get(TData data)
    {
        int index = Shortcuts.IndexOf(data);
        return index >= 0 ? Instances[index] : null;
    }

    public bool Contains(TData data)
    {
        return Shortcuts.Contains(data);
    }

    public void MapActive(Process process)
    {
        var shortcuts = Shortcuts.ToArray();
        var instances = Instances.ToArray();
        for (int i = 0; i < shortcuts.Length; i++)
        {
            process(shortcuts[i], instances[i]);
        }
    }

    /// <summary>
    /// Hides every view and keeps it for reuse.
    /// </summary>
    public void Clear()
    {
        for (int i = 0; i < Shortcuts.Count; i++)
        {
            Release(Shortcuts[i], Instances[i]);
        }
        Shortcuts.Clear();
        Instances.Clear();
    }

    TView Take()
    {
        while (free.Count > 0)
        {
            TView reused = free.Pop();
            if (reused != null)
            {
                reused.gameObject.SetActive(true);
                reused.transform.SetAsLastSibling();
                return reused;
            }
        }

        TView view = Parent != null ? Object.Instantiate(template, Parent) : Object.Instantiate(template);
        view.gameObject.SetActive(true);
        return view;
    }

    void Release(TData data, TView view)
    {
        cleanup?.Invoke(data, view);
        if (view != null)
        {
            view.gameObject.SetActive(false);
            free.Push(view);
        }
    }
}
