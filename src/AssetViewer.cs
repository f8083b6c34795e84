/*
 * Builds a preview scene from a list of AssetViewerAsset prefabs. Start instantiates each enabled
 * one, groups the hidden copies by category and shows the first, and an OnGUI interface lets the
 * user step or pick through them. categoryIndex, assetIndex and selectedCategory together locate
 * the shown copy, and UpdateAsset swaps which one is active. Each frame Update reads input to move
 * a camera around targetOffset, with height and zoom clamped to their ranges, while the Spin and
 * Reset buttons change the same settings.
 */
using UnityEngine;

public class AssetViewer : MonoBehaviour
{
    [System.Serializable]
    class CameraSettings
    {
        [Space]
        public Camera camera;
        public Vector3 targetOffset;
        [Space]
        public Axis angle;
        public Axis height;
        public Axis zoom;

        [System.Serializable]
        public class Axis
        {
            public float value;
            public float min;
            public float max;
            public float speed;
        }

        /// <summary>
        /// When true, Update adds the angle speed every frame instead of reading the Horizontal
        /// axis; the Spin button toggles it and Reset clears it.
        /// </summary>
        public bool isSpinning;
    }

    [SerializeField]
    private Canvas canvas;

    [SerializeField]
    private CameraSettings cameraSettings = new CameraSettings();

    [SerializeField]
    private AssetViewerAsset[] assets = new AssetViewerAsset[0];

    /// <summary>
    /// Position of selectedCategory within categories; UpdateCategory copies
    /// categories[categoryIndex] into selectedCategory.
    /// </summary>
    private int categoryIndex = 0;
    /// <summary>
    /// Index into the selected category's list; UpdateAsset reads it to pick the active copy.
    /// </summary>
    private int assetIndex = 0;

    private string defaultCategory = "General";

    /// <summary>
    /// Category names in the order first met in assets; this order drives Previous, Next and the
    /// category menu.
    /// </summary>
    private System.Collections.Generic.List<string> categories = new System.Collections.Generic.List<string>();
    /// <summary>
    /// Each category's copies, in the order their assets appear in the array.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<GameObject>> assetLookup = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<GameObject>>();
    /// <summary>
    /// Pixel gap between stacked GUI buttons and between the top-right buttons.
    /// </summary>
    private float padding = 2f;
    /// <summary>
    /// Rows a dropdown shows before it needs to scroll.
    /// </summary>
    private int maxVisibleOptions = 10;

    /// <summary>
    /// Starts null; CreateAssets sets it to the category of the first enabled asset.
    /// </summary>
    private string selectedCategory;
    private GameObject selectedAsset;

    private bool showCategories;
    private bool showAssets;
    /// <summary>
    /// Shared by both dropdowns, which works because opening one closes the other.
    /// </summary>
    private Vector2 scrollPosition;

    /// <summary>
    /// Tells UpdateCategory where to land in a newly selected category: Last when stepping back, so
    /// backward stepping continues from the end of the previous category.
    /// </summary>
    private enum AssetIndex
    {
        First, Last
    }

    /// <summary>
    /// Captured in Start from the inspector values so Reset can return the camera to them.
    /// </summary>
    private float initialCameraHeight;
    private float initialCameraRotation;
    private float initialCameraZoom;

    private void Start()
    {
        // CreateAssets must run first, since UpdateAsset reads the selectedCategory and lookup it
        // fills.
        CreateAssets();
        UpdateAsset();

        initialCameraHeight = cameraSettings.height.value;
        initialCameraRotation = cameraSettings.angle.value;
        initialCameraZoom = cameraSettings.zoom.value;
    }

