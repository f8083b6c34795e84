using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps copies of templates for reuse. Get hands out an inactive copy of the template if one
/// was freed, else a new one; Free puts a copy it handed out back, inactive. instance is the pool
/// the whole game shares, the same one as Singleton&lt;Pooler&gt;.instance.
/// </summary>
public class Pooler
{
    public static Pooler instance => Singleton<Pooler>.instance;

    readonly Dictionary<Component, Stack<Component>> free = new Dictionary<Component, Stack<Component>>();
    readonly Dictionary<Component, Component> templates = new Dictionary<Component, Component>();

    /// <summary>
    /// worldPositionStays keeps the copy's world position when it is put under parent, as with
    /// Transform.SetParent. asLastSibling moves a reused copy to the end of parent's children,
    /// where a new copy lands.
    /// </summary>
    public T Get<T>(T template, Transform parent = null, bool worldPositionStays = false, bool asLastSibling = true) where T : Component
    {
        if (free.TryGetValue(template, out Stack<Component> stack))
        {
            while (stack.Count > 0)
            {
                var reused = (T)stack.Pop();
                // A copy destroyed while it sat in the pool is skipped.
                if (reused != null)
                {
                    reused.transform.SetParent(parent, worldPositionStays);
                    if (asLastSibling)
                    {
                        reused.transform.SetAsLastSibling();
                    }
                    reused.gameObject.SetActive(true);
                    return reused;
                }
            }
        }

        T instance = parent != null ? Object.Instantiate(template, parent, worldPositionStays) : Object.Instantiate(template);
        instance.gameObject.SetActive(true);
        templates[instance] = template;
        return instance;
    }

    /// <summary>
    /// Returns false, leaving the object alone, when it did not come from this pool. With
    /// forceDestroy a pooled copy is destroyed instead of kept. With detach the kept copy is taken
    /// out of its parent, so it no longer counts among the parent's children.
    /// </summary>
    public bool Free(Component instance, bool forceDestroy = false, bool detach = true)
    {
        if (instance == null || !templates.TryGetValue(instance, out Component template))
        {
            return false;
        }

        if (forceDestroy || template == null)
        {
            templates.Remove(instance);
            Object.Destroy(instance.gameObject);
            return true;
        }

        instance.gameObject.SetActive(false);
        if (detach)
        {
            instance.transform.SetParent(null, true);
        }
        if (!free.TryGetValue(template, out Stack<Component> stack))
        {
            stack = new Stack<Component>();
            free[template] = stack;
        }
        if (!stack.Contains(instance))
        {
            stack.Push(instance);
        }
        return true;
    }

    /// <summary>
    /// Destroys the copies waiting in the pool and forgets every copy handed out, so freeing one
    /// of those later returns false.
    /// </summary>
    public void Clear()
    {
        foreach (Stack<Component> stack in free.Values)
        {
            foreach (Component instance in stack)
            {
                if (instance != null)
                {
                    Object.Destroy(instance.gameObject);
                }
            }
        }
        free.Clear();
        templates.Clear();
    }
}
