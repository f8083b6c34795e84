// Stand-in for the UIEffect plug-in (Coffee.UIExtensions): the base of the mesh/material effects on UI graphics.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Coffee.UIExtensions
{
    /// <summary>An effect that keeps a slot in a shared parameter texture.</summary>
    public interface IParameterTexture
    {
        int parameterIndex { get; set; }
        ParameterTexture ptex { get; }
    }

    public abstract class UIEffectBase : BaseMeshEffect, IParameterTexture
    {
        [SerializeField] protected Material m_EffectMaterial;

        public int parameterIndex { get; set; }

        public virtual ParameterTexture ptex => null;

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>True when the graphic is a TextMesh Pro text.</summary>
        public bool isTMPro => graphic != null && graphic.GetType().Namespace == "TMPro";

        /// <summary>The material the graphic draws with.</summary>
        public virtual Material material
        {
            get { return graphic != null ? graphic.material : null; }
            set { if (graphic != null) graphic.material = value; }
        }

        public virtual IEnumerable<Material> materials
        {
            get
            {
                var m = material;
                if (m != null) yield return m;
            }
        }

        public virtual void ModifyMaterial() { }

        protected virtual void SetDirty()
        {
            SetVerticesDirty();
        }

        public void SetVerticesDirty()
        {
            if (graphic != null) graphic.SetVerticesDirty();
        }

        protected override void OnEnable()
        {
            if (ptex != null) ptex.Register(this);
            ModifyMaterial();
            SetDirty();
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            ModifyMaterial();
            if (ptex != null) ptex.Unregister(this);
            base.OnDisable();
        }
    }

    /// <summary>
    /// Per-instance effect values shared by many effects: each registered effect owns one row of
    /// channels, addressed in the shader by its normalized index.
    /// </summary>
    public class ParameterTexture
    {
        readonly int channels;
        readonly int instanceLimit;
        readonly string propertyName;
        readonly float[] data;
        readonly Stack<int> freeIndices = new Stack<int>();
        readonly List<Material> registeredMaterials = new List<Material>();

        public ParameterTexture(int channels, int instanceLimit, string propertyName)
        {
            this.channels = channels;
            this.instanceLimit = instanceLimit;
            this.propertyName = propertyName;
            data = new float[channels * instanceLimit];
            for (int i = instanceLimit; i >= 1; i--) freeIndices.Push(i);
        }

        public void Register(IParameterTexture target)
        {
            if (target.parameterIndex > 0 || freeIndices.Count == 0) return;
            target.parameterIndex = freeIndices.Pop();
        }

        public void Unregister(IParameterTexture target)
        {
            if (target.parameterIndex <= 0) return;
            freeIndices.Push(target.parameterIndex);
            target.parameterIndex = 0;
        }

        public void SetData(IParameterTexture target, int channelId, float value)
        {
            int index = target.parameterIndex - 1;
            if (index < 0 || channelId < 0 || channelId >= channels) return;
            // Keeps the clamped float unchanged. UIEffect stores each value as a byte of its
            // texture, so there it is rounded to one of 256 steps.
            data[index * channels + channelId] = Mathf.Clamp01(value);
        }

        public float GetData(IParameterTexture target, int channelId)
        {
            int index = target.parameterIndex - 1;
            return index < 0 || channelId < 0 || channelId >= channels ? 0f : data[index * channels + channelId];
        }

        /// <summary>
        /// This stub only records the material. It builds no texture from the rows and binds none
        /// to any material under propertyName, as UIEffect does.
        /// </summary>
        public void RegisterMaterial(Material mat)
        {
            if (mat != null && !registeredMaterials.Contains(mat)) registeredMaterials.Add(mat);
        }

        /// <summary>The middle of the target's row, from 0 to 1.</summary>
        public float GetNormalizedIndex(IParameterTexture target)
        {
            return (target.parameterIndex - 0.5f) / instanceLimit;
        }
    }

    /// <summary>Materials made for a given key, shared while anyone holds them.</summary>
    public class MaterialCache
    {
        static readonly List<MaterialCache> caches = new List<MaterialCache>();

        public ulong hash { get; private set; }
        public int referenceCount { get; private set; }
        public Texture texture { get; private set; }
        public Material material { get; private set; }

        public static MaterialCache Register(ulong hash, Texture texture, System.Func<Material> onCreateMaterial)
        {
            var cache = caches.Find(c => c.hash == hash);
            if (cache == null)
            {
                cache = new MaterialCache { hash = hash, texture = texture, material = onCreateMaterial() };
                caches.Add(cache);
            }
            cache.referenceCount++;
            return cache;
        }

        public static void Unregister(MaterialCache cache)
        {
            if (cache == null || cache.referenceCount <= 0) return;
            cache.referenceCount--;
            if (cache.referenceCount > 0) return;
            caches.Remove(cache);
            if (cache.material != null) Object.DestroyImmediate(cache.material);
            cache.material = null;
        }
    }
}