    /// <summary>
    /// Skips null and disabled entries and files empty categories under General. Example:
    /// categories "", "Props", "" give categories [General, Props], with General holding two
    /// copies.
    /// </summary>
    private void CreateAssets()
    {
        // Create each asset from the given prefab
        foreach (var asset in assets)
        {
            if (asset && asset.isEnabled)
            {
                string category = asset.category;
                if (string.IsNullOrEmpty(category))
                {
                    category = defaultCategory;
                }

                // Build category
                if (!categories.Contains(category))
                {
                    categories.Add(category);
                }

                if (!assetLookup.ContainsKey(category))
                {
                    assetLookup[category] = new System.Collections.Generic.List<GameObject>();
                }

                // Create asset
                GameObject instance = Instantiate(asset.gameObject);
                // UI assets go under the canvas at its origin with unit scale, ignoring offset and
                // scale; others go under this object with the asset's offset and uniform scale.
                if (asset.isUI)
                {
                    var rectTransform = instance.transform as RectTransform;
                    rectTransform.SetParent(canvas.transform, false);
                    rectTransform.localPosition = Vector3.zero;
                    rectTransform.localScale = Vector3.one;
                }
                else
                {
                    instance.transform.SetParent(transform, false);
                    instance.transform.localPosition = asset.offset;
                    instance.transform.localScale = Vector3.one * asset.scale;
                }

                // Named after its source so the menu can list it, and hidden until UpdateAsset
                // selects it.
                instance.name = asset.name;
                instance.SetActive(false);

                assetLookup[category].Add(instance);

                // Build the first visible
                if (string.IsNullOrEmpty(selectedCategory))
                {
                    selectedCategory = category;
                }
            }
        }
    }

    /// <summary>
    /// Returns a new empty list when the selected category has no entry, so callers can read Count
    /// directly.
    /// </summary>
    private System.Collections.Generic.List<GameObject> GetAssetsForSelectedCategory()
    {
        if (assetLookup.ContainsKey(selectedCategory))
        {
            return assetLookup[selectedCategory];
        }

        return new System.Collections.Generic.List<GameObject>();
    }

    /// <summary>
    /// Stops at the first category; there the category does not change, so UpdateCategory leaves
    /// assetIndex as it is.
    /// </summary>
    private void PreviousCategory()
    {
        if (categoryIndex > 0)
        {
            categoryIndex--;
        }

        UpdateCategory(AssetIndex.Last);
    }

    private void NextCategory()
    {
        if (categoryIndex < categories.Count - 1)
        {
            categoryIndex++;
        }

        UpdateCategory(AssetIndex.First);
    }

    /// <summary>
    /// At a category's first asset this crosses into the previous category's last asset. Example:
    /// at assetIndex 0 in category 1, categoryIndex becomes 0 and assetIndex that list's Count
    /// minus 1.
    /// </summary>
    private void PreviousAsset()
    {
        if (assetIndex > 0)
        {
            assetIndex--;
        }
        else
        {
            PreviousCategory();
        }

        // When PreviousCategory ran, UpdateCategory already switched the asset, so this call
        // returns early.
        UpdateAsset();
    }

    /// <summary>
    /// At a category's last asset this moves to the next category's first; at the very last asset
    /// nothing changes.
    /// </summary>
    private void NextAsset()
    {
        if (assetIndex < GetAssetsForSelectedCategory().Count - 1)
        {
            assetIndex++;
        }
        else
        {
            NextCategory();
        }

        UpdateAsset();
    }

    /// <summary>
    /// Resets assetIndex only when the category really changes, so choosing the current category
    /// from the menu keeps the shown asset. The parameter shares the field's name, hence
    /// this.assetIndex.
    /// </summary>
    private void UpdateCategory(AssetIndex assetIndex = AssetIndex.First)
    {
        if (selectedCategory != categories[categoryIndex])
        {
            selectedCategory = categories[categoryIndex];

            if (assetIndex == AssetIndex.Last)
            {
                this.assetIndex = GetAssetsForSelectedCategory().Count - 1;
            }
            else // assetIndex == AssetIndex.First
            {
                this.assetIndex = 0;
            }
        }

        UpdateAsset();
    }

    /// <summary>
    /// An out-of-range index or a destroyed copy logs an error and leaves the current asset
    /// showing.
    /// </summary>
    private void UpdateAsset()
    {
        if (assetIndex >= GetAssetsForSelectedCategory().Count || GetAssetsForSelectedCategory()[assetIndex] == null)
        {
            Debug.LogError("Asset not found");
            return;
        }

        if (selectedAsset == GetAssetsForSelectedCategory()[assetIndex])
        {
            return;
        }

        if (selectedAsset)
        {
            selectedAsset.SetActive(false);
        }

        selectedAsset = GetAssetsForSelectedCategory()[assetIndex];
        if (selectedAsset)
        {
            selectedAsset.SetActive(true);
        }
    }

