/*
 * Holds one era's tech-tree nodes in order by row, then by column, so the first and last entries
 * give the era's row span, or -1 for both when it is empty.
 */
using System.Collections.Generic;
using Valrovel;
using Valrovel.TechTrees;
using Valrovel.TechTrees.Runtime;

namespace Valrovel.View.Research
{
    public class ResearchTreeEraList
    {
        private readonly List<BaseNodeData> list;
        private readonly BaseNodeDataComparer comparer;

        public EraCompletionReward CompletionReward { get; set; }

        public int Era { get; private set; }

        public int FirstRow => list.Count == 0 ? -1 : list[0].row;
        public int LastRow => list.Count == 0 ? -1 : list[list.Count - 1].row;

        public IEnumerable<BaseNodeData> Nodes
        {
            get
            {
                // Sorting again before yielding keeps the order correct if a node's row or column
                // changed after Add.
                list.Sort(comparer);

                foreach(BaseNodeData node in list)
                {
                    yield return node;
                }
            }
        }

        public ResearchTreeEraList(int era)
        {
            Era = era;
            list = new List<BaseNodeData>();
            comparer = new BaseNodeDataComparer();
        }

        public void Add(BaseNodeData node)
        {
            // When no equal node exists, BinarySearch returns the complement of the insertion
            // point. With rows 1 and 3, a row-2 node gives ~1, which becomes index 1. A node with
            // an equal row and column is inserted at the match's index.
            int index = list.BinarySearch(node, comparer);

            if (index < 0)
            {
                index = ~index;
            }

            list.Insert(index, node);
        }

        private class BaseNodeDataComparer : IComparer<BaseNodeData>
        {
            public int Compare(BaseNodeData x, BaseNodeData y)
            {
                int result = x.row.CompareTo(y.row);
                if(result == 0)
                {
                    result = x.column.CompareTo(y.column);
                }
                return result;
            }
        }
    }
}
