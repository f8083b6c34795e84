// Stand-in for the Unity engine (UnityEngine.Playables): the component that plays a playable asset over time and evaluates its graph.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }

    public class PlayableDirector : MonoBehaviour, IExposedPropertyTable
    {
        [SerializeField] private PlayableAsset m_PlayableAsset;
        [SerializeField] private DirectorWrapMode m_ExtrapolationMode = DirectorWrapMode.None;

        private readonly Dictionary<Object, Object> m_Bindings = new Dictionary<Object, Object>();
        private readonly Dictionary<PropertyName, Object> m_References = new Dictionary<PropertyName, Object>();
        private PlayableGraph m_Graph;
        private PlayState m_State = PlayState.Paused;
        private double m_Time;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset
        {
            get { return m_PlayableAsset; }
            set
            {
                if (m_PlayableAsset == value)
                    return;
                Stop();
                m_PlayableAsset = value;
            }
        }

        public double time { get { return m_Time; } set { m_Time = value; } }

        public double duration { get { return m_PlayableAsset != null ? m_PlayableAsset.duration : 0d; } }

        public PlayState state { get { return m_State; } }

        public PlayableGraph playableGraph { get { return m_Graph; } }

        private void BuildGraph()
        {
            m_Graph = PlayableGraph.Create();
            if (m_PlayableAsset != null)
                m_Graph.AddRoot(m_PlayableAsset.CreatePlayable(m_Graph, gameObject));
        }

        public void Play()
        {
            if (!m_Graph.IsValid())
                BuildGraph();
            if (m_State == PlayState.Playing)
                return;
            m_State = PlayState.Playing;
            played?.Invoke(this);
        }

        public void Pause()
        {
            if (m_State != PlayState.Playing)
                return;
            m_State = PlayState.Paused;
            paused?.Invoke(this);
        }

        // Destroys the graph and goes back to the start.
        public void Stop()
        {
            StopAt(0d);
        }

        private void StopAt(double stopTime)
        {
            bool wasRunning = m_Graph.IsValid();
            m_Graph.Destroy();
            m_Graph = default(PlayableGraph);
            m_State = PlayState.Paused;
            m_Time = stopTime;
            if (wasRunning)
                stopped?.Invoke(this);
        }

        public void Evaluate()
        {
            if (!m_Graph.IsValid())
                BuildGraph();
            // Every behaviour gets deltaTime 0 and weight 1, even while playing, whereas Unity
            // passes the frame's delta and the weight that reaches the node through the graph.
            for (int i = 0; i < m_Graph.GetRootPlayableCount(); i++)
                Process(m_Graph.GetRootPlayable(i).GetHandle(), m_Time, null, 0f);
        }

        // Nothing is drawn between frames, so a deferred evaluation may as well happen now.
        public void DeferredEvaluate()
        {
            Evaluate();
        }

        // Sets the node's local time and the weights of its clip inputs, then lets its behaviour process the frame.
        private void Process(PlayableHandle node, double localTime, Object track, float deltaTime)
        {
            if (node == null)
                return;
            node.time = localTime;
            if (node.source != null)
                track = node.source;
            for (int i = 0; i < node.inputs.Count; i++)
            {
                PlayableHandle input = node.inputs[i].GetHandle();
                if (input == null)
                    continue;
                // Clip spans stand in for a timeline mixer: with start 2 and end 5, a local time
                // of 4 gives weight 1 and runs the input at time 2, while a time of 6 gives weight
                // 0.
                if (input.end != double.PositiveInfinity || input.start != 0d)
                    node.weights[i] = localTime >= input.start && localTime < input.end ? 1f : 0f;
                Process(input, localTime - input.start, track, deltaTime);
            }
            if (node.behaviour != null)
            {
                FrameData info = new FrameData { deltaTime = deltaTime, weight = 1f };
                node.behaviour.ProcessFrame(new Playable(node), info, track != null ? GetGenericBinding(track) : null);
            }
        }

        // While playing, time moves on each frame; at the end it loops or stops.
        private void Update()
        {
            if (m_State != PlayState.Playing)
                return;
            // The first root's speed scales the director's clock, so a speed of 2 moves time 0.2
            // over a 0.1 s frame.
            double speed = m_Graph.GetRootPlayableCount() > 0 ? m_Graph.GetRootPlayable(0).GetSpeed() : 1d;
            m_Time += Time.deltaTime * speed;
            double end = duration;
            if (m_Time >= end)
            {
                if (m_ExtrapolationMode == DirectorWrapMode.Loop && end > 0d)
                {
                    m_Time %= end;
                }
                else
                {
                    m_Time = end;
                    Evaluate();
                    // With Hold, this stub stops at the end, raising stopped and destroying the
                    // graph but keeping time there; Unity keeps the director playing on its last
                    // frame.
                    StopAt(m_ExtrapolationMode == DirectorWrapMode.Hold ? end : 0d);
                    return;
                }
            }
            Evaluate();
        }

        private void OnDestroy()
        {
            m_Graph.Destroy();
        }

        public void SetGenericBinding(Object key, Object value)
        {
            if (key == null)
                return;
            m_Bindings[key] = value;
        }

        public Object GetGenericBinding(Object key)
        {
            return key != null && m_Bindings.TryGetValue(key, out Object value) ? value : null;
        }

        public void SetReferenceValue(PropertyName id, Object value)
        {
            m_References[id] = value;
        }

        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            idValid = m_References.TryGetValue(id, out Object value);
            return value;
        }
    }
}
