/*
 * Turns the loudness of an AudioSource into gamepad rumble. SetClip starts or resyncs playback.
 * OnAudioFilterRead, which Unity calls on the audio thread, records the peak absolute sample of
 * each buffer and can zero the buffer so the sound is silent. Update scales that peak by
 * multiplier and sends it to the controller each frame. The sourcePlaying flag links them: it
 * turns on when Update sees the source playing, and turns off, with rumble stopped, when playback
 * ends.
 */
using UnityEngine;

public class AudioVolumeGamepadVibrate : MonoBehaviour
{
    public float multiplier = 1.0f;
    public bool muteSound = true;
    bool sourcePlaying = false;
    public AudioSource source;
    float rumbleIntensity = 0;

    public void SetClip(AudioClip clip, double time)
    {
        if(!source) source = GetComponent<AudioSource>();
        // The clip is reassigned and seeked only when it differs or the position is more than 0.2
        // seconds from time, so repeated calls with nearly matching times leave playback
        // untouched.
        if(clip != source.clip || Mathf.Abs((float)(time - source.time)) > 0.2f )
        {
            if(time > clip.length - 0.1f) // Close to the end of a looping track
            {
                source.Stop(); // This is to avoid hooking too close to the end of the clip and missing the loop etc...
                return;
            }
            else
            {
                source.clip = clip;
                // The clamp keeps the start at least 0.1 seconds before the end; for example, a
                // time of -3 starts at 0.
                source.time = Mathf.Clamp((float)time, 0f, clip.length - 0.1f);
            }
        }

        if (!source.isPlaying && Application.isPlaying)
        {
            source.Play();
        }
    }

    public void Stop()
    {
        source.Stop();
    }
    
    public void OnAudioFilterRead(float[] data, int channels)
    {
        if (!sourcePlaying)
        {
            if (muteSound)
                System.Array.Clear(data, 0, data.Length);
            return;
        }
        
        float maxAmplitude = 0;
        
        // Calculate peak of sound (rumble intensity)
        for(int i = 0; i < data.Length; i++)
        {
            if(data[i] > maxAmplitude)
                maxAmplitude = data[i];
            else if(-data[i] > maxAmplitude)
                maxAmplitude = -data[i];

            if (muteSound)
                data[i] = 0;
        }
        rumbleIntensity = maxAmplitude;
    }

    void Update()
    {
        if (sourcePlaying)
        {
            if (!source.isPlaying)
            {
                Valrovel.View.Controller.StopRumble();
                sourcePlaying = false;
            }
            else
            {
                var rumble = rumbleIntensity * multiplier;
                // With multiplier 1, a peak of 0.15 gives no rumble and a peak of 0.5 gives 0.5.
                if (rumble < 0.2f) rumble = 0; // Remove noise
                Valrovel.View.Controller.SetGamepadRumble(rumble, 1f); 

            }
        }
        else
        {
            // Check if audio started playing
            if (source.isPlaying)
            {
                sourcePlaying = true;
            }
        }
    }
}
