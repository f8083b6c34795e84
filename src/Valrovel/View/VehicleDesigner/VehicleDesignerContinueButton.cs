/*
 * Shows the designer's continue button, which calls the screen's Continue, and keeps its
 * visibility, label and interactability in step with the screen mode and the checklist. Initialise
 * must run first because it stores the screen that Refresh reads.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.VehicleDesigner
{
    public class VehicleDesignerContinueButton : MonoBehaviour, IVehicleDesignerElement
    {
        [Header("Button")]
        [SerializeField]
        private Button button;

        [SerializeField]
        private AutoLocalise text;

        private VehicleDesignerScreen screen;

        /// <summary>
        /// Set by Disable, so Refresh leaves the button hidden until Enable clears it.
        /// </summary>
        private bool disabled;

        public void Initialise(VehicleDesignerScreen screen)
        {
            this.screen = screen;
            button.onClick.AddListener(screen.Continue);
        }

        public void InvokeIfEnabled()
        {
            screen.InvokeIfEnabled(button);
        }

        public bool IsEnabled() => gameObject.activeInHierarchy && button.interactable;

        public void Enable(VehicleDesignerState state)
        {
            disabled = false;
            Refresh(state);
        }

        public void Disable()
        {
            disabled = true;
            gameObject.SetActive(false);
        }

        public void Refresh(VehicleDesignerState state)
        {
            if (disabled)
            {
                return;
            }
            // The button is hidden while a vehicle is being selected or previewed.
            if (screen.SelectingVehicle || screen.PreviewingVehicle)
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
                // No bypass is passed, so an unavailable contractor also blocks continuing; the
                // label switches to the invalid-setup localisation key.
                if (!state.GetChecklist().ValidRocketSetup())
                {
                    text.tag = "Vehicle_Designer_Continue_Invalid";
                    button.interactable = false;

                }
                else
                {
                    text.tag = "General_Confirm";
                    button.interactable = true;
                }
            }
        }
    }
}
