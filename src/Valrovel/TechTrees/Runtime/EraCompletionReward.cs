using System;

namespace Valrovel.TechTrees.Runtime
{
    /// <summary>
    /// These are used when progressing Eras to know what content was unlocked. its also used to take rewards.
    /// i.e. if you finish the first 'boosts' TECHTREE (not era, tree), then you get a new part and a clickable
    /// popup is made available.
    /// </summary>
    [Serializable]
    public class EraCompletionReward
    {
        /// <summary>
        /// Kind of content a reward unlocks; it picks the category key, image and description key
        /// shown for era nodes.
        /// </summary>
        public enum EType
        {
            Boost,
            Booster,
            Building,
            Mechanic,
            Mission,
        }

        public enum EQualifier
        {
            /// <summary>
            /// the ID is the era number ("1")
            /// </summary>
            Era,
            
            /// <summary>
            /// the ID is the tree index ("2")
            /// </summary>
            Tree
        }

        /// <summary>
        /// Read according to qualifier: an era number or a tree index, stored as text.
        /// </summary>
        public string id;
        public int era;
        public EType type;
        
        /// <summary>
        /// data type being passed into ID so we know how to interpret it 
        /// </summary>
        public EQualifier qualifier;
    }
}
