/*
 * Runtime node that unlocks a mission. It copies era and id from the editor node, gives a
 * Description_ key when it is valid for the agency, and shows the milestone sprite for its id with
 * a shadow.
 */
using System;
using UnityEngine;

namespace Valrovel.TechTrees.Runtime
{
    [Serializable]
    public class MissionTechNodeData : TechNodeDataSingle
    {
        public MissionTechNodeData() {}

        public MissionTechNodeData(Data.MissionTechNode node)
        {
            era = node.era;
            id = node.id;
        }

        public override string GetCategoryLocalisation()
        {
            return "ResearchTree_Type_Mission";
        }
        
        public override string GetNodeDescLocalisation(Agency.Type agency, View.Simulation sim)
        {
            if (!ValidForAgency(agency, sim, out Valrovel.Data.Research id))
            {
                return string.Empty;
            }
            
            return $"Description_{id.id}";
        }

        public override void GetResearchImage(Agency.Type agency, View.Simulation sim, Action<Sprite> callback)
        {
            // The callback runs before this method returns.
            callback(ViewData.GetMilestoneSprite(id));
        }
        
        public override bool UseResearchImageShadow()
        {
            return true;
        }
    }
}
