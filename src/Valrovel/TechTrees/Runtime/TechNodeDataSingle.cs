/*
 * Tech node backed by one research id: the node counts for an agency only when that research
 * exists and is valid for it, and the name key, GetResearch and both ValidForAgency forms share
 * that check.
 */
using System;
using Valrovel.TechTrees.Data;
using Valrovel.View;

namespace Valrovel.TechTrees.Runtime
{
    public abstract class TechNodeDataSingle : TechNodeData
    {
        public string id;

        public override string GetNodeNameLocalisation(Agency.Type agency, Simulation sim)
        {
            if (ValidForAgency(agency, sim, out var research))
            {
                return $"Name_Research_{research.id}";
            }

            return String.Empty;
        }

        public override bool FindLookup(string id) =>  String.Equals(this.id, id, StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// A new one-element array on each call; a null id is returned as an element, and
        /// GetComparerHash skips it.
        /// </summary>
        public override string[] GetIds() => new string[] { id };
        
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
            research = sim.GetResearch(id, false);
            // An existing research that is invalid for the agency is cleared to null, so callers
            // see the same result as for a missing one.
            if (research == null || !research.IsValidForAgency(agency))
            {
                research = null;
            }
            
            return research != null;
        }
    }
}
