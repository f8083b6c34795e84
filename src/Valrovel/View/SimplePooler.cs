/*
 * Keeps a pool of copies of a template component under one parent. Copies are handed out with Get
 * and taken back with Free or FreeAll instead of being destroyed. Instances move between a free
 * list and a used list, and only used ones are visible, counted, indexed, sorted, searched and
 * enumerated. The optional initialise callback runs once per instance, when that instance is first
 * instantiated, whether by Allocate or by Get on an empty free list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using UnityEngine;

namespace Valrovel.View
{
    public class SimplePooler<T> : IEnumerable<T> where T : MonoBehaviour
    {
        private readonly T template;
        private readonly Transform parent;
        private readonly List<T> free;
        private readonly List<T> used;
        private readonly Action<T> initialise;

        public SimplePooler(T template, Transform parent, int preAllocate = 0, Action<T> initialise = null)
        {
            this.parent = parent;
            this.template = template;
            if (!template)
            {
                Debug.LogError($"NO TEMPLATE GIVEN TO {this} parent: {parent}");
                return;
            }
            // Instantiate copies the template's active state, so deactivating the template first
            // keeps new copies hidden until they are handed out, and hides the template itself.
            this.template.gameObject.SetActive(false);
            this.initialise = initialise;

            free = new List<T>();
            used = new List<T>();

            Allocate(preAllocate);
        }

        public ReadOnlyCollection<T> Active
        {
            // Wraps the live used list in a new read-only view on each call, so the indexer
            // allocates one wrapper per access.
            get { return new ReadOnlyCollection<T>(used); }
        }

        public T this[int i] { get { return Active[i]; } }

        public int Count { get { return used.Count; } }

        public T Get()
        {
            if (free.Count > 0)
            {
                // Reuses the oldest freed instance first and moves it to the end of the parent's
                // children, so it comes after the others in layout order.
                T t = free[0];
                t.transform.SetAsLastSibling();
                free.RemoveAt(0);
                used.Add(t);
                t.gameObject.SetActive(true);
                return t;
            }
            else
            {
                T instance = UnityEngine.Object.Instantiate(template, parent);
                instance.transform.SetAsLastSibling();
                used.Add(instance);
                instance.gameObject.SetActive(true);
                initialise?.Invoke(instance);
                return instance;
            }
        }

        public void Free(T item)
        {
            T inner = default(T);
            // Compares with Unity's equality. An item that is not in the used list is ignored.
            for (int i = 0, l = used.Count; i < l; i++)
            {
                T t = used[i];
                if (t == item)
                {
                    inner = t;
                    break;
                }
            }
            if (inner != null)
            {
                inner.gameObject.SetActive(false);
                free.Add(inner);
                used.Remove(inner);
            }
        }

        public void FreeAll()
        {
            foreach (T t in used)
            {
                t.gameObject.SetActive(false);
                free.Add(t);
            }
            // The list is cleared after the loop because it cannot change while it is being
            // enumerated.
            used.Clear();
        }

        public void Sort(Comparison<T> comparison)
        {
            if (comparison == null) return;
            used.Sort(comparison);
            // Places the used items at sibling indices 0 to Count-1 in sorted order, ahead of the
            // parent's other children.
            for (int i = 0; i < used.Count; i++)
            {
                used[i].transform.SetSiblingIndex(i);
            }
        }

        public T Find(Predicate<T> predicate)
        {
            if (predicate == null) return null;
            return used.Find(predicate);
        }

        public void ForEach(Action<T> iter)
        {
            if (iter == null) return;
            foreach (T t in used)
            {
                iter(t);
            }
        }

        public void ForEach(Action<T, int> iter)
        {
            if (iter == null) return;
            for (int i = 0, l = used.Count; i < l; i++)
            {
                iter(used[i], i);
            }
        }

        /// <summary>
        /// Pre allocate an amount of objects
        /// Get should then be called after this for them to be used
        /// </summary>
        public void Allocate(int count)
        {
            // New instances go straight into the free list as inactive objects, so a later Get
            // reuses them without instantiating.
            for (int i = 0; i < count; i++)
            {
                T instance = UnityEngine.Object.Instantiate(template, parent);
                free.Add(instance);
                instance.gameObject.SetActive(false);

                initialise?.Invoke(instance);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates only the used instances. Calling Get or Free inside a foreach over the
            // pooler changes the list, and the List enumerator then throws.
            return used.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
