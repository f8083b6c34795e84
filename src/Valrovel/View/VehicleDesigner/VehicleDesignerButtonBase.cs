/*
 * Styles a button that sits in a row of segmented buttons, choosing background and highlight
 * sprites by its position: first, middle, last or single. The highlighter reuses the background
 * sprite so its shape matches, while the frame has its own sprite for each position.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.VehicleDesigner
{
  public class VehicleDesignerButtonBase : MonoBehaviour
  {
    /// <summary>
    /// Position within a group of adjacent buttons, which decides the end shapes of its sprites.
    /// </summary>
    public enum ButtonPosition { First, Middle, Last, Single };

    [Header("Image")]
    [SerializeField]
    private Image background = null;
    [SerializeField]
    private Image highlighter = null;
    [SerializeField]
    private Image highlightFrame = null;

    [Header("Sprites")]
    [SerializeField]
    private Sprite firstBg = null;
    [SerializeField]
    private Sprite firstHighlightFrame = null;
    [Space]
    [SerializeField]
    private Sprite middleBg = null;
    [SerializeField]
    private Sprite middleHighlightFrame = null;
    [Space]
    [SerializeField]
    private Sprite lastBg = null;
    [SerializeField]
    private Sprite lastHighlightFrame = null;
    [Space]
    [SerializeField]
    private Sprite singleBG = null;
    [SerializeField]
    private Sprite singleHighlightFrame = null;

    /// <summary>
    /// Changes only the tint; the sprites come from SetBackgroundSprites.
    /// </summary>
    public void SetBackgroundColor(Color color)
    {
      background.color = color;
    }

    public void SetBackgroundSprites(ButtonPosition spriteSet)
    {
      // Each case sets all three images together, so they never mix shapes from different
      // positions. The default branch leaves them unchanged for values outside the enum.
      switch (spriteSet)
      {
        default: break;

        case ButtonPosition.First:
          {
            background.sprite = firstBg;
            highlighter.sprite = firstBg;
            highlightFrame.sprite = firstHighlightFrame;
          }
          break;

        case ButtonPosition.Middle:
          {
            background.sprite = middleBg;
            highlighter.sprite = middleBg;
            highlightFrame.sprite = middleHighlightFrame;
          }
          break;

        case ButtonPosition.Last:
          {
            background.sprite = lastBg;
            highlighter.sprite = lastBg;
            highlightFrame.sprite = lastHighlightFrame;
          }
          break;

        case ButtonPosition.Single:
          {
            background.sprite = singleBG;
            highlighter.sprite = singleBG;
            highlightFrame.sprite = singleHighlightFrame;
          }
          break;
      }
    }
  }
}
