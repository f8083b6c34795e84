/*
 * Credits entry that reserves vertical space through a LayoutElement.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.Diplomacy
{
    public class CreditsScreenObjectSpacer : CreditsScreenObjectBase
    {
        [SerializeField]
        private LayoutElement layoutElement;
        
        [SerializeField]
        private int defaultHeight;

        public void Set(int height = -1)
        {
            // Negative input, including the default -1, falls back to defaultHeight, while zero is
            // kept.
            if (height < 0) height = defaultHeight;
            layoutElement.minHeight = layoutElement.preferredHeight = height;
        }
    }
}
