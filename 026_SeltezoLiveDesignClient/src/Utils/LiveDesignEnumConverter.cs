/*
 * Serialises any enum as its description string instead of its name or number.
 */
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Utils;

public class LiveDesignEnumConverter<T> : JsonConverter<T> where T : Enum
{
  public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
  {
    // Writes the description inside quotes as a raw value, with no further escaping.
    writer.WriteRawValue($"\"{value.GetDescription()}\"");
  }

  public override T ReadJson(JsonReader reader, Type objectType, T existingValue, bool hasExistingValue,
    JsonSerializer serializer)
  {
    // A null token is looked up as the empty string rather than passed on as null.
    return (reader.Value != null ? reader.Value.ToString() : string.Empty).GetEnumFromDescription<T>();
  }
}
