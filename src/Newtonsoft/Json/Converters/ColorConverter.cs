/*
 * Converts a Unity Color or nullable Color to and from a JSON object of its four float channels.
 * WriteJson emits r, g, b and a in that order, and ReadJson loads the whole object before
 * rebuilding the colour.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Newtonsoft.Json.Converters
{
    /// <summary>
    /// Writes a Color as its four channels, {"r":..,"g":..,"b":..,"a":..}; a missing alpha reads
    /// as opaque.
    /// </summary>
    public class ColorConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Color? is accepted too, so nullable fields use this converter.
            return objectType == typeof(Color) || objectType == typeof(Color?);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var colour = (Color)value;
            writer.WriteStartObject();
            writer.WritePropertyName("r");
            writer.WriteValue(colour.r);
            writer.WritePropertyName("g");
            writer.WriteValue(colour.g);
            writer.WritePropertyName("b");
            writer.WriteValue(colour.b);
            writer.WritePropertyName("a");
            writer.WriteValue(colour.a);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                // A struct cannot be null, so a JSON null gives transparent black for Color and
                // null only for Color?.
                return objectType == typeof(Color) ? (object)default(Color) : null;
            }
            JObject o = JObject.Load(reader);
            // Missing r, g or b reads 0, so {"r":1} gives opaque red (1, 0, 0, 1).
            return new Color((float?)o["r"] ?? 0f, (float?)o["g"] ?? 0f, (float?)o["b"] ?? 0f, (float?)o["a"] ?? 1f);
        }
    }
}
