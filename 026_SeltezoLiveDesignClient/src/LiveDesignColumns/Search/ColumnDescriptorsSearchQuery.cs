/*
 * Query naming the live report whose column descriptors are searched.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns.Search;

public class ColumnDescriptorsSearchQuery
{
  [JsonProperty("live_report_id")]
  public string LiveReportId { get; set; }
}
