/*
 * Runtime form of a mechanic node, keyed by a single id, whose image is the part sprite of the
 * resolved research.
 */
using System;
using Valrovel.TechTrees.Data;
using Valrovel.View;
using UnityEngine;
using XNode;

namespace Valrovel.TechTrees.Runtime
{
    [Serializable]
    public class MechanicTechNodeData : TechNodeDataSingle
    {
        public MechanicTechNodeData() {}
        
        public MechanicTechNodeData(MechanicTechNode node)
        {
            era = node.era;
            id = node.id;
        }
        
        public override string GetCategoryLocalisation() => "ResearchTree_Type_Mechanic";

        public override string GetNodeDescLocalisation(Agency.Type agency, Simulation sim)
        {
            // Uses id directly, so the key is produced even when no research is valid for the
            // agency.
            return $"Description_{id}";
        }

        public override void GetResearchImage(Agency.Type agency, Simulation sim, Action<Sprite> callback)
        {
            var research = GetResearch(agency, sim);
			// No valid research means the callback receives null rather than being skipped.
			if (research == null)
			{
				callback.Invoke(null);
				return;
			}
			
			Bundles.instance.GetPartSprite(research.id, callback);
        }
    }
}
