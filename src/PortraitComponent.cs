/*
 * Represents one portrait part. Its category and gender flags are set in the Inspector, and Reset
 * and OnValidate fill the Renderer reference from the same GameObject. IsGender tests the gender
 * flags through EnumUtility. SetTexture replaces the renderer's property block with a new one
 * holding only the given texture under _Textures.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class PortraitComponent : MonoBehaviour
{
    [SerializeField]
    private PortraitObject.ECategory category;
    [EnumFlag(null)]
    [SerializeField]
    private PortraitObject.EGender gender;
    [SerializeField]
    private Renderer renderer;

    public PortraitObject.ECategory Category
    {
        get { return category; }
    }

    public PortraitObject.EGender Gender
    {
        get { return gender; }
    }

    public bool IsCategory(PortraitObject.ECategory category)
    {
        return this.category == category;
    }

    public bool IsGender(PortraitObject.EGender gender)
    {
        return EnumUtility.HasFlag(gender, this.gender, EnumUtility.EnumType.Unity);
    }

    public void SetTexture(Texture texture)
    {
        var propertyBlock = new MaterialPropertyBlock();
        propertyBlock.SetTexture("_Textures", texture);
        renderer.SetPropertyBlock(propertyBlock);
    }

    private void Reset()
    {
        OnValidate();
    }

    private void OnValidate()
    {
        renderer = GetComponent<Renderer>();
    }
}
