/*
 * Runs a planet preview scene that shows one planet model at a time and switches between a
 * browsing camera and a viewing camera. SetActivePlanet shows the models whose type matches, hides
 * the rest, and points the target group at the matching entries through their camera helpers.
 * SetViewMode gives one virtual camera priority and disables the other. After initialisation the
 * scene starts with Planet.None and in browsing mode.
 */
using System;
using System.Collections.Generic;
using Valrovel.Spacepedia;
using Cinemachine;
using DG.Tweening;
using UnityEngine;
using Valrovel.Gameplay;

namespace Valrovel.View
{
    public class PlanetPreviewScene : SceneController
    {
        [Header("Active Planet Type")] 
        public Article.Planet activePlanet;

        [Header("Camera Setup")]
        [SerializeField] Camera activeCamera;
        [SerializeField] CinemachineTargetGroup targetGroup;
        [Space]
        [SerializeField] CinemachineVirtualCamera browsingVcam;
        [SerializeField] CinemachineVirtualCamera viewingVcam;

        [Header("Planets")] 
        public List<PlanetPresentationData> planets;

        [Serializable]
        public class PlanetPresentationData
        {
            public Article.Planet type;
            public GameObject model;
            public CameraPresentationHelper cameraHelper;
        }

        private bool inViewMode;

        protected override void PostInitialise()
        {
            base.PostInitialise();
            // With None, each model is hidden unless an entry's type is None.
            SetActivePlanet(Article.Planet.None);
            SetViewMode(false);
        }

        public void SetActivePlanet(Article.Planet targetPlanet)
        {
            activePlanet = targetPlanet;

            foreach (var planet in planets)
            {
                // Each entry with the chosen type is enabled and aims the shared target group.
                if (planet.type == activePlanet)
                {
                    planet.model.SetActive(true);
                    planet.cameraHelper.SetCameraTargetGroup(targetGroup, 0f);
                }
                else planet.model.SetActive(false);
            }
        }

        public void SetViewMode(bool setViewMode)
        {
            inViewMode = setViewMode;
            // Both priority and active state are flipped, so only one virtual camera is ever live.
            browsingVcam.Priority = inViewMode ? 0 : 1;
            viewingVcam.Priority = inViewMode ? 1 : 0;
            browsingVcam.gameObject.SetActive(!inViewMode);
            viewingVcam.gameObject.SetActive(inViewMode);
        }
    }
}
