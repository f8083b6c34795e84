/*
 * Runtime form of a supplementary node: it resolves the first of its ids with research valid for
 * the agency and uses that research for the description key and a part sprite.
 */
using System;
using Valrovel.TechTrees.Data;
using Valrovel.View;
using UnityEngine;
using Bundles = Valrovel.View.Bundles;

namespace Valrovel.TechTrees.Runtime
{
    [Serializable]
    public class SupplementaryTechNodeData : TechNodeDataMulti
    {
        public SupplementaryTechNodeData() {}
        
        public SupplementaryTechNodeData(SupplementaryTechNode node)
        {
            this.era = node.era;
            
            // Element-by-element copy into a new array, so this data doesn't share the editor
            // node's array.
            var len = node.ids.Length;
            ids = new string[len];
            
            for (var i = 0; i < len; i++)
            {
                ids[i] = node.ids[i];
            }
        }

        public override string GetCategoryLocalisation() =>  "ResearchTree_Type_Supplementary";

        public override string GetNodeDescLocalisation(Agency.Type agency, Simulation sim)
        {
            if (!ValidForAgency(agency, sim, out var id))
            {
                return String.Empty;
            }
            
            return "Description_" + id.id;
        }

        public override void GetResearchImage(Agency.Type agency, Simulation sim, Action<Sprite> callback)
        {
            var research = GetResearch(agency, sim);
			// The callback gets null when no id resolves for this agency.
			if (research == null)
			{
				callback.Invoke(null);
				return;
			}
			
			Bundles.instance.GetPartSprite(research.id, callback);
        }
    }
}
