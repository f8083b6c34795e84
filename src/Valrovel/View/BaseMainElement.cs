/*
 * Drives the base screen's main toolbar. The build toggle opens or closes the purchase view, and
 * the move and clear buttons switch BaseScreen into the edit or blocker states. AstroInitialise
 * wires the buttons and the toggle. ToggleBuildWindow then reacts to the toggle, playing a select
 * or back sound only when the last input came from a controller, and keeps the back button,
 * highlight and new-buildings icon in step. SetActive is overridden only to refresh the
 * new-buildings icon and does not call the base.
 */
using Valrovel.View;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using static Valrovel.Data;

namespace Valrovel.View
{
    public class BaseMainElement : BaseScreenElement
    {
        /// <summary>
        /// Looked up through ClientViewer on every access.
        /// </summary>
        private BaseScreen screen { get { return ClientViewer.GetViewElement<BaseScreen>(); } }

        [Header("Toggle elements")]
        public Toggle buildToggle;
        public Button buttonCancel;
        public GameObject newBuildingsIcon;
        public AutoLocalise[] toggleText;
        public GameObject selectedHighlight;

        [Header("Button elements")]
        public Button buttonBack;
        public Button buttonMove;
        public Button buttonClear;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);
            if (buttonMove != null)
            {
                buttonMove.onClick.AddListener(EnterMoveState);
            }
            if (buttonClear != null)
            {
                buttonClear.onClick.AddListener(EnterClearState);
            }

            if (buttonCancel != null)
                buttonCancel.onClick.AddListener(CloseBuildWindow);
            // Unlike the buttons, buildToggle is not null-checked, so it must be assigned.
            buildToggle.onValueChanged.AddListener(ToggleBuildWindow);
        }

        public override void SetActive(bool isActive)
        {
            if (newBuildingsIcon)
            {
                newBuildingsIcon.SetActive(screen.buildingPurchaseElement.AreNewBuildingsAvailable());
            }
        }

        public void CheckIcon()
        {
            if (newBuildingsIcon)
            {
                newBuildingsIcon.SetActive(screen.buildingPurchaseElement.AreNewBuildingsAvailable());
            }
        }

        /// <summary>
        /// Reads the toggle's own state rather than the argument. The back button shows only while
        /// the toggle is off. Opening hides the new-buildings icon; closing rechecks it.
        /// </summary>
        private void ToggleBuildWindow(bool isOn)
        {
            if (buildToggle.isOn == true)
            {
                if (ActiveInputDeviceTracker.LastSourceWasController)
                {
                    AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
                }
                screen.EnterPurchaseState();
                buttonBack.gameObject.SetActive(!isOn);
                selectedHighlight.SetActive(true);
                newBuildingsIcon.SetActive(false);
            }
            else
            {
                if (ActiveInputDeviceTracker.LastSourceWasController)
                {
                    AudioManager.Instance.Play(AudioClipId.UI_SFX_Backup);
                }
                screen.buildingPurchaseElement.ExitPurchaseElement();
                screen.EnterMainState();
                buttonBack.gameObject.SetActive(!isOn);
                selectedHighlight.SetActive(false);
                CheckIcon();
            }
        }

        /// <summary>
        /// If the toggle was on, setting it off raises onValueChanged, so ToggleBuildWindow's off
        /// branch runs first. The two calls below run either way.
        /// </summary>
        private void CloseBuildWindow()
        {
            buildToggle.isOn = false;
            screen.buildingPurchaseElement.ExitPurchaseElement();
            screen.EnterMainState();
        }

        /// <summary>
        /// Leaves the purchase view, enters edit state and hides this toolbar by deactivating its
        /// GameObject directly.
        /// </summary>
        public void EnterMoveState()
        {
            if (ActiveInputDeviceTracker.LastSourceWasController)
            {
                AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
            }
            screen.buildingPurchaseElement.ExitPurchaseElement();
            screen.EnterBuildingEditState(true);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Same sequence as EnterMoveState, but enters the blocker-selected state.
        /// </summary>
        public void EnterClearState()
        {
            if (ActiveInputDeviceTracker.LastSourceWasController)
            {
                AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
            }
            screen.buildingPurchaseElement.ExitPurchaseElement();
            screen.EnterBlockerSelectedState();
            gameObject.SetActive(false);
        }
    }
}
