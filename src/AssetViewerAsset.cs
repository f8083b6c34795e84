using System.Collections.Generic;
using UnityEngine;

/*
    See a component that doesn't belong?
    -    Toggle on/off the corresponding "ignore" checkbox!
    -    The components that are ignored will automatically be removed upon launching the asset viewer
    -    Each entry also shows the class name, which is important if you have renamed some game objects
 */

public class AssetViewerAsset : MonoBehaviour
{
    [System.Serializable]
    private struct AssetComponent
    {
        public string id;
        public bool ignore;
        public Component component;
    }

    public bool isEnabled = true;

    [Space]
    public Vector3 offset = Vector3.zero;
    public float scale = 1f;

    [Space]
    [SerializeField]
    private List<AssetComponent> assetComponents = new List<AssetComponent>();

    public bool isUI;
    public string category;

    /// <summary>
    /// Ignored components are destroyed only when an AssetViewer exists in the scene; elsewhere the
    /// prefab runs intact.
    /// </summary>
    private void Awake()
    {
        // Destroy the ignored components when the viewer is loaded
        if (!FindObjectOfType<AssetViewer>())
        {
            return;
        }

        for (int i = 0; i < assetComponents.Count; i++)
        {
            if (assetComponents[i].ignore)
            {
                DestroyImmediate(assetComponents[i].component);
            }
        }
    }

    private void Reset()
    {
        OnValidate();
    }

    /// <summary>
    /// Rebuilds assetComponents from the current children and keeps existing ignore flags by
    /// matching component references. Entries whose component was removed are dropped.
    /// </summary>
    private void OnValidate()
    {
        // If we have an asset component, make sure we don't overwrite its "ignore" flag
        var dictionary = new Dictionary<Component, AssetComponent>();
        for (int i = assetComponents.Count - 1; i >= 0; i--)
        {
            if (assetComponents[i].component == null)
            {
                assetComponents.RemoveAt(i);
                continue;
            }

            dictionary[assetComponents[i].component] = assetComponents[i];
        }

        // Build the current list of objects
        var components = GetComponentsInChildren<MonoBehaviour>(true);
        assetComponents.Clear();

        // Rebuild the list
        for (int i = 0; i < components.Length; i++)
        {
            if (components[i] == this)
            {
                continue;
            }

            var type = components[i].GetType();

            // New components outside UnityEngine/TMPro namespaces, or with no namespace, start out
            // ignored.
            if (!dictionary.TryGetValue(components[i], out var assetComponent))
            {
                assetComponent = new AssetComponent { component = components[i] };

                // Simple check to filter out objects that aren't from the UnityEngine or TMPro namespaces
                if (string.IsNullOrEmpty(type.Namespace) || !type.Namespace.Contains("UnityEngine") && !type.Namespace.Contains("TMPro"))
                {
                    assetComponent.ignore = true;
                }
            }

            // See what we label ignored objects
            assetComponent.id = ((assetComponent.ignore) ? "IGNORED " : "") + components[i].name + " (" + type.Name + ")";

            assetComponents.Add(assetComponent);
        }
    }
}
