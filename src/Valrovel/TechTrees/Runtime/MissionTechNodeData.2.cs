/*
 * Runtime form of a mission node: a single id, the noPlanetWhitelist flag copied from the editor
 * node, a description key built from id, and a mission icon for the resolved research.
 */
using System;
using Valrovel.TechTrees.Data;
using Valrovel.View;
using UnityEngine;
using XNode;

namespace Valrovel.TechTrees.Runtime
{
    [Serializable]
    public class MissionTechNodeData : TechNodeDataSingle
    {
        public bool noPlanetWhitelist = false;
        
        public MissionTechNodeData() {}

        public MissionTechNodeData(MissionTechNode node)
        {
            era = node.era;
            id = node.id;

            noPlanetWhitelist = node.noPlanetWhitelist;
        }
        
        public override string GetCategoryLocalisation() => "ResearchTree_Type_Mission";

        public override string GetNodeDescLocalisation(Agency.Type agency, Simulation sim) => $"Description_{id}";

        public override void GetResearchImage(Agency.Type agency, Simulation sim, Action<Sprite> callback)
        {
            var research = GetResearch(agency, sim);
            // When the research doesn't resolve for this agency, the callback is invoked at once
            // with null.
            if (research == null)
            {
                callback.Invoke(null);
                return;
            }

            Bundles.instance.GetMissionIcon(research.id, callback);
        }
    }
}
