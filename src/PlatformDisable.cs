/*
 * When disablePC is set, deactivates its GameObject during Awake, so the object starts out hidden.
 */
using UnityEngine;

public class PlatformDisable : MonoBehaviour
{
    public bool disablePC = false;
    public bool disableSwitch = false;
    public bool disablePS4 = false;
    public bool disableXboxOne = false;
    public bool disableConsoleReleaseBuild = false;

    void Awake()
    {
        if (disablePC)
        {
            gameObject.SetActive(false);
        }
    }
}
