/*
 * Activates at most one child of this object, chosen by matching the child's name to an id, while
 * children in the ignore list are never touched. In the editor, Reset and OnValidate rebuild a
 * serialized list of non-ignored child names. At runtime, GetBackgroundIds reads the id list from
 * a JSON text asset in Resources, parsed into the same Data shape, instead of from a live
 * instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MissionGameplayBackgroundController : MonoBehaviour
{
    /// <summary>
    /// Resources path without extension; the error message in GetBackgroundIds repeats it, so keep
    /// both in step.
    /// </summary>
    private const string fileName = "__MissionGameplayBackgroundIds";

    [SerializeField] private List<GameObject> ignore;
    [SerializeField, HideInInspector] private Data data;

    private void Reset()
    {
        Refresh();
    }

    private void OnValidate()
    {
        Refresh();
    }

    private void Awake()
    {
        ClearBackground();
    }

    public void ClearBackground()
    {
        SetBackgroundActive(null);
    }

    /// <summary>
    /// A child matches only on an exact name match, and a null or empty id turns off every
    /// non-ignored child, which is how ClearBackground works; for example, "Desert" activates only
    /// the child named Desert.
    /// </summary>
    public void SetBackgroundActive(string backgroundId)
    {
        foreach(Transform t in transform)
        {
            if(!ignore.Contains(t.gameObject))
                t.gameObject.SetActive(!string.IsNullOrEmpty(backgroundId) && t.name == backgroundId);
        }
    }

    public void Refresh()
    {
        data = new Data(this);
    }

    /// <summary>
    /// This is a lazy iterator, so the asset is loaded only when enumeration starts; a missing
    /// asset logs an error and yields nothing.
    /// </summary>
    public static IEnumerable<string> GetBackgroundIds()
    {
        var loadedJson = Resources.Load<TextAsset>(fileName);

        if (!loadedJson)
        {
            Debug.LogError("Resources/__MissionGameplayBackgroundIds not found.");
            yield break;
        }
        else
        {
            var data = JsonUtility.FromJson<Data>(loadedJson.text);

            foreach(var id in data.ids)
            {
                yield return id;
            }
        }
    }

    [System.Serializable]
    private class Data
    {
        public List<string> ids = new List<string>();

        public Data()
        {

        }

        /// <summary>
        /// Uses the same ignore filter as SetBackgroundActive, so the ids listed match exactly the
        /// children that method can switch.
        /// </summary>
        public Data(MissionGameplayBackgroundController controller)
        {
            this.ids.Clear();

            foreach (Transform t in controller.transform)
            {
                if (!controller.ignore.Contains(t.gameObject))
                    this.ids.Add(t.name);
            }
        }
    }
}
