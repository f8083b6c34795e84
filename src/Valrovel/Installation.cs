/*
 * Holds serializable configuration for one installation: its id, its lifetime, upkeep, science and
 * support figures, prerequisite milestone ids, and per-agency display settings. The two lookup
 * methods pick the localisation record whose agency matches the given type and return one of its
 * strings.
 */
using System;
using UnityEngine;
using Valrovel;
using static Valrovel.Data.Event;

namespace Valrovel {
    [Serializable]
    public class Installation {
        public string id;
        public Data data;
        public string[] milestoneDependencies;
        public Localisations[] localisations;

        [Serializable]
        public struct Data {
            [Tooltip ("The number of turns this installation will live for")]
            public int lifetime;
            [Tooltip ("The upkeep of having the installation per turn")]
            public int upkeep;
            [Tooltip ("The science rewarded each turn when installation active")]
            public int science;
            [Tooltip ("The support rewarded each turn when installation active")]
            public int support;
        }

        [Serializable]
        public struct Localisations {
            [Tooltip ("The agency type")]
            public Agency.Type agency;
            [Tooltip ("The localisation context for the space station")]
            public string context;
            [Tooltip ("The installation asset to display in the solar system")]
            public string stationAsset;
        }

        public string LocalisationContext (Agency.Type type) {
            if (localisations == null || localisations.Length == 0) return string.Empty;
            // Array.Find returns the first matching record. If none matches, it returns
            // default(Localisations), whose context is null, so callers get string.Empty when
            // there are no records but null when no record matches.
            return Array.Find (localisations, l => l.agency == type).context;
        }

        public string StationAsset (Agency.Type type) {
            if (localisations == null || localisations.Length == 0) return string.Empty;
            // Same lookup as LocalisationContext; an unmatched agency yields a null stationAsset.
            return Array.Find (localisations, l => l.agency == type).stationAsset;
        }

    }
}
