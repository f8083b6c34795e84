/*
 * During Awake, assigns the AutosaveWarning_Generic string to the tag of the AutoLocalise
 * reference.
 */
using Valrovel.View;
using UnityEngine;

public class PlatformAutosaveMessage : MonoBehaviour
{
    public AutoLocalise autolocalise;
    
    void Awake()
    {
        autolocalise.tag = "AutosaveWarning_Generic";
    }
}
