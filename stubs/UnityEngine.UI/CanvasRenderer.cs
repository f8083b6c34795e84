// Stand-in for the Unity engine (UnityEngine): the component that would hand a UI graphic to the renderer; it keeps the colour and material it is given.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;
        private Material m_Material;
        private Texture m_Texture;

        public bool cull { get; set; }

        public Color GetColor()
        {
            return m_Color;
        }

        public void SetColor(Color color)
        {
            m_Color = color;
        }

        public void SetMaterial(Material material, Texture texture)
        {
            m_Material = material;
            m_Texture = texture;
        }
    }
}
