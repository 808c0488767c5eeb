/*
 * Converter for a last-saved timestamp held as a long. It writes the number raw and reads back
 * only integer tokens.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Utils;

public class LastSavedDateConverter : JsonConverter<long>
{
  public LastSavedDateConverter()
  {
    PropertyName = "lastSavedDate";
  }

  public string PropertyName { get; set; }

  public override void WriteJson(JsonWriter writer, long value, JsonSerializer serializer)
  {
    // Written unquoted, so 1700 appears in the JSON as 1700, not "1700".
    writer.WriteRawValue($"{value}");
  }

  public override long ReadJson(JsonReader reader, Type objectType, long existingValue, bool hasExistingValue,
    JsonSerializer serializer)
  {
        // Newtonsoft reports JSON integers as long. A string "1700", a float or null all give 0.
        return reader.Value is long value ? value : 0;
    }
}
