/*
 * Positions a framing point above a vehicle by the height of a payload module and sizes the
 * Cinemachine target group to that module's bottom radius. Awake reads both values from the
 * payload view and passes them to SetCameraTargetGroup with zero time, so the first framing is
 * applied at once rather than tweened.
 */
using Valrovel.Gameplay;
using Valrovel.View;
using Cinemachine;
using DG.Tweening;
using UnityEngine;

namespace Code.Gameplay.Attach
{
    public class TestPayloadPresentation : MonoBehaviour
    {
        [Header("Framing")]

        [SerializeField]
        private Transform vehicleParent;

        [SerializeField]
        private Transform vehicleParentPeak;

        [Header("Payload")]

        [SerializeField]
        private ModuleView payloadView;

        [Header("Cinemachine")]

        [SerializeField]
        private CinemachineTargetGroup targetGroup;
        
        private float adjustFramingTimePayload = 0.5f;
        
        private void Awake()
        {
            float radius = payloadView.bottom.radius;
            float height = payloadView.Height;

            SetCameraTargetGroup(height, radius, 0f);
        }

        private void SetCameraTargetGroup(float height, float radius, float time)
        {
            var p = vehicleParent.position;
            p.y += height;

            // Any positive time tweens the peak linearly over adjustFramingTimePayload, while zero
            // or a negative time snaps it.
            if (time > 0)
                vehicleParentPeak.DOMove(p, adjustFramingTimePayload).SetEase(Ease.Linear);
            else
                vehicleParentPeak.position = p;

            for (int i = 0; i < targetGroup.m_Targets.Length; i++)
            {
                targetGroup.m_Targets[i].radius = radius;
            }
        }
    }
}
