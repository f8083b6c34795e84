/*
 * Editor context-menu helper that calls Refresh on the first MissionPathText in its children.
 */
using UnityEngine;

public class MissionPathUI : MonoBehaviour
{
    [ContextMenu("Refresh")]
    public void Refresh ()
    {
        MissionPathText pathText = GetComponentInChildren<MissionPathText>();
        if (pathText)
        {
            pathText.Refresh();
        }
    }
}
