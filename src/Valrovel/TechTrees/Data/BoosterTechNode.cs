/*
 * Editor graph node holding several booster research ids, matched without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.TechTrees.Runtime;
using UnityEngine;
using XNode;

namespace Valrovel.TechTrees.Data
{
    [Serializable, Node.NodeTint("#3b30d9")]
    public class BoosterTechNode : TechNode
    {
        /// <summary>
        /// True when any entry equals id ignoring case; an empty array gives false.
        /// </summary>
        public override bool FindLookup(string id)
        {
            foreach (var booster in ids)
            {
                if (string.Equals(booster, id, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a new list, so changing it leaves ids untouched.
        /// </summary>
        public override List<string> GetIds() => ids.ToList();

        public string[] ids;

        public override object GetValue(NodePort port) => this;
    }
}
