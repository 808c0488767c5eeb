/*
 * Row counts for a live report. LiveReportMetadata reads this object from the capitalised "Stats"
 * key.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveReportDetails;

public class LiveReportStatistics
{
  [JsonProperty("total_rows")]
  public int TotalRows { get; set; }

  [JsonProperty("visible_rows")]
  public int VisibleRows { get; set; }

  [JsonProperty("filtered_rows")]
  public int FilteredRows { get; set; }

  [JsonProperty("hidden_rows")]
  public int HiddenRows { get; set; }

  [JsonProperty("frozen_rows")]
  public int FrozenRows { get; set; }
}
