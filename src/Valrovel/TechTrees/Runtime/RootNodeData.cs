/*
 * Start node of a runtime tree: it has no parents and keeps only tech nodes as children, which
 * traversal begins from and unlock checks skip.
 */
using System;
using System.Collections.Generic;
using Valrovel.TechTrees.Data;
using UnityEngine;
using XNode;

namespace Valrovel.TechTrees.Runtime
{
    [Serializable]
    public class RootNodeData : BaseNodeData
    {
        public List<TechNodeData> outNodes = new List<TechNodeData>();

        public override void AddChildNodes(params BaseNodeData[] nodes)
        {
            foreach (var node in nodes)
            {
                // Children are stored as TechNodeData; an entry already present is not added
                // twice.
                if (node != null && !outNodes.Contains(node as TechNodeData))
                {
                    outNodes.Add(node as TechNodeData);
                }
            }
        }

        /// <summary>
        /// There is no parent list, so anything passed here is dropped.
        /// </summary>
        public override void AddParentNodes(params BaseNodeData[] parents) { }
            
        public override List<BaseNodeData> GetChildNodes()
        {
            var result = new List<BaseNodeData>();
            foreach (var node in outNodes)
            {
                if (node != null)
                {
                    result.Add(node);
                }
            }

            return result;
        }

        public override List<BaseNodeData> GetParentNodes() => new List<BaseNodeData>();
    }
}
