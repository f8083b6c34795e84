/*
 * The screen's Initialise wires four buttons plus an extra navigation action. The buttons return
 * to the title context, open a community invite page, open the store page or continue play.
 * Whether the continue button is offered is decided again each time the screen becomes visible.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.Alpha
{
    public class BetaMessageScreen : AstroViewElement
    {

        [SerializeField]
        private Button mainMenuButton;
        [SerializeField]
        private Button continueButton;
        [SerializeField]
        private Button discordButton;
        [SerializeField]
        private Button wishlistButton;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);
            mainMenuButton.onClick.AddListener(ExitContext);
            discordButton.onClick.AddListener(OpenDiscordLink);
            wishlistButton.onClick.AddListener(OpenStorePage);
            continueButton.onClick.AddListener(Continue);
            // Navigate_Additional_Action_1 leads to the same exit as the main menu button.
            SetAction(UIAction.Navigate_Additional_Action_1, ExitContext, 0);
        }

        protected override void OnVisible()
        {
            base.OnVisible();
            // Checked on every show, so the button disappears once the universe turn reaches 276.
            continueButton.gameObject.SetActive(astroController.simulation.universe.turn < 276);
        }

        private void ExitContext()
        {
            // Popups are closed and dequeued before the title context is entered.
            astroController.gameUI.CloseAndDequeuePopups();
            astroController.clientViewer.EnterTitleContext();
        }

        private void Continue()
        {
            // The stat is recorded before the default context is entered.
            GameStats.Set("BETA", "BYPASSMILESTONECHECK");
            astroController.clientViewer.EnterDefaultContext();
        }

        private void OpenDiscordLink()
        {
            // Opens the invite page in the system browser.
            Application.OpenURL("https://community.example/invite");
        }

        private void OpenStorePage()
        {
            try
            {
                // Tries the Steamworks in-game overlay first; any exception falls back to the
                // system browser with the same URL.
                Steamworks.SteamFriends.ActivateGameOverlayToWebPage("https://store.example/app/game/");
            }
            catch
            {
                Application.OpenURL("https://store.example/app/game/");
            }
        }
    }
}
