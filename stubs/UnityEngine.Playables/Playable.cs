// Stand-in for the Unity engine (UnityEngine.Playables): playable graphs of nodes with inputs, weights, time and speed.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1 }

    // One node of a graph.
    public class PlayableHandle
    {
        internal PlayableGraph graph;
        internal double time;
        internal double speed = 1d;
        internal readonly List<Playable> inputs = new List<Playable>();
        internal readonly List<float> weights = new List<float>();
        internal IPlayableBehaviour behaviour;
        internal AudioClip clip;
        // The track a mixer plays, and the span of a clip on its track.
        internal Object source;
        /// <summary>
        /// start and end are this stub's own fields: the director gives an input whose span is not
        /// zero to infinity a weight of 1 inside the span and 0 outside it.
        /// </summary>
        internal double start;
        internal double end = double.PositiveInfinity;
    }

    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }

    public interface IPlayableBehaviour
    {
        /// <summary>
        /// Only ProcessFrame is ever called here; Unity also calls a behaviour's PrepareFrame,
        /// OnBehaviourPlay and OnGraphStart, which this stub never does.
        /// </summary>
        void ProcessFrame(Playable playable, FrameData info, object playerData);
    }

    public struct FrameData
    {
        public float deltaTime { get; internal set; }
        public float weight { get; internal set; }
    }

    public struct PlayableGraph
    {
        private class Nodes
        {
            internal readonly List<Playable> roots = new List<Playable>();
            internal bool destroyed;
        }

        private Nodes nodes;

        public static PlayableGraph Create()
        {
            return new PlayableGraph { nodes = new Nodes() };
        }

        public bool IsValid()
        {
            return nodes != null && !nodes.destroyed;
        }

        internal void AddRoot(Playable playable)
        {
            nodes.roots.Add(playable);
        }

        /// <summary>
        /// Counts only playables added through AddRoot, where Unity counts the playables that have
        /// no output connections.
        /// </summary>
        public int GetRootPlayableCount()
        {
            return IsValid() ? nodes.roots.Count : 0;
        }

        public Playable GetRootPlayable(int index)
        {
            return nodes.roots[index];
        }

        /// <summary>
        /// Playables from the graph keep working after Destroy here, whereas Unity invalidates them
        /// and throws if they are used later.
        /// </summary>
        public void Destroy()
        {
            if (nodes == null)
                return;
            nodes.destroyed = true;
            nodes.roots.Clear();
        }
    }

    public struct Playable : IPlayable
    {
        internal PlayableHandle handle;

        internal Playable(PlayableHandle handle)
        {
            this.handle = handle;
        }

        public static Playable Null { get { return new Playable(null); } }

        public static Playable Create(PlayableGraph graph, int inputCount = 0)
        {
            PlayableHandle handle = new PlayableHandle { graph = graph };
            for (int i = 0; i < inputCount; i++)
            {
                handle.inputs.Add(Null);
                handle.weights.Add(0f);
            }
            return new Playable(handle);
        }

        public PlayableHandle GetHandle()
        {
            return handle;
        }
    }

    public static class PlayableExtensions
    {
        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle().inputs.Count;
        }

        public static Playable GetInput<U>(this U playable, int inputIndex) where U : struct, IPlayable
        {
            return playable.GetHandle().inputs[inputIndex];
        }

        public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable
        {
            return playable.GetHandle().weights[inputIndex];
        }

        /// <summary>
        /// sourceOutputIndex is ignored, since nodes here have no output ports, unlike Unity, which
        /// connects from that output port.
        /// </summary>
        public static void ConnectInput<U, V>(this U playable, int inputIndex, V sourcePlayable, int sourceOutputIndex, float weight = 0f)
            where U : struct, IPlayable where V : struct, IPlayable
        {
            PlayableHandle handle = playable.GetHandle();
            while (handle.inputs.Count <= inputIndex)
            {
                handle.inputs.Add(Playable.Null);
                handle.weights.Add(0f);
            }
            handle.inputs[inputIndex] = new Playable(sourcePlayable.GetHandle());
            handle.weights[inputIndex] = weight;
        }

        public static double GetTime<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle().time;
        }

        public static double GetSpeed<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle().speed;
        }

        /// <summary>
        /// Speed is only stored here; the director reads it from the first root to scale its clock,
        /// and no node's local time is scaled by it as it is in Unity.
        /// </summary>
        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable
        {
            playable.GetHandle().speed = value;
        }
    }

    // A node running a behaviour of type T.
    public struct ScriptPlayable<T> : IPlayable where T : class, IPlayableBehaviour, new()
    {
        private PlayableHandle handle;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
        {
            Playable playable = Playable.Create(graph, inputCount);
            playable.handle.behaviour = new T();
            return new ScriptPlayable<T> { handle = playable.handle };
        }

        public PlayableHandle GetHandle()
        {
            return handle;
        }

        public static implicit operator Playable(ScriptPlayable<T> playable)
        {
            return new Playable(playable.handle);
        }
    }

    public abstract class PlayableBehaviour : IPlayableBehaviour
    {
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
    }

    public struct PlayableBinding
    {
        public string streamName { get; set; }
        public Object sourceObject { get; set; }
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public virtual double duration { get { return 0d; } }

        public virtual IEnumerable<PlayableBinding> outputs
        {
            get { yield break; }
        }

        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }
}
