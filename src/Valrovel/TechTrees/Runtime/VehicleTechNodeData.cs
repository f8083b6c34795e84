/*
 * Runtime form of a vehicle node: among its ids, the first with research valid for the agency
 * supplies the description key and a blueprint sprite named from that research id.
 */
using System;
using Valrovel.TechTrees.Data;
using Valrovel.View;
using UnityEngine;

namespace Valrovel.TechTrees.Runtime
{
    [Serializable]
    public class VehicleTechNodeData : TechNodeDataMulti
    {
        public VehicleTechNodeData() {}
        
        public VehicleTechNodeData(VehicleTechNode node)
        {
            era = node.era;
            
            var len = node.ids.Length;
            ids = new string[len];
            
            for (var i = 0; i < len; i++)
            {
                ids[i] = node.ids[i];
            }
        }

        public override string GetCategoryLocalisation() => "ResearchTree_Type_Vehicle";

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
			// No valid research sends null to the callback and returns.
			if (research == null)
			{
				callback.Invoke(null);
				return;
			}
			
			// The sprite name is the research id with "_Research" appended.
			Bundles.instance.GetBlueprintSprite(research.id + "_Research", callback);
        }
    }
}
