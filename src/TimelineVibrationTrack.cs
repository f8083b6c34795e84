/*
 * Timeline track that binds to an AudioVolumeGamepadVibrate, accepts AudioPlayableAsset clips and
 * mixes them with TimelineVibrationMixerBehaviour.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Valrovel.View.Cinematics;


[TrackBindingType(typeof(AudioVolumeGamepadVibrate))]
[TrackClipType (typeof (AudioPlayableAsset))]
[TrackColor (0.21f, 0.6f, 0.9f)]
public class TimelineVibrationTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        return ScriptPlayable<TimelineVibrationMixerBehaviour>.Create (graph, inputCount);
    }
}
