// Stand-in for the xNode plug-in (XNode): Node, its port attributes and its serialized links.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace XNode
{
    public enum IO { Input, Output }

    /// <summary>
    /// One port as written in a node's asset file: the field it belongs to, its direction (needed
    /// only when the field carries no Input/Output attribute) and the ports it links to.
    /// </summary>
    [Serializable]
    public class NodePortData
    {
        public string fieldName;
        public IO direction;
        public List<NodeLinkData> connections = new List<NodeLinkData>();
    }

    /// <summary>A link: the index of the other node in graph.nodes and the name of its port.</summary>
    [Serializable]
    public class NodeLinkData
    {
        /// <summary>
        /// xNode's own link keeps a reference to the other node. Here it is an index into
        /// graph.nodes, which only resolves once the graph has loaded its list; an index outside
        /// the list, or one pointing at a null node, is logged and skipped.
        /// </summary>
        public int node;
        public string port;
    }

    public abstract class Node : ScriptableObject
    {
        public enum ShowBackingValue { Never, Unconnected, Always }

        public enum ConnectionType { Multiple, Override }

        public enum TypeConstraint { None, Inherited, Strict, InheritedInverse }

        [NonSerialized] public NodeGraph graph;

        /// <summary>The ports as stored in the asset; the live ports are built from it.</summary>
        public List<NodePortData> ports = new List<NodePortData>();

        [NonSerialized] Dictionary<string, NodePort> livePorts;
        [NonSerialized] bool linked;

        public IEnumerable<NodePort> Ports
        {
            get { EnsurePorts(); return livePorts.Values; }
        }

        public IEnumerable<NodePort> Inputs
        {
            get
            {
                foreach (var port in Ports)
                    if (port.IsInput) yield return port;
            }
        }

        public IEnumerable<NodePort> Outputs
        {
            get
            {
                foreach (var port in Ports)
                    if (port.IsOutput) yield return port;
            }
        }

        public NodePort GetPort(string fieldName)
        {
            EnsurePorts();
            NodePort port;
            return fieldName != null && livePorts.TryGetValue(fieldName, out port) ? port : null;
        }

        public NodePort GetInputPort(string fieldName)
        {
            var port = GetPort(fieldName);
            return port != null && port.IsInput ? port : null;
        }

        public NodePort GetOutputPort(string fieldName)
        {
            var port = GetPort(fieldName);
            return port != null && port.IsOutput ? port : null;
        }

        /// <summary>The value this node hands to whatever is linked to the given output.</summary>
        public virtual object GetValue(NodePort port)
        {
            Debug.LogWarning("No GetValue(NodePort port) override defined for " + GetType());
            return null;
        }

        public T GetInputValue<T>(string fieldName, T fallback = default(T))
        {
            var port = GetPort(fieldName);
            return port != null && port.IsConnected ? port.GetInputValue<T>() : fallback;
        }

        public T[] GetInputValues<T>(string fieldName, params T[] fallback)
        {
            var port = GetPort(fieldName);
            return port != null && port.IsConnected ? port.GetInputValues<T>() : fallback;
        }

        public virtual void OnCreateConnection(NodePort from, NodePort to) { }

        public virtual void OnRemoveConnection(NodePort port) { }

        /// <summary>
        /// Here ports are built on first access, and the whole graph's stored links are resolved at
        /// that moment. In xNode, ports and their connections are deserialized together with the
        /// node.
        /// </summary>
        void EnsurePorts()
        {
            if (graph != null && !linked)
            {
                graph.BuildPorts();
                LinkSerializedConnections();
            }
            CreatePorts();
        }

        /// <summary>
        /// Makes a port for each field marked Input or Output, then one for each stored port that
        /// no field declares.
        /// </summary>
        internal void CreatePorts()
        {
            if (livePorts != null) return;
            livePorts = new Dictionary<string, NodePort>();
            for (var type = GetType(); type != null && type != typeof(Node); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (livePorts.ContainsKey(field.Name)) continue;
                    var input = field.GetCustomAttribute<InputAttribute>();
                    var output = field.GetCustomAttribute<OutputAttribute>();
                    // Only the attribute's connection type reaches the port here. xNode's port
                    // also keeps the field attribute's type constraint, which this stub drops.
                    if (input != null)
                        livePorts[field.Name] = new NodePort(field.Name, field.FieldType, IO.Input, input.connectionType, this);
                    else if (output != null)
                        livePorts[field.Name] = new NodePort(field.Name, field.FieldType, IO.Output, output.connectionType, this);
                }
            }
            if (ports == null) return;
            foreach (var data in ports)
            {
                if (data == null || string.IsNullOrEmpty(data.fieldName) || livePorts.ContainsKey(data.fieldName)) continue;
                var field = GetType().GetField(data.fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // A stored port that no field declares gets the field's type, or object, and
                // Multiple connections here. xNode instead rebuilds such a port from the value
                // type, connection type and type constraint saved with it.
                livePorts[data.fieldName] = new NodePort(data.fieldName, field != null ? field.FieldType : typeof(object), data.direction, ConnectionType.Multiple, this);
            }
        }

        /// <summary>Connects the stored links, each node found by its index in graph.nodes.</summary>
        internal void LinkSerializedConnections()
        {
            if (linked) return;
            linked = true;
            CreatePorts();
            if (ports == null || graph == null) return;
            foreach (var data in ports)
            {
                if (data == null || data.connections == null) continue;
                var port = GetPort(data.fieldName);
                if (port == null) continue;
                foreach (var link in data.connections)
                {
                    if (link == null || link.node < 0 || link.node >= graph.nodes.Count || graph.nodes[link.node] == null)
                    {
                        Debug.LogWarning("Node " + name + " port " + data.fieldName + " links to a missing node");
                        continue;
                    }
                    var other = graph.nodes[link.node];
                    other.CreatePorts();
                    var otherPort = other.GetPortNoBuild(link.port);
                    if (otherPort == null)
                    {
                        Debug.LogWarning("Node " + name + " port " + data.fieldName + " links to missing port " + link.port);
                        continue;
                    }
                    if (!port.IsConnectedTo(otherPort)) port.Connect(otherPort);
                }
            }
        }

        NodePort GetPortNoBuild(string fieldName)
        {
            NodePort port;
            return fieldName != null && livePorts.TryGetValue(fieldName, out port) ? port : null;
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class InputAttribute : Attribute
        {
            public ShowBackingValue backingValue;
            public ConnectionType connectionType;
            public TypeConstraint typeConstraint;
            public bool dynamicPortList;

            public InputAttribute(ShowBackingValue backingValue = ShowBackingValue.Unconnected, ConnectionType connectionType = ConnectionType.Multiple, TypeConstraint typeConstraint = TypeConstraint.None, bool dynamicPortList = false)
            {
                this.backingValue = backingValue;
                this.connectionType = connectionType;
                this.typeConstraint = typeConstraint;
                this.dynamicPortList = dynamicPortList;
            }
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class OutputAttribute : Attribute
        {
            public ShowBackingValue backingValue;
            public ConnectionType connectionType;
            public TypeConstraint typeConstraint;
            public bool dynamicPortList;

            public OutputAttribute(ShowBackingValue backingValue = ShowBackingValue.Never, ConnectionType connectionType = ConnectionType.Multiple, TypeConstraint typeConstraint = TypeConstraint.None, bool dynamicPortList = false)
            {
                this.backingValue = backingValue;
                this.connectionType = connectionType;
                this.typeConstraint = typeConstraint;
                this.dynamicPortList = dynamicPortList;
            }
        }

        /// <summary>The node's colour in the graph editor.</summary>
        [AttributeUsage(AttributeTargets.Class)]
        public class NodeTintAttribute : Attribute
        {
            public Color color;

            public NodeTintAttribute(string hex)
            {
                ColorUtility.TryParseHtmlString(hex, out color);
            }

            public NodeTintAttribute(byte r, byte g, byte b)
            {
                color = new Color(r / 255f, g / 255f, b / 255f);
            }
        }
    }
}
