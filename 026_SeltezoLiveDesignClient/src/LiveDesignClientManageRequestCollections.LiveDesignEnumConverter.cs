/*
 * Converter that writes an enum as its description string and reads a description back into the
 * enum.
 */
using System;
using Seltezo.LiveDesign.Client.LiveDesignColumn;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class LiveDesignEnumConverter<T> : JsonConverter<T> 
        where T : Enum
    {
        public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
        {
            writer.WriteRawValue("\"" +value.GetDescription() +"\"");
        }

        public override T ReadJson(JsonReader reader, Type objectType, T existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A null token is passed on as an empty string. How that string maps to a value
            // depends on GetEnumFromDescription.
            return EnumExtensions.GetEnumFromDescription<T>(reader.Value != null ? reader.Value.ToString() : string.Empty);
        }
    }
}
