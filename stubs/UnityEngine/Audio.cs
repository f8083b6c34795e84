// Stand-in for the Unity engine (UnityEngine): audio sources, clips and the listener; no sound is made, the play position follows Time.time.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] private float m_Length;

        public float length => m_Length;
    }

    public sealed class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;
        private float startedAt;
        private float position;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public UnityEngine.Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        private float Length => clip != null ? clip.length : 0f;
        private float Elapsed => (Time.time - startedAt) * Math.Abs(pitch);

        // Plays from the start to the clip's length, or round and round when looping.
        public bool isPlaying => playing && clip != null && (loop || Elapsed < Length);

        public float time
        {
            get
            {
                if (!isPlaying) return playing ? 0f : position;
                return loop && Length > 0f ? Elapsed % Length : Math.Min(Elapsed, Length);
            }
            set
            {
                position = value;
                if (playing) startedAt = Time.time - (pitch == 0f ? 0f : value / Math.Abs(pitch));
            }
        }

        // Starts from the set position, or continues after Pause; restarts once played.
        public void Play()
        {
            if (playing) position = 0f;
            paused = false;
            playing = true;
            startedAt = Time.time - (pitch == 0f ? 0f : position / Math.Abs(pitch));
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0f;
        }

        public void Pause()
        {
            if (!playing) return;
            position = time;
            playing = false;
            paused = true;
        }

    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
