/*
 * Builds CinematicData from values entered in the inspector and, when the on-screen button is
 * pressed, lists the scene name of each setup that CinematicSetupCreator.GetValidSetups returns
 * for the chosen category. The hidden scene path list is refilled from
 * CinematicSetupCreator.CinematicScenePaths whenever the component is reset or validated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Valrovel;
using Valrovel.View.Cinematics;

public class CinematicsTest : MonoBehaviour
{
    [SerializeField]
    private CinematicSetup.ECategory category;

    [SerializeField]
    private CinematicEditorData cinematicEditorData;

    [HideInInspector]
    [DisabledIf(true)]
    [SerializeField]
    private List<string> cinematicSceneNames;

    /// <summary>
    /// Holds the result lines from the last button press between frames, because OnGUI redraws them
    /// on every call.
    /// </summary>
    private List<string> setupInfo = new List<string>();

    void Reset()
    {
        RefreshScenes();
    }

    void OnValidate()
    {
        RefreshScenes();
    }

    void RefreshScenes()
    {
        // Clearing first stops repeated validation from piling up duplicate paths.
        cinematicSceneNames.Clear();
        foreach (var scenePath in CinematicSetupCreator.CinematicScenePaths)
        {
            cinematicSceneNames.Add(scenePath);
        }
    }

    void OnGUI()
    {
        // The button is 200 px wide. The labels then widen to 500 px and stack 26 px apart (24
        // height plus a 2 gap), so the first label sits at y = 36.
        var rect = new Rect(20f, 10f, 200f, 24f);

        if (GUI.Button(rect, "Validate Cinematic Data"))
        {
            setupInfo.Clear();

            // The data is rebuilt on each press, so inspector edits take effect on the next press.
            foreach (var setup in CinematicSetupCreator.GetValidSetups(category, CinematicEditorData.CreateCinematicData(cinematicEditorData)))
            {
                setupInfo.Add("Cinematic Setup Found: " + setup.SceneName);
            }

            // Ensures at least one line of feedback when no setup matches.
            if (setupInfo.Count == 0)
            {
                setupInfo.Add("Cinematic Setup Not Found");
            }
        }

        rect.width = 500f;

        foreach (var info in setupInfo)
        {
            rect.y += rect.height + 2f;
            GUI.Label(rect, info);
        }
    }

    [Serializable]
    private struct CinematicEditorData
    {
        [Space]
        public Agency.Type agencyType;

        /// <summary>
        /// Popup names the method below that supplies the choices.
        /// </summary>
        [Popup("GetMissionTemplateIds", null, false)]
        public string missionTemplateId;

        public int missionPhaseIndex;

        public Data.PlanetaryBody currentPlanetaryBody;
        public Data.PlanetaryBody nextPlanetaryBody;

        [Popup("GetPayloadIds", null, false)]
        public string payloadId;

        [Popup("GetCinematicAssetIds", null, false)]
        public string cinematicAssetId;

        public LaunchRequirementValidator.EType launchRequirement;
        public LaunchStateValidator.EType launchState;
        public MissionStateValidator.EType missionState;

        IEnumerable<string> GetMissionTemplateIds()
        {
            return DataUtility.GetMissionTemplateIds();
        }

        IEnumerable<string> GetPayloadIds()
        {
            return DataUtility.GetPayloadIds();
        }

        IEnumerable<string> GetCinematicAssetIds()
        {
            // Passes the default ModuleView.EType value as the argument.
            return DataUtility.GetCinematicAssetIds(default(Valrovel.View.ModuleView.EType));
        }

        public static CinematicData CreateCinematicData(CinematicEditorData data)
        {
            var agency = new Agency { type = data.agencyType };

            // An id with no match leaves payload null; otherwise the data holds the result of
            // payload.Copy() instead of the listed entry.
            var payload = Data.instance.payloads.FirstOrDefault(x => x.id == data.payloadId);
            if (payload != null)
            {
                payload = payload.Copy();
            }

            Vehicle vehicle = null;

            // Success maps to Successful and Failure to Failed; any other validator value leaves
            // the mission Active.
            var missionState = Mission.EState.Active;
            if (data.missionState == MissionStateValidator.EType.Success)
            {
                missionState = Mission.EState.Successful;
            }
            else if (data.missionState == MissionStateValidator.EType.Failure)
            {
                missionState = Mission.EState.Failed;
            }

            // The mission gets its own Agency instance, with the same type as the one returned in
            // the data; vehicle stays null in both.
            var mission = new Mission
            {
                agency = new Agency { type = data.agencyType },
                templateInstance = new Data.MissionTemplateInstance(Data.instance.missionTemplates.FirstOrDefault(x => x.id == data.missionTemplateId)),
                Payload = payload,
                vehicle = vehicle,
                currentPhaseIndex = data.missionPhaseIndex,
                missionState = missionState
            };

            return new CinematicData
            {
                agency = agency,
                mission = mission,
                currentPlanetaryBody = data.currentPlanetaryBody,
                nextPlanetaryBody = data.nextPlanetaryBody,
                payload = payload,
                vehicle = vehicle,
                launchState = data.launchState,
                launchRequirement = data.launchRequirement,
                missionState = data.missionState
            };
        }
    }
}
