/*
 * Plays, tracks and stops sound effects and music for ids of the AudioClipId enum, and drives the
 * master volume of a shared AudioMixer. Each Play call looks up the id's ClipInfo settings, takes
 * an AudioSource from Pooler, randomises clip, pitch and start time, and records an AudioData
 * entry in activeLookup. Update frees auto-managed entries once their source stops or fades to
 * silence. Stop frees them at once or after a fade-out. One instance is reached through Instance,
 * which finds an object in the scene or creates one from a Resources prefab.
 */
using System;
using System.Collections.Generic;
using Valrovel.View;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class AudioManager : MonoBehaviour
{
    public const float MusicFadeTime = 2f;
    
    private static AudioManager instance;
    /// <summary>
    /// Looks for an existing object in the scene first. Failing that, in play mode it instantiates
    /// the Resources prefab; outside play mode it returns the prefab asset itself.
    /// DontDestroyOnLoad is applied only in play mode, so the object survives scene loads.
    /// </summary>
    public static AudioManager Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType<AudioManager>();
            }

            if (!instance)
            {
                instance = Application.isPlaying
                    ? Object.Instantiate(Prefab)
                    : Prefab;
            }

            if (instance && Application.isPlaying)
            {
                DontDestroyOnLoad(instance);
            }

            return instance;
        }
    }

    private const string PrefabPath = "Audio/AudioManager";

    private static AudioManager prefab;
    /// <summary>
    /// Loaded from Resources once and cached; stays null if nothing is found at the path.
    /// </summary>
    private static AudioManager Prefab
    {
        get
        {
            if (!prefab)
            {
                try
                {
                    prefab = Resources.Load<AudioManager>(PrefabPath);
                }
                catch
                {
                    Debug.LogErrorFormat("[Audio Manager] prefab not found at 'Resources/{0}'", PrefabPath);
                }
            }

            return prefab;
        }
    }

    [HideInInspector] [SerializeField] private string pathToAudioFolder = "Assets/Audio";

    /// <summary>
    /// Template that Pooler copies for every played sound; its mixer group is the fallback when a
    /// ClipInfo sets none.
    /// </summary>
    [SerializeField]
    private AudioSource audioSourcePrefab;
    [SerializeField]
    private AudioMixer mixer;
    [SerializeField]
    private List<ClipInfo> clipInfos;
    
    [Serializable]
    public class ClipInfo
    {
        [Serializable]
        public class Variation
        {
            public float pitchRangeOffsetMin;
            public float pitchRangeOffsetMax;

            [Range(0f, 1f)]
            public float startRangeOffset;

            public AudioClip[] alternateClips;
        }

        [HideInInspector]
        public string name;
        public AudioClipId id;
        [AudioClipControls]
        public AudioClip clip;
        [Range(0f, 1f)]
        public float volume = 1f;
        public bool loop;
        public bool canPlayMultiple;
        public float repeatDelay;
        public AudioMixerGroup audioMixerGroup;
        public Variation variation;
        /// <summary>
        /// Handed to AudioClipSeries by GetClipSeries.
        /// </summary>
        public AudioClipSeries.ClipVariations[] seriesClips;
        public float vibrationStrength;
    }
    
    /// <summary>
    /// Built lazily by GetClipInfo on first use, so later changes to clipInfos are not reflected in
    /// it.
    /// </summary>
    private Dictionary<AudioClipId, ClipInfo> clipInfoLookup;
    
    public AudioManager.ClipInfo[] ClipInfos
    {
        get
        {
            return clipInfos.ToArray();
        }
    }
    
    public string PathToAudioFolder
    {
        get
        {
            return pathToAudioFolder;
        }
    }

    public void SetExposedParam(string param, float value)
    {
        mixer.SetFloat(param, value);
    }

    public void DOSetExposedParam(string param, float endValue, float duration)
    {
        mixer.DOSetFloat(param, endValue, duration);
    }

    private void Reset()
    {
        audioSourcePrefab = GetComponentInChildren<AudioSource>();
    }

    public void OnValidate()
    {
        // Rebuilds clipInfos so it holds one entry per AudioClipId value. Existing entries are
        // matched by their name string, not their id, so their settings survive enum reordering.
        // Entries whose name matches no enum value are dropped. Two entries with the same name
        // make Dictionary.Add throw.
        var curInfos = new Dictionary<string, ClipInfo>();

        foreach (var info in clipInfos)
        {
            curInfos.Add(info.name, info);
        }

        clipInfos.Clear();

        var values = (AudioClipId[])Enum.GetValues(typeof(AudioClipId));

        foreach (var value in values)
        {
            ClipInfo info;

            if (!curInfos.TryGetValue(value.ToString(), out info))
            {
                info = new ClipInfo();
            }

            info.id = value;
            info.name = value.ToString();
            clipInfos.Add(info);
        }

        // Sorts the entries by enum order, so the inspector list follows the enum.
        clipInfos.Sort((a, b) => a.id.CompareTo(b.id));
    }

    /// <summary>
    /// One tracked instance of a playing clip. timeAdded uses realtimeSinceStartup, so it is
    /// unaffected by Time.timeScale.
    /// </summary>
    private class AudioData
    {
        public ClipInfo clipInfo;
        public AudioSource audioSource;
        public float targetVolume;
        public bool autoManage = true;
        public float fadeDuration;
        public bool isPaused;
        public Action onClearedCallback;
        public float timeAdded;

        public AudioData(ClipInfo clipInfo, AudioSource audioSource)
        {
            this.clipInfo = clipInfo;
            this.audioSource = audioSource;
        }
    }
    
    /// <summary>
    /// Maps each id to the instances still tracked for it. A key stays present until Stop removes
    /// it or Update empties its list, so its presence is what IsClipPlaying and PlayIfNotPlaying
    /// test.
    /// </summary>
    private readonly Dictionary<AudioClipId, List<AudioData>> activeLookup = new Dictionary<AudioClipId, List<AudioData>>();
    /// <summary>
    /// Fade-out tweens started by the first Stop overload, kept so StopAll can speed them up.
    /// </summary>
    private readonly HashSet<Tween> stoppingTweens = new HashSet<Tween>();
    
    /// <summary>
    /// Returns null for an unknown id, logging an error unless ignoreError is set.
    /// </summary>
    private ClipInfo GetClipInfo(AudioClipId id, bool ignoreError = false)
    {
        if (clipInfoLookup == null)
        {
            clipInfoLookup = new Dictionary<AudioClipId, ClipInfo>();
            foreach (var info in clipInfos)
            {
                clipInfoLookup.Add(info.id, info);
            }
        }
        
        ClipInfo output;

        if (!clipInfoLookup.TryGetValue(id, out output))
        {
            if (!ignoreError)
            {
                Debug.LogErrorFormat("[AudioManager] clip info with id '{0}' not found", id);
            }
        }

        return output;
    }

    public AudioClipSeries GetClipSeries(AudioClipId id)
    {
        var clipInfo = GetClipInfo(id);

        if (clipInfo == null)
        {
            return null;
        }

        return new AudioClipSeries(id, clipInfo.seriesClips);
    }

    public AudioSource Play(AudioClipId id, float fadeInTime = 0, bool autoManage = true, Action clearedCallback = null)
    {
        return Play(id, null, fadeInTime, autoManage, null, clearedCallback);
    }
    
    public AudioSource Play(AudioClipId id, Transform target, float fadeInTime = 0f, bool autoManage = true, AudioClip clipOverride = null, Action clearedCallback = null)
    {
        var clipInfo = GetClipInfo(id);
        
        if (clipInfo == null)
        {
            return null;
        }

        List<AudioData> playingList;
        
        // The repeat delay is measured from the entry at index 0, which is the earliest one still
        // tracked. With repeatDelay 0.5 and that entry added 0.3 s ago, the call returns null.
        if (activeLookup.TryGetValue(id, out playingList) && playingList.Count > 0)
        {
            var last = playingList[0];

            if (Time.realtimeSinceStartup - last.timeAdded < clipInfo.repeatDelay)
            {
                return null;
            }
        }

        if (!clipInfo.canPlayMultiple)
        {
            // Fades out the earlier instances over 0.1 s and removes the id's key before the new
            // entry is added.
            Stop(id, 0.1f);
        }

        // With a target the source is parented to it and fully 3D; otherwise it sits under this
        // object as 2D sound.
        var source = Pooler.instance.Get(audioSourcePrefab, target != null ? target : transform);
        source.spatialBlend = target != null ? 1f : 0f;

        if (clipOverride != null)
        {
            source.clip = clipOverride;
        }
        else
        {
            // The upper bound of the int Range is exclusive. With two alternates the index is 0, 1
            // or 2, each equally likely: 0 picks the main clip and 1 or 2 pick alternateClips[0]
            // or [1].
            var index = UnityEngine.Random.Range(0, clipInfo.variation.alternateClips.Length + 1);
            source.clip = index == 0 ? clipInfo.clip : clipInfo.variation.alternateClips[index - 1];
        }
        
        // A missing clip returns the source without playing it or adding it to activeLookup.
        if (source.clip == null)
        {
            Debug.LogErrorFormat("[Audio Manager] audio clip not found for '{0}'", id);
            return source;
        }

        source.name = clipInfo.id.ToString();
        source.loop = clipInfo.loop;
        // Offsets are clamped to -0.9 and 10, so pitch lies between 0.1 and 11. Offsets of -0.2
        // and 0.3 give a pitch between 0.8 and 1.3.
        source.pitch = 1f + UnityEngine.Random.Range(Mathf.Max(-0.9f, clipInfo.variation.pitchRangeOffsetMin), Mathf.Min(10f, clipInfo.variation.pitchRangeOffsetMax));
        // A startRangeOffset of 0.5 on a 4 s clip starts playback anywhere from 0 to 2 s.
        source.time = UnityEngine.Random.Range(0f, clipInfo.variation.startRangeOffset * source.clip.length);
        source.outputAudioMixerGroup = clipInfo.audioMixerGroup ? clipInfo.audioMixerGroup : audioSourcePrefab.outputAudioMixerGroup;

        if (Math.Abs(fadeInTime) < Mathf.Epsilon)
        {
            source.volume = clipInfo.volume;
        }
        else
        {
            source.volume = 0f;
            source.DOFade(clipInfo.volume, fadeInTime);
        }

        // Pooled sources may still carry a vibration component from an earlier use, so it is
        // reused, or disabled when this clip has no vibration strength.
        var hapticVibrateComponent = source.gameObject.GetComponent<AudioVolumeGamepadVibrate>();

        if (clipInfo.vibrationStrength > 0)
        {
            if (hapticVibrateComponent == null)
            {
                hapticVibrateComponent = source.gameObject.AddComponent<AudioVolumeGamepadVibrate>();
                hapticVibrateComponent.source = source;
            }
            
            hapticVibrateComponent.enabled = true;
            hapticVibrateComponent.muteSound = false;
            hapticVibrateComponent.multiplier = clipInfo.vibrationStrength;
        } 
        else if (hapticVibrateComponent)
        {
            hapticVibrateComponent.enabled = false;
        }
        
        source.Play();

        if (!activeLookup.ContainsKey(id))
        {
            activeLookup[id] = new List<AudioData>();
        }

        var audioData = new AudioData(clipInfo, source)
        {
            targetVolume = clipInfo.volume,
            fadeDuration = fadeInTime,
            autoManage = autoManage,
            onClearedCallback = clearedCallback,
            timeAdded = Time.realtimeSinceStartup
        };
        
        activeLookup[id].Add(audioData);

        return source;
    }

    /// <summary>
    /// Plays only when no entry is tracked for the id, and returns null otherwise. autoManage
    /// defaults to false here, so Update never frees these sources; a Stop call has to.
    /// </summary>
    public AudioSource PlayIfNotPlaying(AudioClipId id, float fadeInTime = 0f, bool autoManage = false)
    {
        var info = GetClipInfo(id);

        if (info == null)
        {
            return null;
        }
        
        if (!activeLookup.ContainsKey(id))
        {
            return Play(id, fadeInTime, autoManage);
        }

        return null;
    }
    
    /// <summary>
    /// Counts tracked entries, so a paused clip, or one not yet swept by Update, still reports
    /// true.
    /// </summary>
    public bool IsClipPlaying(AudioClipId id)
    {
        return activeLookup.ContainsKey(id);
    }

    public void Pause(AudioClipId id)
    {
        List<AudioData> playingList;

        if (activeLookup.TryGetValue(id, out playingList))
        {
            foreach (var a in playingList)
            {
                // isPaused makes Update skip the entry; a paused source reports isPlaying false
                // and would otherwise be freed.
                a.isPaused = true;
                a.audioSource.Pause();
            }
        }
    }
    
    public void Resume(AudioClipId id)
    {
        List<AudioData> playingList;

        if (activeLookup.TryGetValue(id, out playingList))
        {
            foreach (var a in playingList)
            {
                a.isPaused = false;
                a.audioSource.Play();
            }
        }
    }

    /// <summary> Fade out everything, in a timely manner </summary>
    public void StopAll(float fadeOutTime = 0f)
    {
        // Runs fade-outs left by earlier Stop calls ten times faster, so they finish before the
        // new fades.
        foreach (var tween in stoppingTweens)
        {
            tween.timeScale = 10f;
        }
        
        // The keys are copied because Stop removes entries from activeLookup during the loop.
        foreach (var id in new List<AudioClipId>(activeLookup.Keys))
        {
            Stop(id, fadeOutTime);
        }
    }

    public void Stop(AudioClipId id, float fadeOutTime = 0f)
    {
        var info = GetClipInfo(id);
        
        if (info == null)
        {
            return;
        }
        
        List<AudioData> playingList;

        if (activeLookup.TryGetValue(id, out playingList))
        {
            foreach (var playing in playingList)
            {
                // With no fade time, the callback fires and the source returns to the pool at
                // once. Otherwise the source is freed when its fade tween completes.
                if (Math.Abs(fadeOutTime) < Mathf.Epsilon)
                {
                    playing.onClearedCallback?.Invoke();
                    Pooler.instance.Free(playing.audioSource);
                }
                else
                {
                    var toRelease = playing;

                    var tween = playing.audioSource.DOFade(0f, fadeOutTime);

                    stoppingTweens.Add(tween);
                    
                    tween.OnComplete(() =>
                    {
                        toRelease.onClearedCallback?.Invoke();
                        Pooler.instance.Free(toRelease.audioSource);
                        stoppingTweens.Remove(tween);
                    });
                }
            }
            
            // The key goes at once, even while fades run, so IsClipPlaying turns false and the
            // repeat-delay check no longer sees these entries.
            activeLookup.Remove(id);
        }
    }
    
    /// <summary>
    /// Like Stop, but reports the playback time through time, so it can be resumed later. With
    /// several entries, time ends as the last entry's time; with none, it stays 0. Release runs in
    /// OnKill, so it also happens if the tween is killed early.
    /// </summary>
    public void Stop(AudioClipId id, out float time, float fadeOutTime = 0f) {
        time = 0;
        var info = GetClipInfo(id);
        
        if (info == null)
        {
            return;
        }
        
        List<AudioData> playingList;

        if (activeLookup.TryGetValue(id, out playingList))
        {
            foreach (var playing in playingList)
            {
                time = playing.audioSource.time;
                if (Math.Abs(fadeOutTime) < Mathf.Epsilon)
                {
                    playing.onClearedCallback?.Invoke();
                    Pooler.instance.Free(playing.audioSource);
                }
                else
                {
                    var toRelease = playing;
                    var tween = playing.audioSource.DOFade(0f, fadeOutTime)
                        .SetAutoKill(true)
                        .OnKill(() =>
                        {
                            toRelease.onClearedCallback?.Invoke();
                            Pooler.instance.Free(toRelease.audioSource);
                        });

                }
            }

            activeLookup.Remove(id);
        }
    }
    
    /// <summary>
    /// Does nothing outside play mode. Only targetVolume and the live volume change, not the
    /// ClipInfo setting.
    /// </summary>
    public void AdjustVolumeIfPlaying(AudioClipId id, float target, float time = 0f)
    {
        var info = GetClipInfo(id);
        
        if (!Application.isPlaying || info == null)
        {
            return;
        }
        
        if (activeLookup.TryGetValue(id, out List<AudioData> playingList))
        {
            foreach (var audioData in playingList)
            {
                var source = audioData.audioSource;
                audioData.targetVolume = target;

                if (Math.Abs(time) < Mathf.Epsilon)
                {
                    source.volume = target;
                }
                else
                {
                    source.DOFade(target, time);
                }
            }
        }
    }

    private void Update()
    {
        if (Application.isFocused)
        {
            // Both loops run backwards so removing the current entry or key does not skip the next
            // one.
            for (var i = activeLookup.Count - 1; i >= 0; i--)
            {
                var keyValue = activeLookup.ElementAtCycled(i);

                var id = keyValue.Key;
                var list = keyValue.Value;

                for (var j = list.Count - 1; j >= 0; j--)
                {
                    var playing = list[j];
                    
                    // Manually managed and paused entries are left alone; only Stop releases them.
                    if (!playing.autoManage || playing.isPaused)
                    {
                        continue;
                    }
                    
                    // targetVolume is the volume the source is heading to. Any tracked source
                    // faded to volume 0 through AdjustVolumeIfPlaying is therefore treated as
                    // finished.
                    if (!playing.audioSource.isPlaying || (Math.Abs(playing.targetVolume) < Mathf.Epsilon && playing.audioSource.volume <= 0f))
                    {
                        // Stop haptic gamepad vibration
                        var hapticVibrateComponent = playing.audioSource.gameObject.GetComponent<AudioVolumeGamepadVibrate>();
                        
                        if (hapticVibrateComponent)
                        {
                            hapticVibrateComponent.enabled = false;
                        }

                        playing.onClearedCallback?.Invoke();
                        playing.audioSource.Stop();
                        Pooler.instance.Free(playing.audioSource);
                        list.Remove(playing);
                    }
                }

                if (list.Count == 0)
                {
                    activeLookup.Remove(id);
                }
            }
        }
    }

    private void OnApplicationFocus(bool focus)
    {
        if (Controller.Instance == null || Controller.Instance.settings == null)
        {
            return;
        }
        
        var settings = Controller.Instance.settings;

        // When audio may run in the background, focus changes leave the master volume alone.
        if (settings.audio.runInBackground)
        {
            return;
        }
        
        if (focus)
        {
            // Converts the 0-100 setting to decibels with 20·log10(x). 100 gives 0 dB and 50 gives
            // about -6 dB. The floor of 0.0001 keeps the log finite at -80 dB, the mixer's silence.
            var target = Mathf.Max(0.0001f, settings.audio.masterVolume / 100f);

            mixer.DOSetFloat(MasterVolume, Mathf.Log10(target) * 20, MusicFadeTime)
                .SetEase(Ease.OutQuad);
        }
        else
        {
            // Fades the master bus to -80 dB, treated as silence, while the application is
            // unfocused.
            mixer.DOSetFloat(MasterVolume, -80f, MusicFadeTime)
                .SetEase(Ease.InQuad);
        }
    }

    /// <summary>
    /// Names of the mixer's exposed parameters, usable with SetExposedParam and DOSetExposedParam.
    /// </summary>
    public const string MasterVolume = "_MasterVolume",
        SfxVolume = "_SFXVolume",
        MusicVolume = "_MusicVolume",
        AmbienceVolume = "_AmbienceVolume";

    public static bool debugManager = false;
}
