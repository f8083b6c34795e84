/*
 * Runtime form of a building limit node: its description shows the agency's current limit for the
 * building next to the limit returned when limitIncrease is passed, and its image is the
 * building's preview icon.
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
    public class BuildingLimitTechNodeData : TechNodeDataSingle
    {
        public int limitIncrease = 1;

        public BuildingLimitTechNodeData() {}
        
        public BuildingLimitTechNodeData(BuildingLimitTechNode node)
        {
            era           = node.era;
            id            = node.id;
            limitIncrease = node.limitIncrease;
        }
        
        public override string GetCategoryLocalisation() => "ResearchTree_Type_BuildingLimit";

        public override string GetNodeDescLocalisation(Agency.Type agency, Simulation sim)
        {
            // The second call passes limitIncrease as the extra amount; neither call checks
            // whether the research is valid for the agency, unlike the image path.
            var currentLimit = sim.gamedata.GetBuildingLimit(agency, id);
            var nextLimit = sim.gamedata.GetBuildingLimit(agency, id, limitIncrease);
            
            // Each line is a label and a value joined through the Colon localisation, with <br>
            // between the two lines.
            return
                "Colon".Loc(
                        "Research_Description_Building_Limit_Current".Loc(),
                        currentLimit.ToString()
                    ) + "<br>" +
                
                "Colon".Loc(
                    "Research_Description_Building_Limit_New".Loc(),
                    nextLimit.ToString()
                    );
        }

        public override void GetResearchImage(Agency.Type agency, Simulation sim, Action<Sprite> callback)
        {
            var research = GetResearch(agency, sim);
			if (research == null)
			{
				callback.Invoke(null);
				return;
			}
			
			// The building is found in the agency's own building list by id, ignoring case; a
			// missing one sends null to the callback.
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
