// Stand-in for the Unity engine (UnityEngine.UI): Image and RawImage, holding what they would show.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] private Sprite m_Sprite;
        [System.NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect;
        [Range(0, 1)] [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value)
                    return;
                m_Sprite = value;
                SetAllDirty();
            }
        }

        // The override shows in place of the sprite; null shows the sprite again.
        public Sprite overrideSprite
        {
            get { return activeSprite; }
            set
            {
                if (m_OverrideSprite == value)
                    return;
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        private Sprite activeSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } }

        public Type type { get { return m_Type; } set { m_Type = value; SetVerticesDirty(); } }

        public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; SetVerticesDirty(); } }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); }
        }

        public override Texture mainTexture
        {
            // A null active sprite gives null in this stub, unlike Unity, which falls back to the
            // material's main texture or a white texture.
            get { return activeSprite != null ? activeSprite.texture : null; }
        }

        // The size of the sprite in pixels.
        public virtual float preferredWidth
        {
            // Here it is the raw sprite rect for every type; Unity divides by pixelsPerUnit and
            // uses the border size for Sliced and Tiled.
            get { return activeSprite != null ? activeSprite.rect.width : 0f; }
        }

        public virtual float preferredHeight
        {
            get { return activeSprite != null ? activeSprite.rect.height : 0f; }
        }

        public virtual float minWidth { get { return 0f; } }
        public virtual float minHeight { get { return 0f; } }

        public virtual void SetNativeSize()
        {
            if (activeSprite == null)
                return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(preferredWidth, preferredHeight);
            SetAllDirty();
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set
            {
                if (m_Texture == value)
                    return;
                m_Texture = value;
                SetMaterialDirty();
            }
        }

        public override Texture mainTexture { get { return m_Texture; } }
    }
}
