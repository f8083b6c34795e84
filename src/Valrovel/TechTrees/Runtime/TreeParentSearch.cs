/*
 * Finds the shortest way up from a tech node to an ancestor that passes a test, following every
 * parent branch. Each TreeParentSearch holds one path as a stack running from the start node
 * upwards and climbs through first parents, starting a copied search for each further parent; all
 * searches land in one shared set, which TreeParentSearcher scans for the smallest Steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrovel.TechTrees.Runtime
{
    internal class TreeParentSearch
    {
        private readonly BaseNodeData lastChecked;
        private readonly Stack<BaseNodeData> stack = new Stack<BaseNodeData>();
        
        /// <summary>
        /// Tech nodes left on the path after the matching ancestor has been popped; a path that
        /// stops at the root counts as int.MaxValue, so it loses to any path that found a match.
        /// </summary>
        public int Steps => stack.Peek() is RootNodeData ? int.MaxValue : stack.Count(n => n is TechNodeData);

        public TreeParentSearch(HashSet<TreeParentSearch> searches, Stack<BaseNodeData> nodes, Func<BaseNodeData, bool> validate)
        {
            stack = new Stack<BaseNodeData>(nodes.Reverse());
            
            // Climbing ends when a node passes validate, or when the top stops changing because
            // the last node had no parents to push.
            while (stack.Peek() is BaseNodeData node && node != lastChecked)
            {
                lastChecked = node;
                if (validate(node))
                {
                    stack.Pop();
                    break;
                }
                
                var parents = node.GetParentNodes();
                for (var i = 0; i < parents.Count; i++)
                {
                    if (i == 0)
                    {
                        stack.Push(parents[i]);
                    }
                    else
                    {
                        // The new search copies the stack with parents[i] in place of parent 0 and
                        // continues from there. Every search joins the shared
                        // set.
                        var branch = new Stack<BaseNodeData>(stack.Reverse());
                        branch.Pop();
                        branch.Push(parents[i]);
                        searches.Add(new TreeParentSearch(searches, branch, validate));
                    }
                }
            }
        }
    }

    public class TreeParentSearcher
    {
        private readonly HashSet<TreeParentSearch> searches = new HashSet<TreeParentSearch>();

        public TreeParentSearcher(BaseNodeData node, Func<BaseNodeData, bool> validate)
        {
            searches = new HashSet<TreeParentSearch>();
            var nodes = new Stack<BaseNodeData>();
            nodes.Push(node);
            
            // The first search spawns all the others into searches from inside its constructor.
            searches.Add(new TreeParentSearch(searches, nodes, validate));
        }

        internal TreeParentSearch GetLowest()
        {
            TreeParentSearch lowest = null;
            foreach (var search in searches)
            {
                if (lowest == null || lowest.Steps > search.Steps)
                {
                    lowest = search;
                }
            }

            return lowest;
        }
    }
}
