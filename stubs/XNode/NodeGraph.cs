// Stand-in for the xNode plug-in (XNode): NodeGraph, an asset holding a list of nodes.
using System.Collections.Generic;
using UnityEngine;

namespace XNode
{
    /// <summary>
    /// A graph asset. Its file lists its nodes (asset paths); each node's file holds its ports'
    /// connections as indices into this list, resolved once the graph is loaded.
    /// </summary>
    public abstract class NodeGraph : ScriptableObject, ISerializationCallbackReceiver
    {
        public List<Node> nodes = new List<Node>();

        bool linked;

        public void OnBeforeSerialize() { }

        public void OnAfterDeserialize()
        {
            foreach (var node in nodes)
            {
                if (node != null) node.graph = this;
            }
        }

        /// <summary>
        /// Makes the ports of every node, then links the connections their data lists, so a link
        /// written on one side only is seen from both.
        /// </summary>
        internal void BuildPorts()
        {
            if (linked) return;
            linked = true;
            foreach (var node in nodes)
            {
                if (node == null) continue;
                node.graph = this;
                node.CreatePorts();
            }
            foreach (var node in nodes)
            {
                if (node != null) node.LinkSerializedConnections();
            }
        }
    }
}
