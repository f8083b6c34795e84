/*
 * Logs a message on start if SteamManager reports that Steam is initialised.
 */
using UnityEngine;

public class SteamTest : MonoBehaviour
{
    void Start()
    {
        if( SteamManager.Initialized )
        {
            Debug.Log("Steam success");
        }
    }
}
