/*
 * Drives one step tab in the mission plan's tab strip. Refresh rebinds the tab's listeners from
 * the values it is given, sets whether the tab is shown, selectable and selected, and updates its
 * step number, completed icon and action icon. A click on an interactable tab runs the supplied
 * callback and then switches off the other toggles in the same group. Select forces a value change
 * so that the listeners wired by the last Refresh run again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class MissionPlanOverviewToggle : ScreenElement<MissionPlanScreen>
    {
        [SerializeField] private TabGroup tabGroup = default;
        [SerializeField] private MissionPlanScreen.EState state = default;
        [SerializeField] private Tab tab = default;
        [SerializeField] private TextSetter stepNumberText = default;
        [SerializeField] private TextSetter stepNumberTextToggled = default;
        [SerializeField] private Image completedIcon = default;
        [SerializeField] private Image actionIcon = default;

        public MissionPlanScreen.EState State { get { return state; } }
        public bool IsOn { get { return tab.isOn; } }

        public void Refresh(
            Mission mission,
            bool isHidden,
            bool isInteractable = false,
            bool isActive = false,
            bool isComplete = false,
            int? stepIndex = null,
            System.Action onClick = null)
        {
            // A hidden toggle deactivates its whole GameObject, but its listeners are still
            // rebound below.
            gameObject.SetActive(!isHidden);

            // onClick
            tab.onValueChanged.RemoveAllListeners();
            // Listeners were cleared just before, so repeated Refresh calls never stack callbacks.
            // This lambda captures this call's onClick, isHidden and isInteractable, so a click
            // always follows the most recent Refresh.
            tab.onValueChanged.AddListener(delegate (bool isOn)
            {
                if (isOn && onClick != null && !isHidden && isInteractable)
                {
                    onClick();

                    // if a tab is selected, manually disable toggle selection for non-active tabs
                    foreach (Toggle activeToggle in tab.group.ActiveToggles())
                    {
                        // Only the other toggles are turned off, and the one just clicked stays
                        // on.
                        if (activeToggle != tab) activeToggle.isOn = false;
                    }
                }
            });

            // tweenText
            tab.onValueChanged.AddListener(delegate (bool isOn)
            {
                // This listener runs for both on and off changes, so the group's selection object
                // follows this tab in both directions.
                tabGroup.SetSelectionObject(tab, isOn);
            });

            // turn on/off
            tab.isOn = isActive && isInteractable;
            // isOn was assigned after both listeners were attached, so a change of value fires
            // them. The tab is switched on only when it is both the active stage and interactable.
            tab.interactable = isInteractable;

            // step number
            if (stepNumberText && stepNumberTextToggled && stepIndex.HasValue)
            {
                // Both texts get the same number. They are hidden once the stage is complete, when
                // the completed icon is shown instead.
                stepNumberText.text = stepNumberTextToggled.text = stepIndex.Value.ToString();
                stepNumberText.gameObject.SetActive(!isComplete);
                stepNumberTextToggled.gameObject.SetActive(!isComplete);
            }

            // complete icon
            if (completedIcon)
            {
                completedIcon.gameObject.SetActive(isComplete);
            }

            // action icons (construction / refit changes)
            RefreshActionIcon(mission);
        }

        /// <summary>
        /// The icon is shown only on the tab whose state equals the mission's current plan state,
        /// and only while that stage still needs action. States without a case, such as Overview,
        /// leave it hidden.
        /// </summary>
        private void RefreshActionIcon(Mission mission)
        {
            if (mission == null || actionIcon == null) return;
            actionIcon.gameObject.SetActive(false);

            // is toggle menu for state active
            MissionPlanScreen.EState missionPlanState = MissionControl.S_GetMissionPlanState(mission);
            switch (state)
            {
                // payload changes pending
                case MissionPlanScreen.EState.Payload:
                    // && binds tighter than ||, so this reads: no payload, or a payload that is
                    // neither ready nor under construction. Example: a payload under construction
                    // gives false, so no icon is shown.
                    actionIcon.gameObject.SetActive
                    (
                        (missionPlanState == MissionPlanScreen.EState.Payload) &&
                        (mission.Payload == null || !mission.Payload.IsReady && !mission.Payload.IsUnderConstruction)
                    );
                    break;
                
                // vehicle changes pending
                case MissionPlanScreen.EState.Vehicle:
                    // This is the same rule as for the payload, but a vehicle under refit also
                    // counts as work in progress.
                    actionIcon.gameObject.SetActive
                    (
                        (missionPlanState == MissionPlanScreen.EState.Vehicle) &&
                        (mission.vehicle == null || !mission.vehicle.isReady && !mission.vehicle.isUnderConstruction && !mission.vehicle.isUnderRefit)
                    );
                    break;
                
                // training changes not scheduled
                case MissionPlanScreen.EState.Training:
                    actionIcon.gameObject.SetActive
                    (
                        (missionPlanState == MissionPlanScreen.EState.Training) &&
                        !mission.isScheduled
                    );
                    break;
            }
        }

        /// <summary>
        /// Setting false and then true guarantees a value change even when the tab is already on,
        /// so both listeners run and onClick can fire.
        /// </summary>
        public void Select()
        {
            tab.isOn = false;
            tab.isOn = true;
        }
    }
}
