// Stand-in for the Cinemachine plug-in (Cinemachine.PostFX): the post-processing extension of a virtual camera.
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Cinemachine.PostFX
{
    public class CinemachinePostProcessing : MonoBehaviour
    {
        public PostProcessProfile m_Profile;
    }
}
