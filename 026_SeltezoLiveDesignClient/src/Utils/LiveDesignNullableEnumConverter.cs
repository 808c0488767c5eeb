/*
 * Nullable counterpart of LiveDesignEnumConverter that maps null to JSON null in both directions.
 */
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Utils;

public class LiveDesignNullableEnumConverter<T> : JsonConverter<T?> where T : struct, Enum
{
  public override void WriteJson(JsonWriter writer, T? value, JsonSerializer serializer)
  {
    // An absent value becomes JSON null rather than the description of a default member.
    if (!value.HasValue)
    {
      writer.WriteNull();
    }
    else
    {
      writer.WriteRawValue($"\"{value.Value.GetDescription()}\"");
    }
  }

  public override T? ReadJson(JsonReader reader, Type objectType, T? existingValue, bool hasExistingValue,
    JsonSerializer serializer)
  {
    // A JSON null makes this null, and the ?. below then returns null without any lookup.
    var value = reader.Value?.ToString();

      return value?.GetEnumFromDescription<T>();
  }
}
