/*
 * Provides extension methods that turn objects into JSON and back with one shared set of
 * Newtonsoft settings. Output is indented and leaves out null properties; fractional numbers parse
 * as decimal, and DateTime values use ISO format with local time-zone handling. Date-like strings
 * are not parsed automatically, so DateTimeOffset values are left to
 * FixedIsoDateTimeOffsetConverter. It parses them with the current culture and falls back to a
 * plain DateTime marked as UTC.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Globalization;

namespace Server.Client.Utils
{
    public static class JsonSerializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings()
        {
            ContractResolver = new DefaultContractResolver(),
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            FloatParseHandling = FloatParseHandling.Decimal,
            Formatting = Formatting.Indented,
            DateTimeZoneHandling = DateTimeZoneHandling.Local,
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new FixedIsoDateTimeOffsetConverter()
            }
        };

        public static T JsonDeserialize<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        public static string JsonSerialize<T>(this T o)
        {
            return JsonConvert.SerializeObject(o, Settings);
        }
    }

    internal class FixedIsoDateTimeOffsetConverter : IsoDateTimeConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTimeOffset) || objectType == typeof(DateTimeOffset?);
        }

        public FixedIsoDateTimeOffsetConverter()
        {
            base.DateTimeStyles = DateTimeStyles.AssumeLocal;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            Newtonsoft.Json.JsonSerializer serializer)
        {
            // A JSON null gives null only for a nullable target; a non-nullable DateTimeOffset
            // falls through with a null string.
            if (reader.TokenType == JsonToken.Null && objectType == typeof(DateTimeOffset?))
            {
                return null;
            }

            var text = (string) JToken.Load(reader);

            // With a null string both parses fail, so the exception below quotes an empty value.
            if (DateTimeOffset.TryParse(text, out var d))
            {
                return d;
            }

            if (!DateTime.TryParse(text, out var time))
                throw new Exception("Don't understand the datetime string '" + text + "'");

            // The fallback treats the parsed clock time as UTC, so the resulting offset is zero
            // whatever the local time zone is.
            time = DateTime.SpecifyKind(time, DateTimeKind.Utc);
            return (DateTimeOffset) time;
        }
    }
}
