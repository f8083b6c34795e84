/*
 * Runtime node that unlocks a building. It copies era and id from the editor node and looks up the
 * building sprite directly by that id.
 */
using System;
using UnityEngine;

namespace Valrovel.TechTrees.Runtime
{
    /// <summary>
    /// Represents a building unlock
    /// </summary>
    [Serializable]
    public class BuildingTechNodeData : TechNodeDataSingle
    {
        public BuildingTechNodeData() {}

        public BuildingTechNodeData(Data.BuildingTechNode node)
        {
            era = node.era;
            id = node.id;
        }
        
        public override string GetCategoryLocalisation()
        {
            return "ResearchTree_Type_Building";
        }

        public override string GetNodeDescLocalisation(Agency.Type agency, View.Simulation sim)
        {
            // Uses the Base_Screen_Description_ prefix, as EraNodeData does for buildings, and
            // returns an empty string when the node does not apply to the agency.
            if (ValidForAgency(agency, sim, out Valrovel.Data.Research id))
            {
                return $"Base_Screen_Description_{id.id}";
            }
            return string.Empty;
        }

        public override void GetResearchImage(Agency.Type agency, View.Simulation sim, Action<Sprite> callback)
        {
            ViewData.TryGetBuildingSprite(id, out var sprite);
            callback(sprite);
        }
    }
}
