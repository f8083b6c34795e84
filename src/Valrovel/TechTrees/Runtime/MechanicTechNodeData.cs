/*
 * Runtime node that unlocks a game mechanic. It copies era and id from the editor node, gives a
 * Description_ key when it is valid for the agency, and shows the research era sprite for its id
 * with a shadow.
 */
using System;
using UnityEngine;

namespace Valrovel.TechTrees.Runtime
{
    [Serializable]
    public class MechanicTechNodeData : TechNodeDataSingle
    {
        public MechanicTechNodeData() {}

        public MechanicTechNodeData(Data.MechanicTechNode node)
        {
            era = node.era;
            id = node.id;
        }
        
        public override string GetCategoryLocalisation()
        {
            return "ResearchTree_Type_Mechanic";
        }
        
        public override string GetNodeDescLocalisation(Agency.Type agency, View.Simulation sim)
        {
            // Returns an empty string instead of a key when the node does not apply to the agency.
            if (!ValidForAgency(agency, sim, out Valrovel.Data.Research id))
            {
                return string.Empty;
            }
            
            return $"Description_{id.id}";
        }

        public override void GetResearchImage(Agency.Type agency, View.Simulation sim, Action<Sprite> callback)
        {
            callback(ViewData.GetResearchEraSprite(id));
        }

        public override bool UseResearchImageShadow()
        {
            return true;
        }
    }
}
