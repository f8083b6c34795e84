/*
 * Fills a row of crew slot buttons for a mission, one per crew member the payload allows. Assigned
 * astronauts come first, and the remaining slots are padded with new placeholder crew members. The
 * pooler is created from the template on the first Refresh, and the panel hides itself when there
 * is no mission or payload.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valrovel.Model;

namespace Valrovel.View
{
    public class CrewAssignmentPanel : ScreenElement
    {
        [SerializeField]
        private CrewAssignmentPanelButton crewButtonTemplate;

        private Mission mission;

        private MonoBehaviourPooler<CrewMember, CrewAssignmentPanelButton> crewButtonsPooler;

        private Action<CrewMember> onClick;
        private Action<CrewMember> onDoubleClick;

        public void Refresh(Mission mission, Action<CrewMember> onClick = null, Action<CrewMember> onDoubleClick = null)
        {
            this.mission = mission;
            this.onClick = onClick;
            this.onDoubleClick = onDoubleClick;

            if (crewButtonsPooler == null)
            {
                crewButtonsPooler = new MonoBehaviourPooler<CrewMember, CrewAssignmentPanelButton>(crewButtonTemplate, crewButtonTemplate.transform.parent);
                // Hiding the template leaves only the pooled copies visible.
                crewButtonTemplate.gameObject.SetActive(false);
            }

            if (mission?.Payload == null)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);

            // Uses the mission's readiness, or the agency's current readiness when it is null.
            // With a maximum of 4 and 2 astronauts, this gives 2 real slots and 2 placeholders.
            // Astronauts beyond the maximum get no slot.
            var assignments = new CrewMember[mission.Payload.GetMaxCrew(mission.marsReadiness ?? agency.marsReadinessCurrent)];
            for (var i = 0; i < assignments.Length; i++)
            {
                if (i < mission.astronauts.Count)
                    assignments[i] = mission.astronauts[i];
                else
                    assignments[i] = new CrewMember() { guid = Guid.NewGuid().ToString(), agency = agency };
            }

            // The active set is applied first, so MapActive refreshes every active button with the
            // callbacks stored by this call.
            crewButtonsPooler.SetActive(assignments);
            crewButtonsPooler.MapActive(RefreshButton);
        }

        private void RefreshButton(CrewMember crewMember, CrewAssignmentPanelButton button)
        {
            button.SetCrewMember(crewMember, onClick, onDoubleClick);
        }
    }
}
