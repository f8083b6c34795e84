using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.TechTrees.Runtime
{
    /// <summary>
    /// Runtime form of a tree node; holds its grid position and links to other runtime nodes.
    /// </summary>
    [Serializable]
    public abstract class BaseNodeData
    {
        /// <summary>
        /// The base node's horizontal position relative to other nodes on the same horizontal plane (inputs / outputs)
        /// </summary>
        public float column;
        
        /// <summary>
        /// The base node's vertical position.
        /// </summary>
        public int row;

        /// <summary>
        /// Not serialized, so it must be set again after the data is loaded.
        /// </summary>
        [NonSerialized]
        internal TechTree.Type techTree;

        /// <summary>
        /// Globally adds an outgoing hierarchy to the relationship graph
        /// </summary>
        public abstract void AddChildNodes(params BaseNodeData[] nodes);
        
        /// <summary>
        /// Globally adds incoming hierarchy to the relationship graph
        /// </summary>
        public abstract void AddParentNodes(params BaseNodeData[] parents);
        
        /// <summary>
        /// Gathers all immediate child nodes for graph traversing
        /// </summary>
        public abstract List<BaseNodeData> GetChildNodes();

        /// <summary>
        /// Gathers all parent nodes for graph traversing
        /// </summary>
        public abstract List<BaseNodeData> GetParentNodes();

        /// <summary>
        /// Sets the position of the node in 2D space, is converted into appropriate row and column positions.
        /// </summary>
        public virtual void SetPosition(Vector2 position)
        {
            // The editor's x becomes a whole row and y becomes the fractional column; e.g. (2.6,
            // 1.5) gives row 3, column 1.5.
            row = Common.Utilities.MathUtility.RoundToInt(position.x);
            column = position.y;
        }
    }
}
