/*
 * Base class for the overview's entries. Each entry reports the EState it opens, and, when a
 * button is assigned, wires a click that switches CustomiseAgency to that state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public abstract class CustomiseAgencyButton : MonoBehaviour
    {
        public bool isButton;
        /// <summary>
        /// Shown in the Inspector only when isButton is ticked; Initialise checks for the button
        /// itself.
        /// </summary>
        [EnableIf(nameof(isButton))]
        public Button button;
        public CustomiseAgency CustomiseAgency { get; private set; }
        /// <summary>
        /// The sub screen that this entry's click opens.
        /// </summary>
        public abstract CustomiseAgency.EState State { get; }

        public virtual void Initialise(CustomiseAgency customiseAgency)
        {
            this.CustomiseAgency = customiseAgency;
            if (this.button)
            {
                this.button.onClick.AddListener(() =>
                {
                    this.CustomiseAgency.SetState(this.State);
                });
            }
        }

        /// <summary>
        /// Does nothing by default; subclasses refill their display here.
        /// </summary>
        public virtual void Refresh()
        {

        }
    }
}
