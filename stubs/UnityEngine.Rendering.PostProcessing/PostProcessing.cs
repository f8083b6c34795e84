// Stand-in for the post-processing package (UnityEngine.Rendering.PostProcessing): volumes, profiles of effect settings, and the camera layer (no image is processed).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public class ParameterOverride<T>
    {
        public bool overrideState;
        public T value;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        public static implicit operator T(ParameterOverride<T> prop)
        {
            return prop.value;
        }
    }

    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter();
    }

    [Serializable] public sealed class AmbientOcclusion : PostProcessEffectSettings { }
    [Serializable] public sealed class Bloom : PostProcessEffectSettings { }
    [Serializable] public sealed class Vignette : PostProcessEffectSettings { }

    [Serializable]
    public sealed class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter aperture = new FloatParameter { value = 5.6f };
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        [NonSerialized] public bool isDirty = true;

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings setting in settings)
            {
                if (setting is T found)
                {
                    outSetting = found;
                    return true;
                }
            }
            outSetting = null;
            return false;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        /// <summary>
        /// Weight and priority are only stored here; no volumes are blended, unlike Unity, which
        /// mixes overlapping volumes by them.
        /// </summary>
        public float weight = 1f;
        public float priority;

        private PostProcessProfile m_InternalProfile;

        // Reading it gives the volume its own copy of the shared profile, which it keeps.
        public PostProcessProfile profile
        {
            get
            {
                if (m_InternalProfile == null)
                {
                    m_InternalProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
                    if (sharedProfile != null)
                    {
                        foreach (PostProcessEffectSettings item in sharedProfile.settings)
                            m_InternalProfile.settings.Add(Instantiate(item));
                    }
                }
                return m_InternalProfile;
            }
            set { m_InternalProfile = value; }
        }
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing
        {
            None,
            FastApproximateAntialiasing,
            SubpixelMorphologicalAntialiasing,
            TemporalAntialiasing
        }

        /// <summary>
        /// The mode is only stored; this stub renders no antialiasing, whereas Unity's layer
        /// applies the chosen method to the camera's image.
        /// </summary>
        public Antialiasing antialiasingMode = Antialiasing.None;
    }
}
