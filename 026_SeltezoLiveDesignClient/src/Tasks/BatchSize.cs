/*
 * A tagged batch size whose value may be absent (null).
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Tasks;

public class BatchSize
{
  [JsonProperty("tag")]
  public string Tag { get; set; }

  [JsonProperty("value")]
  public int? Value { get; set; }
}
