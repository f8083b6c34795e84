/*
 * Creates, binds and recycles the research node and connector views for one tree display through
 * two SimplePooler instances. Initialise must run before any other member, since the poolers do
 * not exist until then. Add takes an object from its pool and binds it to the given
 * ResearchTreeState. RefreshAll re-reads the state for every pooled node and connector, and Clear
 * returns them all to their pools.
 */
using System;
using UnityEngine;
using Valrovel.TechTrees.Runtime;

namespace Valrovel.View.Research
{
    public class ResearchTreeNodes : MonoBehaviour
    {
        [Header("Nodes")]

        [SerializeField]
        ResearchTreeNode nodeTemplate;

        [SerializeField]
        RectTransform nodeParent;

        [Header("Connectors")]

        [SerializeField]
        ResearchTreeConnector connectorTemplate;

        [SerializeField]
        RectTransform connectorParent;

        SimplePooler<ResearchTreeNode> nodes;
        SimplePooler<ResearchTreeConnector> connectors;

        bool initialised;

        /// <summary>
        /// A second call returns early, so the poolers are built only once and the existing ones
        /// are kept.
        /// </summary>
        public void Initialise()
        {
            if (initialised)
            {
                return;
            }

            nodes = new SimplePooler<ResearchTreeNode>(nodeTemplate, nodeParent, 64);
            connectors = new SimplePooler<ResearchTreeConnector>(connectorTemplate, connectorParent, 48);

            initialised = true;
        }

        public void ForEachNode(Action<ResearchTreeNode> iter)
        {
            nodes.ForEach(iter);
        }

        public void ForEachNode(Action<ResearchTreeNode, int> iter)
        {
            nodes.ForEach(iter);
        }

        public void Clear()
        {
            nodes.FreeAll();
            connectors.FreeAll();
        }

        /// <summary>
        /// Refreshes each pooled node and then each pooled connector against the state's current
        /// data.
        /// </summary>
        public void RefreshAll()
        {
            nodes.ForEach((node) =>
            {
                node.Refresh();
            });

            connectors.ForEach((connector) =>
            {
                connector.Refresh();
            });
        }

        /// <summary>
        /// Returns null for a null node and for a node the agency cannot use, so callers must
        /// handle null. Hidden nodes never take a pooled object and are never mapped in the state.
        /// </summary>
        public ResearchTreeNode Add(ResearchTreeState state, TechNodeData node)
        {
            if (node == null)
            {
                Debug.Log("Invalid node passed to Research Tree Row");
                return null;
            }

            //Hide research nodes that aren't available to this agency
            if (!node.ValidForAgency(state.Agency.type, state.Simulation))
            {
                return null;
            }

            ResearchTreeNode newNode = nodes.Get();
            newNode.Set(state, node);

            return newNode;
        }

        /// <summary>
        /// Unlike node Add, this has no agency check, so every connector that is not null is
        /// placed.
        /// </summary>
        public ResearchTreeConnector Add(ResearchTreeState state, ConnectorNodeData node, ResearchTreeRow row)
        {
            if (node == null)
            {
                Debug.Log("Invalid node passed to Research Tree Row");
                return null;
            }

            ResearchTreeConnector newConnector = connectors.Get();
            newConnector.Set(state, node, row);

            return newConnector;
        }
    }
}
