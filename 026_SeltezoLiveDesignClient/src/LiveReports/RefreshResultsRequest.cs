/*
 * Request body listing the live report ids whose results should be refreshed.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveReports;

public class RefreshResultsRequest
{
  [JsonProperty("live_report_ids")]
  public List<string> LiveReportIds { get; set; } = new List<string>();
}
