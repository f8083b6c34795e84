using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using UnityEngine.Audio;

/// <summary>
/// Mixer for the vibration track: hands each weighted input's audio clip and the track time to the
/// bound vibrator.
/// </summary>
public class TimelineVibrationMixerBehaviour : PlayableBehaviour
{
    private float[] audioData = new float[2048];

    override public void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        AudioVolumeGamepadVibrate trackBindVibrationAudioClip = playerData as AudioVolumeGamepadVibrate;

        // Nothing is bound, so no clip is forwarded.
        if (!trackBindVibrationAudioClip)
            return;

        int inputCount = playable.GetInputCount();
        for (int i = 0; i < inputCount; i++)
        {
            float inputWeight = playable.GetInputWeight(i);
            AudioClipPlayable inputPlayable = (AudioClipPlayable)playable.GetInput(i);
            AudioClip currentClip = inputPlayable.GetClip();
            if (inputWeight > 0f)
                trackBindVibrationAudioClip.SetClip(currentClip, playable.GetTime<Playable>());
        }
    }
}
