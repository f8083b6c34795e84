// Stand-in for the Unity engine's audio module (UnityEngine.Audio): mixers with exposed parameters, their groups, and clip playables.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Audio
{
    public class AudioMixer : ScriptableObject
    {
        private readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

        // Sets an exposed parameter; false when the name is empty.
        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            // Any non-empty name is stored and gives true, while Unity returns false for a name
            // the mixer does not expose.
            m_Parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return m_Parameters.TryGetValue(name ?? string.Empty, out value);
        }
    }

    public class AudioMixerGroup : Object
    {
    }

    public struct AudioClipPlayable : IPlayable
    {
        private PlayableHandle handle;

        /// <summary>
        /// The looping argument is ignored in this stub.
        /// </summary>
        public static AudioClipPlayable Create(PlayableGraph graph, AudioClip clip, bool looping)
        {
            Playable playable = Playable.Create(graph);
            playable.GetHandle().clip = clip;
            return new AudioClipPlayable { handle = playable.GetHandle() };
        }

        public PlayableHandle GetHandle()
        {
            return handle;
        }

        public AudioClip GetClip()
        {
            return handle != null ? handle.clip : null;
        }

        public static implicit operator Playable(AudioClipPlayable playable)
        {
            return new Playable(playable.handle);
        }

        public static explicit operator AudioClipPlayable(Playable playable)
        {
            return new AudioClipPlayable { handle = playable.GetHandle() };
        }
    }
}
