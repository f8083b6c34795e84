/*
 * Holds a timed research bonus for one tech tree type: how many turns it lasts, how many turns
 * have passed, and a cost multiplier. TurnsRemaining is derived from the two turn counts.
 * IsNodeInTree checks a node against the tech trees in the global data.
 */
using System;
using Valrovel.TechTrees;
using Valrovel.TechTrees.Runtime;
using Newtonsoft.Json;

namespace Valrovel.Model.MilestoneChallenge
{
    [Serializable]
    public struct MilestoneChallengeResearchBonus
    {
        public TechTree.Type Type;
        public int Duration;
        /// <summary>
        /// The bonus is a struct and is copied on assignment, so raising turnsElapsed on a copy
        /// does not change the stored bonus.
        /// </summary>
        public int turnsElapsed;
        public float costMultiplier;

        /// <summary>
        /// Not serialized; with Duration 3 and turnsElapsed 1 it gives 2, and it goes negative once
        /// turnsElapsed exceeds Duration.
        /// </summary>
        [JsonIgnore]
        public int TurnsRemaining => Duration - turnsElapsed;

        /// <summary>
        /// Returns true if a tech node exists in the provided tree type.
        /// </summary>
        /// <param name="node">The tech node being queried.</param>
        /// <returns>True if node exists in the given tree type.</returns>
        public bool IsNodeInTree(TechNodeData node)
        {
            switch (Type)
            {
                case TechTree.Type.None:
                    return false;
                case TechTree.Type.Missions:
                    // Passes only when a tree of the bonus's own type contains the node; the
                    // Vehicles and Base cases below repeat this with their own type, and None or
                    // any other type gives false.
                    foreach (TechTreeData tree in Data.instance.techTrees)
                    {
                        if (tree.Contains(node) && tree.type == TechTree.Type.Missions)
                        {
                            return true;
                        }
                    }
                    return false;
                case TechTree.Type.Vehicles:
                    foreach (TechTreeData tree in Data.instance.techTrees)
                    {
                        if (tree.Contains(node) && tree.type == TechTree.Type.Vehicles)
                        {
                            return true;
                        }
                    }
                    return false;
                case TechTree.Type.Base:
                    foreach (TechTreeData tree in Data.instance.techTrees)
                    {
                        if (tree.Contains(node) && tree.type == TechTree.Type.Base)
                        {
                            return true;
                        }
                    }
                    return false;
                default:
                    return false;
            }
        }
    }
}
