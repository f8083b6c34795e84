using System;
using System.Collections.Generic;
using UnityEngine;
using XNode;

namespace Valrovel.TechTrees
{
    /// <summary>
    /// The simulation and TechNodeData does not derive from this interface, but does contain properties
    /// </summary>
    [Serializable]
    public abstract class TechNode : BaseNode
    {
        /// <summary>
        /// Incoming links from connectors or from the root; used as a port name by GetParentNodes.
        /// </summary>
        public ConnectorNode[] inConnector;

        /// <summary>
        /// Outgoing links to connectors; used as a port name by GetChildNodes.
        /// </summary>
        public ConnectorNode[] outConnector;
        
        /// <summary>
        /// Optional property to indicate this node's Era. When set (i.e. greater than 0), this Era will be
        /// highlighted when compared against the current global Era.
        ///
        /// NOTE: not sure all this data is required for the Simulation since it will only be instantiated in our
        /// version of the Node... but-- might be helpful for some sort of visualization or effect
        /// </summary>
        public int era;
        
        /// <summary>
        /// this would be useful for searching the node list and checking if a node of this type belongs to a tree.
        /// this isnt hardcoded, we determine what is or isnt based on the id
        /// i.e. bob is a lookup of head, so this node wont be used because he isnt a lookup in this node
        /// </summary>
        public abstract bool FindLookup(string id);
        
        /// <summary>
        /// Every id this node owns.
        /// </summary>
        public abstract List<string> GetIds();
        
        /// <summary>
        /// Returns the parent nodes (inputs), converted to the appropriate BaseNodes
        /// </summary>
        public BaseNode[] GetParentNodes()
        {
            var parentNodePorts = GetInputPort(nameof(inConnector));
            if (parentNodePorts != null)
            {
                var parentNodePortsConnections = parentNodePorts.GetConnections();
                var leTechNodes = new BaseNode[parentNodePortsConnections.Count];
                for (int i = 0, size = leTechNodes.Length; i < size; i++)
                {
                    // Any parent that is not a ConnectorNode is cast to RootNode, so any other
                    // node type ends up as a null entry.
                    if (parentNodePortsConnections[i].node is ConnectorNode)
                    {
                        leTechNodes[i] = parentNodePortsConnections[i].node as ConnectorNode;
                    }
                    else
                    {
                        leTechNodes[i] = parentNodePortsConnections[i].node as RootNode;
                    }
                }
                return leTechNodes;
            }
            
            // With no input port, callers get an empty array, never null.
            return new BaseNode[]{};
        }

        /// <summary>
        /// Returns the child node (outputs) converted to the appropriate BaseNode
        /// </summary>
        public override List<BaseNode> GetChildNodes()
        {
            var children = new List<BaseNode>();
            
            var output = GetOutputPort(nameof(outConnector));
            
            if (output == null)
            {
                return children; // empty
            }
            
            foreach (var port in output.GetConnections())
            {
                // A connected node that is not a BaseNode is added as null.
                children.Add(port.node as BaseNode);
            }
            
            return children;
        }
    }
}
