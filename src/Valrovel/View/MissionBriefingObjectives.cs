/*
 * Shows one mission phase at a time in the briefing. Initialise must run first: it builds the
 * objective pool from the hidden template and subscribes SetPhaseDetails to the schedule view's
 * active-instance event. Populate then works out how many turns after launch each phase begins,
 * shows the total duration, hands the mission to the schedule view and displays phase 0. Later
 * phase changes arrive through the event.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.View
{
    public class MissionBriefingObjectives : MonoBehaviour
    {
        [Header("Containers")]
        [SerializeField]
        private GameObject phaseContainer;
        [SerializeField]
        private GameObject fatalWarning;

        [Header("Schedule")]
        [SerializeField]
        private MissionScheduleView scheduleView;

        [Header("Objective List")]
        [SerializeField]
        private RectTransform objectivesParent;
        [SerializeField]
        private ObjectiveListEntry objectiveTemplate;

        [Header("Text")]
        [SerializeField]
        private LocalisationVariables missionDurationVariables;
        [SerializeField]
        private LocalisationVariables phaseVariables;
        [SerializeField]
        private AutoLocalise timeFromLaunchText;
        [SerializeField]
        private LocalisationVariables timeFromLaunchVariables;

        [Header("Phase Rewards")]
        [SerializeField]
        private MissionRewardsSetter phaseRewards;

        private MissionBriefingScreen main;

        private Mission mission;
        private MonoBehaviourPooler<Data.MissionTemplate.Phase.Task, ObjectiveListEntry> objectivesPooler;
        /// <summary>
        /// The turn offset from launch of each phase, filled by Populate and indexed by phase
        /// number in SetPhaseDetails.
        /// </summary>
        private int[] turnsSinceLaunch;

        public MissionScheduleView ScheduleView => scheduleView;

        public void Initialise(MissionBriefingScreen main)
        {
            this.main = main;

            objectivesPooler = new MonoBehaviourPooler<Data.MissionTemplate.Phase.Task, ObjectiveListEntry>(objectiveTemplate, objectivesParent);
            objectiveTemplate.gameObject.SetActive(false);

            scheduleView.OnActiveInstanceUpdate += SetPhaseDetails;
        }

        public void Populate(Mission mission)
        {
            this.mission = mission;

            int phaseCount = mission.template.phases.Length;
            turnsSinceLaunch = new int[phaseCount];
            // Starting at 1 makes the total one turn longer than the last phase's offset. Example:
            // delays 0, 3 and 2 give offsets 0, 3 and 5 and a duration of 6.
            int totalDuration = 1;
            for (int i = 0; i < phaseCount; i++)
            {
                Data.MissionTemplate.Phase phase = mission.template.phases[i];
                totalDuration += phase.turnDelay;
                turnsSinceLaunch[i] = totalDuration - 1;
            }

            missionDurationVariables.Set("duration", Data.instance.FormatTurnDuration(totalDuration, true));

            scheduleView.Set(mission);
            SetPhaseDetails(0);
        }

        private void SetPhaseDetails(int currentPhase)
        {
            // A mission with no phases hides the phase panel instead of indexing an empty array.
            if (turnsSinceLaunch.Length == 0)
            {
                phaseContainer.SetActive(false);
                return;
            }

            int phaseNumber = currentPhase + 1;
            phaseVariables.Set("phase", phaseNumber, "phaseName", mission.PhaseLocalisationTag(currentPhase));

            phaseRewards.PopulateRewards(main.agency, main.Sim, mission, currentPhase);

            int turnsFromLaunch = turnsSinceLaunch[currentPhase];
            // A phase that starts on the launch turn gets the on-launch text instead of a count of
            // months from launch.
            timeFromLaunchText.tag = turnsFromLaunch > 0 ? "MissionBriefing_MonthsFromLaunch" : "MissionBriefing_OnLaunch";
            timeFromLaunchVariables.Set("duration", Data.instance.FormatTurnDuration(turnsFromLaunch, true));

            Data.MissionTemplate.Phase phase = mission.template.phases[currentPhase];

            // Clearing first rebuilds the list from this phase's tasks alone, and Shortcuts[i] is
            // the task bound to instance i.
            objectivesPooler.Clear();
            objectivesPooler.SetActive(phase.tasks);

            bool isFatal = false;

            for (int i = 0; i < objectivesPooler.Instances.Count; i++)
            {
                Data.MissionTemplate.Phase.Task task = objectivesPooler.Shortcuts[i];
                objectivesPooler.Instances[i].Set(mission, task);

                // The warning shows if any task in the phase is fatal.
                isFatal |= task.isFatal;
            }

            fatalWarning.SetActive(isFatal);

            phaseContainer.SetActive(true);
        }
    }
}
