/*
 * Runtime node that raises a building limit by limitIncrease. It copies era, id and increase from
 * the editor node, uses one shared description key, and shows the sprite of the building its id
 * refers to.
 */
using System;
using UnityEngine;

namespace Valrovel.TechTrees.Runtime
{
    /// <summary>
    /// Added to increase the base building limit per city tier
    /// </summary>
    [Serializable]
    public class BuildingLimitTechNodeData : TechNodeDataSingle
    {
        public int limitIncrease;
        
        public BuildingLimitTechNodeData() {}

        public BuildingLimitTechNodeData(Data.BuildingLimitTechNode node)
        {
            era = node.era;
            id = node.id;
            limitIncrease = node.limitIncrease;
        }
        
        public override string GetCategoryLocalisation()
        {
            return "ResearchTree_Type_BuildingLimit";
        }

        public override string GetNodeDescLocalisation(Agency.Type agency, View.Simulation sim)
        {
            return "Description_BuildingLimit";
        }

        public override void GetResearchImage(Agency.Type agency, View.Simulation sim, Action<Sprite> callback)
        {
            // Drops the last seven characters (the length of "_LimitX") to get the building id, so
            // an id 12 characters long keeps its first 5. An id shorter than seven characters
            // makes Substring throw.
            ViewData.TryGetBuildingSprite(id.Substring(0, id.Length - "_LimitX".Length), out var sprite);
            callback(sprite);
        }

        public override bool UseResearchImageShadow()
        {
            return true;
        }
    }
}
