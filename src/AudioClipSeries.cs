using UnityEngine;

/// <summary>
/// An array of AudioClips, exposing the best ways to handle them given the use case
/// </summary>
public class AudioClipSeries
{
    [System.Serializable]
    public struct ClipVariations
    {
        public AudioClip[] variations;

        /// <summary>
        /// Returns null when there are no variations, otherwise a uniformly random one.
        /// </summary>
        public AudioClip Get()
        {
            if (variations == null || variations.Length == 0) { return null; }

            int index = UnityEngine.Random.Range(0, variations.Length);
            return variations[index];
        }
    }

    private readonly AudioClipId id;
    private readonly ClipVariations[] clips;
    /// <summary>
    /// Stays false until a valid Play, so Pause, Resume and Stop do nothing before a clip has been
    /// played.
    /// </summary>
    private bool currentClipSet = false;
    
    #region Properties

    /// <summary>
    /// Gets a count of the AudioClips available.
    /// </summary>
    public int Length => clips.Length;

    #endregion

    #region Methods

    /// <summary>
    /// Creates a new AudioClipSeries.
    /// </summary>
    /// <param name="id">The Id of the character that is playing audio.</param>
    /// <param name="clips">An array of clips to choose from.</param>
    public AudioClipSeries(AudioClipId id, ClipVariations[] clips)
    {
        this.id = id;
        this.clips = clips;
    }
    
    /// <summary>
    /// Plays the AudioClip at a specified index.
    /// </summary>
    /// <param name="index">Index location to play a clip from.</param>
    public void Play(int index)
    {
        // An index out of range is ignored without error.
        if (index >= 0 && index < clips.Length)
        {
            // Always goes through the shared id, so a new clip replaces whatever this id was
            // playing.
            AudioManager.Instance.Play(id, null, 0, true, clips[index].Get(), null);
            currentClipSet = true;
        }
    }

    public void Resume()
    {
        if (currentClipSet)
        {
            AudioManager.Instance.Resume(id);
        }
    }

    /// <summary>
    /// Pauses audio playback.
    /// </summary>
    public void Pause()
    {
        if (currentClipSet)
        {
            AudioManager.Instance.Pause(id);
        }
    }

    /// <summary>
    /// Stops any playing audio.
    /// </summary>
    public void Stop()
    {
        if (currentClipSet)
        {
            // Zero fade, so playback stops at once.
            AudioManager.Instance.Stop(id, 0f);
        }
    }

    #endregion
}
