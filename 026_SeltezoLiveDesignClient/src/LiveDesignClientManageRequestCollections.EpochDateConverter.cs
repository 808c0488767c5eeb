/*
 * JSON converter between DateTime and Unix epoch milliseconds. Writing accepts a DateTime or a
 * long that is already in milliseconds. Reading always yields a local DateTime.
 */
using System;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class EpochDateConverter : JsonConverter
    {
        public EpochDateConverter()
        {
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is DateTime dateTime)
            {
                // ToUniversalTime converts Local and Unspecified values from local time and leaves
                // Utc values as they are. A value read by ReadJson therefore writes back as the
                // same millisecond count.
                DateTimeOffset unixTime = new DateTimeOffset(dateTime.ToUniversalTime());
                writer.WriteRawValue(unixTime.ToUnixTimeMilliseconds().ToString());
            }
            else if (value is long milliseconds)
            {
                writer.WriteRawValue(milliseconds.ToString());
            }
            else
            {
                throw new NotSupportedException($"Object value {value} is not a long or can't be converted to long");
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value != null && long.TryParse(reader.Value.ToString(), out long longValue))
            {
                // FromUnixTimeMilliseconds gives a UTC clock value, and ToLocalTime shifts it to
                // local time. A JSON number or a numeric string both parse. A null value or a
                // fractional value such as 1.5 fails TryParse and throws.
                var converted = DateTimeOffset.FromUnixTimeMilliseconds(longValue).DateTime.ToLocalTime();
                return converted;
            }
            else
            {
                throw new NotSupportedException($"Object value {reader.Value} is not a long or can't be converted to DateTime");
            }
        }

        /// <summary>
        /// Accepts any type, so this converter only acts where an attribute attaches it.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
