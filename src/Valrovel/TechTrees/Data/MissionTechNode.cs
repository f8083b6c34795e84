/*
 * Editor graph node naming one mission research id plus a noPlanetWhitelist flag; both are copied
 * into MissionTechNodeData at runtime, and matching on the id ignores case.
 */
using System;
using System.Collections.Generic;
using XNode;

namespace Valrovel.TechTrees.Data
{
    [Serializable, Node.NodeTint(122, 117, 255)]
    public class MissionTechNode : TechNode
    {
        public override bool FindLookup(string id) => String.Equals(this.id, id, StringComparison.OrdinalIgnoreCase);
        public override List<string> GetIds() => new List<string>() { id };

        public string id;
        public bool noPlanetWhitelist;

        public override object GetValue(NodePort port) => this;
    }
}
