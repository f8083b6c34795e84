/*
 * Concrete row that uses only the positioning inherited from ResearchTreeRow.
 */
using UnityEngine;
using Valrovel.TechTrees;
using Valrovel.TechTrees.Runtime;

namespace Valrovel.View.Research
{
    public class ResearchTreeResearchRow : ResearchTreeRow
    {

    }
}
