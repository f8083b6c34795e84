/*
 * One selectable mission entry in the filter menu. It shows the mission's icon and name and, when
 * its toggle changes, makes its mission the filtered one.
 */
using UnityEngine;
using UnityEngine.UI;
using Valrovel.Common;

namespace Valrovel.View.Research
{
    public class ResearchTreeFilterMission : MonoBehaviour
    {
        [Header("Mission Details")]
        [SerializeField] private Image missionIcon;
        [SerializeField] private AutoLocalise missionName;

        [Header("Interaction")]
        [SerializeField] private Toggle toggle;

        private ResearchTreeFilter filter;
        private Mission mission;

        public void Initialise(ResearchTreeFilter filter)
        {
            this.filter = filter;

        }

        public void Set(Mission mission)
        {
            this.mission = mission;
            string id = mission.template.id;
            missionIcon.sprite = ViewData.GetMilestoneSprite(id);
            missionName.tag = mission.LocalisationTag();
        }

        public void Refresh(ResearchTreeState state)
        {
            // Removing the listener first stops this programmatic isOn change from calling Select,
            // and re-adding it once keeps a single listener. Until Refresh first runs, the toggle
            // has no listener.
            toggle.onValueChanged.RemoveListener(Select);
            toggle.isOn = (mission != null && mission == state.FilteredMission);
            toggle.onValueChanged.AddListener(Select);
        }

        private void Select(bool isOn)
        {
            if (filter == null || mission == null)
            {
                return;
            }
                
            filter.SetFilteredMission(mission);
        }
    }
}
