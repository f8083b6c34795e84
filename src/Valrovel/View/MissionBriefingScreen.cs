/*
 * Hosts the mission briefing, combining the overview and objectives panels with a footer of back,
 * continue and view-dates buttons. AstroInitialise wires each present button to its click handler
 * and to a UI action that clicks it only when it is usable. It also binds the tab actions straight
 * to the schedule view so they step through phases. SetupContent then fills both panels for a
 * mission and stores an optional one-shot back callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class MissionBriefingScreen : AstroViewElement
    {
        [Header("Content")]
        [SerializeField]
        private MissionBriefingOverview overviewContent;
        [SerializeField]
        private MissionBriefingObjectives currentObjectivesContent;

        [Header("Footer")]
        [SerializeField]
        private Button viewDatesButton;
        [SerializeField]
        private Button backButton;
        [SerializeField]
        private Button continueButton;

        private Action onExitCallback;
        private Mission currentMission;

        private VehicleHangarScene VehicleHangarScene { get => astroController.scenes.GetController<VehicleHangarScene>(); }
        public Simulation Sim => astroController.simulation;

        public override void AstroInitialise(Controller ac)
        {
            base.AstroInitialise(ac);

            // Must come before any SetupContent, since the objectives panel creates its pool and
            // its event subscription here.
            currentObjectivesContent.Initialise(this);

            if (backButton != null)
            {
                backButton.onClick.AddListener(ExitContext);
                // Input actions go through InvokeIfEnabled, so a hidden or non-interactable button
                // cannot be triggered from input.
                SetAction(UIAction.Navigate_Cancel, () => { InvokeIfEnabled(backButton); });
            }

            if (continueButton != null)
            {
                continueButton.onClick.AddListener(Continue);
                SetAction(UIAction.Navigate_Additional_Action_1, () => { InvokeIfEnabled(continueButton); });
            }

            if (viewDatesButton != null)
            {
                viewDatesButton.onClick.AddListener(ViewLaunchDates);
                SetAction(UIAction.Navigate_Additional_Action_5, () => { InvokeIfEnabled(viewDatesButton); });
            }

            // Stepping the schedule view raises its active-instance event, which redraws the phase
            // details in the objectives panel.
            SetAction(UIAction.Navigate_Tab_Next, currentObjectivesContent.ScheduleView.IncrementActive);
            SetAction(UIAction.Navigate_Tab_Prev, currentObjectivesContent.ScheduleView.DecrementActive);
        }

        private void Continue()
        {
        }

        private void ExitContext()
        {
            // The callback fires once and is then cleared, so a second back press falls through to
            // the default context unless SetupContent supplies a new one.
            if (onExitCallback != null)
            {
                onExitCallback();
                onExitCallback = null;
                return;
            }

            astroController.clientViewer.EnterDefaultContext();
        }

        private void ViewLaunchDates()
        {
        }

        public void SetupContent(Mission mission, bool showContinue = false, Action onBack = null)
        {
            onExitCallback = onBack;
            currentMission = mission;

            overviewContent.Populate(this, mission);
            currentObjectivesContent.Populate(mission);

            if (viewDatesButton != null) viewDatesButton.gameObject.SetActive(showContinue);
            if (continueButton != null) continueButton.gameObject.SetActive(showContinue);
        }

        private void InvokeIfEnabled(Button button)
        {
            // onClick.Invoke does not check the button's own state, so the check is made here.
            if (button.interactable && button.isActiveAndEnabled)
            {
                button.onClick.Invoke();
            }
        }
    }
}
