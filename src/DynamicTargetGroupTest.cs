/*
 * Builds a throwaway set of 1 to 6 capsule primitives, stacks them vertically from the world
 * origin and makes them the targets of a Cinemachine target group. RefreshTargets is the entry
 * point: it tears down any previous capsules, generates new ones, spaces them and then assigns
 * them. The cameraTargets field carries the current set between refreshes.
 */
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;

public class DynamicTargetGroupTest : MonoBehaviour
{
    [SerializeField]
    private CinemachineVirtualCamera virtualCam;

    [SerializeField]
    private CinemachineTargetGroup targetGroup;

    public float yOffset = 50f;

    private List<CinemachineTargetGroup.Target> cameraTargets;

    public void RefreshTargets()
    {
        if (cameraTargets != null && cameraTargets.Count > 0)
        {
            // The group is emptied before the capsules it references are destroyed.
            ClearTargetsFromGroup();
            DestroyCameraTargets(cameraTargets);
        }
        cameraTargets = GenerateCameraTargets();
        SetHeightOffsetsForTargets(cameraTargets);
        SetTargetsOnGroup(cameraTargets);
    }

    public List<CinemachineTargetGroup.Target> GenerateCameraTargets()
    {
        List<CinemachineTargetGroup.Target> targets = new List<CinemachineTargetGroup.Target>();
        // Integer Random.Range excludes the upper bound, so the count is 1 through 6.
        int number = UnityEngine.Random.Range(1, 7);

        for (int i = 0; i < number; i++)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            CinemachineTargetGroup.Target target = new CinemachineTargetGroup.Target() { target = go.transform, weight = 1f, radius = 1f };
            targets.Add(target);
        }

        return targets;
    }

    public void SetHeightOffsetsForTargets(List<CinemachineTargetGroup.Target> targets)
    {
        // Every capsule shares one random step, so three capsules with a step of 10 sit at y 0, 10
        // and 20.
        float yInc = UnityEngine.Random.Range(1f, yOffset);
        Vector3 yPos = Vector3.zero;

        for (int i = 0; i < targets.Count; i++)
        {
            targets[i].target.transform.position = yPos;
            yPos += new Vector3(0f, yInc, 0f);
        }
    }

    public void SetTargetsOnGroup(List<CinemachineTargetGroup.Target> targets)
    {
        targetGroup.m_Targets = targets.ToArray();
    }

    public void ClearTargetsFromGroup()
    {
        targetGroup.m_Targets = null;
    }

    public void DestroyCameraTargets(List<CinemachineTargetGroup.Target> targets)
    {
        foreach (var t in targets)
        {
            Destroy(t.target.gameObject);
        }
        cameraTargets.Clear();
    }
}
