/*
 * Fills one labelled row of the part info panel with a localised key, a value string, an optional
 * icon and an optional supplementary value shown after a plus marker. Each Set overload rewrites
 * every element it shows, so a pooled row reused for another part carries over nothing visible
 * from its last use.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.VehicleDesigner
{
  using static Valrovel.Data;
  using Tutorial.Tooltips;

  public class PartInfoGenericItem : PartInfoBaseItem
  {
    [Header("Text")]
    [SerializeField]
    private AutoLocalise key = null;
    [SerializeField]
    private TextSetter value = null;

    [Header("Optional Icons")]
    [SerializeField]
    private Image icon = null;

    [Header("Supplementary")]
    [SerializeField]
    private GameObject supplementaryPlus = null;
    [SerializeField]
    private TextSetter supplementaryValue = null;

    [Header("Layout")]
    [SerializeField]
    private LayoutElement layoutElement = null;

    /// <summary>
    /// Sets only the minimum height, so the layout can still grow the row past this size.
    /// </summary>
    public void SetLayoutSize(float size)
    {
      layoutElement.minHeight = size;
    }

    public void Set(string autoLocaliseTag, string valueStr, int indent = 0, Sprite iconSprite = null, TutorialTooltipData tooltipData = null)
    {
      key.tag = autoLocaliseTag;
      value.text = valueStr;
      key.LeftPadding(indent);

      // Both supplementary elements are hidden here, so a row last filled by the three-string
      // overload loses its extra value.
      supplementaryPlus.SetActive(false);
      supplementaryValue.gameObject.SetActive(false);

      // The icon is shown only when a sprite is given; with null the old sprite stays assigned but
      // hidden.
      icon.gameObject.SetActive(iconSprite != null);
      if (iconSprite != null)
      {
        icon.sprite = iconSprite;
      }

      SetTooltipData(tooltipData);
    }

    public void Set(string autoLocaliseTag, string valueStr, string suppStr, int indent = 0, Sprite iconSprite = null, TutorialTooltipData tooltipData = null)
    {
      key.tag = autoLocaliseTag;
      value.text = valueStr;
      key.LeftPadding(indent);

      supplementaryPlus.SetActive(true);
      supplementaryValue.text = suppStr;
      supplementaryValue.gameObject.SetActive(true);

      icon.gameObject.SetActive(iconSprite != null);
      if (iconSprite != null)
      {
        icon.sprite = iconSprite;
      }

      // Here a null tooltip skips SetTooltipData entirely, whereas the shorter overload passes
      // null through.
      if (tooltipData != null)
      {
        SetTooltipData(tooltipData);
      }
    }

    public void SetValueColor(Color c)
    {
      value.color = c;
    }
  }
}
