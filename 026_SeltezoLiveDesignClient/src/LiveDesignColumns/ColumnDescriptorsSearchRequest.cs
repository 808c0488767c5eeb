/*
 * Request body for looking up column descriptors with a single query object.
 */
using Seltezo.LiveDesign.Client.LiveDesignColumns.Search;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns;

public class ColumnDescriptorsSearchRequest
{
  [JsonProperty("column_descriptor_search_query")]
  public ColumnDescriptorsSearchQuery ColumnDescriptorSearchQuery { get; set; }

  /// <summary>
  /// Defaults to the live-report-id search, so callers normally set only the query.
  /// </summary>
  [JsonProperty("search_type")]
  public string SearchType { get; set; } = "LIVE_REPORT_ID_SEARCH";
}
