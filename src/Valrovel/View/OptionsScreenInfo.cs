/*
 * Read-only options entry that shows text passed to Setup. It has no value, so its restore and
 * record members do nothing and HasChanged always returns false.
 */
using UnityEngine;

namespace Valrovel.View
{
  public class OptionsScreenInfo : OptionsScreenInteractable
  {
    [SpaceAttribute]
    [SerializeField]
    private TextSetter infoTextSetter = null;

    public void Setup(string text)
    {
      infoTextSetter.text = text;
    }

    public override void RestoreDefault()
    {
    }

    public override void RecordPrevious()
    {
    }

    public override void RestorePrevious()
    {
    }

    public override bool HasChanged()
    {
      return false;
    }
  }
}
