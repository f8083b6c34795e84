using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

public static class JsonHelper
{
    /// <summary>
    /// A value read into an object field comes back weakly typed: whole numbers as long, other
    /// numbers as double, objects and arrays as JToken. This turns it into the type it was
    /// written as, e.g. a long into an int or a JObject into the original class.
    /// </summary>
    public static object ConvertWeaklyTypedValue(object value, Type type)
    {
        if (value == null || type == null || type.IsInstanceOfType(value))
        {
            return value;
        }

        Type target = Nullable.GetUnderlyingType(type) ?? type;

        if (value is JToken token)
        {
            return token.ToObject(target);
        }

        if (target.IsEnum)
        {
            return value is string name
                ? Enum.Parse(target, name, true)
                : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }

        if (target == typeof(Guid) && value is string guid)
        {
            return Guid.Parse(guid);
        }

        if (target == typeof(TimeSpan) && value is string span)
        {
            return TimeSpan.Parse(span, CultureInfo.InvariantCulture);
        }

        if (value is IConvertible)
        {
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        return JToken.FromObject(value).ToObject(target);
    }
}
