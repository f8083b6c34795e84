/*
 * Editor graph node listing supplementary research ids, of which the runtime copy uses the first
 * one valid for a given agency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XNode;

namespace Valrovel.TechTrees.Data
{
    [Serializable, Node.NodeTint("#047fc2")]
    public class SupplementaryTechNode : TechNode
    {
        /// <summary>
        /// True on the first entry equal to id ignoring case; no entries means false.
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
