/*
 * Shows an end-turn button with the player agency's flag and the current date, and ends the turn
 * through the client viewer when clicked. It refreshes on turn advance, universe start and popup
 * close, and locks itself while popups are active.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Valrovel.View
{
    public class HUDEndTurnButton : AstroViewElement
    {
        public Button button;
        public Image flag1;
        public Image flag2;
        public Sprite[] flagSprites;

        public LocalisationVariables variables;

        public override void Initialise(UIStateController controller, UIViewElement prefab)
        {
            base.Initialise(controller, prefab);
            button.onClick.AddListener(OnClick);
        }

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            astroController.clientStream.Listen<NetMessages.UniverseAdvanceTurn>((NetMessages.UniverseAdvanceTurn message) =>
            {
                Refresh();
            });
            astroController.clientStream.Listen<NetMessages.UniverseStart>((NetMessages.UniverseStart message) =>
            {
                Refresh();
            });

            // Calls _Refresh directly, so the visibility check inside it is the only guard.
            base.controller.OnPopupClosed += (UIPopupElement action) => _Refresh();
            
		}

        protected override void _Refresh()
        {
            if (!visible) { return; }

            // Agency type values start one above the sprite array index; for example, type 1 uses
            // flagSprites[0].
            int index = (int)agency.type - 1;

            flag1.sprite = flagSprites[index];
            flag2.sprite = flagSprites[index];

			var date = Data.instance.GetDate(client.simulation.universe.turn);
            variables.Set("turn", date.turn, "month", date.month, "year", date.year);

            button.interactable = !controller.popupsActive;
        }

        private void OnClick()
        {
            // Ignores clicks that arrive while popups keep the button locked.
            if (!button.interactable) { return; }

            astroController.clientViewer.EndTurn();
        }
    }
}
