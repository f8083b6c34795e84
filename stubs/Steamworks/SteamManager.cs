// Stand-in for the Steamworks.NET sample SteamManager and the SteamController the game calls (global namespace).
using System.Collections;
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    /// <summary>The API initialises only with a running Steam client, and there is none here: always false.</summary>
    public static bool Initialized => SteamAPI.IsSteamRunning();
}

/// <summary>The game's Steam session set-up, only started once SteamManager is initialised.</summary>
public class SteamController : MonoBehaviour
{
    public static SteamController instance { get; private set; }

    void Awake()
    {
        instance = this;
    }

    public IEnumerator Initialise()
    {
        yield break;
    }
}
