/*
 * Builds the pre-launch checklist for the player's final Mars mission. It shows two research
 * requirements and a pooled list of mission milestones, each through a MarsReadinessRequirement
 * tile, plus a chance-of-success label and the button that opens mission selection. Initialise has
 * to run before Set, because Set uses the pooler and the tiles need their screen reference. Set
 * hides the whole object when a final Mars mission is already active; otherwise it evaluates both
 * objectives and makes the final mission button interactable only when both pass. Once an
 * objective is met it is recorded in GameStats, so later calls show it as already complete instead
 * of replaying the completion animation.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Valrovel.Tutorial.Tooltips;

namespace Valrovel.View.RaceToMars
{
	using Research;

	public class MarsReadinessProgressBreakdown : MonoBehaviour, IDataBinding<MarsReadinessState.EChanceOfSuccess>, IDataBinding<Data.MarsReadiness>
	{
		/// <summary>
		/// MarsReadinessVehicleProgress uses this same context string, so all of these objective
		/// flags sit under one GameStats context.
		/// </summary>
		const string GameStats_Context = "MarsReadinessProgress";
		const string GameStats_Research = "Research";
		const string GameStats_Mission  = "Mission";

		[Header("Requirements - Research")]
		[SerializeField] private ObjectiveTweener            researchObjectiveTweener = default;
		[SerializeField] private MarsReadinessRequirement    researchReqA             = default;
		[SerializeField] private MarsReadinessRequirement    researchReqB             = default;
		[Header("Requirements - Missions")]
		[SerializeField] private ObjectiveTweener            missionObjectiveTweener  = default;
		[SerializeField] private MarsReadinessRequirement    missionReq               = default;
		[SerializeField] private RectTransform               missionReqParent         = default;
        [Header("Final Mission")]
        [SerializeField] private AutoLocalise                chanceOfSuccess          = default;
        [SerializeField] private LocalisationVariables       successVariables         = default;
		[SerializeField] private Button                      finalMissionButton       = default;

		private SimplePooler<MarsReadinessRequirement> missionReqPooler = default;
		private MarsReadinessState state = default;

        /// <summary>
        /// Creates the pool for mission requirement rows with two instances up front, and
        /// initialises each row with the screen. It then connects both the final mission button and
        /// Navigate_Additional_Action_1 to mission select, with no template preselected.
        /// </summary>
        public void Initialise(MarsReadinessScreen screen)
        {
            // Missions
            missionReqPooler = new SimplePooler<MarsReadinessRequirement>(missionReq, missionReqParent, preAllocate:2, initialise: i =>
            {
                i.Initialise(screen);
            });
            
            // Research
            researchReqA.Initialise(screen);
            researchReqB.Initialise(screen);

            // Mission interaction
            finalMissionButton.onClick.AddListener(() => screen.EnterMissionSelect(null));

            // Navigation from other panels
            screen.AddInputMapping(UIAction.Navigate_Additional_Action_1, () =>
            {
                screen.InvokeIfEnabled(finalMissionButton);
            });
        }

        public void Set(MarsReadinessState state)
        {
            // The state is stored before the early return, so the tutorial bindings at the end of
            // the class still have a state to read when this object is hidden.
            this.state = state;

            // Don't consider the progress screen if there is a final Mars mission in progress
            if (state.ActiveMission != null)
            {
                gameObject.SetActive(false);
                return;
            }

            // Both evaluations run as separate statements rather than one short-circuited
            // expression. That way each objective refreshes its widgets and GameStats flag even
            // when the other objective fails.
            bool researchObjective = EvaluateResearchObjective(state);
            bool missionObjective  = EvaluateMissionObjective (state);

            // Set player chance of success text and enable the final mission button when requirements are met
            finalMissionButton.interactable = researchObjective && missionObjective;
            SetChanceText(state);

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Delay handed to the coroutine helper before a completion tween plays; both objectives
        /// use it.
        /// </summary>
        private const int onCompletedDelay = 1;

        /// <summary>
        /// Requirement A is the research whose id equals the id of the template flagged
        /// IsFinalMarsMission. Requirement B is the research of that template's default payload for
        /// this agency and readiness. If no template carries the flag, both requirements are false
        /// and both tiles receive null ids.
        /// </summary>
        private bool EvaluateResearchObjective(MarsReadinessState state)
        {
            // Cache the required research projects
            Data.MissionTemplate missionToMars        = state.Simulation.gamedata.missionTemplates.FirstOrDefault(m => m.IsFinalMarsMission);
            
            Data.Payload         missionToMarsPayload = missionToMars?.GetDefaultPayload(state.Agency, state.AgencyReadiness);
            bool                 requirementA         = missionToMars         != null && state.HasCompletedResearch(missionToMars.id);
            bool                 requirementB         = missionToMarsPayload  != null && state.HasCompletedResearch(missionToMarsPayload.ResearchId);

            // Set up the requirements
            researchReqA.SetResearch(state, missionToMars?.id);
            researchReqB.SetResearch(state, missionToMarsPayload?.ResearchId);

            // The requirement was fulfilled in a previous instance of the screen
            if (GameStats.HasEntry(GameStats_Context, GameStats_Research))
            {
                researchObjectiveTweener.ShowAsComplete = true;
                return true;
            }

            // Perform the research check
            const float delayAfterRequirementComplete = onCompletedDelay;
            if (requirementA && requirementB)
            {
                // Animate in the confirmation to the player after a small delay
                MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(delayAfterRequirementComplete, () =>
                {
                    researchObjectiveTweener.TweenCompleteObjective();
                });

                // The flag is written immediately while the tween waits for its delay, so the next
                // Set call takes the already-complete branch and the tween plays only once.
                GameStats.Set(GameStats_Context, GameStats_Research);
                return true;
            }

            researchObjectiveTweener.ShowAsComplete = false;
            return false;
        }

        /// <summary>
        /// Every non-null required mission gets a pooled row, and the objective holds only when all
        /// of those missions are completed milestones. An empty list leaves marsMilestones true, so
        /// the objective passes.
        /// </summary>
        private bool EvaluateMissionObjective(MarsReadinessState state)
        {
            // Pool in all the requirements for completing missions
            missionReqPooler.FreeAll();

            bool marsMilestones = true;
            foreach (Data.MissionTemplate m in state.Simulation.GetMarsRequiredMissions())
            {
                if (m != null)
                {
                    bool completedMilestone = state.Simulation.HasAgencyCompletedMilestone(state.Agency, m.id);

                    missionReqPooler.Get().SetMission(state, m);
                    
                    marsMilestones &= completedMilestone;
                }
            }

            // The requirement was fulfilled in a previous instance of the screen
            if (GameStats.HasEntry(GameStats_Context, GameStats_Mission))
            {
                missionObjectiveTweener.ShowAsComplete = true;
                return true;
            }

            // Perform the mission check
            const float delayAfterRequirementComplete = onCompletedDelay;
            if (marsMilestones)
            {
                // Animate in the confirmation to the player after a small delay
                MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(delayAfterRequirementComplete, () =>
                {
                    missionObjectiveTweener.TweenCompleteObjective();
                });

                GameStats.Set(GameStats_Context, GameStats_Mission);
                return true;
            }

            missionObjectiveTweener.ShowAsComplete = false;
            return false;
        }

        private void SetChanceText(MarsReadinessState state)
        {
            // Each chance band gets a colour, by sampling the rating palette at 0, 50, 65 and 85,
            // and a localisation tag. The min variable then takes the recommended minimum from the
            // rules, formatted with no decimals: for example, 70.4 becomes "70" and 70.6 becomes
            // "71".
            switch (state.PlayerChanceOfSuccess)
            {
            case MarsReadinessState.EChanceOfSuccess.Poor:   chanceOfSuccess.color = ViewData.GetRatingThresholdColour(0 );  chanceOfSuccess.tag = "RaceToMars_SuccessChance_Poor";   break;
            case MarsReadinessState.EChanceOfSuccess.Low:    chanceOfSuccess.color = ViewData.GetRatingThresholdColour(50);  chanceOfSuccess.tag = "RaceToMars_SuccessChance_Low";    break;
            case MarsReadinessState.EChanceOfSuccess.Medium: chanceOfSuccess.color = ViewData.GetRatingThresholdColour(65);  chanceOfSuccess.tag = "RaceToMars_SuccessChance_Medium"; break;
            case MarsReadinessState.EChanceOfSuccess.High:   chanceOfSuccess.color = ViewData.GetRatingThresholdColour(85);  chanceOfSuccess.tag = "RaceToMars_SuccessChance_High";   break;
            }

            float min = state.Simulation.gamedata.rules.marsMinRecommended;
            successVariables.Set("min", min.ToString("F0"));
        }

        // IDataBinding<> Tutorial Hooks
        MarsReadinessState.EChanceOfSuccess IDataBinding<MarsReadinessState.EChanceOfSuccess>.GetBinding() => state.PlayerChanceOfSuccess;
        /// <summary>
        /// Like the binding above, this reads the state stored by the most recent Set call.
        /// </summary>
        Data.MarsReadiness IDataBinding<Data.MarsReadiness>.GetBinding() => state.AgencyReadiness;

    }
}
