/*
 * Graph root for a tech tree. It has only an output port, and GetChildNodes follows that port's
 * connections to list the nodes directly below the root, so traversal of the tree starts here.
 */
using System.Collections.Generic;
using UnityEngine;
using XNode;

namespace Valrovel.TechTrees
{
    [NodeTint("#07337a")]
    public class RootNode : BaseNode
    {
        [Output(
            ShowBackingValue.Never, 
            ConnectionType.Multiple
        )] 
        public TechNode[] outNodes;
        
        /// <summary>
        /// Returns the child node (outputs) converted to the appropriate BaseNode
        /// </summary>
        public override List<BaseNode> GetChildNodes()
        {
            var children = new List<BaseNode>();
            
            // A missing port gives an empty list rather than null, so callers can loop over the
            // result without a check.
            var output = GetOutputPort(nameof(outNodes));
            
            if (output == null)
            {
                return children; // empty
            }
            
            foreach (var port in output.GetConnections())
            {
                children.Add(port.node as BaseNode);
            }
            
            return children;
        }

        public override object GetValue(NodePort port)
        {
            return this;
        }
    }
}
