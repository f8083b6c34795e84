// Stand-in for the Unity engine's timeline module (UnityEngine.Timeline): timeline assets made of tracks of clips, played through a PlayableDirector.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;

        public TrackBindingTypeAttribute(Type type)
        {
            this.type = type;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public readonly Type inspectedType;

        public TrackClipTypeAttribute(Type clipClass)
        {
            inspectedType = clipClass;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public Color color { get; }

        public TrackColorAttribute(float r, float g, float b)
        {
            color = new Color(r, g, b);
        }
    }

    [Serializable]
    public class TimelineClip
    {
        [SerializeField] private Object m_Asset;
        [SerializeField] private double m_Start;
        [SerializeField] private double m_Duration;

        public Object asset { get { return m_Asset; } set { m_Asset = value; } }
        public double start { get { return m_Start; } set { m_Start = value; } }
        public double duration { get { return m_Duration; } set { m_Duration = value; } }
        public double end { get { return m_Start + m_Duration; } }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        [SerializeField] private List<TimelineClip> m_Clips = new List<TimelineClip>();

        public IEnumerable<TimelineClip> GetClips()
        {
            return m_Clips;
        }

        public override double duration
        {
            get
            {
                double end = 0d;
                foreach (TimelineClip clip in m_Clips)
                    end = Math.Max(end, clip.end);
                return end;
            }
        }

        public override IEnumerable<PlayableBinding> outputs
        {
            get { yield return new PlayableBinding { streamName = name, sourceObject = this }; }
        }

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            return Playable.Create(graph, inputCount);
        }

        // The track's mixer, with one input per clip.
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            Playable mixer = CreateTrackMixer(graph, owner, m_Clips.Count);
            mixer.GetHandle().source = this;
            for (int i = 0; i < m_Clips.Count; i++)
            {
                PlayableAsset clipAsset = m_Clips[i].asset as PlayableAsset;
                Playable clipPlayable = clipAsset != null ? clipAsset.CreatePlayable(graph, owner) : Playable.Create(graph);
                clipPlayable.GetHandle().start = m_Clips[i].start;
                clipPlayable.GetHandle().end = m_Clips[i].end;
                mixer.ConnectInput(i, clipPlayable, 0, 0f);
            }
            return mixer;
        }
    }

    public class TimelineAsset : PlayableAsset
    {
        [SerializeField] private List<TrackAsset> m_Tracks = new List<TrackAsset>();

        public override double duration
        {
            get
            {
                double end = 0d;
                foreach (TrackAsset track in m_Tracks)
                    end = Math.Max(end, track.duration);
                return end;
            }
        }

        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                foreach (TrackAsset track in m_Tracks)
                    foreach (PlayableBinding output in track.outputs)
                        yield return output;
            }
        }

        // The root has one input per track.
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            Playable root = Playable.Create(graph, m_Tracks.Count);
            for (int i = 0; i < m_Tracks.Count; i++)
                root.ConnectInput(i, m_Tracks[i].CreatePlayable(graph, owner), 0, 1f);
            return root;
        }
    }

    public class ControlTrack : TrackAsset { }

    public class ControlPlayableAsset : PlayableAsset
    {
        public ExposedReference<GameObject> sourceGameObject;

        /// <summary>
        /// Gives an empty playable and ignores sourceGameObject, whereas Unity's control clip
        /// activates and drives the referenced object.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return Playable.Create(graph);
        }
    }

    public class AudioPlayableAsset : PlayableAsset
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private bool m_Loop;

        public override double duration { get { return m_Clip != null ? m_Clip.length : 0d; } }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return UnityEngine.Audio.AudioClipPlayable.Create(graph, m_Clip, m_Loop);
        }
    }
}
