/*
 * Keeps a set of highlighters so that selecting one of them deselects the rest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.View.Elements
{
    public class UISelectHighlightGroup : MonoBehaviour
    {
        private readonly HashSet<UISelectHighlighter> highlights = new HashSet<UISelectHighlighter>();
        private Func<UISelectHighlighter, bool> predicate;

        public void Register(UISelectHighlighter highlighter)
        {
            highlights.Add(highlighter);
        }

        /// <summary>
        /// Every other registered highlighter is deselected. The notifying one is kept only if no
        /// predicate is set or the predicate accepts it; otherwise it is deselected as well.
        /// </summary>
        public void NotifySelection(UISelectHighlighter highlighter)
        {
            foreach (var item in highlights)
            {
                if (item == highlighter && (predicate == null || predicate.Invoke(item)))
                {
                    continue;
                }

                item.Deselect();
            }
        }

        public void SetSelectValidation(Func<UISelectHighlighter, bool> predicate)
        {
            this.predicate = predicate;
        }
    }
}
