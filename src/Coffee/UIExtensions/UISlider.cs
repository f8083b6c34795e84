/*
 * Drives a fill-style slider effect on a UI graphic. SetValues divides the raw current, decrease
 * and increase amounts by the total to get 0-1 values. SetDirty writes those values into a
 * parameter texture shared by every UISlider, under this instance's entry. ModifyMesh packs that
 * entry's index into each vertex's uv0 and puts a position factor within the effect area into uv2,
 * so the shader can read both. Colors, the decrease pattern texture and its scale and blend are
 * baked into a material copy that is obtained through MaterialCache and keyed by the pattern
 * texture.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Coffee.UIExtensions
{
	/// <summary>
	/// Slider effect.
	/// </summary>
	[AddComponentMenu("UI/UIEffect/UISlider", 2)]
	public class UISlider : UIEffectBase
	{
		/// <summary>
		/// Static, so every slider shares it; each instance addresses its own data through
		/// GetNormalizedIndex(this) and SetData(this, ...).
		/// </summary>
		private static readonly ParameterTexture _ptex = new ParameterTexture(8, 128, "_ParamTex");
		public const string shaderName = "UI/UI-Effect-Slider";
		/// <summary>
		/// Raw amounts in caller units; SetValues turns them into the normalized fields further
		/// down by dividing by m_valueTotal.
		/// </summary>
		[Tooltip("The current value of the slider")] [SerializeField] private float m_valueCurrent = 0;
		[Tooltip("The maximum value of the slider")] [SerializeField] private float m_valueTotal = 0;
		[Tooltip("Penalties applies to the current value of the slider")] [SerializeField] private float m_valueDecrease = 0;
		[Tooltip("Gains applied to current value of the slider")] [SerializeField] private float m_valueIncrease = 0;

		/// <summary>
		/// Applied to the image's vertex color by ProgressColor, not to the material.
		/// </summary>
		[Header("Shader Properties")] [SerializeField] Color m_progressColor;
		[Space] [SerializeField] private Color m_decreaseColor;
		[SerializeField] Texture m_decreasePatternTexture = null;
		[SerializeField] float m_decreasePatternTextureScale;
		[SerializeField] float m_decreaseTextureBlend;
		/// <summary>
		/// Copied into the material as _FPCorrection only when a pattern-textured material is
		/// built.
		/// </summary>
		[Space] [SerializeField] float m_fpCorrection;
		[Space] [SerializeField] private Color m_increaseColor;
		[SerializeField] Color m_emptyColor;

		[Header("Advanced Option")]
		[Tooltip("The area for effect.")]
		[SerializeField]
		protected EffectArea m_EffectArea;

		/// <summary>
		/// Normalized values that SetDirty writes into the parameter texture; set by SetValues or
		/// directly through value, valueDecrease and valueIncrease.
		/// </summary>
		protected float m_progress; // control all (0-1)
		protected float m_decrease = 0.0f; // control all decrease gain
		protected float m_increase; // control all increase gain   
		private const float m_total = 1f;
		private Image m_image = null; // Sprite image
		private MaterialCache _materialCache;

		/// <summary>
		/// Image target to slide
		/// </summary>
		public Image SliderImage
		{
			// Looks up the Image on first access and reuses the cached reference afterwards.
			get
			{
				if (m_image == null)
				{
					m_image = GetComponent<Image>();
				}
				return m_image;
			}
		}

		/// <summary>
		/// The current value of the slider
		/// </summary>
		public float CurrentValue
		{
			get { return m_valueCurrent; }
			// Each raw-value setter reruns SetValues with the other stored amounts, so every
			// normalized value stays consistent with the new one.
			set
			{
				m_valueCurrent = value;
				SetValues(m_valueCurrent, m_valueTotal, m_valueDecrease, m_valueIncrease);
				SetDirty();
			}
		}

		/// <summary>
		/// The maximum value of the slider
		/// </summary>
		public float TotalValue
		{
			get { return m_valueTotal; }
			set
			{
				m_valueTotal = value;
				SetValues(m_valueCurrent, m_valueTotal, m_valueDecrease, m_valueIncrease);
				SetDirty();
			}
		}

		/// <summary>
		/// Penalties applies to the current value of the slider
		/// </summary>
		public float DecreaseValue
		{
			get { return m_valueDecrease; }
			set
			{
				m_valueDecrease = value;
				SetValues(m_valueCurrent, m_valueTotal, m_valueDecrease, m_valueIncrease);
				SetDirty();
			}
		}

		/// <summary>
		/// Gains applied to current value of the slider
		/// </summary>
		public float IncreaseValue
		{
			get { return m_valueIncrease; }
			set
			{
				m_valueIncrease = value;
				SetValues(m_valueCurrent, m_valueTotal, m_valueDecrease, m_valueIncrease);
				SetDirty();
			}
		}

		/// <summary>
		/// Current value.
		/// </summary>
		public float value
		{
			get { return m_progress; }
			// Sets the normalized progress directly without touching m_valueCurrent, so the next
			// SetValues call overwrites it.
			set
			{
				m_progress = value;
				SetDirty();
			}
		}

		/// <summary>
		/// The decreasing value.
		/// </summary>
		public float valueDecrease
		{
			get { return m_decrease; }
			set
			{
				m_decrease = value;
				SetDirty();
			}
		}

		/// <summary>
		/// The increasing value.
		/// </summary>
		public float valueIncrease
		{
			get { return m_increase; }
			set
			{
				m_increase = value;
				SetDirty();
			}
		}

		/// <summary>
		/// What is the color of the progress bar?
		/// </summary>
		public Color ProgressColor
		{
			get { return m_progressColor; }
			set
			{
				m_progressColor = value;
				SliderImage.color = m_progressColor;
			}
		}

		/// <summary>
		/// Decrease color.
		/// </summary>
		public Color DecreaseColor
		{
			get { return m_decreaseColor; }
			set
			{
				if (m_decreaseColor != value)
				{
					m_decreaseColor = value;
					if (graphic)
					{
						// The cached material receives colors and pattern settings only when it is
						// created, and its hash depends only on the pattern texture. The entry is
						// therefore dropped and rebuilt so that the change shows.
						UnregisterMaterial();
						ModifyMaterial();
					}
				}
			}
		}

		/// <summary>
		/// Pattern texture for Decrease.
		/// </summary>
		public Texture DecreasePatternTexture
		{
			get { return m_decreasePatternTexture; }
			set
			{
				if (m_decreasePatternTexture != value)
				{
					m_decreasePatternTexture = value;
					if (graphic)
					{
						UnregisterMaterial();
						ModifyMaterial();
					}
				}
			}
		}

		/// <summary>
		/// Pattern texture scale for Decrease.
		/// </summary>
		public float DecreaseTextureScale
		{
			get { return m_decreasePatternTextureScale; }
			set
			{
				if (!Mathf.Approximately(m_decreasePatternTextureScale, value))
				{
					m_decreasePatternTextureScale = value;
					if (graphic)
					{
						UnregisterMaterial();
						ModifyMaterial();
					}
				}
			}
		}

		/// <summary>
		/// Pattern texture blend factor for Decrease.
		/// </summary>
		public float DecreaseBlendFactor
		{
			get { return m_decreaseTextureBlend; }
			set
			{
				if (!Mathf.Approximately(m_decreaseTextureBlend, value))
				{
					m_decreaseTextureBlend = value;
					if (graphic)
					{
						UnregisterMaterial();
						ModifyMaterial();
					}
				}
			}
		}

		/// <summary>
		/// Increase color.
		/// </summary>
		public Color IncreaseColor
		{
			get { return m_increaseColor; }
			set
			{
				if (m_increaseColor != value)
				{
					m_increaseColor = value;
					if (graphic)
					{
						UnregisterMaterial();
						ModifyMaterial();
					}
				}
			}
		}

		/// <summary>
		/// Empty color.
		/// </summary>
		public Color EmptyColor
		{
			get { return m_emptyColor; }
			set
			{
				if (m_emptyColor != value)
				{
					m_emptyColor = value;
					if (graphic)
					{
						UnregisterMaterial();
						ModifyMaterial();
					}
				}
			}
		}

		/// <summary>
		/// Sets all the values of the slider ranging between 0 and 1
		/// based on the values given.
		/// </summary>
		public void SetValues(float currentValue, float totalValue, float decreaseValue = 0f, float increaseValue = 0f)
		{
			// A current amount above the total raises the total to match, so progress becomes
			// exactly 1; for example, current 30 with total 20 stores total 30.
			if (currentValue > totalValue)
			{
				totalValue = currentValue;
			}
			m_valueCurrent = currentValue;
			m_valueTotal = totalValue;
			m_valueIncrease = increaseValue;
			m_valueDecrease = decreaseValue;

			// A zero total yields 0 for all three instead of dividing by zero. For example,
			// current 25, total 100, decrease 10 and increase 5 give 0.25, 0.1 and 0.05. Results
			// are clamped, so a decrease of 150 becomes 1.
			m_progress = Mathf.Clamp01(m_valueTotal != 0f ? m_valueCurrent / m_valueTotal : 0f);
			m_decrease = Mathf.Clamp01(m_valueTotal != 0f ? m_valueDecrease / m_valueTotal : 0f);
			m_increase = Mathf.Clamp01(m_valueTotal != 0f ? m_valueIncrease / m_valueTotal : 0f);

			SetDirty();
		}

		/// <summary>
		/// Resets the values of the slider to 0.
		/// </summary>
		public void ResetValues()
		{
			// Each setter passes through SetValues; once TotalValue is 0, every normalized value
			// is 0.
			CurrentValue = 0f;
			IncreaseValue = 0f;
			DecreaseValue = 0f;
			TotalValue = 0f;
		}

		/// <summary>
		/// Gets the parameter texture.
		/// </summary>
		public override ParameterTexture ptex { get { return _ptex; } }

		protected override void OnEnable()
		{
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
		}

		/// <summary>
		/// Modifies the material.
		/// </summary>
		public override void ModifyMaterial()
		{
			// The lower 32 bits hold the pattern texture's instance ID, or 0 without a texture,
			// and a fixed constant sits in the upper bits; only the texture changes the key.
			ulong hash = (uint)(m_decreasePatternTexture ? m_decreasePatternTexture.GetInstanceID() : 0) + ((ulong)2 << 32);

			// Already modified.
			if (_materialCache != null)
			{
				// Releases the cached entry when the texture changed or the effect can no longer
				// use it.
				if (_materialCache.hash != hash || !isActiveAndEnabled || !m_EffectMaterial)
				{
					MaterialCache.Unregister(_materialCache);
					_materialCache = null;
				}
			}

			if (!isActiveAndEnabled || !m_EffectMaterial)
			{
				material = null;
				return;
			}

			// Pattern texture is not required.
			if (!m_decreasePatternTexture)
			{
				// Without a pattern texture, the shared effect material is used as is, with no
				// per-instance copy.
				material = m_EffectMaterial;
				return;
			}

			if (_materialCache != null && _materialCache.hash == hash)
			{
				material = _materialCache.material;
				return;
			}

			// The factory copies the effect material and bakes in the current colors, pattern
			// settings and correction value under the texture-based hash.
			_materialCache = MaterialCache.Register(hash, m_decreasePatternTexture,
				() =>
				{
					var newMaterial = new Material(m_EffectMaterial);
					newMaterial.name = newMaterial.name + "_" + m_decreasePatternTexture.name;
					newMaterial.SetColor("_ColorSliderDecrease", m_decreaseColor);
					newMaterial.SetTexture("_DecreaseTex", m_decreasePatternTexture);
					newMaterial.SetFloat("_DecreaseTexScale", m_decreasePatternTextureScale);
					newMaterial.SetFloat("_DecreaseTexBlend", m_decreaseTextureBlend);
					newMaterial.SetColor("_ColorSliderIncrease", m_increaseColor);
					newMaterial.SetColor("_ColorSliderEmpty", m_emptyColor);
					newMaterial.SetFloat("_FPCorrection", m_fpCorrection);
					return newMaterial;
				});

			material = _materialCache.material;
		}

		/// <summary>
		/// Unregister material modifications.
		/// </summary>
		public void UnregisterMaterial()
		{
			// Used by the setters to force the next ModifyMaterial to build a fresh material.
			MaterialCache.Unregister(_materialCache);
			_materialCache = null;
		}

		/// <summary>
		/// Modifies the mesh.
		/// </summary>
		public override void ModifyMesh(VertexHelper vh)
		{
			if (!isActiveAndEnabled)
				return;

			// Workaround for AdditionalCanvasShaderChannels.
			if (!HasCorrectCanvasSetup())
			{
				// uv2 carries the area factor written below, and the canvas passes it to the
				// shader only when TexCoord2 is enabled; the flag is added without clearing other
				// channels.
				var channels = graphic.canvas.additionalShaderChannels;
				channels |= AdditionalCanvasShaderChannels.TexCoord2;
				graphic.canvas.additionalShaderChannels = channels;
			}

			var isText = isTMPro || graphic is Text;
			var normalizedIndex = ptex.GetNormalizedIndex(this);
			var r = this.m_EffectArea.GetEffectArea(vh, rectTransform.rect);

			// With angle 0 the direction starts as (1, 0); scaling x by height/width and
			// normalizing leaves (1, 0) for any positive rect size.
			const float angle = 0;
			var shearDir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
			shearDir.x *= (r.height / r.width);
			shearDir = shearDir.normalized;

			UIVertex vertex = default(UIVertex);
			var m = new Matrix2x3(r, shearDir.x, shearDir.y);
			for (int i = 0; i < vh.currentVertCount; i++)
			{
				vh.PopulateUIVertex(ref vertex, i);

				Vector2 normalizedFactor;
				m_EffectArea.GetNormalizedFactor(i, m, vertex.position, isText, out normalizedFactor);

				// uv0.x packs the original texture coordinates into one float; uv0.y packs this
				// instance's index in the parameter texture.
				vertex.uv0 = new Vector2(
					Packer.ToFloat(vertex.uv0.x, vertex.uv0.y),
					Packer.ToFloat(0, normalizedIndex));
				vertex.uv2 = new Vector2(normalizedFactor.x, normalizedFactor.y);

				vh.SetUIVertex(vertex, i);
			}
		}

		/// <summary>
		/// Raises the set dirty event.
		/// </summary>
		protected override void SetDirty()
		{
			// Every material in use is registered with the parameter texture before the values are
			// written to it.
			foreach (var mat in materials)
			{
				ptex.RegisterMaterial(mat);
			}

			// Slots 0, 1 and 2 of this instance's entry hold progress, decrease and increase.
			ptex.SetData(this, 0, m_progress);
			ptex.SetData(this, 1, m_decrease);
			ptex.SetData(this, 2, m_increase);

			// Marks the vertices dirty so that ModifyMesh runs again.
			SetVerticesDirty();
		}

		/// <summary>
		/// Determines whether this instance has correct canvas setup.
		/// </summary>
		public bool HasCorrectCanvasSetup()
		{
			var ch = graphic.canvas.additionalShaderChannels;
			// OR-ing in the flag leaves the value unchanged only when TexCoord2 is already set.
			return (ch | AdditionalCanvasShaderChannels.TexCoord2) == ch;
		}
	}
}
