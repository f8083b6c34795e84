/*
 * Shows a mission's minimum crew requirement and, if any of its tasks is fatal, a fatal-risk icon
 * and text. Populate hides the whole element for missions that need no crew. The inspector flags
 * can only switch parts off: the fatal parts also need a fatal task to appear.
 */
using static Valrovel.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.Elements
{
    public class CrewSetter : MonoBehaviour
    {
        private const string MinCrew = "minCrew";

        [Header("Required Crew")]
        [SerializeField] private AutoLocalise crewRequiredText;
        [SerializeField] private LocalisationVariables variables;
        [SerializeField] private Image crewIcon;

        [Header("Display")]
        [SerializeField] private bool showCrewRequiredText = true;
        [SerializeField] private bool showCrewIcon = true;

        [Header("Is Fatal")]
        [SerializeField] private Image isFatalIcon;
        [SerializeField] private AutoLocalise isFatalText;

        [SerializeField] private bool showFatalText = true;
        [SerializeField] private bool showFatalIcon = true;

        public void Populate(MissionTemplate mission)
        {
            // A null mission, or a minimum crew of zero or less, hides the element and skips all
            // other setup.
            if (mission == null || mission.minCrew <= 0)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);

            // Passes the crew count to the localised text under the minCrew variable; a mission
            // needing 3 crew passes 3.
            variables.Set(MinCrew, mission.minCrew);

            bool canBeFatal = CanMissionBeFatal(mission);

            SetComponentActive(crewRequiredText, showCrewRequiredText);
            SetComponentActive(crewIcon, showCrewIcon);
            SetComponentActive(isFatalIcon, showFatalIcon && canBeFatal);
            SetComponentActive(isFatalText, showFatalText && canBeFatal);
        }

        /// <summary>
        /// Scans every task of every phase and returns at the first fatal one. A mission with no
        /// phases or no tasks counts as not fatal.
        /// </summary>
        private bool CanMissionBeFatal(MissionTemplate mission)
        {
            foreach (var phase in mission.phases)
            {
                foreach (var task in phase.tasks)
                {
                    if (task.isFatal)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void SetComponentActive(Component component, bool active)
        {
            // Unassigned references are skipped, so any of the four display parts can be left
            // empty in the inspector.
            if (component == null)
            {
                return;
            }

            component.gameObject.SetActive(active);
        }
    }
}