    /// <summary>
    /// The category button and its list appear only with two or more categories; the asset button
    /// then shifts right beside it.
    /// </summary>
    private void OnGUI()
    {
        var boxRectangle = new Rect(10f, 10f, 300f, 40f);

        if (categories.Count > 1)
        {
            if (GUI.Button(boxRectangle, selectedCategory))
            {
                showCategories = !showCategories;
                showAssets = false;
            }

            if (showCategories)
            {
                var optionRectangle = boxRectangle;
                optionRectangle.y += optionRectangle.height;

                var viewRectangle = optionRectangle;
                // View height fits maxVisibleOptions rows: (40 + 2) * 10 - 2 = 418 pixels.
                viewRectangle.height = (optionRectangle.height + padding) * maxVisibleOptions - padding;

                var scrollRectangle = viewRectangle;
                // Content height covers every category; 3 categories give 42 * 3 - 2 = 124,
                // shorter than the view, so nothing scrolls.
                scrollRectangle.height = (optionRectangle.height + padding) * categories.Count - padding;

                if (categories.Count > maxVisibleOptions)
                {
                    // Narrows the buttons to leave room for the vertical scrollbar once the list
                    // overflows.
                    optionRectangle.width -= 15f + padding;
                }

                scrollPosition = GUI.BeginScrollView(viewRectangle, scrollPosition, scrollRectangle, GUIStyle.none, GUI.skin.verticalScrollbar);

                int index = 0;
                foreach (var category in categories)
                {
                    if (GUI.Button(optionRectangle, category))
                    {
                        showCategories = false;
                        // The loop counter matches the category's position in categories, so it
                        // can be stored directly.
                        categoryIndex = index;
                        UpdateCategory();
                    }

                    optionRectangle.y += optionRectangle.height + padding;
                    index++;
                }

                GUI.EndScrollView();

                // A mouse press outside the open list closes it.
                if (Event.current.type == EventType.MouseDown && !viewRectangle.Contains(Event.current.mousePosition))
                {
                    showCategories = false;
                }
            }

            boxRectangle.x += boxRectangle.width + padding;
        }

        if (GUI.Button(boxRectangle, selectedAsset.name))
        {
            showAssets = !showAssets;
            showCategories = false;
        }

        if (showAssets)
        {
            var optionRectangle = boxRectangle;
            optionRectangle.y += optionRectangle.height;

            var viewRectangle = optionRectangle;
            viewRectangle.height = (optionRectangle.height + padding) * maxVisibleOptions - padding;

            var scrollRectangle = viewRectangle;
            scrollRectangle.height = (optionRectangle.height + padding) * GetAssetsForSelectedCategory().Count - padding;

            if (GetAssetsForSelectedCategory().Count > maxVisibleOptions)
            {
                optionRectangle.width -= 15f + padding;
            }

            scrollPosition = GUI.BeginScrollView(viewRectangle, scrollPosition, scrollRectangle, GUIStyle.none, GUI.skin.verticalScrollbar);

            int index = 0;
            foreach (var asset in GetAssetsForSelectedCategory())
            {
                if (GUI.Button(optionRectangle, asset.name))
                {
                    showAssets = false;
                    assetIndex = index;
                    UpdateAsset();
                }

                optionRectangle.y += optionRectangle.height + padding;
                index++;
            }

            GUI.EndScrollView();

            if (Event.current.type == EventType.MouseDown && !viewRectangle.Contains(Event.current.mousePosition))
            {
                showAssets = false;
            }
        }

        // Save the original GUI color
        var originalContentColor = GUI.contentColor;
        var originalColor = GUI.color;

        boxRectangle.width = 200f;

        // Buttons run right to left from the top-right corner, each 200 wide and padding apart:
        // Reset, Spin, Next, Previous.
        boxRectangle.x = Screen.width - 10 - boxRectangle.width;
        if (GUI.Button(boxRectangle, "Reset"))
        {
            ResetCameraPosition();
            // Also stops spinning, so the restored angle stays put.
            cameraSettings.isSpinning = false;
        }
        
        GUI.color = originalColor;

        boxRectangle.x -= boxRectangle.width + padding;
        // Tints the Spin label green while spinning; the color is restored right after so later
        // buttons are unaffected.
        GUI.contentColor = cameraSettings.isSpinning ? Color.green : originalContentColor;
        if (GUI.Button(boxRectangle, "Spin"))
        {
            cameraSettings.isSpinning = !cameraSettings.isSpinning;
        }

        GUI.contentColor = originalContentColor;

        boxRectangle.x -= boxRectangle.width + padding;
        if (GUI.Button(boxRectangle, "Next"))
        {
            NextAsset();
        }

        boxRectangle.x -= boxRectangle.width + padding;
        if (GUI.Button(boxRectangle, "Previous"))
        {
            PreviousAsset();
        }

        // Label
        boxRectangle.x = 10f;
        // The help label spans the bottom of the screen with 10 pixels each side; rich text lets
        // the b and color tags render.
        boxRectangle.y = Screen.height - 10 - boxRectangle.height;
        boxRectangle.width = Screen.width - 20;

        var style = new GUIStyle(GUI.skin.label);
        style.fontSize = 20;
        style.richText = true;

        GUI.Label(boxRectangle, "<b>Spin:</b> <color=lime>Left/Right</color>, <b>Height:</b> <color=lime>Up/Down</color>, <b>Zoom:</b> <color=lime>Mouse Wheel</color>", style);
    }

