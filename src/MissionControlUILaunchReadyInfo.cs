/*
 * Sets the Animator's Crossfade bool to true for Milestone missions and false for Request
 * missions, both when Type is assigned and whenever the object is enabled.
 */
using UnityEngine;
using DG.Tweening;
using Valrovel.View;
using Valrovel.Gameplay;

public class MissionControlUILaunchReadyInfo : MonoBehaviour
{
    public enum MissionType
    {
        Milestone,
        Request,
    }

    [Header("Crossfade")]
    public MissionType missionType;

    [SerializeField]
    private Animator crossfadeAnimator;

    public MissionType Type
    {
        set
        {
            missionType = value;
            CrossFade();
        }

        get => missionType;
    }

    public void OnEnable()
    {
        CrossFade();
    }

    private void CrossFade()
    {
        crossfadeAnimator.SetBool("Crossfade", missionType == MissionType.Milestone);
    }
}
