/*
 * One-dimensional counterpart of NavigatableGrid: pooled instances are kept in pooler order and
 * selected by index. Prev and Next skip entries the IsNavigable predicate rejects. Setup and then
 * Initialise must run before any other call. SetActive refreshes the pool, then keeps, repairs or
 * clears the selection depending on the new contents. Select scrolls the ScrollRect in proportion
 * to the index in the list.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Valrovel.View
{
    public class NavigatableList<TShortcut, TInstance> where TInstance : MonoBehaviour
    {
        TInstance prefab;
        Transform parent;
        ScrollRect scrollRect;
        ScrollRectTweener scrollRectTweener;

        bool looping;
        bool autoSelectFirst = true;

        MonoBehaviourPooler<TShortcut, TInstance> pooler;
        Action<TInstance> SelectInstance;
        Action<TShortcut> ConfirmSelection;
        /// <summary>
        /// Lets Prev and Next step over entries, such as disabled ones; every entry counts as
        /// navigable by default.
        /// </summary>
        Func<TShortcut, bool> IsNavigable;

        int currentIndex;

        public TShortcut current { get; private set; }
        /// <summary>
        /// Number of active pooled instances; all index arithmetic is bounded by it.
        /// </summary>
        public int count { get { return pooler.active; } }

        public event Action<TShortcut> OnSelectionChanged = (a) => { };

        /// <summary>
        /// Default empty handlers, so the list works without NavigatableGridSetup-style wiring.
        /// </summary>
        public event Action onNavigate = () => { };
        public event Action onConfirm = () => { };

        public void Setup(TInstance prefab, Transform parent, ScrollRect scrollRect, ScrollRectTweener scrollRectTweener, bool looping, bool autoSelectFirst)
        {
            this.prefab = prefab;
            this.parent = parent;
            this.scrollRect = scrollRect;
            this.scrollRectTweener = scrollRectTweener;
            this.looping = looping;
            this.autoSelectFirst = autoSelectFirst;
        }

        public void Initialise(
            MonoBehaviourPooler<TShortcut, TInstance>.Process initialise = null,
            MonoBehaviourPooler<TShortcut, TInstance>.Process cleanup = null,
            Action<TInstance> SelectInstance = null,
            Action<TShortcut> ConfirmSelection = null,
            Func<TShortcut, bool> IsNavigable = null)
        {
            pooler = new MonoBehaviourPooler<TShortcut, TInstance>(prefab, parent, initialise, cleanup);
            if (prefab.gameObject.activeSelf)
            {
                prefab.gameObject.SetActive(false);
            }

            this.SelectInstance = SelectInstance ?? (a => { });
            this.ConfirmSelection = ConfirmSelection ?? (a => { });
            this.IsNavigable = IsNavigable ?? (a => true);
        }

        public void SetOnSorted(MonoBehaviourPooler<TShortcut, TInstance>.OnSort sort)
        {
            // Replaces any earlier sort callback on the pooler.
            pooler.onSorted = sort;
        }

        public void SetActive(IEnumerable<TShortcut> shortcuts, bool sort = false)
        {
            pooler.SetActive(shortcuts, sort);

            // createNew is true when the new set is empty; the selection is then reset so a later
            // Reselect starts from index 0.
            var createNew = !shortcuts.Any();
            if (autoSelectFirst &&
                !createNew)
            {
                // With no prior selection the first item is taken. If the old shortcut is gone,
                // the same index is kept, capped at the last item.
                if (current == null)
                {
                    Select(0);
                }
                else if (!shortcuts.Any(m => m.Equals(current)))
                {
                    // selected shortcut is no longer available in the current list of results
                    // try to select closest results
                    Select(Mathf.Min(currentIndex, count - 1));
                }
                else
                {
                    // The shortcut is still present, possibly at another index. Its instance is
                    // marked again without raising OnSelectionChanged or scrolling.
                    currentIndex = pooler.Shortcuts.TakeWhile(item => !item.Equals(current)).Count();
                    SelectInstance(pooler.Get(current));
                }
            }
            else if (createNew)
            {
                current = default(TShortcut);
            }
        }

        public void Clear()
        {
            pooler.Clear();
        }

        public TInstance GetInstance(TShortcut shortcut)
        {
            return pooler.Get(shortcut);
        }

        public void ClearCurrentSelection()
        {
            // Only the value is cleared; currentIndex stays, so Prev and Next still step from the
            // old position.
            current = default(TShortcut);
        }

        public void Reselect()
        {
            if (count <= 0)
            {
                return;
            }

            // Without a current shortcut the first item is selected. Otherwise its instance is
            // marked again without notifications.
            if (current == null)
            {
                Select(0);
            }
            else
            {
                SelectInstance(pooler.Get(current));
            }
        }

        public void MapActive(MonoBehaviourPooler<TShortcut, TInstance>.Process process)
        {
            pooler.MapActive(process);
        }

        #region Control functions

        void Select(int index, TShortcut shortcut, TInstance instance)
        {
            currentIndex = index;
            current = shortcut;
            SelectInstance(instance);

            OnSelectionChanged(shortcut);

            if (MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.lastSource != ActiveInputDeviceTracker.SourceType.Touch &&
                scrollRect != null &&
                scrollRectTweener != null &&
                scrollRectTweener.gameObject.activeInHierarchy)
            {
                if (scrollRect.vertical)
                {
                    // Vertical position 1 is the top: index 1 of 5 gives 1 - 1 / 4 = 0.75.
                    scrollRectTweener.ScrollVertical(1f - Mathf.Clamp01((float)currentIndex/ Mathf.Max(1, count - 1)));
                }
                else if (scrollRect.horizontal)
                {
                    scrollRectTweener.ScrollHorizontal(Mathf.Clamp01((float)currentIndex / Mathf.Max(1, count - 1)));
                }
            }

            onNavigate();
        }

        /// <summary>
        /// This is more efficient with an IEnumerator<T> because it will keep pointing at the current
        /// item and have to not start from the existing position
        /// 
        /// practically there'll be no difference because it's not that many items
        /// </summary>
        public void Select(TShortcut shortcut)
        {
            var index = pooler.Shortcuts.TakeWhile(item => !item.Equals(shortcut)).Count();
            Select(index, shortcut, pooler.Get(shortcut));
        }

        public void Select(int index)
        {
            // An index at or past the end leaves the selection unchanged.
            if (index < pooler.Shortcuts.Count)
            {
                var shortcut = pooler.Shortcuts.ElementAt(index);
                Select(index, shortcut, pooler.Get(shortcut));
            }
        }

        public void Prev()
        {
            if (count <= 0)
            {
                return;
            }

            // True when a valid, navigable selection exists. Without looping, candidates that
            // would wrap past the start are then skipped. Without such a selection, the search may
            // wrap.
            var noNewSelection = current != null && IsNavigable(current);
            for (int i = 0; i < count; i++)
            {
                // Walks backwards with wrap: with count 5 and currentIndex 0, i = 0 gives 4. That
                // index is above 0, so without looping it is skipped.
                var index = (currentIndex + count - (1 + i)) % count;
                if (!looping &&
                    index > currentIndex &&
                    noNewSelection)
                {
                    continue;
                }

                var shortcut = pooler.Shortcuts.ElementAt(index);

                // The first navigable candidate wins; if none qualifies, the selection is
                // unchanged.
                if (IsNavigable(shortcut))
                {
                    Select(index);
                    break;
                }
            }
        }

        public void Next()
        {
            if (count <= 0)
            {
                return;
            }

            var noNewSelection = current != null && IsNavigable(current);
            for (int i = 0; i < count; i++)
            {
                // With count 5 and currentIndex 3, i = 0 gives 4 and i = 1 gives 0. The second is
                // below 3, so without looping it is skipped.
                var index = (currentIndex + count + (1 + i)) % count;
                if (!looping &&
                    index < currentIndex &&
                    noNewSelection)
                {
                    continue;
                }

                var shortcut = pooler.Shortcuts.ElementAt(index);

                if (IsNavigable(shortcut))
                {
                    Select(index);
                    break;
                }
            }
        }

        public void Confirm()
        {
            // After ClearCurrentSelection or an empty SetActive, this passes the default shortcut.
            ConfirmSelection(current);
            onConfirm();
        }

        public void Confirm(TShortcut shortcut)
        {
            Select(shortcut);
            Confirm();
        }

        public void Confirm(int index)
        {
            Select(index);
            Confirm();
        }

        #endregion
    }
}
