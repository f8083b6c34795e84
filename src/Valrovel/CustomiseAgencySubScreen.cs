/*
 * Abstract base for the agency customisation pages: it keeps the owning CustomiseAgency given to
 * Initialise and tracks whether the page is shown. Turning a page on refreshes its content and
 * then asks the owning screen to tween it, so Initialise must run before SetActive(true), which
 * dereferences CustomiseAgency.Screen.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel
{
    namespace View
    {
        public abstract class CustomiseAgencySubScreen : MonoBehaviour
        {
            public CustomiseAgency CustomiseAgency { get; private set; } = null;
            public bool IsActive { get; private set; } = false;

            public virtual void Initialise(CustomiseAgency customiseAgency)
            {
                CustomiseAgency = customiseAgency;
            }

            public virtual void SetActive(bool isActive)
            {
                gameObject.SetActive(isActive);

                IsActive = isActive;

                // Only activation refreshes and tweens; deactivation just hides the object and
                // clears IsActive.
                if(isActive)
                {
                    // Refresh runs before the tween, so TweenRefresh is called on content that is
                    // already current.
                    Refresh();
                    CustomiseAgency.Screen.TweenRefresh(gameObject);
                }
            }

            public virtual void Refresh() { }

            public abstract void OnBack();
            public abstract void OnContinue();
            public abstract string GetContinueTag();
        }
    }
}
