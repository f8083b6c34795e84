/*
 * Editor graph node listing Upper research ids; lookups ignore case, and the runtime copy picks
 * the first id that is valid for an agency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XNode;

namespace Valrovel.TechTrees.Data
{
    [Serializable, Node.NodeTint("#065e47")]
    public class UpperTechNode : TechNode
    {
        public override bool FindLookup(string id)
        {
            foreach (var upper in ids)
            {
                if (string.Equals(upper, id, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A fresh list each call, so edits to it don't reach ids.
        /// </summary>
        public override List<string> GetIds() => ids.ToList();

        public string[] ids;

        public override object GetValue(NodePort port) => this;
    }
}
