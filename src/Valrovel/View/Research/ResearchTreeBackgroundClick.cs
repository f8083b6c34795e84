/*
 * Holds the research tree container passed in through SetContainer; it keeps no other state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.Research
{
    public class ResearchTreeBackgroundClick : MonoBehaviour
    {
        // State:
        private ResearchTreeContainer container;

        // Methods:
        public void SetContainer(ResearchTreeContainer container)
        {
            this.container = container;
        }
    }
}
