/*
 * Runtime copy of a booster editor node that resolves, per agency, the first of its ids with valid
 * research, and uses it for the description key and a part blueprint image.
 */
using System;
using Valrovel.TechTrees.Data;
using Valrovel.View;
using UnityEngine;
using XNode;

namespace Valrovel.TechTrees.Runtime
{
    [Serializable]
    public class BoosterTechNodeData : TechNodeDataMulti
    {
        public BoosterTechNodeData() {}
        
        public BoosterTechNodeData(BoosterTechNode node)
        {
            era = node.era;
            
            // Copies the ids into a new array, so later edits to the editor node's array don't
            // change this data.
            var len = node.ids.Length;
            ids = new string[len];
            
            for (var i = 0; i < len; i++)
            {
                ids[i] = node.ids[i];
            }
        }

        public override string GetCategoryLocalisation() => "ResearchTree_Type_Booster";

        public override string GetNodeDescLocalisation(Agency.Type agency, Simulation sim)
        {
            // No valid research for the agency gives an empty description.
            if (!ValidForAgency(agency, sim, out var id))
            {
                return String.Empty;
            }

            return $"Description_{id.id}";
        }

        public override void GetResearchImage(Agency.Type agency, Simulation sim, Action<Sprite> callback)
        {
            var research = GetResearch(agency, sim);
			if (research == null)
			{
				callback.Invoke(null);
				return;
			}
			
			// The part's theme is looked up in game data and passed with the id to pick the
			// blueprint sprite.
			var part = sim.game.gamedata.parts[research.id];
			Bundles.instance.GetPartBlueprintSprite(research.id, part.theme, callback);
        }
    }
}
