/*
 * Shows one pooled marker per carousel value and highlights the marker at the selected index.
 * Setup creates the pooler on first use, frees every marker, and takes numValues markers again
 * before highlighting.
 */
using UnityEngine;

namespace Valrovel.View
{
  public class OptionsCarouselPaginator : MonoBehaviour
  {
    [SerializeField]
    private Transform optionParent = null;
    [SerializeField]
    private OptionsCarouselPaginatorElement optionElement = null;

    private SimplePooler<OptionsCarouselPaginatorElement> optionPooler;

    private bool initialised;

    public void Initialise()
    {
      optionPooler = new SimplePooler<OptionsCarouselPaginatorElement>(optionElement, optionParent, 4);

      initialised = true;
    }

    public void Setup(int numValues, int initialValue)
    {
      if (!initialised)
        Initialise();

      optionPooler.FreeAll();
      for (int i = 0; i < numValues; i++)
      {
        optionPooler.Get();
      }

      HighlightOption(initialValue);
    }

    public void HighlightOption(int value)
    {
      // A value outside 0 to count - 1 leaves every marker unhighlighted.
      for (int i = 0; i < optionPooler.Active.Count; i++)
      {
        optionPooler[i].SetHighlightActive(i == value);
      }
    }
  }
}
