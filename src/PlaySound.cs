/*
 * Plays sounds looked up by SoundType, adding a new AudioSource to this object for each play and
 * tracking it in sources. One-shot sources are removed and destroyed after their clip length;
 * looped ones stay until StopSoundFromEnum removes every source holding that clip.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlaySound : MonoBehaviour
{
    protected List<AudioSource> sources = new List<AudioSource>();

    public void PlaySoundFromEnum(SoundType e)
    {
        AudioSource source = this.gameObject.AddComponent<AudioSource>();

        source.clip = SoundClipLookup.instance.Find(e);
        source.loop = false;
        sources.Add(source);
        source.Play();
        StartCoroutine(StopClip(source.clip.length, source));
    }

    public void LoopSoundFromEnum(SoundType e)
    {
        AudioSource source = this.gameObject.AddComponent<AudioSource>();

        source.clip = SoundClipLookup.instance.Find(e);
        sources.Add(source);
        source.loop = true;
        source.Play();
    }

    public void StopSoundFromEnum(SoundType e)
    {
        AudioClip clip = SoundClipLookup.instance.Find(e);
        for(int i = 0; i < sources.Count; ++i)
        {
            if(sources[i].clip == clip)
            {
                AudioSource rem = sources[i];
                sources.Remove(rem);
                Destroy(rem);
                // Steps back so the element shifted into slot i is checked too.
                --i;
            }
        }
    }

    /// <summary>
    /// Affects only sources already in the list; sources added later start at their default volume.
    /// </summary>
    public void SetVolume(float v)
    {
        foreach(AudioSource source in sources)
        {
            source.volume = v;
        }
    }

    IEnumerator StopClip(float seconds, AudioSource source)
    {
        yield return new WaitForSeconds(seconds);
        sources.Remove(source);
        Destroy(source);
    }
}
