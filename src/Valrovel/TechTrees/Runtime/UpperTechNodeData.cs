/*
 * Runtime form of an Upper node: the first of its ids with research valid for the agency gives the
 * description key and the part sprite shown for it.
 */
using System;
using Valrovel.TechTrees.Data;
using Valrovel.View;
using UnityEngine;

namespace Valrovel.TechTrees.Runtime
{
    [Serializable]
    public class UpperTechNodeData : TechNodeDataMulti
    {
        public UpperTechNodeData() {}
        
        public UpperTechNodeData(UpperTechNode node)
        {
            era = node.era;
            
            // Copies ids element by element into a new array owned by this data.
            var len = node.ids.Length;
            ids = new string[len];
            
            for (var i = 0; i < len; i++)
            {
                ids[i] = node.ids[i];
            }
        }

        public override string GetCategoryLocalisation() => "ResearchTree_Type_Upper";

        public override string GetNodeDescLocalisation(Agency.Type agency, Simulation sim)
        {
            // Empty string when no id resolves for the agency.
            if (ValidForAgency(agency, sim, out var research))
            {
                return $"Description_{research.id}";
            }

            return String.Empty;
        }

        public override void GetResearchImage(Agency.Type agency, Simulation sim, Action<Sprite> callback)
        {
            var research = GetResearch(agency, sim);
			if (research == null)
			{
				callback.Invoke(null);
				return;
			}
			
			Bundles.instance.GetPartSprite(research.id, callback);
		}
    }
}
