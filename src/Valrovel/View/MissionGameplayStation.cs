/*
 * Holds a station's optional shuttle models by key: EnableShuttle hides every listed shuttle and
 * then shows the one whose key matches, and ContainsShuttle reports whether such a key exists.
 */
using System;
using UnityEngine;

namespace Valrovel.View
{
    public class MissionGameplayStation : MonoBehaviour
    {
        public Shuttle[] shuttles;

        public bool ContainsShuttle(string vehicleID)
        {
            foreach (var s in shuttles)
            {
                if (s.key == vehicleID)
                {
                    return true;
                }
            }
            return false;
        }

        public void EnableShuttle(string key)
        {
            foreach (var s in shuttles)
            {
                s.obj.SetActive(false);
            }
            // Array.Find returns the first match, so with duplicate keys only the first is shown;
            // an unknown key leaves all hidden.
            var shuttle = Array.Find(shuttles, (s) => s.key == key);
            if (shuttle != null)
            {
                shuttle.obj.SetActive(true);
            }
        }

        [Serializable]
        public class Shuttle
        {
            public string key;
            public GameObject obj;
        }
    }
}
