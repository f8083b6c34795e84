using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Plays the UI sounds of a button: one on hover, and on select the positive sound if the button
/// could be used or the negative one if not.
/// </summary>
public class ButtonAudio : MonoBehaviour, IPointerEnterHandler
{
    public AudioClipId hoverClip = AudioClipId.UI_SFX_Highlight;
    public AudioClipId selectClipPositive = AudioClipId.UI_SFX_PositiveSelect;
    public AudioClipId selectClipNegative = AudioClipId.UI_SFX_Backup;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (enabled)
        {
            Play(hoverClip);
        }
    }

    public void Select(bool positive = true)
    {
        if (enabled)
        {
            Play(positive ? selectClipPositive : selectClipNegative);
        }
    }

    private static void Play(AudioClipId clip)
    {
        if (clip != AudioClipId.None)
        {
            AudioManager.Instance.Play(clip);
        }
    }
}
