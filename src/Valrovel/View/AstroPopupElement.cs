/*
 * Popup base class that ties a popup to the game controller and its current client and agency. It
 * also lets code press a button the way a player would, with optional button audio that is cached
 * per button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class AstroPopupElement : UIPopupElement
    {
        /// <summary>
        /// Both can be set from AstroInitialise or by a caller through SetClientAndAgency, and the
        /// later call wins.
        /// </summary>
        public Client client { get; protected set; }
        public Agency agency { get; protected set; }

        protected Controller astroController;

        private Dictionary<Button, ButtonAudio> cachedButtonAudio = new Dictionary<Button, ButtonAudio>();

        public virtual void AstroInitialise(Controller astroController)
        {
            this.astroController = astroController;

            client = astroController.activeClient;
            // With no active client, both client and agency stay null.
            agency = client != null ? client.agency : null;
        }

        /// <summary>
        /// Only stores the pair; unlike the view-element version it starts no refresh.
        /// </summary>
        public virtual void SetClientAndAgency(Client client, Agency agency)
        {
            this.client = client;
            this.agency = agency;
        }

        protected void InvokeIfEnabled(Button button, bool tryPlayButtonAudio = false)
        {
            // The click runs only if the button is interactable and active in the hierarchy, as a
            // real click would.
            if (button.interactable && button.isActiveAndEnabled)
            {
                button.onClick.Invoke();
            }

            // The sound plays even when the click was blocked. It is passed the interactable flag,
            // so a disabled button can give its own feedback.
            if (tryPlayButtonAudio && this.TryGetButtonAudio(button, out ButtonAudio audio))
            {
                audio.Select(button.interactable);
            }
        }

        /// <summary>
        /// Only found components are cached, so a button with no ButtonAudio is looked up with
        /// GetComponent on every call.
        /// </summary>
        private bool TryGetButtonAudio(Button button, out ButtonAudio audio)
        {
            if (this.cachedButtonAudio.ContainsKey(button))
            {
                audio = this.cachedButtonAudio[button];
            }
            else
            {
                audio = button.GetComponent<ButtonAudio>();
                if (audio != null)
                {
                    this.cachedButtonAudio.Add(button, audio);
                }
            }

            return audio != null;
        }
    }
}
