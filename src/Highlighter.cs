/*
 * Drives a highlight effect. An Animator bool switches it on and off, and Update pushes a shared
 * MaterialPropertyBlock to the renderers with glow and pulse colors and a time counting unscaled
 * seconds since the last activation. InitializeHighlighter has to run before any properties reach
 * the renderers, because SetMaterialProperties returns early until the block exists. A sphere
 * collider supplies a world-space center and radius, and the SelectableBounds methods size that
 * collider and the scale root from another object's bounds.
 */
using UnityEngine;

/// Stores references to the highlight object's components and drives its material properties
public class Highlighter : MonoBehaviour
{
    public GameObject scaleRoot;

    public Animator animator;

    [Header("Collider")]
    public SphereCollider collider;
    public float colliderScale;

    [Header("Material Properties")]
    public Color glowColor;
    public Color pulseColor;

    [Header("Renderers")]
    public Renderer[] renderers;


    public Vector3 center
    {
        get
        {
            if (collider == null) return Vector3.zero;
            return collider.transform.TransformPoint(collider.center);
        }
    }

    /// Radius calculated using largest component of scale
    public float radius
    {
        get
        {
            if (collider == null) return 0;
            Vector3 scale = collider.transform.lossyScale;
            // Using the largest axis keeps the sphere covering non-uniform scaling; for example, a
            // scale of (1,2,3) with a radius of 0.5 gives 1.5.
            return Mathf.Max(scale.x, scale.y, scale.z) * collider.radius;
        }
    }

    public void SetActive(bool active)
    {
        // Calls made before the Animator is initialized are ignored.
        if (!animator.isInitialized) return;
        // Activation only sets a flag; Update zeroes highlightTime on its next frame so the pulse
        // restarts.
        if(active) resetHighlightTime = true;
        animator.SetBool("Highlight", active);
    }

    public bool IsActive()
    {
        if (!animator.isInitialized) return false;
        return animator.GetBool("Highlight");
    }

    MaterialPropertyBlock mBlock;
    Bounds cachedBounds;

    bool isInitialised;

    public void InitializeHighlighter()
    {
        // Repeated calls are ignored, so the bounds and property block are built once.
        if(isInitialised) return;
        
        CalculateHighlightBounds();

        mBlock = new MaterialPropertyBlock();

        SetMaterialProperties();

        isInitialised = true;
    }

    public void SetMaterialProperties()
    {
        if (mBlock == null) return;
        mBlock.SetColor("_GlowColor", glowColor);
        mBlock.SetColor("_PulseColor", pulseColor);
        mBlock.SetFloat("_HighlightTime", highlightTime);
        for(int i =0; i < renderers.Length;i++)
        {
            renderers[i].SetPropertyBlock(mBlock);
        }
    }
    float highlightTime;
    bool resetHighlightTime;
    void Update()
    {
        if(resetHighlightTime)
        {
            highlightTime = 0;
            resetHighlightTime = false;
        }
        // Unscaled time keeps the pulse advancing even when Time.timeScale is zero.
        highlightTime += Time.unscaledDeltaTime;
        SetMaterialProperties();
    }

    public void SetColliderRadiusBySelectableBounds(Bounds selectableBounds)
    {
        // For example, extents.y of 2 gives a radius of 2.1.
        collider.radius = selectableBounds.extents.y * 1.05f; // encapsulate slightly larger bounds
    }

    //Scales the scale root gameobject by given bounds.
    public void SetScaleBySelectableBounds(Bounds selectableBounds)
    {
        // For example, extents.y of 4 gives a uniform scale of 2.
        scaleRoot.transform.localScale = Vector3.one * (selectableBounds.extents.y * 0.5f);
    }

    //Encapsulates the bounds of all renderers.
    public void CalculateHighlightBounds()
    {
        cachedBounds.size = Vector3.zero;

        if (renderers != null && renderers.Length > 0)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];

                cachedBounds.Encapsulate(renderer.bounds);
            }
        }
    }
}
