/*
 * Converts between DateTime or long values and JSON numbers that hold milliseconds since the Unix
 * epoch; values are written in UTC and read back as local time.
 */
using System;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Utils
{
    public class EpochDateConverter : JsonConverter
    {
        public EpochDateConverter()
        { }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A DateTime is converted to UTC first, so 1970-01-01 00:00:01 UTC is written as 1000.
            // A long is written unchanged, and any other value throws NotSupportedException.
            if (value is DateTime dateTime)
            {
                var dateTimeOffset = new DateTimeOffset(dateTime.ToUniversalTime());
                writer.WriteRawValue(dateTimeOffset.ToUnixTimeMilliseconds().ToString());
            }
            else if (value is long longValue)
            {
                writer.WriteRawValue(longValue.ToString());
            }
            else
            {
                throw new NotSupportedException($"Object value {value} is not a long or can't be converted to long");
            }   
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            // A null token or non-integer text throws. DateTimeOffset.DateTime has Unspecified
            // kind, which ToLocalTime treats as UTC, so 1000 reads back as one second after the
            // epoch in local time.
            if (reader.Value is not null && long.TryParse(reader.Value.ToString(), out long millisecondsSinceEpoch))
            {
                return DateTimeOffset.FromUnixTimeMilliseconds(millisecondsSinceEpoch).DateTime.ToLocalTime();
            }
            else
            {
                throw new NotSupportedException($"Object value {reader.Value} is not a long or can't be converted to DateTime");
            }
        }

        /// <summary>
        /// Accepts every type, so conversion happens wherever the converter is attached.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
