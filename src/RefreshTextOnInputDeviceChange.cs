using Valrovel.View;
using TMPro;
using UnityEngine;

/// <summary>
/// Refreshes a UIWidget / Text on input device change.
///
/// Note: This is needed for UniString, because it buffers results over frames.
/// </summary>
public class RefreshTextOnInputDeviceChange : MonoBehaviour
{
    /// <summary>
    /// Fetched lazily on first refresh and cached afterwards.
    /// </summary>
    TextMeshProUGUI text;

    void OnEnable()
    {
        // Subscribes on enable and unsubscribes on disable, so a disabled object is not refreshed.
        MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.OnSourceSwitched += Refresh;
    }

    void OnDisable()
    {
        MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.OnSourceSwitched -= Refresh;
    }

    void Refresh(ActiveInputDeviceTracker.SourceType type)
    {
        if (text == null)
        {
            text = GetComponent<TextMeshProUGUI>();
        }
        if (text)
        {
            var textContent = text.text;
            // Setting empty then back forces a real change; assigning the same string alone may
            // not trigger a rebuild.
            text.text = ""; //needed for unistring to buffer a new result. 
            text.text = textContent;
        }
    }
}
