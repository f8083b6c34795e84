/*
 * Research-tree row view that adds a dividing-line object its owner can switch on or off.
 */
using UnityEngine;
using UnityEngine.UI;
using Valrovel.TechTrees;
using Valrovel.TechTrees.Runtime;

namespace Valrovel.View.Research
{
    public class ResearchTreeConnectorRow : ResearchTreeRow
    {
        [Header("Dividing Line")]
        [SerializeField] private GameObject dividingLine;

        public void SetDividingLine(bool active) => dividingLine.SetActive(active);
    }
}
