/*
 * Builds the view for one research era: an optional numbered header, an optional era-completion
 * reward panel, and one pooled row object for each row index the era covers. Set must follow
 * Initialise, because it uses the two row pools created there. Set stores the era list, rebuilds
 * the header and reward, empties the row lookup and both pools, then creates rows from the list's
 * first row to its last. Refresh only re-evaluates the completion reward against new state, using
 * the list kept from the last Set.
 */
using Valrovel.Common.Utilities;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Valrovel.TechTrees;
using Valrovel.TechTrees.Runtime;

namespace Valrovel.View.Research
{
    public class ResearchTreeEraGroup : MonoBehaviour
    {
        [Header("Era")]
        [SerializeField] private GameObject     eraObject;
        [SerializeField] private LocalisationVariables eraNumber;
        [SerializeField] private AutoLocalise   eraName;

        [Header("Era Completion")]
        [SerializeField] private GameObject     eraCompletionObject;
        [SerializeField] private AutoLocalise   eraCompletionText;
        [SerializeField] private ResearchTreeNode completionNode;
        [SerializeField] private LocalisationVariables  completionVariables;

        [Header("Rows")]
        [SerializeField] private ResearchTreeConnectorRow connectorRowTemplate;
        [SerializeField] private ResearchTreeResearchRow researchRowTemplate;
        [SerializeField] private RectTransform rowParent;

        private SimplePooler<ResearchTreeConnectorRow> connectorRows;
        private SimplePooler<ResearchTreeResearchRow> researchRows;
        private readonly Dictionary<int, ResearchTreeRow> createdRows = new Dictionary<int, ResearchTreeRow>();

        private ResearchTreeEraList list;

        /// <summary>
        /// Returns null for any row index that Set did not create, instead of throwing.
        /// </summary>
        public ResearchTreeRow this[int index] => createdRows.ContainsKey(index) ? createdRows[index] : null;

        public void Initialise()
        {
            connectorRows = new SimplePooler<ResearchTreeConnectorRow>(connectorRowTemplate, rowParent, 1);
            researchRows = new SimplePooler<ResearchTreeResearchRow>(researchRowTemplate, rowParent, 1);
        }

        public void Set(ResearchTreeState state, ResearchTreeEraList list)
        {
            this.list = list;
            name = $"Era {list.Era}";

            SetEra(list);

            SetEraCompletionReward(state, list);

            // Rows from the previous era are dropped from the lookup and the pools before
            // rebuilding, so GetRow cannot return a row that belonged to another list.
            createdRows.Clear();
            researchRows.FreeAll();
            connectorRows.FreeAll();

            for (int i = list.FirstRow; i <= list.LastRow; i++)
            {
                GetRow(i, list.LastRow);
            }
        }

        public void Refresh(ResearchTreeState state)
        {
            // If Set has not run yet, list is still null and the reward panel is simply hidden.
            SetEraCompletionReward(state, list);
        }

        private void SetEra(ResearchTreeEraList list)
        {
            // An era of zero or below has no header, so the whole era object is hidden.
            if(list.Era > 0)
            {
                eraNumber.Set("number", GetRomanNumeral(list.Era));
                eraName.tag = $"Name_Era_{list.Era}";
                eraObject.SetActive(true);
            }
            else
            {
                eraObject.SetActive(false);
            }
        }

        private void SetEraCompletionReward(ResearchTreeState state, ResearchTreeEraList list)
        {
            if (list == null || list.CompletionReward == null)
            {
                eraCompletionObject.SetActive(false);
                return;
            }

            // The reward panel is shown only when the simulation returns a research for the
            // reward's id; otherwise it stays hidden.
            Data.Research completionRes = state.Simulation.GetResearch(list.CompletionReward.id, false);

            if(completionRes == null)
            {
                eraCompletionObject.SetActive(false);
                return;
            }

            eraCompletionText.tag = $"ResearchTree_CompletionReward_{list.CompletionReward.qualifier}";
            // These two counts fill the current and required variables of the completion text, for
            // example 3 of 5.
            int current = state.ActiveTree.EraResearchesCompleted(state.Agency, state.Simulation, list.CompletionReward);
            int required = state.ActiveTree.EraCompletionRequired(state.Agency, state.Simulation, list.CompletionReward);

            completionNode.Set(state, list.CompletionReward, completionRes);

            completionVariables.Set("current", current, "required", required);

            eraCompletionObject.SetActive(true);
        }

        /// <summary>
        /// Only eras 1 to 4 have numerals; era 5, for example, falls to the default and shows an
        /// empty number.
        /// </summary>
        private string GetRomanNumeral(int number)
        {
            switch(number)
            {
                case 1: return "I";
                case 2: return "II";
                case 3: return "III";
                case 4: return "IV";
                default: return string.Empty;
            }
        }

        private ResearchTreeRow GetRow(int row, int lastRow)
        {
            // Repeated calls for the same index reuse the existing row, so the lookup never holds
            // two rows for one index.
            if(createdRows.ContainsKey(row))
            {
                return createdRows[row];
            }

            ResearchTreeRow created;
            // Indexes for which MathUtility.IsEven holds get connector rows, and the rest get
            // research rows. Only a connector at lastRow shows its dividing line: if lastRow is 6
            // and rows 4 and 6 are both connectors, only row 6 shows the line.
            if(MathUtility.IsEven(row))
            {
                ResearchTreeConnectorRow connectorRow = connectorRows.Get();
                connectorRow.SetDividingLine(row == lastRow);
                created = connectorRow;
            }
            else
            {
                created = researchRows.Get();
            }

            created.RowIndex = row;
            createdRows.Add(row, created);
            return created;
        }
    }
}
