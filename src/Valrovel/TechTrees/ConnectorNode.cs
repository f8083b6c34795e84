using System;
using System.Collections.Generic;
using UnityEngine;
using XNode;

namespace Valrovel.TechTrees
{
    /// <summary>
    /// Joins tech nodes together: a node beyond it unlocks once nodesRequired of its incoming tech
    /// nodes are done.
    /// </summary>
    [Serializable]
    public class ConnectorNode : BaseNode
    {
        [Input(
            ShowBackingValue.Unconnected, 
            ConnectionType.Multiple
        )] 
        public TechNode[] inNodes;
        
        [Output(
            ShowBackingValue.Never, 
            ConnectionType.Multiple
        )] 
        public TechNode[] outNodes;


        /// <summary>
        /// Optional property to indicate this connector's Era. When set (i.e. greater than 0), 
        /// this Era will be highlighted when compared against the current global Era.
        ///
        /// NOTE: not sure all this data is required for the Simulation since it will only be instantiated in our
        /// version of the Connector... but-- might be helpful for some sort of visualization or effect
        /// </summary>
        public int era;
        
        /// <summary>
        /// Returns the parent nodes (inputs), converted to the appropriate TechNodes
        /// </summary>
        public TechNode[] GetParentNodes()
        {
            var parentNodePorts = GetInputPort(nameof(inNodes));
            if (parentNodePorts != null)
            {
                var parentNodePortsConnections = parentNodePorts.GetConnections();
                // Connections are cast with 'as', so a connected node that is not a TechNode
                // leaves a null slot in the array.
                var leTechNodes = new TechNode[parentNodePortsConnections.Count];
                for (int i = 0, size = leTechNodes.Length; i < size; i++)
                {
                    leTechNodes[i] = parentNodePortsConnections[i].node as TechNode;
                }
                return leTechNodes;
            }
            
            // With no input port, callers get an empty array, never null.
            return new TechNode[]{};
        }

        /// <summary>
        /// Returns the child node (outputs) converted to the appropriate BaseNode
        /// </summary>
        public override List<BaseNode> GetChildNodes()
        {
            var children = new List<BaseNode>();
            
            var output = GetOutputPort(nameof(outNodes));
            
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

        /// <summary>
        /// Any port returns the node itself, so whatever is linked receives this node and not a
        /// field value.
        /// </summary>
        public override object GetValue(NodePort port)
        {
            return this;
        }

        /// <summary>
        /// How many incoming tech nodes must be done before this connector opens; defaults to one.
        /// </summary>
        public int nodesRequired = 1;
    }
}
