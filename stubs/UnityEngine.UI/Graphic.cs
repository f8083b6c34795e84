// Stand-in for the Unity engine (UnityEngine.UI): the base of the UI graphics, holding colour and material (nothing is drawn).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultUI;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        private CanvasRenderer m_CanvasRenderer;

        public static Material defaultGraphicMaterial
        {
            get
            {
                // The default is a material with no shader; Unity takes the canvas's built-in
                // default material instead.
                if (s_DefaultUI == null)
                    s_DefaultUI = new Material((Shader)null) { name = "Default UI Material" };
                return s_DefaultUI;
            }
        }

        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value)
                    return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value)
                    return;
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public virtual Material materialForRendering
        {
            get
            {
                Material current = material;
                foreach (IMaterialModifier modifier in GetComponents<IMaterialModifier>())
                    current = modifier.GetModifiedMaterial(current);
                return current;
            }
        }

        public virtual Texture mainTexture { get { return null; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        // The nearest Canvas above this graphic.
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null)
                        m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        // The draw order within the canvas (a depth-first walk), or -1 when the graphic is not drawn.
        public int depth
        {
            get
            {
                Canvas c = canvas;
                if (c == null || !IsActive())
                    return -1;
                IList<Graphic> graphics = GraphicRegistry.GetGraphicsForCanvas(c);
                return graphics.IndexOf(this);
            }
        }

        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// Does nothing in this stub, whereas Unity queues the graphic for a geometry rebuild on
        /// the next canvas update.
        /// </summary>
        public virtual void SetVerticesDirty() { }

        public virtual void SetMaterialDirty()
        {
            // The material goes to the canvas renderer at once, where Unity waits for the next
            // canvas rebuild.
            UpdateMaterial();
        }

        protected virtual void UpdateMaterial()
        {
            if (IsActive())
                canvasRenderer.SetMaterial(materialForRendering, mainTexture);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        // There is no geometry on screen: a graphic takes a ray when it is a raycast target and
        // no parent CanvasGroup blocks raycasts.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled || !raycastTarget)
                return false;
            Transform t = transform;
            while (t != null)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.blocksRaycasts)
                    return false;
                t = t.parent;
            }
            return true;
        }

        // No animation runs: the colour is applied at once.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha)
                return;
            Color current = canvasRenderer.GetColor();
            if (!useRGB)
                targetColor = new Color(current.r, current.g, current.b, targetColor.a);
            else if (!useAlpha)
                targetColor = new Color(targetColor.r, targetColor.g, targetColor.b, current.a);
            canvasRenderer.SetColor(targetColor);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
        }
    }

    public interface IMaterialModifier
    {
        Material GetModifiedMaterial(Material baseMaterial);
    }

    public abstract class MaskableGraphic : Graphic, IMaterialModifier
    {
        [System.NonSerialized] protected Material m_MaskMaterial;
        // With no stencil buffer to draw into, the material is used as it is.
        public virtual Material GetModifiedMaterial(Material baseMaterial)
        {
            return baseMaterial;
        }
    }

    // The graphics under each canvas, found by walking the canvas's hierarchy in draw order.
    public static class GraphicRegistry
    {
        public static IList<Graphic> GetGraphicsForCanvas(Canvas canvas)
        {
            List<Graphic> graphics = new List<Graphic>();
            if (canvas == null)
                return graphics;
            foreach (Graphic graphic in canvas.GetComponentsInChildren<Graphic>())
            {
                if (graphic.canvas == canvas)
                    graphics.Add(graphic);
            }
            return graphics;
        }
    }
}
