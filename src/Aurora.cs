/*
 * Scrolls the main texture of this renderer's material every frame at 0.1 units per second
 * vertically and a third of that horizontally; reversed flips the direction.
 */
using UnityEngine;

public class Aurora : MonoBehaviour
{
    private Material aMaterial;
    private float offset;
    public bool reversed;

    private void Awake()
    {
        aMaterial = GetComponent<Renderer>().material;
    }

    private void Update()
    {
        if (!reversed)
            offset += 0.1f * Time.deltaTime;
        else
            offset -= 0.1f * Time.deltaTime;

        aMaterial.SetTextureOffset("_MainTex", new Vector2(offset / 3f, offset));
    }
}
