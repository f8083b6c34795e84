// Stand-in for the xNode plug-in (XNode): NodePort, one end of the links between nodes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XNode
{
    public class NodePort
    {
        /// <summary>
        /// Holds the linked ports themselves. xNode instead keeps serialized connection records,
        /// each naming the linked node and field.
        /// </summary>
        readonly List<NodePort> connections = new List<NodePort>();

        public string fieldName { get; }
        public Node node { get; }
        public IO direction { get; }
        public Node.ConnectionType connectionType { get; }
        public Type ValueType { get; }

        public NodePort(string fieldName, Type valueType, IO direction, Node.ConnectionType connectionType, Node node)
        {
            this.fieldName = fieldName;
            ValueType = valueType;
            this.direction = direction;
            this.connectionType = connectionType;
            this.node = node;
        }

        public bool IsInput => direction == IO.Input;
        public bool IsOutput => direction == IO.Output;
        public bool IsConnected => connections.Count > 0;

        /// <summary>The first connected port, or null.</summary>
        public NodePort Connection => connections.Count > 0 ? connections[0] : null;

        public List<NodePort> GetConnections() => new List<NodePort>(connections);

        public bool IsConnectedTo(NodePort port) => connections.Contains(port);

        /// <summary>Links an input to an output; an Override port drops its old links first.</summary>
        public void Connect(NodePort port)
        {
            // A null port, the port itself or an existing link returns here without a message.
            // xNode logs a warning for each of these cases.
            if (port == null || port == this || IsConnectedTo(port)) return;
            if (port.direction == direction)
            {
                Debug.LogWarning("Cannot connect two " + direction + " ports: " + fieldName + " and " + port.fieldName);
                return;
            }
            if (connectionType == Node.ConnectionType.Override) ClearConnections();
            if (port.connectionType == Node.ConnectionType.Override) port.ClearConnections();
            connections.Add(port);
            port.connections.Add(this);
            node.OnCreateConnection(IsOutput ? this : port, IsOutput ? port : this);
            port.node.OnCreateConnection(IsOutput ? this : port, IsOutput ? port : this);
        }

        public void Disconnect(NodePort port)
        {
            if (port == null || !connections.Remove(port)) return;
            port.connections.Remove(this);
            node.OnRemoveConnection(this);
            port.node.OnRemoveConnection(port);
        }

        public void ClearConnections()
        {
            foreach (var port in GetConnections()) Disconnect(port);
        }

        /// <summary>What this output's node gives out through it.</summary>
        public object GetOutputValue() => IsOutput ? node.GetValue(this) : null;

        /// <summary>The value of the first linked output, asked of that output's node.</summary>
        public object GetInputValue() => Connection != null ? Connection.GetOutputValue() : null;

        public object[] GetInputValues()
        {
            var values = new object[connections.Count];
            for (int i = 0; i < values.Length; i++) values[i] = connections[i].GetOutputValue();
            return values;
        }

        public T GetInputValue<T>()
        {
            var value = GetInputValue();
            return value is T t ? t : default(T);
        }

        public T[] GetInputValues<T>()
        {
            var values = GetInputValues();
            var result = new T[values.Length];
            for (int i = 0; i < values.Length; i++) result[i] = values[i] is T t ? t : default(T);
            return result;
        }
    }
}
