/*
 * Runtime form of one research tree. The constructor walks the editor graph breadth-first from its
 * root, turns each node into data through NodeMapping and links parents with children, so nodes
 * holds everything reachable from the root. Queries then work on that list per agency: finding
 * nodes by id through a cache, checking unlock state through connector requirements, counting
 * steps to the nearest completed ancestor, and counting researched nodes against era or whole-tree
 * rewards. Research that doesn't resolve for an agency is left out of completion counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.TechTrees.Data;
using Valrovel.View;
using XNode;

namespace Valrovel.TechTrees.Runtime
{
    [Serializable]
    public class TechTreeData
    {
        public TechTree.Type              type;
        public List<BaseNodeData>         nodes = new List<BaseNodeData>();
        public EraCompletionReward[]      eraRewards;
        /// <summary>
        /// NonSerialized id-to-node cache filled by FindNode; it stores misses as null, and nothing
        /// in this class clears it.
        /// </summary>
        [NonSerialized]
        internal Dictionary<string, TechNodeData> nodeIDLookupCache = new Dictionary<string, TechNodeData>();

        public TechTreeData() { }

        public TechTreeData(TechTree tree)
        {
            type = tree.type;
            
            if (tree.eraRewards != null)
            {
                // The array is new, but Array.Copy copies element references, so the reward
                // objects are shared with the editor tree.
                var len = tree.eraRewards.Length;
                eraRewards = new EraCompletionReward[len];
                Array.Copy(tree.eraRewards, eraRewards, len);
            }
            
            // NodeMapping is static; clearing it stops data objects from a previously built tree
            // being reused here.
            NodeMapping.Clear();
            
            var root       = tree.GetRootNode();
            var nodeQueue  = new Queue<BaseNode>();
            var checkedSet = new HashSet<BaseNode>();

            nodeQueue.Enqueue(root);
            checkedSet.Add(root);
            do
            {
                var cur = nodeQueue.Dequeue();
                
                // Map returns the existing data for a node seen before, so a node with several
                // parents becomes a single data object.
                var curData = NodeMapping.Map(cur);
                curData.SetPosition(cur.pos);
                if(!nodes.Contains(curData))
                    nodes.Add(curData);
                
                // Links are added for every edge, including edges to nodes already queued, while
                // checkedSet only stops a node being queued twice; AddParentNodes and
                // AddChildNodes skip duplicates.
                foreach (var child in cur.GetChildNodes())
                {
                    var childData = NodeMapping.Map(child);
                    childData.AddParentNodes(curData);
                    curData.AddChildNodes(childData);
                    
                    if (!checkedSet.Contains(child))
                    {
                        nodeQueue.Enqueue(child);
                        checkedSet.Add(child);
                    }
                }
            } while (nodeQueue.Count > 0);
        }

        public int NodesUntilUnlockable(Agency agency, Simulation sim, string id)
        {
            var node = FindNode<TechNodeData>(id);
            return NodesUntilUnlockable(agency, sim, node);
        }

        /// <summary>
        /// Int32.MaxValue means the node is not in this tree or no path was found, and 0 means its
        /// research is already completed. Otherwise the search climbs to the nearest ancestor whose
        /// research the agency has completed and returns the tech nodes left on that path minus
        /// one. Example: node N needs connector C from tech P; if P is done, the path left is N, C,
        /// so Steps is 1 and the result 0; if P instead needs connector C2 from a completed Q,
        /// Steps is 2 and the result 1.
        /// </summary>
        public int NodesUntilUnlockable(Agency agency, Simulation sim, TechNodeData node)
        {
            if (node == null || !nodes.Contains(node))
            {
                return Int32.MaxValue;
            }

            if (agency.HasCompletedResearch(node.GetResearch(agency.type, sim)))
            {
                return 0;
            }
            
            // The predicate accepts only tech nodes whose research resolves, is valid for the
            // agency and has been completed by it.
            var searcher = new TreeParentSearcher(node, n => n is TechNodeData techNode &&
                                                       techNode.GetResearch(agency.type, sim) is Valrovel.Data.Research research &&
                                                       techNode.ValidForAgency(agency.type, sim) &&
                                                       sim.HasAgencyCompletedResearch(agency, research.id));
            
            var lowest = searcher.GetLowest();
            if (lowest == null)
            {
                return Int32.MaxValue;
            }

            return lowest.Steps - 1;
        }
        
        public bool IsNodeUnlockable(Agency agency, Simulation sim, string id)
        {
            var node = FindNode<TechNodeData>(id);
            return IsNodeUnlockable(agency, sim, node);
        }

        public bool IsNodeUnlockable(Agency agency, Simulation sim, TechNodeData node)
        {
            if (node == null || !nodes.Contains(node))
            {
                return false;
            }
            
            // Starts true and ANDs in each connector parent's RequirementsMet, so one unmet
            // connector blocks the node; the root and any other parent type are ignored, and a
            // node with no connector parents is unlockable.
            var isUnlockable = true;
            foreach (var parent in node.GetParentNodes())
            {
                if (parent is RootNodeData)
                {
                    continue;
                }

                if (parent is ConnectorNodeData connectorNode)
                {
                    isUnlockable &= connectorNode.RequirementsMet(agency, sim);
                }
            }

            return isUnlockable;
        }

        /// <summary>
        /// Returns the first reward whose era matches, whatever its qualifier.
        /// </summary>
        public bool TryGetEraCompletionReward(int era, out EraCompletionReward reward)
        {
            reward = null;
            
            if (eraRewards != null)
            {
                for (var i = 0; i < eraRewards.Length; i++)
                {
                    if (eraRewards[i].era == era)
                    {
                        reward = eraRewards[i];
                        break;
                    }                    
                }
            }
            
            return reward != null;
        }

        public bool TryGetTreeCompletionRewards(out List<EraCompletionReward> rewards)
        {
            // The list is always created, so false comes with an empty list rather than null.
            rewards = new List<EraCompletionReward>();
            
            if (eraRewards != null)
            {
                foreach (var reward in eraRewards)
                {
                    if (reward.qualifier == EraCompletionReward.EQualifier.Tree)
                    {
                        rewards.Add(reward);
                    }
                }
            }

            return rewards.Count > 0;
        }

        /// <summary>
        /// Nodes whose research doesn't resolve for the agency are skipped, so a tree with no such
        /// nodes counts as completed; the loop stops at the first uncompleted one.
        /// </summary>
        public bool TreeCompleted(Agency agency, Simulation sim)
        {
            var completed = true;
            
            foreach (var node in nodes)
            {
                if(!(node is TechNodeData techNode))
                    continue;

                var research = techNode.GetResearch(agency.type, sim);
                if (research != null && !sim.HasAgencyCompletedResearch(agency, research.id))
                {
                    completed = false;
                    break;
                }
            }

            return completed;
        }

        public int EraResearchesCompleted(Agency agency, Simulation sim, EraCompletionReward reward)
        {
            var researchesCompleted = 0;

            foreach (var node in nodes)
            {
                if (!(node is TechNodeData techNode))
                    continue;
                
                // Any qualifier other than Era counts every tech node; Era limits the count to
                // nodes of reward.era.
                var inEra = reward.qualifier != EraCompletionReward.EQualifier.Era || techNode.era == reward.era;
                if (inEra)
                {
                    var research = techNode.GetResearch(agency.type, sim);
                    if (research != null && sim.HasAgencyCompletedResearch(agency, research.id))
                    {
                        researchesCompleted++;
                    }
                }
            }
            
            return researchesCompleted;
        }

        public int EraCompletionRequired(Agency agency, Simulation sim, EraCompletionReward reward)
        {
            var researchesRequired = 0;
            // A null reward needs nothing and gives 0.
            if (reward == null)
            {
                return researchesRequired;
            }

            // Counts nodes whose research resolves for this agency, limited to the reward's era
            // only for Era rewards, which matches the filter in EraResearchesCompleted.
            if (reward.qualifier == EraCompletionReward.EQualifier.Era)
            {
                foreach (var node in nodes)
                {
                    if(!(node is TechNodeData techNode))
                        continue;
                    
                    if (techNode.era == reward.era &&
                        techNode.GetResearch(agency.type, sim) != null)
                    {
                        researchesRequired++;
                    }
                }
            }
            else
            {
                foreach (var node in nodes)
                {
                    if(!(node is TechNodeData techNode))
                        continue;
                    
                    if (techNode.GetResearch(agency.type, sim) != null)
                    {
                        researchesRequired++;
                    }
                }
            }
            
            return researchesRequired;
        }

        public bool Contains(TechNodeData node)
        {
            return nodes.Contains(node);
        }

        /// <summary>
        /// Cache keys are the exact id string while matching ignores case, so "ab" and "AB" are
        /// cached apart but find the same node. The cache isn't keyed by T, so an id cached under
        /// one T gives the same answer for any T. A null id throws from ContainsKey.
        /// </summary>
        public TechNodeData FindNode<T>(string id) where T : TechNodeData
        {
            if (nodeIDLookupCache.ContainsKey(id))
            {
                return nodeIDLookupCache[id];
            }
            
            foreach (var node in nodes.OfType<T>())
            {
                if (node.FindLookup(id))
                {
                    nodeIDLookupCache[id] = node;
                    return node;
                }
            }

            // A miss is cached as null, so repeated failed lookups skip the scan.
            nodeIDLookupCache[id] = null;
            return null;
        }

        public EraCompletionReward FindEraReward(string id)
        {
            foreach (var reward in eraRewards)
            {
                if (string.Equals(reward.id, id, StringComparison.OrdinalIgnoreCase))
                {
                    return reward;
                }
            }

            return null;
        }

        public void Traverse(Action<BaseNodeData> action)
        {
            if (action == null)
            {
                return;
            }

            // Breadth-first over the runtime links, calling action once for each node reachable
            // from the root; checkSet keeps shared children from being visited twice.
            var root = GetRootNode();
            var queue = new Queue<BaseNodeData>();
            var checkSet = new HashSet<BaseNodeData>();
            
            queue.Enqueue(root);
            checkSet.Add(root);
            while (queue.Count > 0)
            {
                var cur = queue.Dequeue();
                action(cur);
                    
                foreach (var child in cur.GetChildNodes())
                {
                    if (!checkSet.Contains(child))
                    {
                        queue.Enqueue(child);
                        checkSet.Add(child);
                    }
                }
            } 
        }

        public RootNodeData GetRootNode()
        {
            // First RootNodeData in nodes, or null when there is none.
            RootNodeData root = null;
            foreach (var data in nodes)
            {
                if (data is RootNodeData rootData)
                {
                    root = rootData;
                    break;
                }
            }

            return root;
        }

        public IEnumerable<TechNodeData> GetTechNodes()
        {
            // Lazily yields, in list order, the entries that are TechNodeData.
            foreach (var node in nodes)
            {
                if (node is TechNodeData data)
                {
                    yield return data;
                }
            }
        }
    }
}
