using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns;

/// <summary>
/// How a column shows in one live report. Id names the descriptor itself, not the addable column.
/// </summary>
public class LiveDesignColumnDescriptor
{
  [JsonProperty("id")]
  public string Id { get; set; }

  [JsonProperty("addable_column_id")]
  public string AddableColumnId { get; set; }

  [JsonProperty("column_id")]
  public string ColumnId { get; set; }

  [JsonProperty("display_name")]
  public string DisplayName { get; set; }

  [JsonProperty("hidden")]
  public bool Hidden { get; set; }
}
