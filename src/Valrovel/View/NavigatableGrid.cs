/*
 * Handles directional selection over pooled UI instances laid out by a GridLayoutGroup, each
 * instance keyed by a shortcut value. Setup stores the references, and Initialise creates the
 * pooler, so it must run before SetActive, MapActive or any navigation. SetActive refreshes the
 * pool and keeps or repairs the selection. One frame later it measures the laid-out positions to
 * infer rows and columns when the layout has no fixed constraint. Up, Down, Left and Right turn
 * the current index into a row and column, step with optional wrap-around and call Select. Select
 * updates the state, notifies listeners, scrolls to the new row or column and raises onNavigate.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Valrovel.View
{
    public class NavigatableGrid<TShortcut, TInstance> where TInstance : MonoBehaviour
    {
        TInstance prefab;
        Transform parent;

        GridLayoutGroup layoutGroup;
        ScrollRect scrollRect;
        ScrollRectTweener scrollRectTweener;

        bool looping;
        /// <summary>
        /// When true, SetActive makes sure a non-empty result always has a selection.
        /// </summary>
        bool autoSelectFirst = true;

        MonoBehaviourPooler<TShortcut, TInstance> pooler;
        Action<TInstance> SelectInstance;
        Action<TShortcut> ConfirmSelection;

        /// <summary>
        /// Position of current in pooler.Shortcuts order; every row and column calculation derives
        /// from it.
        /// </summary>
        int currentIndex;
        int rowsTotal = 1;
        int columnsTotal = 1;

        public TShortcut current { get; private set; }

        /// <summary>
        /// Starts with an empty handler so raising it never meets null.
        /// </summary>
        public event Action<TShortcut> OnSelectionChanged = (a) => { };

        /// <summary>
        /// These two have no default handler, and Select and Confirm raise them directly, so each
        /// needs a subscriber first (NavigatableGridSetup.Finalise adds one).
        /// </summary>
        public event Action onNavigate;
        public event Action onConfirm;

        /// <summary>
        /// Bounds of the instances' anchored positions, filled in by CreateGridInfo.
        /// </summary>
        Vector2 min;
        Vector2 max;

        public void Setup(TInstance prefab, Transform parent, GridLayoutGroup layoutGroup, ScrollRect scrollRect,
            ScrollRectTweener scrollRectTweener, bool looping, bool autoSelectFirst)
        {
            this.prefab = prefab;
            this.parent = parent;
            this.layoutGroup = layoutGroup;
            this.scrollRect = scrollRect;
            this.scrollRectTweener = scrollRectTweener;
            this.looping = looping;
            this.autoSelectFirst = autoSelectFirst;
        }

        public void Initialise(
            MonoBehaviourPooler<TShortcut, TInstance>.Process initialise = null,
            MonoBehaviourPooler<TShortcut, TInstance>.Process cleanup = null,
            Action<TInstance> SelectInstance = null,
            Action<TShortcut> ConfirmSelection = null)
        {
            pooler = new MonoBehaviourPooler<TShortcut, TInstance>(prefab, parent, initialise, cleanup);
            // The prefab is hidden so the template itself does not appear among the grid cells.
            if (prefab.gameObject.activeSelf)
            {
                prefab.gameObject.SetActive(false);
            }

            // Missing callbacks become no-ops, so Select and Confirm can call them
            // unconditionally.
            this.SelectInstance = SelectInstance ?? (a => { });
            this.ConfirmSelection = ConfirmSelection ?? (a => { });
        }

        public void SetActive(IEnumerable<TShortcut> shortcuts, bool sort = false)
        {
            pooler.SetActive(shortcuts, sort);

            // select first item
            if (autoSelectFirst &&
                shortcuts.Any())
            {
                // With no prior selection the first item is chosen. If the old shortcut is gone,
                // the same index is kept, capped at the last active item. Otherwise only the index
                // is refreshed.
                if (current == null)
                {
                    Select(0);
                }
                else if (!shortcuts.Any(m => m.Equals(current)))
                {
                    // selected shortcut is no longer available in the current list of results
                    // try to select closest results
                    Select(Mathf.Min(currentIndex, pooler.active - 1));
                }
                else
                {
                    // The same shortcut is still present, possibly at another index.
                    currentIndex = pooler.Shortcuts.TakeWhile(item => !item.Equals(current)).Count();
                }
            }

            // The read waits one frame so the layout group has positioned the new instances before
            // their anchoredPosition is used.
            MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(1, CreateGridInfo);
        }

        public void MapActive(MonoBehaviourPooler<TShortcut, TInstance>.Process process)
        {
            pooler.MapActive(process);
            MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(1, CreateGridInfo);
        }

        public TInstance GetInstance(TShortcut shortcut)
        {
            return pooler.Get(shortcut);
        }

        public void Reselect()
        {
            if (pooler.Instances.Count == 0)
            {
                return;
            }

            Select(0);
        }

        void CreateGridInfo()
        {
            // Starting at the infinities lets the first instance set both bounds.
            min = Vector2.one * float.PositiveInfinity;
            max = Vector2.one * float.NegativeInfinity;

            foreach (var instance in pooler.Instances)
            {
                var pos = (instance.transform as RectTransform).anchoredPosition;

                if (pos.x < min.x)
                {
                    min.x = pos.x;
                }
                if (pos.y < min.y)
                {
                    min.y = pos.y;
                }
                if (pos.x > max.x)
                {
                    max.x = pos.x;
                }
                if (pos.y > max.y)
                {
                    max.y = pos.y;
                }
            }

            // The span is measured between cell anchors, e.g. three columns 100 apart with cell
            // width 100 give 200 / 100 + 1 = 3; Max keeps it at least 1.
            columnsTotal = Mathf.Max(1, Mathf.RoundToInt((max.x - min.x) / layoutGroup.cellSize.x) + 1);
            rowsTotal = Mathf.Max(1, Mathf.RoundToInt((max.y - min.y) / layoutGroup.cellSize.y) + 1);
        }

        #region Control functions

        /// <summary>
        /// Every public Select and navigation call ends here. The fields are updated before the
        /// listeners run, so handlers already see the new current.
        /// </summary>
        void Select(int index, TShortcut shortcut, TInstance instance)
        {
            currentIndex = index;
            current = shortcut;
            SelectInstance(instance);

            OnSelectionChanged(shortcut);

            // Auto-scroll is skipped after touch input, when either scroll component is missing,
            // and while the tweener is inactive.
            if (MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.lastSource != ActiveInputDeviceTracker.SourceType.Touch &&
                scrollRect != null &&
                scrollRectTweener != null &&
                scrollRectTweener.gameObject.activeInHierarchy)
            {
                if (scrollRect.vertical)
                {
                    // Vertical scroll position 1 is the top, so row 0 maps to 1; with a single row
                    // the divisor is kept at 1 and Clamp01 limits the result.
                    scrollRectTweener.ScrollVertical(1f - Mathf.Clamp01((float)GetCurrentRow() / Mathf.Max(1, GetTotalRows() - 1)));
                }
                else if (scrollRect.horizontal)
                {
                    // Horizontal position 0 is the left edge: column 2 of 5 gives 2 / 4 = 0.5.
                    scrollRectTweener.ScrollHorizontal(Mathf.Clamp01((float)GetCurrentColumn() / Mathf.Max(1, GetTotalColumns() - 1)));
                }
            }

            onNavigate();
        }

        public void Select(TShortcut shortcut)
        {
            // Linear scan for the shortcut's position. If it is absent, the index equals the
            // number of shortcuts.
            var index = pooler.Shortcuts.TakeWhile(item => !item.Equals(shortcut)).Count();
            Select(index, shortcut, pooler.Get(shortcut));
        }

        public void Select(int index)
        {
            // Out-of-range indices are clamped: index 7 with 5 active items selects index 4. The
            // pool needs at least one active item, which Reselect checks before calling.
            index = Mathf.Clamp(index, 0, pooler.active - 1);
            var shortcut = pooler.Shortcuts.ElementAt(index);
            Select(index, shortcut, pooler.Get(shortcut));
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

        public void Confirm()
        {
            // Passes the current shortcut even when it is unset.
            ConfirmSelection(current);
            onConfirm();
        }

        /// <summary>
        /// Without looping, the top row is a hard stop. With looping, row 0 of 4 moves to row (0 +
        /// 4 - 1) % 4 = 3.
        /// </summary>
        public void Up()
        {
            var i = GetCurrentRow();
            if (!looping &&
                i == 0)
            {
                return;
            }

            var n = GetTotalRows();
            if (n <= 1)
            {
                return;
            }

            // modulo operator does not work as expected for negative numbers
            var j = (i + n - 1) % n;

            // The column is kept. If the target row is short, the index can pass the last item,
            // and Select(int) clamps it to the last item.
            Select(j * GetTotalColumns() + GetCurrentColumn());
        }

        public void Down()
        {
            var i = GetCurrentRow();
            var n = GetTotalRows();
            // A grid with a single row never moves vertically, looping or not.
            if ((!looping &&
                i == (n - 1)) ||
                n <= 1)
            {
                return;
            }

            // Adding n keeps this symmetric with Up; the result equals (i + 1) % n, so the last
            // row wraps to row 0.
            var j = (i + n + 1) % n;

            Select(j * GetTotalColumns() + GetCurrentColumn());
        }

        public void Left()
        {
            var j = GetCurrentColumn();
            if (!looping &&
                j == 0)
            {
                return;
            }

            var m = GetTotalColumns();
            if (m <= 1)
            {
                return;
            }

            // modulo operator does not work as expected for negative numbers
            var i = (j + m - 1) % m;

            // Wrapping stays inside the current row: with 4 columns, column 0 moves to column 3 of
            // the same row.
            Select(GetCurrentRow() * m + i);
        }

        public void Right()
        {
            var j = GetCurrentColumn();
            var m = GetTotalColumns();
            if ((!looping &&
                j == (m - 1)) ||
                m <= 1)
            {
                return;
            }

            var i = (j + m + 1) % m;

            // Right from the last column moves to column 0 of the same row when looping.
            Select(GetCurrentRow() * m + i);
        }

        int GetCurrentRow()
        {
            // Row-major layout: index 7 with 3 columns is row 2.
            return Mathf.FloorToInt((float)currentIndex / GetTotalColumns());
        }

        int GetCurrentColumn()
        {
            // Index 7 with 3 columns is column 1.
            return currentIndex % GetTotalColumns();
        }

        int GetTotalRows()
        {
            // A fixed column count gives ceil(active / count) rows, so 7 items in 3 columns are 3
            // rows. A fixed row count uses the count as is, and a flexible layout uses the value
            // measured by CreateGridInfo.
            if (layoutGroup.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                return Mathf.CeilToInt((float)pooler.active / layoutGroup.constraintCount);
            }
            else if (layoutGroup.constraint == GridLayoutGroup.Constraint.FixedRowCount)
            {
                return layoutGroup.constraintCount;
            }

            return rowsTotal;
        }

        int GetTotalColumns()
        {
            // Mirrors GetTotalRows: 7 items with a fixed row count of 2 give ceil(7 / 2) = 4
            // columns.
            if (layoutGroup.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                return layoutGroup.constraintCount;
            }
            else if (layoutGroup.constraint == GridLayoutGroup.Constraint.FixedRowCount)
            {
                return Mathf.CeilToInt((float)pooler.active / layoutGroup.constraintCount);
            }

            return columnsTotal;
        }

        #endregion
    }
}
