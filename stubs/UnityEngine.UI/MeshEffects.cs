// Stand-in for the Unity engine (UnityEngine.UI): mesh effects on UI graphics and the vertex list they edit.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        private readonly List<UIVertex> m_Vertices = new List<UIVertex>();

        public int currentVertCount { get { return m_Vertices.Count; } }

        public void Clear()
        {
            m_Vertices.Clear();
        }

        public void AddVert(UIVertex v)
        {
            m_Vertices.Add(v);
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex = m_Vertices[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            m_Vertices[i] = vertex;
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        private Graphic m_Graphic;

        protected Graphic graphic
        {
            get
            {
                if (m_Graphic == null)
                    m_Graphic = GetComponent<Graphic>();
                return m_Graphic;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null)
                graphic.SetVerticesDirty();
        }

        protected override void OnDisable()
        {
            if (graphic != null)
                graphic.SetVerticesDirty();
            base.OnDisable();
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    // Adds a copy of the graphic's vertices, offset and coloured, behind it.
    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public Color effectColor
        {
            get { return m_EffectColor; }
            set
            {
                m_EffectColor = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            set
            {
                m_EffectDistance = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
                return;
            int count = vh.currentVertCount;
            UIVertex vertex = default(UIVertex);
            // Copies are appended after the originals with the colour set outright, unlike Unity,
            // which puts the shadow copies first so they draw behind and by default multiplies in
            // each vertex's alpha.
            for (int i = 0; i < count; i++)
            {
                vh.PopulateUIVertex(ref vertex, i);
                UIVertex shadow = vertex;
                shadow.position = vertex.position + new Vector3(m_EffectDistance.x, m_EffectDistance.y, 0f);
                shadow.color = m_EffectColor;
                vh.AddVert(shadow);
            }
        }
    }
}
