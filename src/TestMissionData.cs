/*
 * Inspector component holding a mission template, with a Regenerate entry in its context menu.
 */
using static Valrovel.Data;
using UnityEngine;

public class TestMissionData : MonoBehaviour
{
    public MissionTemplate missionTemplate;

    [ContextMenu("Regenerate")]
    public void Regenerate()
    {
        
    }
}
