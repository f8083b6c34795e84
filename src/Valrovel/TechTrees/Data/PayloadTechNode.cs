/*
 * Editor graph node holding a list of payload research ids; the runtime copy later picks the first
 * of them that is valid for an agency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XNode;

namespace Valrovel.TechTrees.Data
{
    [Serializable, Node.NodeTint("#047fc2")]
    public class PayloadTechNode : TechNode
    {
        /// <summary>
        /// Case-insensitive scan over ids; false when ids is empty.
        /// </summary>
        public override bool FindLookup(string id)
        {
            foreach (var payload in ids)
            {
                if (string.Equals(payload, id, StringComparison.OrdinalIgnoreCase))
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
