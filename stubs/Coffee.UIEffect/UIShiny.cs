// Stand-in for the UIEffect plug-in (Coffee.UIExtensions): UIShiny (a shine swept across a graphic) and UIGradient.
using UnityEngine;
using UnityEngine.UI;

namespace Coffee.UIExtensions
{
    /// <summary>A shine whose position (effectFactor, 0 to 1) Play sweeps across over the duration.</summary>
    public class UIShiny : UIEffectBase
    {
        static readonly ParameterTexture _ptex = new ParameterTexture(8, 128, "_ParamTex");

        [SerializeField] float m_EffectFactor = 0.5f;
        [SerializeField] float m_Duration = 1f;
        bool playing;

        public override ParameterTexture ptex => _ptex;

        public float effectFactor
        {
            get { return m_EffectFactor; }
            set
            {
                value = Mathf.Clamp01(value);
                if (Mathf.Approximately(m_EffectFactor, value)) return;
                m_EffectFactor = value;
                SetDirty();
            }
        }

        public float duration
        {
            get { return m_Duration; }
            set { m_Duration = Mathf.Max(value, 0.1f); }
        }

        public bool isPlaying => playing;

        public void Play(bool reset = true)
        {
            if (reset) effectFactor = 0f;
            playing = true;
        }

        public void Stop(bool reset = true)
        {
            if (reset) effectFactor = 0f;
            playing = false;
        }

        void Update()
        {
            if (!playing) return;
            float next = m_EffectFactor + Time.unscaledDeltaTime / m_Duration;
            effectFactor = next;
            if (next >= 1f) playing = false;
        }

        protected override void SetDirty()
        {
            ptex.SetData(this, 0, m_EffectFactor);
            base.SetDirty();
        }

        /// <summary>
        /// Leaves the mesh unchanged in this stub. In UIEffect this writes each vertex's place in
        /// the effect area and the parameter index into the vertex UVs.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh) { }
    }

    /// <summary>Blends the vertex colours from color1 at the top to color2 at the bottom.</summary>
    public class UIGradient : BaseMeshEffect
    {
        [SerializeField] Color m_Color1 = Color.white;
        [SerializeField] Color m_Color2 = Color.white;

        public Color color1
        {
            get { return m_Color1; }
            set
            {
                if (m_Color1 == value) return;
                m_Color1 = value;
                if (graphic != null) graphic.SetVerticesDirty();
            }
        }

        public Color color2
        {
            get { return m_Color2; }
            set
            {
                if (m_Color2 == value) return;
                m_Color2 = value;
                if (graphic != null) graphic.SetVerticesDirty();
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive() || vh.currentVertCount == 0) return;
            var vertex = default(UIVertex);
            float yMin = float.MaxValue, yMax = float.MinValue;
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref vertex, i);
                yMin = Mathf.Min(yMin, vertex.position.y);
                yMax = Mathf.Max(yMax, vertex.position.y);
            }
            float height = yMax - yMin;
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref vertex, i);
                float t = height > 0f ? (vertex.position.y - yMin) / height : 1f;
                vertex.color = (Color)vertex.color * Color.Lerp(m_Color2, m_Color1, t);
                vh.SetUIVertex(vertex, i);
            }
        }
    }
}
