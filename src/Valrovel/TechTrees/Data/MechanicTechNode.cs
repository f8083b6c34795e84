/*
 * Editor graph node naming a single mechanic research id, matched ignoring case and returned as a
 * one-item list; its port value is the node itself.
 */
using System;
using System.Collections.Generic;
using XNode;

namespace Valrovel.TechTrees.Data
{
    [Serializable, Node.NodeTint("#b87a2e")]
    public class MechanicTechNode : TechNode
    {
        public override bool FindLookup(string id) => String.Equals(this.id, id, StringComparison.OrdinalIgnoreCase);
        public override List<string> GetIds() => new List<string>() { id };

        public string id;
            
        public override object GetValue(NodePort port) => this;
    }
}
