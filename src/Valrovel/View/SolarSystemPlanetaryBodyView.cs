/*
 * Holds a planetary body's identity and its orbit and body radii, and shows the agency's space
 * station model at that body.
 */
using System.Linq;
using UnityEngine;

namespace Valrovel.View
{
    public class SolarSystemPlanetaryBodyView : SolarSystemSelectableView
    {
        #region INSPECTOR

        [Space]
        public Data.PlanetaryBody planetaryBody;
        [SerializeField]
        private float orbitRadius = 50;
        [SerializeField]
        private float bodyRadius = 50;
        public SolarSystemSpaceStationView spaceStationView;

        #endregion

        #region CACHE

        public float OrbitRadius => orbitRadius;
        public float BodyRadius => bodyRadius;

        #endregion

        /// <summary>
        /// Shows the installation with the highest missionOrder among the agency's active ones, or
        /// a fixed model when the cheat is on, and hides the station when there is none; bodies
        /// without a station view do nothing.
        /// </summary>
        public void RefreshAgencyInstallations()
        {
            if (spaceStationView == null)
                return;

            if (this.agency.HasCheat(Simulation.Cheat.ForceShowInstallationModel))
            {
                spaceStationView.SetSpaceStation(simulation, agency, "installation_modularspacestation");
                spaceStationView.gameObject.SetActive(true);
                return;
            }


            var latestInstallation = simulation.GetAgencyActiveInstallations(agency)
                .OrderBy(x => x.template.missionOrder)
                .LastOrDefault();

            if (latestInstallation != null)
            {
                spaceStationView.SetSpaceStation(simulation, agency, latestInstallation.template.installationId);
                spaceStationView.gameObject.SetActive(true);
            }
            else
            {
                spaceStationView.gameObject.SetActive(false);
            }
        }

        public void PauseHighlight()
        {
            this.highlighter.SetActive(false);
        }
    }
}
