/*
 * Runtime form of a payload node: from its ids it picks the first research valid for the agency,
 * and for the image it prefers a texture id derived from the matching payload definition.
 */
using System;
using Valrovel.TechTrees.Data;
using Valrovel.View;
using UnityEngine;

namespace Valrovel.TechTrees.Runtime
{
    [Serializable]
    public class PayloadTechNodeData : TechNodeDataMulti
    {
        public PayloadTechNodeData() {}
        
        public PayloadTechNodeData(PayloadTechNode node)
        {
            era = node.era;

            var len = node.ids.Length;
            ids = new string[len];
            
            for (var i = 0; i < len; i++)
            {
                ids[i] = node.ids[i];
            }
        }

        public override string GetCategoryLocalisation() => "ResearchTree_Type_Payload";

        public override string GetNodeDescLocalisation(Agency.Type agency, Simulation sim)
        {
            // Empty description when none of the ids has research valid for this agency.
            if (!ValidForAgency(agency, sim, out var id))
            {
                return String.Empty;
            }
            
            return "Description_" + id.id;
        }

        public override void GetResearchImage(Agency.Type agency, Simulation sim, Action<Sprite> callback)
        {
            var research = GetResearch(agency, sim);
			if (research == null)
			{
				callback.Invoke(null);
				return;
			}
			
			// Payload definitions are searched by id ignoring case; when none matches, the
			// research id itself forms the sprite name, with the same suffix in both branches.
			var payload = Array.Find(sim.gamedata.payloads, p => string.Equals(p.id, research.id, StringComparison.OrdinalIgnoreCase));
			if (payload != null)
			{
			    var textureId = Bundles.PayloadTextureId(payload);
			    Bundles.instance.GetBlueprintSprite(textureId + "_-1", callback);
			}
			else
			{
			    Bundles.instance.GetBlueprintSprite(research.id + "_-1", callback);
			}
		}
    }
}
