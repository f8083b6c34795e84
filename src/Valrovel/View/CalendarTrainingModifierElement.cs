/*
 * Shows the training bonus panel for the mission being scheduled, recalculated for the selected
 * launch turn. When the screen announces its mission, the panel asks the simulation for the launch
 * recommendation at its stored selected turn and derives the modified training from it; every
 * selected-turn event then redraws the panel. With no training type the unavailable text is shown;
 * otherwise the panel shows the per-month bonus, the cap, the months until launch and the total
 * bonus earned.
 */
using Valrovel.Model;
using Valrovel.Model.ConstructionTraits;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class CalendarTrainingModifierElement : ScreenElement<CalendarScreen>
    {
        [SerializeField] private Image icon;
        [SerializeField] private Image leftBackground;
        
        [Header( "Available" )]
        [SerializeField] private Color leftBackgroundAvailableColor;
        [SerializeField] private GameObject availableTextContainer;
        [SerializeField] private AutoLocalise trainingTitleText;
        [SerializeField] private TextSetter monthBonusText;
        [SerializeField] private TextSetter maxBonusText;
        [SerializeField] private TextSetter monthRemaining;
        [SerializeField] private TextSetter totalBonusText;

        [Header( "Unavailable" )]
        [SerializeField] private Color leftBackgroundUnavailableColor;
        [SerializeField] private GameObject unavailableTextContainer;

        private Data.MissionTraining missionTraining;
        private int                  selectedTurn;

        public override void AstroInitialise( Controller astroController )
        {
            base.AstroInitialise( astroController );
            CalendarScreen.onPlayerMissionUpdated += OnPlayerMissionUpdated;
            CalendarScreen.onSelectedTurnUpdated  += OnSelectedTurnUpdated;
        }

        /// <summary>
        /// Uses the selectedTurn held when the event arrives; the screen raises this event before
        /// selecting a date, so that is the last turn received earlier, or 0 before any. A missing
        /// payload passes a null construction trait.
        /// </summary>
        private void OnPlayerMissionUpdated( Mission mission )
        {
            var window  = client.simulation.GetAgencyLaunchWindow( agency, mission.template.planetaryBody );
            var outcome = client.simulation.GetAgencyLaunchRecommendation( agency, window, selectedTurn, mission.vehicle.vehicleUpgrade, mission.vehicle.ConstructionTrait, mission.Payload != null ? mission.Payload.ConstructionTrait : null);
            missionTraining = mission.missionTraining.GetModifiedTraining( mission.vehicle, outcome, mission.astronauts );
        }

        private void OnSelectedTurnUpdated( int turn )
        {
            selectedTurn = turn;
            RefreshTraining();
        }
        
        /// <summary>
        /// Always makes the panel active, then picks the available or unavailable layout.
        /// </summary>
        private void RefreshTraining()
        {
            gameObject.SetActive( true );
            icon.sprite = ViewData.GetMissionTrainingSprite( missionTraining.type );
            if ( missionTraining.type == Data.MissionTraining.EType.None)
            {
                availableTextContainer.SetActive( false );
                unavailableTextContainer.SetActive( true );
                leftBackground.color = leftBackgroundUnavailableColor;
            }
            else
            {
                availableTextContainer.SetActive( true );
                unavailableTextContainer.SetActive( false );
                leftBackground.color = leftBackgroundAvailableColor;

                     trainingTitleText.tag = missionTraining.TitleTag;
                var mission = Screen.Mission;
                
                // Example: current turn 5, selected 9 and no initialTrainingTurn give 4 required
                // and 4 completed months; with initialTrainingTurn 2, completed becomes 7.
                int requiredMonths  = selectedTurn - client.simulation.universe.turn;
                int completedMonths = selectedTurn - ( mission.initialTrainingTurn < 0 ? client.simulation.universe.turn : mission.initialTrainingTurn );

                monthBonusText   .text = "+" + ScriptableObjectSingleton<Localisation>.instance.Localise( "PercentageValue", "value", missionTraining.MonthBonus );
                maxBonusText     .text = "+" + ScriptableObjectSingleton<Localisation>.instance.Localise( "PercentageValue", "value", missionTraining.MonthBonus * missionTraining.MaxMonths );
                monthRemaining   .text = "x" + requiredMonths;
                // The total is capped at MaxMonths months. Example: MonthBonus 5 and MaxMonths 3
                // give a maximum of 15, and 7 completed months still total 15.
                totalBonusText   .text = ScriptableObjectSingleton<Localisation>.instance.Localise( "PercentageValue", "value", missionTraining.MonthBonus * Mathf.Min(missionTraining.MaxMonths, completedMonths)  );
            }
        }
    }
}
