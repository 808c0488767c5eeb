/*
 * Key/value server setting. AsBoolean returns null for blank or non-boolean text, so "TRUE" gives
 * true but "yes" gives null.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveDesignServer;

public class LiveDesignProperty
{
  [JsonProperty("key")]
  public string Key { get; set; }

  [JsonProperty("value")]
  public string Value { get; set; }

  public bool? AsBoolean()
  {
    if (string.IsNullOrWhiteSpace(Value))
      return null;
    return bool.TryParse(Value, out var result) ? result : null;
  }
}
