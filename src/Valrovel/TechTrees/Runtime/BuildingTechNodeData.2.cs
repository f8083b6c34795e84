/*
 * Runtime form of a building node: the description key comes straight from id, and the image is
 * the preview icon of the agency's building whose id matches the research.
 */
using System;
using System.Linq;
using static Valrovel.Data;
using Valrovel.TechTrees.Data;
using Valrovel.View;
using UnityEngine;
using XNode;

namespace Valrovel.TechTrees.Runtime
{
    [Serializable]
    public class BuildingTechNodeData : TechNodeDataSingle
    {
        public BuildingTechNodeData() {}

        public BuildingTechNodeData(BuildingTechNode node)
        {
            era = node.era;
            id  = node.id;
        }
        
        public override string GetCategoryLocalisation() => "ResearchTree_Type_Building";
        public override string GetNodeDescLocalisation(Agency.Type agency, Simulation sim)
        {
            // Built from id without checking the agency, unlike the name, which is empty when the
            // research isn't valid.
            return $"Description_{id}";
        }

        public override void GetResearchImage(Agency.Type agency, Simulation sim, Action<Sprite> callback)
        {
            var research = GetResearch(agency, sim);
			if (research == null)
			{
				callback.Invoke(null);
				return;
			}
			
			// Case-insensitive match in this agency's building list; null goes to the callback
			// when there is none.
			var building = sim.gamedata.buildings[agency].FirstOrDefault(b => string.Equals(b.id, research.id ,StringComparison.OrdinalIgnoreCase));
			if (building == null)
			{
				callback.Invoke(null);
				return;
			}
			
			Bundles.instance.GetPreview(building.icon, SpriteMeshType.FullRect, callback);
        }

        public override bool UseResearchImageShadow() { return true; }
    }
}
