// Stand-in for the Steamworks.NET bindings (Steamworks): the Steam client is not part of this build, so the API never initialises.
using System;

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>There is no Steam client to connect to.</summary>
        public static bool Init() => false;

        public static bool IsSteamRunning() => false;
    }

    public static class SteamFriends
    {
        /// <summary>Fails as the API does when Steam is not initialised; callers fall back to a browser.</summary>
        public static void ActivateGameOverlayToWebPage(string url)
        {
            throw new InvalidOperationException("Steamworks is not initialized.");
        }
    }
}
