/*
 * Drives the research-tree filter bar, which offers a mission filter with a slide-out menu and a
 * vehicle-parts toggle. The bar is shown only when a state exists and the active tree is either
 * null or a vehicle tree. Initialise wires the controls, OnStateCreate supplies the state, and
 * Refresh syncs both filters from that state. Refresh then pushes the chosen mission and parts
 * setting back with one SetFilteredMissionAndParts call. The public setters called with
 * sendToState false only redraw the labels and leave the state update to that final call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Valrovel.TechTrees;

namespace Valrovel.View.Research
{
    public class ResearchTreeFilter : MonoBehaviour
    {
        [Header("Mission Filter Toggle")]
        [SerializeField] private AutoLocalise missionFilterMessage;
        [SerializeField] private Button missionFilterMenuButton;
        [SerializeField] private Toggle missionFilterToggle;

        [Header("Vehicle Parts Toggle")]
        [SerializeField] private AutoLocalise vehicleFilterMessage;
        [SerializeField] private TextSetter vehiclePartsCount;
        [SerializeField] private Toggle vehiclePartsToggle;

        [Header("Mission Filter Menu")]
        [SerializeField] public ResearchTreeFilterMenu menu;

        private ResearchTreeState state;

        public bool MenuIsActive => menu.IsActive;

        public void Initialise()
        {
            menu.Initialise(this);

            missionFilterMenuButton.onClick.AddListener(() => { menu.Display(true); });

            // This listener pushes the new value to the state. Programmatic isOn changes that
            // alter the value, as in ToggleVehicleMenu and OnStateCreate, therefore also update
            // the state.
            vehiclePartsToggle.onValueChanged.AddListener((bool isOn) => { SetFilteredDesigns(isOn); });
        }

        public void ToggleMissionMenu()
        {
            menu.Display(!menu.IsActive);
        }

        public void ToggleVehicleMenu()
        {
            vehiclePartsToggle.isOn = !vehiclePartsToggle.isOn;
        }

        public void OnStateCreate(ResearchTreeState state)
        {
            this.state = state;
            vehiclePartsToggle.isOn = state.HasFilteredParts;
        }

        public void Refresh(Mission currentMission)
        {
            // A missing state hides the bar, while a null active tree still shows it.
            if(state == null || (state?.ActiveTree != null && state.ActiveTree.type != TechTree.Type.Vehicles))
            {
                Display(false);
                return;
            }
                
            Display(true);

            RefreshMissionFilter(state, currentMission);
            RefreshDesignsFilter(vehiclePartsToggle.isOn);

            // This write comes after both refresh steps, so the state receives the toggle's final
            // value.
            state.SetFilteredMissionAndParts(currentMission, vehiclePartsToggle.isOn);
        }

        private void RefreshMissionFilter(ResearchTreeState state, Mission currentMission)
        {
            List<Mission> plannedMissions = state.GetPlannedMissions();

            // With nothing to filter by, the controls are disabled and unticked without raising
            // events, and the menu is not refreshed.
            if(plannedMissions.Count == 0 && currentMission == null)
            {
                missionFilterMessage.tag = "ResearchTree_MissionFilter_Unavailable";
                missionFilterMenuButton.interactable = false;
                missionFilterToggle.interactable = false;
                missionFilterToggle.SetIsOnWithoutNotify(false);
                return;
            }
            else
            {
                missionFilterMenuButton.interactable = true;
                missionFilterToggle.interactable = true;
            }

            menu.Refresh(state, currentMission, plannedMissions);
            // Only the label and toggle are updated here; Refresh sends the mission to the state
            // afterwards.
            SetFilteredMission(currentMission, false);
        }

        /// <summary>
        /// Setting a mission also closes the menu, so a pick from the menu and a ClearFilter both
        /// end with it hidden, unless its slide animation is still running.
        /// </summary>
        public void SetFilteredMission(Mission mission, bool sendToState = true)
        {
            if(state != null && sendToState)
            {
                state.SetFilteredMission(mission);
            }

            if (mission != null)
            {
                // Reads the name from the argument, which may not be in the state yet.
                string missionName = mission.template.id;
                missionFilterMessage.tag = "ResearchTree_MissionFilter_ShowResearchFor";
                missionFilterMessage.variables.Set("mission", $"Name_{missionName}");
            }
            else
            {
                missionFilterMessage.tag = "ResearchTree_MissionFilter_ResearchNotSelected";
            }

            missionFilterToggle.isOn = mission != null;

            menu.Display(false);
        }

        private void RefreshDesignsFilter(bool isOn)
        { 
            // With zero matching parts the toggle is disabled but keeps its isOn value, and
            // Refresh still passes that value to the state.
            if(state.FilteredPartsCount == 0)
            {
                vehiclePartsToggle.interactable = false;
                vehiclePartsCount.text = "0";
                vehicleFilterMessage.tag = "ResearchTree_VehicleFilter_Unavailable";
                return;
            }
            else
            {
                vehiclePartsToggle.interactable = true;
            }

            SetFilteredDesigns(isOn, false);
        }

        public void SetFilteredDesigns(bool isOn, bool sendToState = true)
        {
            if(state != null && sendToState)
            {
                state.SetFilteredParts(isOn);
            }

            // The count is read after any state update, so it reflects the new setting.
            vehiclePartsCount.text = state.FilteredPartsCount.ToString();
            vehicleFilterMessage.tag = isOn ? "ResearchTree_VehicleFilter_IsOn" : "ResearchTree_VehicleFilter_IsOff";
        }

        public void Close() => menu.Display(false);

        private void Display(bool active) => gameObject.SetActive(active);
    }
}
