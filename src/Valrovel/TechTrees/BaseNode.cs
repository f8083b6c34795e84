using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.TechTrees
{
    /// <summary>
    /// Common base for tech tree editor nodes, giving each one a saved position and a way to walk
    /// to its children.
    /// </summary>
    public abstract class BaseNode : XNode.Node
    {
        /// <summary>
        /// used for Xnode editor to create some padding between nodes on input and output
        /// </summary>
        private const float VerticalSpacing = 300f * -1;
        
        /// <summary>
        /// used for Xnode editor to create some padding between nodes on taht vertical rank
        /// </summary>
        private const float HorizontalSpacing = 300f;
        
        /// <summary>
        /// used for Xnode editor only, to give it a place to save the node location.
        /// </summary>
        public Vector2 pos;
        
        /// <summary>
        /// Gathers all immediate child nodes for graph traversing
        /// </summary>
        public abstract List<BaseNode> GetChildNodes();
    }
}
