/*
 * Drives the mission control cinematic scene: it fills the launch-ready widgets from a Mission,
 * sizes a render texture to the screen once initialised, and redirects cameras into that texture.
 * BindCameras and UnbindCameras share the boundCameras list and the texture's lifetime. Each bind
 * first unbinds, which releases the texture, then recreates it before assigning cameras, so only
 * the latest set of cameras renders into it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Valrovel.View.Cinematics
{
    /// <summary>
    /// Identifier allowing the view to switch between different cinematic scene setups, used to customise scene bindings and the cutscene behaviour used to play
    /// The cinematic. 
    /// Each instance prefab of this component type is functionally the Cinematic.Scene, allowing customisation of animation track bindings, shot compositions, and UI setup
    /// </summary>
    public class MissionControlCinematicScene : CinematicSceneController
    {
        [Space] [SerializeField] private RenderTexture screenRenderTexture;

        [Header("Launch Ready")]
        [SerializeField] PlayableDirector scenePlayable;
        [SerializeField] AutoLocalise missionName;
        [SerializeField] TextSetter launchDate;
        [SerializeField] AutoLocalise missionDesc;
        [SerializeField] MissionControlUILaunchReadyInfo crossfade;
        [SerializeField] AgencyStandings agencyStandings;
        [SerializeField] private Elements.DiplomacyModifierSetterLegacy diplomacySetter;
        [SerializeField] private Elements.RequestModifierSetter requestSetter;
        [SerializeField] TextSetter duration;
        [SerializeField] TextSetter phases;
        [SerializeField] GameObject phasesParent;
        public PlayableDirector GetScenePlayable => scenePlayable;
        
        /// <summary>
        /// Turns off the GameObject of every base-class binding's director, so those timelines stop
        /// driving the scene.
        /// </summary>
        public void DisableCinematicBindings()
        {
            foreach (var binding in cinematicBindings)
            {
                binding.playableDirector.gameObject.SetActive(false);
            }
       }

        public void SetLaunchReadyInfo(Mission mission)
        {
            missionName.tag = mission.LocalisationTag();
            launchDate.text = Data.instance.FormatDate( mission.launchTurn);

            crossfade.Type = mission.IsRequestMission? MissionControlUILaunchReadyInfo.MissionType.Request: MissionControlUILaunchReadyInfo.MissionType.Milestone;
            missionDesc.tag = mission.LocalisationTagDescription();
            
            agencyStandings.RefreshMission(mission);
            
            diplomacySetter.Set(mission.templateInstance);
            requestSetter.Set(mission.templateInstance,mission.requestMissionType);
            duration.text = Data.instance.FormatTurnDuration(mission.Duration, false);
            // Shown as a count, e.g. a template with 3 phases reads "x3"; the parent is hidden
            // when there are none.
            phases.text = $"x{mission.template.PhaseCount}";

            phasesParent.SetActive( mission.template.PhaseCount>0);
        }
        
        protected override void PostInitialise()
        {
           base.PostInitialise();
            Debug.Log("RESIZING SCREEN RENDER TEXTURE");
            // Matches the texture to the current screen, e.g. a 1920x1080 screen gives a 1920x1080
            // texture, so camera output is not rescaled.
            screenRenderTexture.width = Screen.width;
            screenRenderTexture.height = Screen.height;

            agencyStandings.Initialise();
        }

        /// <summary>
        /// Bind the camera to a scene's render texture
        /// </summary>
        /// <param name="cameras"></param>
        public void BindCameras(params Camera[] cameras)
        {
            UnbindCameras();

            if (!screenRenderTexture.IsCreated())
            {
                screenRenderTexture.Create();
            }
            
            // Null or empty input still leaves the texture created, with no cameras bound.
            if (cameras == null || cameras.Length == 0)
                return;

            foreach (var cam in cameras)
            {
                cam.targetTexture = screenRenderTexture;
                boundCameras.Add(cam);
            }
        }

        public void UnbindCameras()
        {
            foreach (var cam in boundCameras)
            {
                // Cameras retargeted elsewhere since binding keep their new target; only those
                // still drawing here are detached.
                if (cam.targetTexture == screenRenderTexture)
                {
                    cam.targetTexture = null;
                }
            }

            // Frees the texture's memory; the next BindCameras recreates it.
            screenRenderTexture.Release();
            boundCameras.Clear();
        }

        /// <summary>
        /// Cameras bound by the latest BindCameras call, cleared on every unbind.
        /// </summary>
        private readonly List<Camera> boundCameras = new List<Camera>();
    }
}
