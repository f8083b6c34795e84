/*
 * An Image that, while playing, renders from its own copy of its material, so changes to that copy
 * leave the shared material alone. Initialise makes the copy once, on Awake or on the first read
 * of CustomMaterial. In edit mode the given base material is used.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/ImageInstancedMaterial", 2)]
public class ImageInstancedMaterial : Image {

	private Material copiedMaterial;
	private bool initialised;

	public Material CustomMaterial {
		get {
			Initialise();
			return m_MaskMaterial != null ? m_MaskMaterial : copiedMaterial != null ? copiedMaterial : material;
		}
	}

	protected override void Awake () {
		base.Awake();
		Initialise();
	}

	private void Initialise () {
		if (initialised) return;
		copiedMaterial = new Material(material);
		this.UpdateMaterial();
		initialised = true;
	}

	public override Material GetModifiedMaterial(Material baseMaterial) {
		if (Application.isPlaying) {
			return base.GetModifiedMaterial(copiedMaterial);
		} else {
			return base.GetModifiedMaterial(baseMaterial);
		}
	}
}
