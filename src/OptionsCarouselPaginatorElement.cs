/*
 * Shows or hides a paginator element's highlight object.
 */
using UnityEngine;

public class OptionsCarouselPaginatorElement : MonoBehaviour
{
    [SerializeField] GameObject highlight;

    public void SetHighlightActive(bool active)
    {
        highlight.SetActive(active);
    }
}
