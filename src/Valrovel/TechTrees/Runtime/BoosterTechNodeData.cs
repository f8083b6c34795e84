/*
 * Runtime node for a booster unlock that can hold several research ids. It copies those ids from
 * the editor-side booster node, and it supplies the category key, a description key and a part
 * sprite for the research that applies to the given agency.
 */
using System;
using UnityEngine;

namespace Valrovel.TechTrees.Runtime
{
    [Serializable]
    public class BoosterTechNodeData : TechNodeDataMulti
    {
        public BoosterTechNodeData() {}

        public BoosterTechNodeData(Data.BoosterTechNode node)
        {
            era = node.era;
            
            var count = node.ids.Length;
            
            ids = new string[count];

            // Copying element by element gives the node its own array, so later edits to the
            // source node's ids do not change it.
            for (int i = 0; i < count; i++)
            {
                ids[i] = node.ids[i];
            }
        }
        
        public override string GetCategoryLocalisation()
        {
            return "ResearchTree_Type_Booster";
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
            var research = GetResearch(agency, sim);
            // The callback still runs, with null, when no research applies, so a caller waiting on
            // it is never left hanging.
            if (research == null)
            {
                callback(null);
                return;
            }
            
            MonoBehaviourSingleton<View.Bundles>.instance.GetPartSprite(research.id, callback);
        }
    }
}
