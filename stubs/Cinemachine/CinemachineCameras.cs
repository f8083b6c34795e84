// Stand-in for the Cinemachine plug-in (Cinemachine): virtual cameras, their components and the brain.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    /// <summary>Base of the virtual cameras; enabled ones are known to the brain.</summary>
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        internal static readonly List<CinemachineVirtualCameraBase> active = new List<CinemachineVirtualCameraBase>();

        [SerializeField] int m_Priority = 10;

        public int Priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        protected virtual void OnEnable()
        {
            active.Remove(this);
            active.Add(this);
        }

        protected virtual void OnDisable()
        {
            active.Remove(this);
        }

        protected virtual void OnDestroy()
        {
            active.Remove(this);
        }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public Transform m_LookAt;

        /// <summary>The pipeline stages live as components beside the camera.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            return GetComponent<T>();
        }

        /// <summary>
        /// Returns an existing component of type T as it is. Cinemachine instead replaces whatever
        /// component holds the new one's pipeline stage.
        /// </summary>
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            var existing = GetComponent<T>();
            return existing != null ? existing : gameObject.AddComponent<T>();
        }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0, 0, -10);
        public float m_XDamping = 1;
        public float m_YDamping = 1;
        public float m_ZDamping = 1;
    }

    public class CinemachineFramingTransposer : CinemachineComponentBase
    {
        public float m_ScreenX = 0.5f;
        public float m_GroupFramingSize = 0.8f;
    }

    public class CinemachineHardLookAt : CinemachineComponentBase { }

    public class CinemachineTargetGroup : MonoBehaviour
    {
        [System.Serializable]
        public struct Target
        {
            public Transform target;
            public float weight;
            public float radius;
        }

        public Target[] m_Targets = new Target[0];
    }

    /// <summary>The camera's resulting state; FinalPosition is where the live camera stands.</summary>
    public struct CameraState
    {
        public Vector3 FinalPosition;
        public Quaternion FinalOrientation;
    }

    public class CinemachineBrain : MonoBehaviour
    {
        /// <summary>The enabled virtual camera with the highest Priority; the latest enabled wins a tie.</summary>
        public CinemachineVirtualCameraBase ActiveVirtualCamera
        {
            get
            {
                CinemachineVirtualCameraBase best = null;
                foreach (var cam in CinemachineVirtualCameraBase.active)
                {
                    if (cam != null && cam.isActiveAndEnabled && (best == null || cam.Priority >= best.Priority))
                        best = cam;
                }
                return best;
            }
        }

        /// <summary>
        /// Here the state is just the live virtual camera's own transform, with no blending and no
        /// pipeline stage moving it, unlike Cinemachine.
        /// </summary>
        public CameraState CurrentCameraState
        {
            get
            {
                var cam = ActiveVirtualCamera;
                var t = cam != null ? cam.transform : transform;
                return new CameraState { FinalPosition = t.position, FinalOrientation = t.rotation };
            }
        }
    }
}
