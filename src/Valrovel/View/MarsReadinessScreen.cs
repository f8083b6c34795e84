/*
 * Builds the Race to Mars readiness screen and routes the player from it into research, mission
 * selection or active missions. Each time the screen becomes visible it builds one fresh readiness
 * state from the player's agency and the simulation. The player panel, the progress breakdown and
 * the mission breakdown all receive that same state, and then one rival row is filled for every
 * other agency. The entry methods move the client viewer into other contexts and give each one a
 * callback that brings the player back to the Race to Mars context.
 */
using Valrovel.Control;
using Valrovel.TechTrees;
using Valrovel.TechTrees.Runtime;
using System.Linq;
using UnityEngine;

namespace Valrovel.View
{
    using View.RaceToMars;
    using static Valrovel.Data;

    public class MarsReadinessScreen : AstroViewElement, IHeaderData, IFooterData
    {
        #region Input
        enum Mode { Default }
        #endregion

        #region Editor
        [Header("Elements")]
        [SerializeField] Transform rivalParent = null;
        /// <summary>
        /// Template row that the pooler copies for each rival agency. It is hidden once the pool
        /// has been created so that only pooled copies show.
        /// </summary>
        [SerializeField] MarsReadinessRivalProgress rivalTemplate = null;
        [SerializeField] MarsReadinessPlayerProgress playerProgress = null;
        [SerializeField] MarsReadinessProgressBreakdown progressBreakdown = null;
        [SerializeField] MarsReadinessMissionInProgress missionBreakdown = null;
        #endregion

        #region Value - Private
        /// <summary>
        /// Created in AstroInitialise, so SetupRivals must not run before initialisation.
        /// </summary>
        SimplePooler<MarsReadinessRivalProgress> rivals = null;
        #endregion

        #region Value - Get / Set
        /// <summary>
        /// Replaced on every OnVisible. EnterActiveMissions reads it as a fallback, so it is null
        /// until the screen has been shown once.
        /// </summary>
        MarsReadinessState ReadinessState
        {
            get;
            set;
        }
        #endregion

        #region Methods
        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            rivals = new SimplePooler<MarsReadinessRivalProgress>(rivalTemplate, rivalParent);
            // The breakdown panels are given this screen, which lets them call the public Enter
            // methods below.
            progressBreakdown.Initialise(this);
            missionBreakdown.Initialise(this);

            rivalTemplate.gameObject.SetActive(false);
        }

        public void AddInputMapping(UIAction action, System.Action callback)
        {
            SetAction(action, callback, Mode.Default);
        }
        #endregion

        #region Methods - Overridden
        protected override void OnVisible()
        {
            base.OnVisible();

            // A new state on each visit means the panels always show current simulation values and
            // never a snapshot from an earlier visit.
            ReadinessState = new MarsReadinessState(agency, astroController.simulation);

            playerProgress.Set(ReadinessState);
            progressBreakdown.Set(ReadinessState);
            missionBreakdown.Set(ReadinessState);

            // Runs last because every rival row is given the ReadinessState assigned above.
            SetupRivals();
        }
        #endregion

        #region Mathods - Setup
        private void SetupRivals()
        {
            // Frees every entry taken on the previous visit before refilling, so rows don't pile
            // up across repeated visits.
            rivals.FreeAll();

            var agencies = astroController.simulation.universe.agencies;

            for(int i = 0, n = agencies.Count; i < n; ++i)
            {
                var currentAgency = agencies[i];

                // Skips the player's own agency, because that agency is drawn by playerProgress
                // and not as a rival. With four agencies, three rows are filled.
                if (currentAgency != agency)
                {
                    rivals.Get().Set(ReadinessState, currentAgency);
                }
            }
        }
        #endregion

        #region Methods - Entrances
        public void EnterResearchScreen(TechNodeData node)
        {
            ClientViewer cv = astroController.clientViewer;
            // Opens the mission tech tree at the given node and passes EnterRaceToMarsContext as
            // the way back.
            cv.EnterResearchContext(TechTree.Type.Missions, node, cv.EnterRaceToMarsContext);
        }

        public void EnterMissionSelect(MissionTemplate mission)
        {
            ClientViewer cv = astroController.clientViewer;

            // A null mission falls back to the first template flagged as the final Mars mission.
            // If no such template exists, the method does nothing.
            if (mission == null)
            {
                mission = astroController.simulation.gamedata.missionTemplates.FirstOrDefault(m => m.IsFinalMarsMission);

                if (mission == null)
                {
                    return;
                }
            }

            SolarSystemScene sceneController = astroController.scenes.GetController<SolarSystemScene>();

            // The scene must exist and hold a Mars view. Otherwise nothing is selected and Mission
            // Control is not opened.
            if (sceneController && sceneController.planetaryBodyViews.ContainsKey(PlanetaryBody.Mars))
            {
                SolarSystemPlanetaryBodyView marsView = sceneController.planetaryBodyViews[PlanetaryBody.Mars];

                sceneController.SetSelectableView(marsView, true);
                sceneController.OnSelectableViewConfirmed(marsView, true, true);

                // The id is read before the delayed callback runs, so the closure captures only
                // the string.
                string missionID = mission.id;
                // Mission Control opens one delay step after Mars has been selected and confirmed
                // in the solar system scene.
                this.Delay(1, () =>
                {
                    const MissionControl.EState state = MissionControl.EState.MissionSelect;
                    const PlanetaryBody body = PlanetaryBody.Mars;

                    // The close callback returns the solar screen to navigation and puts the
                    // player back in the Race to Mars context.
                    MissionControl.Open(state, body, missionID, () =>
                    {
                        ClientViewer.GetViewElement<SolarScreen>().EnterNavigateState();
                        cv.EnterRaceToMarsContext();
                    });
                });
            }
        }
        
        public void EnterActiveMissions(Mission mission)
        {
            ClientViewer cv = astroController.clientViewer;

            // A null mission falls back to the readiness state's active mission. If there is none,
            // the method returns without changing context.
            if (mission == null)
            {
                mission = ReadinessState.ActiveMission;

                if(mission == null)
                {
                    return;
                }
            }

            cv.EnterMissionControl(MissionControl.EState.PlannedMissions, mission, () =>
            {
                ClientViewer.GetViewElement<SolarScreen>().EnterNavigateState();
                cv.EnterRaceToMarsContext();
            });
        }
        #endregion

        #region Methods - Footer
        /// <summary>
        /// The title is returned as a localisation tag, and localise is set to true so the header
        /// translates it.
        /// </summary>
        public string GetTitle(out bool localise)
        {
            localise = true;
            return "RaceToMars_Title";
        }

        public bool ShowResources()
        {
            return true;
        }

        public System.Action BackAction()
        {
            return astroController.clientViewer.EnterDefaultContext;
        }

        public IFooterActionData ContinueAction()
        {
            // No continue action is offered, so this returns null.
            return default(IFooterActionData);
        }
        #endregion
    }
}
