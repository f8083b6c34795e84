/*
 * Base behaviour for UI tabs and subscreens. It keeps the Controller passed to AstroInitialise and
 * derives the active client and that client's agency from it, giving null when either link is
 * missing. It also steps selection through a row of toggles, forward or back, choosing the next
 * toggle that is both active in the hierarchy and interactable. The generic subclass also stores
 * its owning view element.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    /// <summary>
    /// Derive tabs from this
    /// </summary>
    public class ScreenElement : MonoBehaviour
    {
        /// <summary>
        /// Stays null until AstroInitialise runs, and until then client and agency also read as
        /// null.
        /// </summary>
        protected Controller astroController;

        /// <summary>
        /// True when the tracker last saw input from keyboard and mouse rather than from another
        /// device.
        /// </summary>
        protected bool isMouseActive => MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.lastSource == ActiveInputDeviceTracker.SourceType.KeyboardAndMouse;
        protected Client client => astroController == null ? null : astroController.activeClient;
        protected Agency agency => client == null ? null : client.agency;

        /// <summary>
        /// All derived subscreens/tabs should be initialised (whether statically assigned or dynamically created), that way they can all be called uniformly when necessary.
        /// </summary>
        public virtual void AstroInitialise(Controller astroController)
        {
            this.astroController = astroController;
        }

        protected void SelectPrevToggle(Toggle[] toggles, bool loop = false)
        {
            SelectNextToggle(toggles, true, loop);
        }

        protected void SelectNextToggle(Toggle[] toggles, bool loop = false)
        {
            SelectNextToggle(toggles, false, loop);
        }

        void SelectNextToggle(Toggle[] toggles, bool previous = false, bool loop = false)
        {
            for (int i = 0; i < toggles.Length; i++)
            {
                if (toggles[i].isOn)
                {
                    for (int k = 0; k < toggles.Length; k++)
                    {
                        // k widens the step on each pass so that hidden or non-interactable
                        // toggles are skipped. For example, going back from i = 2 tries indices 1,
                        // 0 and then -1.
                        int index = previous ? i - 1 - k : i + 1 + k;
                        if (loop)
                        {
                            // Out-of-range indices wrap around, so -1 with four toggles becomes 3.
                            index = (int)Mathf.Repeat(index, toggles.Length);
                        }
                        else
                        {
                            // Without looping, the index sticks at the first or last toggle, so
                            // every further k retries that same end toggle.
                            index = Mathf.Clamp(index, 0, toggles.Length - 1);
                        }
                        if (toggles[index].gameObject.activeInHierarchy && toggles[index].interactable)
                        {
                            toggles[index].SelectAndSetOn();
                            return;
                        }
                    }
                }
            }
            // Reached only when no toggle is on or no candidate qualified. It then picks the last
            // usable toggle when going back and the first usable one otherwise.
            if (previous)
            {
                for (int i = toggles.Length - 1; i >= 0; i--)
                {
                    if (toggles[i].gameObject.activeInHierarchy && toggles[i].interactable)
                    {
                        toggles[i].SelectAndSetOn();
                        return;
                    }
                }
            }
            else
            {
                for (int i = 0; i < toggles.Length; i++)
                {
                    if (toggles[i].gameObject.activeInHierarchy && toggles[i].interactable)
                    {
                        toggles[i].SelectAndSetOn();
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Derive screen elements (Tabs/SubScreens) from this
    /// </summary>
    public class ScreenElement<T> : ScreenElement where T : AstroViewElement
    {
        public T Screen { get; private set; }

        public virtual void AstroInitialise(Controller astroController, T screen)
        {
            // Screen is assigned first so that an override of the one-argument AstroInitialise can
            // already read it.
            Screen = screen;

            AstroInitialise(astroController);
        }
    }
}
