/*
 * Shows a connector in the research tree that counts how many of its required parent nodes the
 * agency has finished. Set binds the connector to the tree state, its simulation node and its row,
 * clears the lines registered earlier, registers itself with the state, then calls Refresh. Lines
 * that lead into the connector are added later through RegisterLineInput. InPosition and
 * OutPosition give the anchored points that those lines attach to.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using UnityEngine;

using Vectrosity;

namespace Valrovel.View.Research
{
    public class ResearchTreeConnector : MonoBehaviour
    {
        // Fields:
        [Header("Text")]
        [SerializeField]
        private TextSetter nodesRequired;
        [Header("Completed")]
        [SerializeField]
        private GameObject completedObject;

        // State:
        public ReadOnlyCollection<VectorLine> InputLines => new ReadOnlyCollection<VectorLine>(inputLines);
        public ResearchTreeRow Row { get; private set; }

        private ResearchTreeState state;                            // State data.
        private readonly List<VectorLine> inputLines = new List<VectorLine>();   // Vector lines chaining along the tree.
        private TechTrees.Runtime.ConnectorNodeData node;           // Simulation data.

        /// <summary>
        /// Anchored position moved right by half the width. For example, anchored X 100 with width
        /// 40 gives X 140.
        /// </summary>
        public Vector3 InPosition
        {
            get
            {
                var rt = (RectTransform)transform;
                var pos = (Vector3)rt.anchoredPosition;
                pos.x += rt.sizeDelta.x / 2f;
                return pos;
            }
        }

        /// <summary>
        /// Computed exactly like InPosition, so both return the same point.
        /// </summary>
        public Vector3 OutPosition
        {
            get
            {
                var rt = (RectTransform)transform;
                var pos = (Vector3)rt.anchoredPosition;
                pos.x += rt.sizeDelta.x / 2f;
                return pos;
            }
        }

        // Methods:
        public void RegisterLineInput(VectorLine line)
        {
            // Lines are not checked for duplicates, and only Set clears the list.
            inputLines.Add(line);
        }

        /// <summary>
        /// The old lines are cleared before MapConnector and Refresh run, so a reused connector
        /// keeps no lines from its previous node.
        /// </summary>
        public void Set(ResearchTreeState state, TechTrees.Runtime.ConnectorNodeData node, ResearchTreeRow row)
        {
            this.state = state;
            this.node = node;
            Row = row;

            inputLines.Clear();

            state.MapConnector(node, this);

            Refresh();
        }

        public void Refresh()
        {
            // A connector that needs one node and has exactly one parent is hidden, since a count
            // of "1/1" would add nothing.
            if (node.nodesRequired == 1 && node.nodesRequired == node.GetParentNodes().Count)
            {
                gameObject.SetActive(false);
                return;
            }

            var current = node.RequirementsCount(state.Agency, state.Simulation);
            // Shown as "done/required", for example "2/3".
            nodesRequired.text = string.Format("{0}/{1}", current, node.nodesRequired);
            gameObject.SetActive(true);

            // When done reaches or exceeds required, the count is hidden and the completed marker
            // is shown instead.
            var finished = current >= node.nodesRequired;
            nodesRequired.gameObject.SetActive(!finished);
            completedObject.SetActive(finished);
        }
    }
}
