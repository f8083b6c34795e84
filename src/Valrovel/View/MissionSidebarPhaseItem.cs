/*
 * Renders one row of the post-launch phase list. The row is highlighted when it holds the
 * mission's current phase, and its text gives the phase name followed by the time until that phase
 * or a status. The index is found by searching the template's phases for this phase object, so the
 * phase should come from mission.template.phases; otherwise IndexOf yields -1, and that value is
 * passed on.
 */
using System.Linq;
using System.Text;
using Valrovel.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class MissionSidebarPhaseItem : ScreenElement<MissionSidebarScreen>
	{
        [SerializeField]
        private GameObject highlight;

        [SerializeField]
        private TextSetter phaseText;

        public void Set(Mission mission, Data.MissionTemplate.Phase phase, int universeTurn)
        {
            bool activePhase = (mission.currentPhase == phase);
            int currentPhaseIndex = System.Array.IndexOf(mission.template.phases, phase);
            // For example, a phase turn of 20 at universe turn 17 gives 3 turns.
            int turnsTilPhase = mission.GetPhaseTurn(currentPhaseIndex) - universeTurn;

            highlight.SetActive(activePhase);
            phaseText.text = ConstructText(activePhase, mission.PhaseLocalisationTag(currentPhaseIndex), turnsTilPhase);
        }

        /// <summary>
        /// The name and the timing are separated by a "&lt;br&gt;" line break, and the active
        /// phase's timing gets the Emphasis style. A positive count shows a duration. Zero on the
        /// active phase shows "this month". Zero on any other phase, or a negative count, shows the
        /// phase as complete.
        /// </summary>
        private string ConstructText(bool isActivePhase, string phaseTag, int turnsTilPhase)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(ScriptableObjectSingleton<Localisation>.instance.Localise(phaseTag));
            stringBuilder.Append("<br>");

            if(isActivePhase)
            {
                stringBuilder.Append("<style=\"Emphasis\">");
            }

            if (turnsTilPhase > 0 )
            {
                stringBuilder.Append(Data.instance.FormatTurnDuration(turnsTilPhase, true));
            }
            else if(turnsTilPhase == 0 & isActivePhase)
            {
                stringBuilder.Append(ScriptableObjectSingleton<Localisation>.instance.Localise("MissionControl_PostLaunch_ThisMonth"));
            }
            else
            {
                stringBuilder.Append(ScriptableObjectSingleton<Localisation>.instance.Localise("MissionControl_PostLaunch_PhaseComplete"));
            }

            return stringBuilder.ToString();
        }
    }
}
