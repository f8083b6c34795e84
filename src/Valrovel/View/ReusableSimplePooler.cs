/*
 * Extends a simple pooler so that a rebuild can recycle the items already active instead of
 * freeing them and getting new ones. Call SetDirty before rebuilding, then Reuse once for each
 * item needed, then Clean to free the active items that were not reused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.View
{
    public class ReusableSimplePooler<T> : SimplePooler<T> where T : MonoBehaviour
    {
        /// <summary>
        /// True marks an active item still waiting to be reused in the current pass; false means it
        /// has already been handed out again.
        /// </summary>
        private readonly Dictionary<T, bool> activeDirtyMapping = new Dictionary<T, bool>();

        public ReusableSimplePooler(T template, Transform parent, int preAllocate = 0, Action<T> initialise = null) : base(template, parent, preAllocate, initialise)
        {
        }

        public void SetDirty()
        {
            activeDirtyMapping.Clear();
            foreach(var t in Active)
            {
                activeDirtyMapping.Add(t, true);
            }
        }

        public T Reuse()
        {
            foreach(var t in activeDirtyMapping.Keys)
            {
                if (activeDirtyMapping[t])
                {
                    activeDirtyMapping[t] = false;
                    // Moving it to the end keeps the hierarchy order the same as the order of
                    // reuse.
                    t.transform.SetAsLastSibling();
                    return t;
                }
            }
            // Once no dirty item is left, a new one comes from the pool.
            return Get();
        }

        public void Clean()
        {
            foreach(var t in activeDirtyMapping.Keys)
            {
                if (activeDirtyMapping[t])
                {
                    Free(t);
                }
            }
            // Clearing ends the pass, so Reuse only gets new items until SetDirty is called again.
            activeDirtyMapping.Clear();
        }
    }
}
