/*
 * Tech node backed by several research ids, of which the first in array order that exists and is
 * valid for an agency stands for the whole node, letting one node show different research to
 * different agencies. The name, the research lookup and both ValidForAgency forms all go through
 * that single search.
 */
using System;
using Valrovel.TechTrees.Data;
using Valrovel.View;

namespace Valrovel.TechTrees.Runtime
{
    public abstract class TechNodeDataMulti : TechNodeData
    {
        public string[] ids;

        public override string GetNodeNameLocalisation(Agency.Type agency, Simulation sim)
        {
            if (ValidForAgency(agency, sim, out var research))
            {
                return $"Name_Research_{research.id}";
            }

            return String.Empty;
        }

        public override bool FindLookup(string id)
        {
            for (var i = 0; i < ids.Length; i++)
            {
                if (string.Equals(ids[i], id, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the stored array itself, so changing the result changes the node.
        /// </summary>
        public override string[] GetIds() => ids;
        
        public override Valrovel.Data.Research GetResearch(Agency.Type agency, Simulation sim)
        {
            ValidForAgency(agency, sim, out Valrovel.Data.Research research);
            return research;
        }

        public override bool ValidForAgency(Agency.Type agency, Simulation sim)
        {
            return ValidForAgency(agency, sim, out Valrovel.Data.Research id);
        }
        
        public override bool ValidForAgency(Agency.Type agency, Simulation sim, out Valrovel.Data.Research research)
        {
            research = null;
            
            // Example: ids ["x","y"] with x valid only for agency A and y only for B resolve to x
            // for A and to y for B; an id with no research is skipped.
            for (var i = 0; i < ids.Length; i++)
            {
                var search = sim.GetResearch(ids[i], false);
                if (search != null && search.IsValidForAgency(agency))
                {
                    research = search;
                    break;
                }
            }
            
            return research != null;
        }
    }
}
