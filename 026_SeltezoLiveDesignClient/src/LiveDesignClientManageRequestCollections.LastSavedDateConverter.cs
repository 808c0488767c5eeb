/*
 * Converter for a long value. It writes the number as raw JSON and reads it back.
 */
using System;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class LastSavedDateConverter : JsonConverter<long>
    {
        public LastSavedDateConverter()
        {
            PropertyName = "lastSavedDate";
        }

        public string PropertyName { get; set; }

        public override void WriteJson(JsonWriter writer, long value, JsonSerializer serializer)
        {
            writer.WriteRawValue($"{value}");
        }

        public override long ReadJson(JsonReader reader, Type objectType, long existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Newtonsoft exposes JSON integers that fit in a long as a long. Strings, floats, null
            // and larger integers fall to the else branch and read as 0.
            var value = reader.Value;
            if (value is long)
            {
                long intValue = (long)value;
                return intValue;
            }
            else
            {
                return 0;
            }
        }
    }
}