    void ResetCameraPosition()
    {
        cameraSettings.height.value = initialCameraHeight;
        cameraSettings.angle.value = initialCameraRotation;
        cameraSettings.zoom.value = initialCameraZoom;
    }

    /// <summary>
    /// Speeds are added per frame, not scaled by frame time, so movement depends on frame rate.
    /// </summary>
    void Update()
    {
        if (!cameraSettings.camera)
        {
            return;
        }

        cameraSettings.height.value = Mathf.Clamp(cameraSettings.height.value + Input.GetAxis("Vertical") * cameraSettings.height.speed, cameraSettings.height.min, cameraSettings.height.max);
        cameraSettings.zoom.value = Mathf.Clamp(cameraSettings.zoom.value + Input.GetAxis("Mouse ScrollWheel") * cameraSettings.zoom.speed, cameraSettings.zoom.min, cameraSettings.zoom.max);
        
        if (cameraSettings.isSpinning)
        {
            cameraSettings.angle.value += cameraSettings.angle.speed;
        }
        else
        {
            // Horizontal input is subtracted, so pressing right lowers the angle; spinning ignores
            // both input and the min/max range.
            cameraSettings.angle.value = Mathf.Clamp(cameraSettings.angle.value - Input.GetAxis("Horizontal") * cameraSettings.angle.speed, cameraSettings.angle.min, cameraSettings.angle.max);
        }

        // Keeps the angle in [0, 360): 360 or more resets to 0, below 0 adds 360, e.g. -5 becomes
        // 355.
        if (cameraSettings.angle.value >= 360f)
        {
            cameraSettings.angle.value = 0f;
        }
        else if (cameraSettings.angle.value < 0f)
        {
            cameraSettings.angle.value += 360f;
        }

        // Places the camera on a circle of radius zoom around targetOffset in the XZ plane;
        // dividing by 57.2958 turns degrees into radians. Example: angle 90, zoom 5, target at the
        // origin gives x near 0 and z 5. Height is absolute, not added to targetOffset.y.
        float x = cameraSettings.targetOffset.x + cameraSettings.zoom.value * Mathf.Cos(cameraSettings.angle.value / 57.2958f);
        float z = cameraSettings.targetOffset.z + cameraSettings.zoom.value * Mathf.Sin(cameraSettings.angle.value / 57.2958f);
        float y = cameraSettings.height.value;
        cameraSettings.camera.transform.position = new Vector3(x, y, z);
        cameraSettings.camera.transform.LookAt(cameraSettings.targetOffset);
    }

    /// <summary>
    /// Marks the orbit target in the scene view with a small wire sphere.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(cameraSettings.targetOffset, 0.24f);
    }
}
