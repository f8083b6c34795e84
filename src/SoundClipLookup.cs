/*
 * Builds a SoundType-to-AudioClip map from two parallel inspector arrays and exposes it through a
 * static instance set in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helper script to store AudioClips for each enum value.
/// </summary>
public class SoundClipLookup : MonoBehaviour
{
    public static SoundClipLookup instance;

    public SoundType[] types;

    public AudioClip[] clips;

    public Dictionary<SoundType, AudioClip> soundMap;

    void Awake()
    {
        instance = this;

        soundMap = new Dictionary<SoundType, AudioClip>();
        // Pairs entries by index, so clips needs at least as many entries as types. If a type
        // appears twice, the later clip wins.
        for (var i = 0; i < types.Length; i++)
        {
            soundMap[types[i]] = clips[i];
        }
    }

    public AudioClip Find(SoundType e)
    {
        // Types with no entry return null instead of throwing.
        if (soundMap.ContainsKey(e))
        {
            return soundMap[e];
        }
        return null;
    }
}
