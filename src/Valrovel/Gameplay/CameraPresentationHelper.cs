/*
 * Describes how an object is framed by a presentation camera: top and bottom nodes give its
 * height, node radii give its size, and an optional pivot re-anchors its local position. Height
 * and MaxRadius recompute on each read and store their results in the public height and radius
 * fields, which OnValidate refreshes. SetCameraTargetGroup turns cameraTargets into Cinemachine
 * targets scaled by local y scale.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Cinemachine;
using Valrovel.Gameplay;

namespace Valrovel.Gameplay
{
    [Serializable]
    public class CameraPresentationHelper : MonoBehaviour
    {
        [Header("Presentation Pivot")]

        [SerializeField]
        private CameraPresentationPivot pivot;

        [Header("Height & Radius Nodes")]

        [SerializeField]
        public CameraPresentationNode top;

        [SerializeField]
        public CameraPresentationNode bottom;

        [SerializeField]
        private CameraPresentationNode[] cameraTargets;

        [Space]
        public float height;

        public float radius;

        [Space]
        public bool hasDOFOverride;

        public float dofApertureOverride;

        public float Height
        {
            get
            {
                // Any exception, such as an unassigned top or bottom node, returns 0 and leaves
                // the height field unchanged.
                try
                {
                    height = Vector3.Distance(top.transform.position, bottom.transform.position);
                    return height;
                }
                catch
                {
                    return 0;
                }
            }
        }

        public float MaxRadius
        {
            get
            {
                try
                {
                    // Radii are scaled by localScale.y. Top 2, bottom 3 and scale 0.5 give 1.5,
                    // and a camera target of radius 4 then raises it to 2.
                    radius = Mathf.Max(top.radius, bottom.radius) * transform.localScale.y;
                    if (cameraTargets != null && cameraTargets.Length > 0)
                    {

                        foreach (var t in cameraTargets)
                        {
                            radius = Mathf.Max(radius, t.radius * transform.localScale.y);
                        }
                    }
                    return radius;
                }
                catch
                {
                    return 0f;
                }
            }
        }

        public CameraPresentationNode[] CameraTargets
        {
            get
            {
                if (cameraTargets != null && cameraTargets.Length > 0)
                {
                    return cameraTargets;
                }
                // An empty array is reported as null, the same as an unassigned one.
                return null;
            }
        }

        public Transform Bottom
        {
            get
            {
                return bottom.transform;
            }
        }

        public Transform Top
        {
            get
            {
                return top.transform;
            }
        }

        private void OnValidate()
        {
            if (top != null && bottom != null)
            {
                if (top.transform && bottom.transform)
                {
                    // These reads are kept only for their side effect of updating the serialized
                    // height and radius fields.
                    float h = Height;
                }

                float r = MaxRadius;
            }
        }

        [ContextMenu("Set Custom Pivot")]
        public void SetLocalPositionToPresentationPivot()
        {
            if (pivot)
            {
                transform.localRotation = pivot.transform.localRotation;
                transform.localPosition = Vector3.zero;

                // Once zeroed, the offset is minus the pivot's local position times scale x. A
                // pivot at (0, 2, 0) with scale 0.5 gives (0, -1, 0) before TransformDirection
                // rotates it.
                Vector3 offset = (transform.localPosition - pivot.transform.localPosition) * transform.localScale.x;

                offset = transform.TransformDirection(offset);

                transform.localPosition += offset;
            }
        }

        public void SetCameraTargetGroup(CinemachineTargetGroup targetGroup, float extraRadius = 0f)
        {
            targetGroup.m_Targets = null;

            List<CinemachineTargetGroup.Target> targetList = new List<CinemachineTargetGroup.Target>();

            // cameraTargets must be assigned, because foreach over null throws, and an empty array
            // leaves the group with no targets.
            foreach (CameraPresentationNode node in cameraTargets)
            {
                // extraRadius is added before scaling, so radius 2, extra 1 and scale 0.5 give
                // 1.5.
                CinemachineTargetGroup.Target t = new CinemachineTargetGroup.Target() { target = node.transform, weight = 1, radius = (node.radius + extraRadius) * transform.localScale.y };
                targetList.Add(t);
            }

            targetGroup.m_Targets = targetList.ToArray();
        }
    }
}
