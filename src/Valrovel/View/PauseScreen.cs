/*
 * Pause menu view that offers continue, save, load, options, Spacepedia, mission abort,
 * exit-to-title and quit. AstroInitialise wires each button once and maps the cancel action to
 * continue. SetSource is called per pause to store the caller's abort and continue callbacks and
 * to choose which buttons appear: a Mission source shows abort and hides Spacepedia, other sources
 * do the reverse. The handlers send the stored source on to the save, load, options and Spacepedia
 * screens so that returning can re-enter the pause context. The callbacks are static, so they are
 * shared by every PauseScreen.
 */
using System;
using System.Collections.Generic;
using Valrovel.Tutorial;
using DG.Tweening;
using DG.Tweening.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class PauseScreen : AstroViewElement
    {
        public enum Source
        {
            Default,
            Strategy,
            Mission,
        }

        /// <summary>
        /// Mode has a single value and serves only as the key passed to SetAction.
        /// </summary>
        private enum Mode
        {
            Default,
        }

        [Header("Buttons"), SerializeField] private Button continueButton;
        [SerializeField] private Button saveGameButton;
        [SerializeField] private Button loadGameButton;
        [SerializeField] private Button optionsButton;
        [SerializeField] private Button spacepediaButton;
        [SerializeField] private Button abortMissionButton;
        [SerializeField] private Button exitGameButton;
        [SerializeField] private Button exitProgramButton;

        private Source source;

        /// <summary>
        /// Only SetSource writes these, and it overwrites both each time, so a call that omits an
        /// argument clears the earlier callback.
        /// </summary>
        public static Action OnAbort { get; private set; }
        public static Action OnContinue { get; private set; }

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            continueButton.onClick.AddListener(ContinueGame);
            saveGameButton.onClick.AddListener(SaveGame);
            loadGameButton.onClick.AddListener(LoadGame);
            optionsButton.onClick.AddListener(Options);
            spacepediaButton.onClick.AddListener(Spacepedia);
            abortMissionButton.onClick.AddListener(AbortMission);
            exitGameButton.onClick.AddListener(ExitGame);
            exitProgramButton.onClick.AddListener(ExitProgram);

            SetAction(UIAction.Navigate_Cancel, ContinueGame, Mode.Default);
        }

        public void SetSource(Source source, Action onAbort = null, Action onContinue = null)
        {
            this.source = source;

            OnContinue = onContinue;
            OnAbort = onAbort;

            // Only visible buttons go into this list, in top-to-bottom order, and
            // ClosedVerticalNavigation is built from that order; a button hidden here must also be
            // left out of the list.
            List<Selectable> navigableButtons = new List<Selectable>();

            if(source == Source.Mission)
            {
                continueButton.gameObject.SetActive(true);
                saveGameButton.gameObject.SetActive(true);
                loadGameButton.gameObject.SetActive(true);
                optionsButton.gameObject.SetActive(true);
                spacepediaButton.gameObject.SetActive(false);
                abortMissionButton.gameObject.SetActive(true);
                exitGameButton.gameObject.SetActive(true);
                navigableButtons.Add(continueButton);
                navigableButtons.Add(saveGameButton);
                navigableButtons.Add(loadGameButton);
                navigableButtons.Add(optionsButton);
                navigableButtons.Add(abortMissionButton);
                navigableButtons.Add(exitGameButton);
                exitProgramButton.gameObject.SetActive(true);
                navigableButtons.Add(exitProgramButton);
            }
            else
            {
                continueButton.gameObject.SetActive(true);
                saveGameButton.gameObject.SetActive(true);
                loadGameButton.gameObject.SetActive(true);
                optionsButton.gameObject.SetActive(true);
                spacepediaButton.gameObject.SetActive(true);
                abortMissionButton.gameObject.SetActive(false);
                exitGameButton.gameObject.SetActive(true);
                navigableButtons.Add(continueButton);
                navigableButtons.Add(saveGameButton);
                navigableButtons.Add(loadGameButton);
                navigableButtons.Add(optionsButton);
                navigableButtons.Add(spacepediaButton);
                navigableButtons.Add(exitGameButton);
                exitProgramButton.gameObject.SetActive(true);
                navigableButtons.Add(exitProgramButton);
            }

            navigableButtons.ClosedVerticalNavigation();
        }

        protected override void OnVisible()
        {
            base.OnVisible();
            
            // Solar system name tags are turned off every time the pause screen becomes visible.
            astroController.scenes.GetController<SolarSystemScene>().SetNameTagsActive(false);
        }

        private void ContinueGame()
        {
            // A caller-supplied continue callback takes the place of the default context; both
            // paths go through this.Delay with the same argument rather than running at once.
            if (OnContinue != null)
            {
                this.Delay(1, OnContinue.Invoke);
                return;
            }

            this.Delay(1, clientViewer.EnterDefaultContext);
        }

        private void SaveGame()
        {
            ClientViewer.GetViewElement<LoadSaveGameScreen>().EnterSaveContext(source);
        }

        private void LoadGame()
        {
            ClientViewer.GetViewElement<LoadSaveGameScreen>().EnterLoadContext(LoadSaveGameScreen.Origin.Pause, source);
        }

        private void Options()
        {
            OptionsScreen optionsScreen = ClientViewer.GetViewElement<OptionsScreen>();

            // Mission sets both flags false; the return callback re-enters pause with the current
            // source and both stored callbacks.
            bool isDefaultContext = source == Source.Default;
            bool isStrategyModeContext = source == Source.Strategy;

            optionsScreen.EnterDefaultState(isDefaultContext, isStrategyModeContext, () => clientViewer.EnterPauseContext(source, OnAbort, OnContinue));
        }

        private void Spacepedia()
        {
            clientViewer.EnterSpacepediaContext(() =>
            {
                ClientViewer.GetViewElement<SolarScreen>().EnterNavigateState();
                // Unlike the Options return path, this call passes only the source, not OnAbort or
                // OnContinue.
                clientViewer.EnterPauseContext(source);
            });
        }

        private void AbortMission()
        {
            GenericPopupElement popup = clientViewer.GetPopup<GenericPopupElement>(clientViewer.genericPopupPrefab);
            popup.Setup("Mission_Gameplay_AbortMission_Popup_Title", "Mission_Gameplay_AbortMission_Popup_Prompt",
                        new GenericPopupElement.Option("Mission_Gameplay_AbortMission_Popup_Cancel", UIAction.Navigate_Cancel),
                        new GenericPopupElement.Option("Mission_Gameplay_AbortMission_Popup_Confirm", UIAction.Navigate_Additional_Action_1, () => OnAbort?.Invoke()));
        }
        
        private void ExitGame()
        {
            QuitWarningPopup(clientViewer.EnterTitleContext);
        }

        private void ExitProgram()
        {
            QuitWarningPopup(Application.Quit);
        }

        /// <summary>
        /// Shared by both exit buttons: the confirm option runs the given callback, either the
        /// title context or Application.Quit, and cancel only closes the popup.
        /// </summary>
        private void QuitWarningPopup(Action confirmCallback)
        {
            GenericPopupElement popup = clientViewer.GetPopup<GenericPopupElement>(clientViewer.genericPopupPrefab);
            popup.Setup("Popup_QuitWarning_Title", "Popup_QuitWarning_Prompt",
                        new GenericPopupElement.Option("General_Cancel", UIAction.Navigate_Cancel),
                        new GenericPopupElement.Option("General_Quit", UIAction.Navigate_Additional_Action_1, confirmCallback));
        }
    }
}
