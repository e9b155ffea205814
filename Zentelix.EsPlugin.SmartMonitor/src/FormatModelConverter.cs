using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace Zentelix.EsPlugin.SmartMonitor
{
    /// <summary>
    /// 格式轉換: writes the given types in the cloud's forms, Guid as 32 digits ("N", as the cloud's
    /// device ids) and DateTime as "yyyy-MM-dd HH:mm:ss"; other values are written as usual.
    /// </summary>
    public class FormatModelConverter : JsonConverter
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private readonly Type[] _types;

        public FormatModelConverter(params Type[] types)
        {
            _types = types;
        }

        public override bool CanConvert(Type objectType)
        {
            return _types.Contains(Nullable.GetUnderlyingType(objectType) ?? objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is Guid) writer.WriteValue(((Guid)value).ToString("N"));
            else if (value is DateTime) writer.WriteValue(((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture));
            else writer.WriteValue(value);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var type = Nullable.GetUnderlyingType(objectType) ?? objectType;
            if (reader.Value is DateTime) return reader.Value;
            var text = Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
            if (type == typeof(Guid)) return Guid.Parse(text);
            if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
