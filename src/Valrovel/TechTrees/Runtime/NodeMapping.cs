/*
 * Turns editor graph nodes into their runtime data objects and remembers each pairing in both
 * directions, so every editor node maps to exactly one data object while a tree is built. The maps
 * are static and shared, so Clear must run before a new tree is mapped, as the TechTreeData
 * constructor does; otherwise nodes from an earlier tree stay in the maps.
 */
using System.Collections.Generic;
using Valrovel.TechTrees.Data;
using UnityEngine;
using XNode;

namespace Valrovel.TechTrees.Runtime
{
    public static class NodeMapping
    {
        private static readonly Dictionary<Node, BaseNodeData> nodeToData = new Dictionary<Node, BaseNodeData>();
        private static readonly Dictionary<BaseNodeData, Node> dataToNode = new Dictionary<BaseNodeData, Node>();

        public static void Clear()
        {
            nodeToData.Clear();
            dataToNode.Clear();
        }

        /// <summary>
        /// Throws KeyNotFoundException for data that Map has not produced since the last Clear.
        /// </summary>
        public static Node Get(BaseNodeData data) => dataToNode[data];

        public static BaseNodeData Map(Node node)
        {
            // A node reached again through another parent returns the same data object, which
            // keeps shared children shared in the runtime graph.
            if (nodeToData.ContainsKey(node))
                return nodeToData[node];
            
            BaseNodeData result = null;
            switch (node)
            {
                case RootNode _: result = new RootNodeData(); break;
                case ConnectorNode connectorNode: result = new ConnectorNodeData(connectorNode); break;
                case BoosterTechNode boosterTechNode: result = new BoosterTechNodeData(boosterTechNode); break;
                case BuildingLimitTechNode buildingLimitTechNode: result = new BuildingLimitTechNodeData(buildingLimitTechNode); break;
                case BuildingTechNode buildingTechNode: result = new BuildingTechNodeData(buildingTechNode); break;
                case MechanicTechNode mechanicTechNode: result = new MechanicTechNodeData(mechanicTechNode); break;
                case MissionTechNode missionTechNode: result = new MissionTechNodeData(missionTechNode); break;
                case PayloadTechNode payloadTechNode: result = new PayloadTechNodeData(payloadTechNode); break;
                case SupplementaryTechNode supplementaryTechNode: result = new SupplementaryTechNodeData(supplementaryTechNode); break;
                case UpperTechNode upperTechNode: result = new UpperTechNodeData(upperTechNode); break;
                case VehicleTechNode vehicleTechNode: result = new VehicleTechNodeData(vehicleTechNode); break;
            }

            // Types not listed above are logged and give null; they are not cached, so every later
            // Map call for them logs again.
            if (result == null)
            {
                Debug.LogError("Unable to map node of type " + node.GetType().Name);
                return null;
            }
            
            nodeToData.Add(node, result);
            dataToNode.Add(result, node);
            return result;
        }
    }
}
