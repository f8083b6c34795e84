/*
 * Drives the depth-of-field aperture of a Cinemachine virtual camera's post-processing profile
 * from the serialized slider each frame. Awake caches the camera, its post-processing extension
 * and that extension's profile. Update writes the aperture into the cached profile, then hands the
 * extension a fresh copy of it and destroys the previous copy.
 */
using Cinemachine.PostFX;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class TestAperture : MonoBehaviour
{
    public Cinemachine.CinemachineBrain brain;
    [Range(0f, 1f), SerializeField] private float aperture;
    private Cinemachine.CinemachineVirtualCamera vcam;

    private CinemachinePostProcessing extension;

    private PostProcessProfile profile;

    private void Awake()
    {
        // The camera and its extension must sit on this same GameObject, or Awake leaves null
        // references for Update.
        vcam = GetComponent<Cinemachine.CinemachineVirtualCamera>();
        extension = vcam.GetComponent<CinemachinePostProcessing>();
        profile = vcam.GetComponent<CinemachinePostProcessing>().m_Profile;
    }

    private void Update()
    {
        if (profile.TryGetSettings<DepthOfField>(out var depth))
        {
            depth.aperture.Override(aperture);
        }
        // The cached source profile is kept; only copies handed out by earlier Update calls are
        // destroyed, so one copy exists at a time.
        if (extension.m_Profile != null && extension.m_Profile != profile) Destroy(extension.m_Profile);
        extension.m_Profile = Instantiate(profile);
        profile.isDirty = true;
    }
}
