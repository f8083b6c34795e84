/*
 * Runtime counterpart of the editor connector: it keeps lists of incoming and outgoing tech nodes
 * and decides when enough incoming research is done for the connector's requirement to be met. The
 * constructor copies only nodesRequired and era, so the lists are filled afterwards through
 * AddParentNodes and AddChildNodes, which skip nulls and duplicates. RequirementsMet and
 * RequirementsCount both count the parents whose research the agency has completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valrovel.TechTrees.Runtime
{
    [Serializable]
    public class ConnectorNodeData : BaseNodeData
    {
        /// <summary>
        /// Minimum number of completed parents. A value of zero or less makes RequirementsMet true
        /// even when there are no parents.
        /// </summary>
        public int nodesRequired;

        public int era;
        
        
        public List<TechNodeData> inNodes = new List<TechNodeData>();
        public List<TechNodeData> outNodes = new List<TechNodeData>();

        public ConnectorNodeData() {}

        public ConnectorNodeData(ConnectorNode node)
        {
            nodesRequired = node.nodesRequired;
            era = node.era;
        }
        
        public override void AddChildNodes(params BaseNodeData[] nodes)
        {
            foreach (var node in nodes)
            {
                // The as-cast turns any node that is not a TechNodeData into null. GetChildNodes
                // and GetParentNodes skip null entries.
                if (node == null || outNodes.Contains(node as TechNodeData)) continue;
                
                outNodes.Add(node as TechNodeData);
            }
        }

        public override void AddParentNodes(params BaseNodeData[] parents)
        {
            foreach (var node in parents)
            {
                if (node == null || inNodes.Contains(node as TechNodeData)) continue;
                
                inNodes.Add(node as TechNodeData);
            }
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching outNodes.
        /// </summary>
        public override List<BaseNodeData> GetChildNodes()
        {
            var children = new List<BaseNodeData>();
            foreach (var node in outNodes)
            {
                if (node == null) continue;
                
                children.Add(node);
            }
            return children;
        }

        public override List<BaseNodeData> GetParentNodes()
        {
            var parents = new List<BaseNodeData>();
            foreach (var node in inNodes)
            {
                if (node == null) continue;
                
                parents.Add(node);
            }
            return parents;
        }
        
        /// <summary>
        /// true if the min number of incoming nodes is completed.
        /// </summary>
        public bool RequirementsMet(Agency agency, View.Simulation sim)
        {
            var count = 0;
            
            foreach (var node in inNodes)
            {
                // A parent whose research is null for this agency type is skipped and never counts
                // toward the total.
                var research = node.GetResearch(agency.type, sim);
                
                if (research == null)
                {
                    continue;
                }
                
                if (sim.HasAgencyCompletedResearch(agency, research.id))
                {
                    count++;

                    // Stops as soon as enough parents are found. For example, with nodesRequired 2
                    // and parents that are done, done and not done, the loop ends after the second
                    // parent.
                    if (count >= nodesRequired)
                    {
                        break;
                    }
                }
            }

            return count >= nodesRequired;
        }
        
        /// <summary>
        /// gets all the parent nodes that have been completed by the agency
        /// </summary>
        public int RequirementsCount(Agency agency, View.Simulation sim)
        {
            var count = 0;
            
            foreach (var node in inNodes)
            {
                var research = node.GetResearch(agency.type, sim);
                
                if (research == null)
                {
                    continue;
                }
                
                // Unlike RequirementsMet, this loop never stops early, so it reports the full
                // number of completed parents.
                if (sim.HasAgencyCompletedResearch(agency, research.id))
                {
                    count++;
                }
            }

            return count;
        }
    }
}
