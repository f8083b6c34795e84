/*
 * Fills an installation reward panel for a mission, or hides the panel when there is no simulation
 * or mission, the mission is not an installation mission, or no installation in the game data has
 * the mission's installation id. For a found installation it builds localisation tags from the
 * mission id and the agency's localisation context, and requests the installation image
 * asynchronously. It then shows one stage per milestone dependency with its completion state, and
 * passes the reward figures to the localisation variables. The Mission overload forwards to the
 * template overload.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class InstallationRewardsSetter : MonoBehaviour
    {
        [SerializeField] private AutoLocalise header;
        [SerializeField] private AutoLocalise description;
        [SerializeField] private RawImage installationImage;
        [SerializeField] private LocalisationVariables variables;
        [SerializeField] private InstallationSetterStage[] stages;
        [SerializeField] private bool simplePrompt;

        public void Set(Agency agency, Simulation simulation, Mission mission)
        {
            Set(agency, simulation, mission.template);
        }

        public void Set(Agency agency, Simulation simulation, Data.MissionTemplate mission)
        {
            // Activated first so that a panel hidden by an earlier call shows again when the new
            // mission qualifies.
            gameObject.SetActive(true);

            if (simulation == null || mission == null || !mission.IsInstallationMission)
            {
                gameObject.SetActive(false);
                return;
            }

            // Array.Find returns the first installation with a matching id, or null when none
            // matches, which hides the panel below.
            var installation = Array.Find(simulation.gamedata.installations, i => i.id == mission.installationId);

            if (installation == null)
            {
                gameObject.SetActive(false);
                return;
            }

            var localisationContext = installation.LocalisationContext(agency.type);
            // For mission id "M1" and context "X", the header tag is "M1_X" and the description
            // tag is "M1_X_Desc", or "M1_X_Desc_Simple" when simplePrompt is set.
            var tag = mission.id + "_" + localisationContext;
            header.tag = tag;
            description.tag = tag + "_Desc";
            if (simplePrompt)
            {
                description.tag += "_Simple";
            }
            // The image stays hidden until the callback delivers a texture, and it remains hidden
            // if that texture is null.
            installationImage.enabled = false;
            MonoBehaviourSingleton<Bundles>.instance.GetInstallation(agency, installation, (Texture2D tex) =>
            {
                installationImage.texture = tex;
                installationImage.enabled = tex != null;
            });

            var milestones = installation.milestoneDependencies.Length;
            // With 3 milestone dependencies and 5 stages, stages 0 to 2 are shown with their
            // completion state and stages 3 and 4 are hidden. Milestones beyond the stage count
            // get no stage.
            for (var i = 0; i < stages.Length; i++)
            {
                var stage = stages[i];
                if (i < milestones)
                {
                    stage.SetComplete(simulation.HasAgencyCompletedMilestone(agency, installation.milestoneDependencies[i]));
                    stage.ShowHide(true);
                }
                else
                {
                    stage.ShowHide(false);
                }
            }

            var data = installation.data;
            variables.Set(
                "science", data.science,
                "support", data.support,
                "upkeep", data.upkeep,
                "lifetime", Data.instance.FormatTurnDuration(data.lifetime, true)
            );
        }

        /// <summary>
        /// One milestone row. SetComplete shows exactly one of its two objects. ShowHide toggles
        /// the parent of the uncomplete object, so the completion state is kept while the row is
        /// hidden.
        /// </summary>
        [Serializable]
        private struct InstallationSetterStage
        {
            [SerializeField] private GameObject uncomplete;
            [SerializeField] private GameObject complete;

            public void SetComplete(bool isComplete)
            {
                uncomplete.SetActive(!isComplete);
                complete.SetActive(isComplete);
            }

            public void ShowHide(bool show) => uncomplete.transform.parent.gameObject.SetActive(show);
        }
    }
}
