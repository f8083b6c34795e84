/*
 * Toggles a loading display made of a progress bar, a globe icon and a text object: Reset
 * activates all three and Hide deactivates them, in the same order.
 */
using UnityEngine;

namespace Valrovel.View
{
    public class LoadingScreen : AstroViewElement
    {
        public GameObject progressBar;
        public GameObject globeIcon;
        public GameObject loadingText;

        public void Reset()
        {
            // Unity's object truth test skips a field left unassigned or whose object was
            // destroyed, so any of the three parts may be absent.
            if (progressBar)
            {
                progressBar.SetActive(true);
            }

            if (globeIcon)
            {
                globeIcon.SetActive(true);
            }

            if (loadingText)
            {
                loadingText.SetActive(true);
            }
        }
        
        public void Hide()
        {
            if (progressBar)
            {
                progressBar.SetActive(false);
            }

            if (globeIcon)
            {
                globeIcon.SetActive(false);
            }

            if (loadingText)
            {
                loadingText.SetActive(false);
            }
        }
    }
}
