using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns;

/// <summary>
/// One sort entry of a report. The client never reads it; the fields are kept as sent so that a
/// report written back keeps its sort.
/// </summary>
public class SortedColumn
{
  [JsonExtensionData]
  public IDictionary<string, JToken> Fields { get; set; }
}
