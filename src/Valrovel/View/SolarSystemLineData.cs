/*
 * A scene singleton holding inspector-set line styles, end-cap settings, active and inactive
 * colours, and a fade duration for solar system lines. It also maps agency types to launch markers
 * and mission ids to mission paths. Those lookups are empty until Initialise scans the scene for
 * launch and mission objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

namespace Valrovel.View
{
    public class SolarSystemLineData : MonoBehaviourSingleton<SolarSystemLineData>
    {
        [Serializable]
        public class LineData
        {
            /// <summary>
            /// Clamped by the inspector to the range 0 to 1.
            /// </summary>
            [Range(0f, 1f)] public float offset = 0.1f;
            public float width;
            public Texture2D texture = null;
            public Material material = null;
        }
        [Serializable]
        public class DynamicLineData : LineData
        {
            /// <summary>
            /// Adds a duration to the static line settings.
            /// </summary>
            public float animationDuration;
        }
        [Serializable]
        public class LineCapData
        {
            /// <summary>
            /// A value pair for a line's front and back caps.
            /// </summary>
            [Serializable]
            public struct FrontBackFloat
            {
                public float front;
                public float back;
            }

            public bool enabled;
            public string id;
            /// <summary>
            /// A Vectrosity end-cap mode.
            /// </summary>
            public EndCap type;
            public Texture2D texture;
            public FrontBackFloat offset;
            public FrontBackFloat scale;
        }

        [Header("Lines")]
        public LineData planetaryBodyLines = null;
        public LineData activityLines = null;
        public LineData spaceStationLines = null;
        public LineData planetaryBaseLines = null;
        public DynamicLineData missionLines = null;
        [Header("Line Caps")]
        public LineCapData activityLineCaps = null;
        public LineCapData spaceStationLineCaps = null;
        public LineCapData planetaryBaseLineCaps = null;
        public LineCapData missionCaps = null;

        [Header("Colours")]
        public Color activeColour;
        public Color inactiveColour;

        [Header("Misc")]
        public float fadeDuration;

        /// <summary>
        /// Both dictionaries are filled only by SetupMissionLookups.
        /// </summary>
        private Dictionary<Agency.Type, SolarSystemAgencyLaunch> agencyLaunchLookup = new Dictionary<Agency.Type, SolarSystemAgencyLaunch>();
        private Dictionary<string, SolarSystemMissionPath> missionPathLookup = new Dictionary<string, SolarSystemMissionPath>();

        public override void Initialise()
        {
            SetupMissionLookups();
        }

        private void SetupMissionLookups()
        {
            // FindObjectsOfType without arguments returns only active objects, so inactive launch
            // markers are not indexed.
            var launchSites = FindObjectsOfType<SolarSystemAgencyLaunch>();
            foreach (var launchSite in launchSites)
            {
                // for each mission and each task, the FROM is the launch. The TO can be a planet body or an orbital position/line
                agencyLaunchLookup[launchSite.AgencyType] = launchSite;
            }

            var missions = FindObjectsOfType<SolarSystemMissionPath>();
            foreach (var mission in missions)
            {
                // for each mission and each task, the FROM is the launch. The TO can be a planet body or an orbital position/line
                missionPathLookup[mission.MissionID] = mission;
            }

        }

        public bool TryGetAgencyLaunch(Agency.Type agencyType, out SolarSystemAgencyLaunch agencyLaunch)
        {
            return agencyLaunchLookup.TryGetValue(agencyType, out agencyLaunch);
        }

        public bool TryGetMissionPath(string missionID, out SolarSystemMissionPath missionPath)
        {
            // A null missionID makes Dictionary.TryGetValue throw ArgumentNullException.
            return missionPathLookup.TryGetValue(missionID, out missionPath);
        }
    }
}
