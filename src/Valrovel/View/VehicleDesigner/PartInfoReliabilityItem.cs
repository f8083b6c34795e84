/*
 * Shows a part's reliability as a slider plus a percentage label, or a placeholder text when there
 * is no value. It uses the same optional icon, supplementary value and tooltip handling as the
 * generic row. When no icon sprite is given, an inline Reliability sprite tag is put before the
 * label instead, so the row shows one reliability icon either way.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.VehicleDesigner
{
  using static Valrovel.Data;
  using Tutorial.Tooltips;

  public class PartInfoReliabilityItem : PartInfoBaseItem
  {
    [Header("Reliability")]
    [SerializeField]
    private VehicleStatsReliabilitySlider reliabilitySlider = null;
    [SerializeField]
    private TextSetter reliabilityText = null;

    [Header("Optional Icon")]
    [SerializeField]
    private Image icon = null;

    [Header("Supplementary")]
    [SerializeField]
    private GameObject supplementaryPlus = null;
    [SerializeField]
    private TextSetter supplementaryValue = null;

    public void Set(float reliability, Sprite iconSprite = null, TutorialTooltipData tooltipData = null)
    {
      // Reactivated on every Set because SetEmpty hides the slider.
      reliabilitySlider.gameObject.SetActive(true);
      reliabilitySlider.Set(reliability);

      // The tag is added only when there is no separate icon, so the icon never appears twice.
      string reliabilityIcon = iconSprite == null ? "<sprite name=Reliability> " : string.Empty;
      // The "{0:0%}" format multiplies by 100 and rounds to a whole percent, so 0.876 shows as
      // 88%.
      reliabilityText.text = reliabilityIcon + string.Format("{0:0%}", reliability);

      supplementaryPlus.SetActive(false);
      supplementaryValue.gameObject.SetActive(false);

      icon.gameObject.SetActive(iconSprite != null);
      if (iconSprite != null)
      {
        icon.sprite = iconSprite;
      }

      SetTooltipData(tooltipData);
    }

    public void Set(float reliability, string suppStr, Sprite iconSprite = null, TutorialTooltipData tooltipData = null)
    {
      reliabilitySlider.gameObject.SetActive(true);
      reliabilitySlider.Set(reliability);

      string reliabilityIcon = iconSprite == null ? "<sprite name=Reliability> " : string.Empty;
      reliabilityText.text = reliabilityIcon + string.Format("{0:0%}", reliability);

      supplementaryPlus.SetActive(true);
      supplementaryValue.text = suppStr;
      supplementaryValue.gameObject.SetActive(true);

      icon.gameObject.SetActive(iconSprite != null);
      if (iconSprite != null)
      {
        icon.sprite = iconSprite;
      }

      SetTooltipData(tooltipData);
    }

    /// <summary>
    /// The supplementary plus and value are not touched here, so they keep whatever visibility the
    /// last Set call gave them.
    /// </summary>
    public void SetEmpty(string emptyPlaceholderText, Sprite iconSprite = null, TutorialTooltipData tooltipData = null)
    {
      reliabilitySlider.gameObject.SetActive(false);

      // With no value there is nothing for the slider to show, so only the text line remains,
      // still prefixed by the inline icon when no sprite is passed.
      string reliabilityIcon = iconSprite == null ? "<sprite name=Reliability> " : string.Empty;
      reliabilityText.text = reliabilityIcon + emptyPlaceholderText;

      icon.gameObject.SetActive(iconSprite != null);
      if (iconSprite != null)
      {
        icon.sprite = iconSprite;
      }

      SetTooltipData(tooltipData);
    }
  }
}
