/*
 * Formula search within one live report; its SearchType goes into the request's search_type field,
 * not into this body.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns.Search;

public class ColumnFormulaByLiveReportSearchQuery : ColumnFormulaSearchQuery
{
  public override string SearchType => "LIVE_REPORT_ID_SEARCH";

  [JsonProperty("live_report_id")]
  public string LiveReportId { get; set; }
}
