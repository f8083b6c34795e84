/*
 * Editor graph node listing vehicle research ids, letting one tree slot map to a different
 * research per agency through the runtime copy's first-valid-id rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XNode;

namespace Valrovel.TechTrees.Data
{
    [Serializable, Node.NodeTint("#a33b8b")]
    public class VehicleTechNode : TechNode
    {
        /// <summary>
        /// Compares each entry with id ignoring case.
        /// </summary>
        public override bool FindLookup(string id)
        {
            foreach (var vehicle in ids)
            {
                if (string.Equals(vehicle, id, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public override List<string> GetIds() => ids.ToList();

        public string[] ids;

        public override object GetValue(NodePort port) => this;
    }
}
