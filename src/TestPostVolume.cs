/*
 * Pushes the serialized aperture into the depth-of-field settings of this object's
 * PostProcessVolume profile every frame, once Refresh has cached that profile, either from the
 * context menu or by a call.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class TestPostVolume : MonoBehaviour
{
    public Cinemachine.CinemachineBrain brain;
    [Range(0f, 1f), SerializeField] private float aperture;

    private PostProcessProfile profile;

    private bool initialised;

    [ContextMenu("Refresh")]
    public void Refresh()
    {
        var volume = GetComponent<PostProcessVolume>();
        profile = volume.profile;

        initialised = true;
    }
    
    private void Update()
    {
        // Before Refresh runs, profile is null, so Update does nothing.
        if (!initialised) return;
        
        if (profile.TryGetSettings<DepthOfField>(out var depth))
        {
            depth.aperture.Override(aperture);
        }
        profile.isDirty = true;
    }
}
