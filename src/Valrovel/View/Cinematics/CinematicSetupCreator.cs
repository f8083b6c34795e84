using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Valrovel.View.Cinematics
{
    /// <summary>
    /// Core configuration for the different installed cinematics within the game.
    /// Defines a list of cinematic setups, which specify the cinematic prefabs that handle combinations of (context,mission) data. (e.g (Launch Scene,Predefined Task)) (e.g (Landing Scene,Success, Crew Mission))
    /// </summary>
    public class CinematicSetupCreator : ScriptableObjectSingleton<CinematicSetupCreator>
    {
        /// <summary>
        /// Coupling between a Data.Precondition.EType and an ECategory. 
        /// This values corresponding to the InlineSceneLoader component() attached to the prefab)
        /// WARNING: Different prefab versions (i.e Landing.FailTaskSolo vs Landing.PlantFlagLightTask) map to the same scene names (i.e Landing.asset) !!
        /// </summary>
        [Popup("CinematicScenePaths", "ScenePathToName")]
        [Label("Scene Name")]
        [SerializeField] private string scenePath;
        
        [SerializeField] private CinematicBinding.Type cinematicBindingType;

        [SerializeField] private CinematicSetup.ECategory category;
        
        [SerializeField] private CinematicEditorDataBasic cinematicTestDataBasic;

        [UnityEngine.Serialization.FormerlySerializedAs("cinematicTestData")] [SerializeField] private CinematicEditorDataAdvanced cinematicTestDataAdvanced;
        
        [ObjectEditorWindowItem]
        [SerializeField] private CinematicSetup[] cinematicSetups;
        
        /// <summary>
        /// We mock instantiate the bundle prefabs during testing of the setup in the Editor, since the actual cinematic prefab actually depends on its bundles being
        /// initialised correctly during play. Since the cinematic prefab builds off the back of them, we need to fake them here to test.
        /// </summary>
        [SerializeField] private Bundles bundlesPrefab;

        [UnityEngine.HideInInspector]
        [SerializeField] private CinematicBinding.Type cinematicBindingTypeSelected;
        
        [SerializeField] private ECinematicDataType cinematicDataTypeSelected;

        public IEnumerable<CinematicSetup> Setups => cinematicSetups;

        private string ScenePathToName(string scenePath)
        {
            return Path.GetFileNameWithoutExtension(scenePath);
        }


        /// <summary>
        /// Yields nothing, so the scene popup currently has no options.
        /// </summary>
        public static IEnumerable<string> CinematicScenePaths
        {
            get
            {
                yield break;
            }
        }

        #region Search API

        public static bool TryGetValidSetup(CinematicBinding.Type cinematicType, out CinematicSetup cinematicSetup)
        {
            // Matches on binding type only, ignoring category and validators; the first entry in
            // array order is returned.
            foreach (var entry in instance.cinematicSetups)
            {
                if (entry.Type == cinematicType)
                {
                    cinematicSetup = entry;
                    return true;
                }
            }

            cinematicSetup = null;
            return false;
        }
        
        public static bool TryGetValidSetup(CinematicSetup.ECategory category, CinematicData cinematicData, out CinematicSetup cinematicSetup)
        {
            // Priority setups are tried first; OrderByDescending is stable, so within each group
            // the array order decides and the first match wins.
            foreach (var entry in instance.cinematicSetups.OrderByDescending (x=>x.IsPriority))
            {
                if (entry.IsCinematicValid(category,cinematicData))
                {
                    cinematicSetup = entry;
                    return true;
                }
            }

            cinematicSetup = null;
            return false;
        }
        
        /// <summary>
        /// Lazy; the setups are filtered again each time the result is enumerated, in the same
        /// priority-first order as TryGetValidSetup.
        /// </summary>
        public static IEnumerable<CinematicSetup> GetValidSetups(CinematicSetup.ECategory category, CinematicData cinematicData)
        {
            foreach (var entry in instance.cinematicSetups.OrderByDescending (x=>x.IsPriority))
            {
                if (entry.IsCinematicValid(category,cinematicData))
                {
                    yield return entry;
                }
            }
        }
        #endregion

        #region Debug

        /// <summary>
        /// Builds data with no mission, so validators that need a mission return false against this
        /// preview data.
        /// </summary>
        public static CinematicData GetCinematicTestData()
        {
            var data = instance.cinematicTestDataBasic;
            
            var agency = new Agency
            {
                type = data.agencyType
            };
            
            var payload =Data.instance.payloads.FirstOrDefault(x=>x.id == data.payloadId);
            
            // The payload is copied so preview edits never alter the shared definition in
            // Data.instance.
            if (payload!=null)
            {
                payload = payload.Copy();
            }

            return new CinematicData
            {
                agency = agency,
                cinematicAssetId = data.cinematicAssetId,
                payload = payload,
                currentPlanetaryBody = data.planetaryBody
            };
   
        }

        /// <summary>
        /// Create a test CinematicData for running the Cinematic.Setup scene under the Edit().Runtime.Cinematic.Testing menu item.
        /// i.e Return a series of 'specified parameters' in the scene, so that we can easily
        /// follow what context should be played by what Cinematic and to ensure we have played the prefab under the correct Cinematic.Category and given its
        /// ruling CinematicSetup. When we tweak the CinematicSetup or CinematicPrefab rules, we ensure they are valid/invalid for given scene setups
        /// </summary>
        public static CinematicData GetCinematicTestData(out CinematicSetup.ECategory category)
        {
            var data = instance.cinematicTestDataAdvanced;

            // The category comes from the creator's own field, not from the advanced test data.
            category = instance.category;
            
            var agency = new Agency
            {
                type = data.agencyType
            };
            var payload =Data.instance.payloads.FirstOrDefault(x=>x.id == data.payloadId);
            if (payload!=null)
            {
                payload = payload.Copy();
            }
            var vehicle = data.vehicleBuilder.Create();
            
            // Any mission state other than Success or Failure, including None and Intro, leaves
            // the mission Active.
            var result = Mission .EState.  Active;
            if (data.missionState== MissionStateValidator.EType.Success)
            {
                result =  Mission .EState.Successful;
            }
            else if (data.missionState== MissionStateValidator.EType.Failure)
            {
                result= Mission .EState.  Failed;
            }

            // An unknown template id passes null to the constructor; the result is never null, so
            // the check below tests its template instead.
            var templateInstance = new Data.MissionTemplateInstance ( Data.instance.missionTemplates.FirstOrDefault(x=>x.id == data.missionTemplateId));
            templateInstance.isRequestMission =   data.requestMissionType != Data.MissionTemplate.RequestMissionType.EType.None;

            // A joint mission is only set up when the friendly agency differs from Default.
            if (data.friendlyAgencyType!=Agency.Type.None)
            {
                templateInstance.jointMission = new Data.MissionTemplate.JointMission
                {
                    friendlyAgency = new Agency
                        {type = data.friendlyAgencyType}
                };
            }
            
            var mission = new Mission
            {
                agency = new Agency
                {
                    type = data.agencyType
                },
                
                templateInstance = templateInstance,
                requestMissionType = templateInstance.template == null ? default : templateInstance.template.requestMissionTypes.FirstOrDefault(x => x.type == data.requestMissionType)
                ,
                Payload = payload,
                vehicle =vehicle,
                currentPhaseIndex =  data.missionPhaseIndex,
                currentTaskIndex = data.missionTaskIndex,
                missionState =result,
            };
            
            // Phase and task indices are taken from the mission so MissionValidator sees the same
            // values the mission holds.
            return new CinematicData
            {
                agency = agency,
                mission = mission,
                currentPlanetaryBody = data.currentPlanetaryBody,
                nextPlanetaryBody = data.nextPlanetaryBody,
                cinematicAssetId = data.cinematicAssetId,
                payload = payload,
                vehicle = vehicle,
                launchState = data.launchState,
                launchRequirement = data.launchRequirement,
                missionState = data.missionState,
                phaseIndex =  mission.currentPhaseIndex,
                taskIndex = mission.currentTaskIndex,
            };
        }
        #endregion
        
        [System.Serializable]
        private class CinematicEditorDataBasic
        {
            public Agency.Type agencyType;
            public Data.PlanetaryBody planetaryBody;
            
            [Popup("GetCinematicAssetIds", null, true)]
            public string cinematicAssetId;
            [Popup("GetPayloadIds", null, true)]
            public string payloadId;
            
            private IEnumerable< string> GetCinematicAssetIds()
            {
                return  DataUtility.GetCinematicAssetIds( ModuleView.EType.Base);
            }
            private IEnumerable<string> GetPayloadIds()
            {
                return DataUtility.GetPayloadIds();
            }
        }
        
        [System.Serializable]
        private class CinematicEditorDataAdvanced
        {
            public Agency.Type agencyType;
            
            [Popup("GetMissionTemplateIds", null, true)]
            public string missionTemplateId;
            
            /// <summary>
            /// The request type is only editable once a template id is chosen, since the popup
            /// lists that template's types.
            /// </summary>
            [EnableIf(nameof(IsMissionTemplateValid), order =0)]
            [Popup(nameof(GetRequestMissionTypes), order = 1)]
            public Data.MissionTemplate.RequestMissionType.EType requestMissionType;

            public Agency.Type friendlyAgencyType;
            
            public int missionPhaseIndex;
            public int missionTaskIndex;

            public Data.PlanetaryBody currentPlanetaryBody;
            public Data.PlanetaryBody nextPlanetaryBody;

            [Popup("GetPayloadIds", null, true)]
            public string payloadId;
            public VehicleUtility.VehicleBuilder vehicleBuilder;

            [Popup("GetCinematicAssetIds", null, true)]
            public string cinematicAssetId;

            public LaunchRequirementValidator.EType launchRequirement;
            public LaunchStateValidator.EType launchState;
            public MissionStateValidator.EType missionState;
            
            private IEnumerable<string> GetMissionTemplateIds()
            {
                return DataUtility.GetMissionTemplateIds ();
            }
            
            private bool IsMissionTemplateValid()
            {
                return !(string.IsNullOrEmpty (missionTemplateId));
            }
            
            private IEnumerable<Data.MissionTemplate.RequestMissionType.EType> GetRequestMissionTypes()
            {
                var mission = Data.instance.missionTemplates.FirstOrDefault(x => x.id == missionTemplateId);

                if (mission ==null)
                    yield break;
                
                foreach (var val in mission.requestMissionTypes)
                    yield return val.type;
            }
            
            private IEnumerable<string> GetPayloadIds()
            {
                // With a template chosen, only its default payloads are offered; otherwise every
                // payload id is.
                var id = missionTemplateId;
                var mission = Data.instance.missionTemplates.FirstOrDefault(x => x.id == id);

                if (mission!=null)
                {
                    return mission.GetAllDefaultPayloadIds();
                }
                
                return DataUtility.GetPayloadIds();
            }
            
            private IEnumerable<string> GetCinematicAssetIds()
            {
                return  DataUtility.GetCinematicAssetIds( ModuleView.EType.Base);
            }
        }

        public enum ECinematicDataType
        {
            Basic,
            Advanced,
        }
    }
}
