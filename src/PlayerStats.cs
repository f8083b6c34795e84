/*
 * Lazily created singleton that keeps a string-keyed dictionary of values, each wrapped with its
 * runtime type, and persists it as JSON bytes through SaveLoad at one fixed path. The first use of
 * Instance constructs it and starts Load. IsLoading stays true until the load callback runs. Set
 * stores a value and saves by default; Get returns the value only when the requested type accepts
 * the stored one.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;
using Newtonsoft.Json.Linq;

[JsonObject]
public class PlayerStats
{
    private static PlayerStats instance;
    const string path = "stats/PlayerStats";

    public static bool IsLoading { get; private set; }

    static PlayerStats Instance
    {
        get
        {
            instance = instance ?? new PlayerStats();
            return instance;
        }
    }

    //Private constructor to ensure singleton nature
    private PlayerStats()
    {
        // Assigning instance before Load means a callback that runs at once reaches this object
        // through Instance instead of building another.
        instance = this;
        Load();
    }

    [JsonObject]
    private struct ObjectMapper
    {
        public Type type;

        [JsonProperty]
        object @object;

        public ObjectMapper(object @object)
        {
            this.type = @object.GetType();
            this.@object = @object;
        }

        public T Get<T>(T defaultValue = default)
        {
            // Example: a stored int read with Get<object> passes this check; read with
            // Get<string>, it returns defaultValue.
            if (type == null || !typeof(T).IsAssignableFrom(type))
                return defaultValue;

            var converted = JsonHelper.ConvertWeaklyTypedValue(@object, type);

            return converted is T ? (T)converted : defaultValue;
        }
    }

    [JsonProperty] private System.Collections.Generic.Dictionary<string, ObjectMapper> data
    = new System.Collections.Generic.Dictionary<string, ObjectMapper>();
    
    public static T Get<T>(string key, T defaultValue = default)
    {
        if (Instance.data.TryGetValue(key, out ObjectMapper o))
        {
            return o.Get(defaultValue);
        }

        return defaultValue;
    }

    public static void Set(string key, object value, bool autoSave = true)
    {
        Instance.data[key] = new ObjectMapper(value);

        if (autoSave)
            Save();
    }

    public static void Save()
    {
        var bytes = JSON.SerializeToByteArray(Instance.data);
        SaveLoad.instance.SaveBytes(path, bytes, _ => {});
    }

    public static void Load()
    {
        IsLoading = true;
        SaveLoad.instance.LoadBytes(path, (outcome, bytes) =>
        {
            if (outcome == SaveLoad.Outcome.Success)
            {
                // A successful load replaces the whole dictionary, which drops any values Set
                // before the callback ran.
                Instance.data = JSON.DeserializeFromByteArray<System.Collections.Generic.Dictionary<string, ObjectMapper>>(bytes);
            }

            IsLoading = false;
        });
    }

    public static void Reset()
    {
        // Deletes only the saved bytes; the in-memory dictionary is left untouched.
        SaveLoad.instance.Delete(path, _ => { });
    }
}
