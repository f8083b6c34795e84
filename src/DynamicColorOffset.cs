using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// <para>This script outputs the source on the scene view with the correct RGB channel offset.</para>
/// <para>Will obtain the shader reference and publish each one directly,</para>
/// <para>for quickly modifying the shader in the inspector.</para>
/// </summary>
public class DynamicColorOffset : MonoBehaviour
{
    /// <summary>
    /// <para>The render material that duplicates the source object</para>
    /// <para> and applies the RGB channel offset. </para>
    /// </summary>
    Material diffuseMap;

    // The amount the source object should offset from the original.
    [SerializeField] float offsetSizeR = 5;
    [SerializeField] float offsetSizeG = 5;
    [SerializeField] float offsetSizeB = 5;

    // The RGB channel offset rotation.
    [SerializeField][Range(0, 360)] float rotR;
    [SerializeField][Range(0, 360)] float rotG;
    [SerializeField][Range(0, 360)] float rotB;

    // Over all possitive opacity on the RGB channel.
    [SerializeField] float RGBAlpha = 1;
    
    // Update is called once per frame
    void Update()
    {
        // The material is looked up only in Start, so without a Renderer or Image this stays null
        // and Update does nothing.
        if (diffuseMap == null)
        {
            return;
        } else
        {
            // Set the shader variables
            // See shader for variable environment.
            diffuseMap.SetFloat("_RSize", offsetSizeR);
            diffuseMap.SetFloat("_GSize", offsetSizeG);
            diffuseMap.SetFloat("_BSize", offsetSizeB);

            diffuseMap.SetFloat("_Rrot", rotR);
            diffuseMap.SetFloat("_Grot", rotG);
            diffuseMap.SetFloat("_Brot", rotB);
            
            diffuseMap.SetFloat("_RGBalpha", RGBAlpha);
        }
    }
    
    void Start()
    {
        if (gameObject.GetComponent<Renderer>() != null)
        {
            // Renderer.material gives this object its own material instance, so these settings
            // don't touch the shared asset.
            if (diffuseMap == null)
                diffuseMap = gameObject.GetComponent<Renderer>().material;
        }
        else
        {
            // An Image is checked only when there is no Renderer.
            if (gameObject.GetComponent<Image>() && diffuseMap == null)
                diffuseMap = gameObject.GetComponent<Image>().material;
        }
    }
}
