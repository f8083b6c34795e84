/*
 * Shows or hides this object to match the index and scroll state of the ResourcesScreen view. It
 * subscribes to the glyph update event on Awake, applies the current state at once, and
 * unsubscribes on destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class ResourcesInputDeviceDisable : MonoBehaviour
    {
        [SerializeField]
        private List<int> validIndices;
        [SerializeField]
        private bool showIfScrollable;
        bool lastScrollable;
        int lastIndex = -1;

        private void Awake()
        {
            ResourcesScreen.OnGlyphUpdateRequired += UpdateGlyph;

            UpdateGlyph(ResourcesScreen.LastIndex, ResourcesScreen.CurrentViewScrollable);
        }

        private void OnDestroy()
        {
            ResourcesScreen.OnGlyphUpdateRequired -= UpdateGlyph;
        }

        public void UpdateGlyph(int index, bool scrollable)
        {
            // Repeated calls with the same index and scrollable flag are skipped. Since lastIndex
            // starts at -1, the first call with any other index is applied.
            if (lastIndex == index && lastScrollable == scrollable)
            {
                return;
            }
            
            // The object is active only when the index is listed and, if showIfScrollable is set,
            // the view can scroll.
            var active = validIndices.Contains(index) && (!showIfScrollable || scrollable);
            gameObject.SetActive(active);

            lastIndex = index;
            lastScrollable = scrollable;
        }
    }
}
