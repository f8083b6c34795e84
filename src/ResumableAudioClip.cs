/*
 * Remembers one music clip id and the position where it was stopped, so replaying the same id
 * resumes there. Playing and stopping both go through AudioManager with 2-second fades. Playback
 * starts through PlayIfNotPlaying, so nothing happens, and the saved time is not applied, while
 * the id is still tracked. Those sources are not auto-managed, so they end only through Stop.
 */
using UnityEngine;

public class ResumableAudioClip
{
    private AudioClipId clipId;
    private float time;

    public ResumableAudioClip()
    {
        clipId = AudioClipId.None;
        time = 0;
    }

    public ResumableAudioClip(AudioClipId clipId)
    {
        this.clipId = clipId;
        time = 0;
    }

    public void Play(AudioClipId clipId)
    {
        if(this.clipId != clipId)
        {
            // Switching tracks stops the old one and drops its saved position, so the new clip
            // starts from its beginning.
            Stop();
            time = 0;
        }
        this.clipId = clipId;
        if (clipId == AudioClipId.None)
        {
            return;
        }
        var source = AudioManager.Instance.PlayIfNotPlaying(clipId, 2f);
        if (source != null)
        {
            source.time = time;
        }
    }
    
    public void Play()
    {
        if(clipId == AudioClipId.None)
        {
            return;
        }
        var source = AudioManager.Instance.PlayIfNotPlaying(clipId, 2f);
        if (source != null)
        {
            source.time = time;
        }
    }

    public void Stop()
    {
        if (clipId == AudioClipId.None)
        {
            return;
        }
        if (AudioManager.Instance.IsClipPlaying(clipId))
        {
            // Saves the position reported by AudioManager while the clip fades out over 2 s.
            AudioManager.Instance.Stop(clipId, out time, 2f);
        }
    }
    
    /// <summary>
    /// Eras 0 and 1 share the first track. Era 4 and any other value, including negative ones, get
    /// the fourth.
    /// </summary>
    public static AudioClipId GetEraMusic(int era) {
        switch (era) {
            case 0:
            case 1:
                return AudioClipId.Music_SolarSystem_Era1;
            case 2:
                return AudioClipId.Music_SolarSystem_Era2;
            case 3:
                return AudioClipId.Music_SolarSystem_Era3;
            case 4:
                return AudioClipId.Music_SolarSystem_Era4;
            default:
                return AudioClipId.Music_SolarSystem_Era4;
        }
    }
}
