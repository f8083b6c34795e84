/*
 * Base for runtime tech nodes: it keeps the era, parent links of any node type and child links to
 * connector nodes, and declares the lookups that subclasses supply for names, descriptions, images
 * and per-agency research. Tech nodes reach their prerequisites through connectors, so
 * dependencies are read two levels up: first the connector parents, then their tech node parents.
 */
using System;
using System.Collections.Generic;
using Valrovel.TechTrees.Data;
using Valrovel.View;
using UnityEngine;
using XNode;

namespace Valrovel.TechTrees.Runtime
{
    [Serializable]
    public abstract class TechNodeData : BaseNodeData
    {
        public int                   era;
        public List<BaseNodeData>    inNodes  = new List<BaseNodeData>();
        public List<ConnectorNodeData> outNodes = new List<ConnectorNodeData>();

        /// <summary>
        /// NonSerialized, so it isn't written out with the rest of the node data.
        /// </summary>
        [NonSerialized]
        internal Dictionary<Agency.Type, List<TechNodeData>> dependencies = new Dictionary<Agency.Type, List<TechNodeData>>();

        public abstract string GetCategoryLocalisation();

        public abstract string GetNodeNameLocalisation(Agency.Type agency, Simulation sim);

        public abstract string GetNodeDescLocalisation(Agency.Type agency, Simulation sim);

        public abstract bool ValidForAgency(Agency.Type agency, Simulation sim);

        public abstract bool ValidForAgency(Agency.Type agency, Simulation sim, out Valrovel.Data.Research id);

        public abstract Valrovel.Data.Research GetResearch(Agency.Type agency, Simulation sim);

        public abstract void GetResearchImage(Agency.Type agency, Simulation sim, Action<Sprite> callback);

        public abstract string[] GetIds();

        public abstract bool FindLookup(string id);

        public override void AddChildNodes(params BaseNodeData[] nodes)
        {
            foreach (var node in nodes)
            {
                // Children are kept as ConnectorNodeData; anything else becomes null through the
                // cast, and the null checks in GetChildNodes leave such entries out.
                if (node != null && !outNodes.Contains(node as ConnectorNodeData))
                {
                    outNodes.Add(node as ConnectorNodeData);
                }
            }
        }

        public override void AddParentNodes(params BaseNodeData[] parents)
        {
            foreach (var node in parents)
            {
                if (node != null && !inNodes.Contains(node))
                {
                    inNodes.Add(node);
                }
            }
        }

        public override List<BaseNodeData> GetChildNodes()
        {
            var result = new List<BaseNodeData>();
            foreach (var node in outNodes)
            {
                if (node != null)
                {
                    result.Add(node);
                }
            }

            return result;
        }

        public override List<BaseNodeData> GetParentNodes()
        {
            var result = new List<BaseNodeData>();
            foreach (var node in inNodes)
            {
                if (node != null)
                {
                    result.Add(node);
                }
            }

            return result;
        }

        /// <summary>
        /// Lazily yields tech nodes found through connector parents whose research is valid for
        /// agency.type; parents that aren't connectors are skipped, so a tech node linked directly
        /// gives nothing here.
        /// </summary>
        public IEnumerable<TechNodeData> GetNodeDependencies(Agency agency, Simulation sim)
        {
            foreach (var input in GetParentNodes())
            {
                if (input is ConnectorNodeData connectorNode)
                {
                    foreach (var parent in connectorNode.GetParentNodes())
                    {
                        if (parent is TechNodeData parentNode && parentNode.ValidForAgency(agency.type, sim))
                        {
                            yield return parentNode;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Building and building limit nodes override this to return true.
        /// </summary>
        public virtual bool UseResearchImageShadow() => false;
        
        public int GetComparerHash()
        {
            // unchecked makes the multiply-add wrap on overflow even in a checked build. Example:
            // ids ["a","b"] give (17*23 + hash("a"))*23 + hash("b"), so order matters, and null or
            // empty ids are left out.
            unchecked
            {
                var hash = 17;
                
                var ids = GetIds();
                foreach (var id in ids)
                {
                    if(!string.IsNullOrEmpty(id))
                        hash = (hash * 23) + id.GetHashCode();
                }
                
                return hash;
            }
        }
    }
}
