using System;
using UnityEngine;
using XNode;

namespace Valrovel.TechTrees
{
    /// <summary>
    /// Graph asset for a single tech tree section.
    /// </summary>
    [Serializable]
    [CreateAssetMenu]
    public class TechTree : NodeGraph
    {
        /// <summary>
        /// Defines the possible TechTree sub-sections. TechTrees can only contain TechNodes that match the defined type.
        /// </summary>
        public enum Type
        {
            None,
            Base,
            Missions,
            Vehicles
        }
        
        /// <summary>
        /// TechTrees can only contain TechNodes that match the defined type.
        /// NOTE: its also used for cosmetic purposes in-game to colour each row of the right TechTree and e)te Icon 
        /// </summary>
        public Type type;

        /// <summary>
        /// Optional rewards that are earned upon completion of this TechTree tier. when not null, upon
        /// completion, will add specified reward to pending rewards, until the next call to pickup rewards.
        /// </summary>
        public Valrovel.TechTrees.Runtime.EraCompletionReward[] eraRewards;
        
        /// <summary>
        /// Searches and returns the single core RootNode that determines the available TechNode hierarchies
        //  unlocked for research.
        /// </summary>
        public RootNode GetRootNode()
        {
            // Returns the first RootNode in node order; other root nodes are ignored, and null
            // means the tree has none.
            foreach (var node in nodes)
            {
                if (node is RootNode rootNode)
                {
                    return rootNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the TechNode that owns the provided id, if it exists.
        /// </summary>
        public TechNode FindNode<T>(string id) where T : TechNode
        {
            // Returns the first node of type T that owns the id, in graph order, so a duplicate id
            // later in the list is never found.
            foreach (var node in nodes)
            {
                if (node is T techNode && techNode.FindLookup(id))
                {
                    return techNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the number of TechNodes this TechTree contains.
        /// </summary>
        public int Count
        {
            // Counts only TechNodes; root and connector nodes are left out. The list is walked on
            // every read.
            get
            {
                var count = 0;
                
                foreach (var node in nodes)
                {
                    if (node is TechNode)
                    {
                        count++;
                    }
                }
                
                return count;
            }
        }
    }
}
