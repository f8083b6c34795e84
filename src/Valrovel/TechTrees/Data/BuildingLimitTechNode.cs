/*
 * Editor graph node for one building id plus a limitIncrease amount, defaulting to 1, that the
 * runtime copy passes to the building limit lookup.
 */
using System;
using System.Collections.Generic;
using XNode;

namespace Valrovel.TechTrees.Data
{
    [Serializable, Node.NodeTint("#c21f19")]
    public class BuildingLimitTechNode : TechNode
    {
        public override bool FindLookup(string id) => String.Equals(this.id, id, StringComparison.OrdinalIgnoreCase);

        public override List<string> GetIds() => new List<string>() { id };

        public string id;

        public int limitIncrease = 1;
        
        public override object GetValue(NodePort port) => this;
    }
}
