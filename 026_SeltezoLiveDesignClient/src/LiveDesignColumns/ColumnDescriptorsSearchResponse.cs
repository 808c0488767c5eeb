/*
 * Wraps the list of column descriptors returned by a descriptor search.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns;

public class ColumnDescriptorsSearchResponse
{
  [JsonProperty("results")]
  public List<LiveDesignColumnDescriptor> Results { get; set; }
}
