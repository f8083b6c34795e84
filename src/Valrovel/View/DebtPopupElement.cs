/*
 * Shows the remaining turns of a debt notice; the confirm button and Navigate_Additional_Action_1
 * both close the popup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class DebtPopupElement : AstroPopupElement
    {
        #region Editor
        [Space]
        [SerializeField] AutoLocalise remainingTurnsAutoLocalise;
        [SerializeField] Button confirmButton;
        #endregion Editor

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);
            
            confirmButton.onClick.AddListener(Confirm);
            SetAction(UIAction.Navigate_Additional_Action_1, Confirm);
        }

        public void SetRemainingTurns(int remainingTurns)
        {
            // The count goes into the "turns" variable of that text's own localisation.
            remainingTurnsAutoLocalise.variables.Set("turns", remainingTurns);
        }

        private void Confirm()
        {
            Close(true, null);
        }
    }
}
