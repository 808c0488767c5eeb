/*
 * One named column group with a frozen flag and the ordered ids of its columns.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveReportDetails;

public class ColumnGroup
{
  public ColumnGroup()
  {
    // An empty start lets ColumnGroups.GetColumnsOrder append it directly, unless the JSON sets
    // the list to null.
    ColumnsOrder = new List<string>();
  }

  [JsonProperty("id")]
  public string Id { get; set; }

  [JsonProperty("name")]
  public string Name { get; set; }

  [JsonProperty("frozen")]
  public bool Frozen { get; set; }

  [JsonProperty("columns_order")]
  public List<string> ColumnsOrder { get; set; }
}
