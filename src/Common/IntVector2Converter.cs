/*
 * Converts grid cells to and from JSON objects holding an x and a y field.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Writes an IntVector2 as {"x":1,"y":2}.
/// </summary>
public class IntVector2Converter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        // Nullable cells use this converter too, so null can be read for them.
        return objectType == typeof(IntVector2) || objectType == typeof(IntVector2?);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        var cell = (IntVector2)value;
        writer.WriteStartObject();
        writer.WritePropertyName("x");
        writer.WriteValue(cell.x);
        writer.WritePropertyName("y");
        writer.WriteValue(cell.y);
        writer.WriteEndObject();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            // A JSON null becomes the zero cell for a plain IntVector2, since a struct cannot be
            // null, but stays null for IntVector2?.
            return objectType == typeof(IntVector2) ? (object)IntVector2.zero : null;
        }
        JObject o = JObject.Load(reader);
        // A missing or null field reads as 0, so {"x":3} gives (3, 0).
        return new IntVector2((int?)o["x"] ?? 0, (int?)o["y"] ?? 0);
    }
}
