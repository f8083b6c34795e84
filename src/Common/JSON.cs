using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

/// <summary>
/// Reads and writes the game's JSON files (settings, player stats, spacepedia state) with
/// Newtonsoft. Unless the caller passes its own settings, grid positions and colours are written
/// as small objects, {"x":1,"y":2} and {"r":..,"g":..,"b":..,"a":..}.
/// </summary>
public static class JSON
{
    static JsonSerializerSettings DefaultSettings => new JsonSerializerSettings
    {
        Formatting = Formatting.Indented,
        Converters = new List<JsonConverter>
        {
            new IntVector2Converter(),
            new Newtonsoft.Json.Converters.ColorConverter()
        }
    };

    public static string Serialize(object value, JsonSerializerSettings settings = null)
    {
        return JsonConvert.SerializeObject(value, settings ?? DefaultSettings);
    }

    public static T Deserialize<T>(string json, JsonSerializerSettings settings = null)
    {
        return JsonConvert.DeserializeObject<T>(json, settings ?? DefaultSettings);
    }

    public static byte[] SerializeToByteArray(object value, JsonSerializerSettings settings = null)
    {
        return Encoding.UTF8.GetBytes(Serialize(value, settings));
    }

    public static T DeserializeFromByteArray<T>(byte[] bytes, JsonSerializerSettings settings = null)
    {
        return Deserialize<T>(Encoding.UTF8.GetString(bytes), settings);
    }
}
