/*
 * Live report results as nested dictionaries: the outer level is keyed by row, the inner level by
 * column. Each cell carries lists of values, operators and statuses.
 */
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveReportDetails;

public class LiveReportResult : Dictionary<string, LiveReportResultRow>
{
}

public class LiveReportResultRow : Dictionary<string, LiveReportResultColumn>
{
}

public class LiveReportResultColumn
{
  /// <summary>
  /// All three lists start empty, so a cell missing from the JSON still enumerates safely.
  /// </summary>
  public LiveReportResultColumn()
  {
    Operators = new List<string>();
    Values = new List<string>();
    Statuses = new List<LiveReportColumnStatus>();
  }

  [JsonProperty("values")]
  public List<string> Values { get; set; }

  [JsonProperty("operators")]
  public List<string> Operators { get; set; }

  [JsonProperty("statuses")]
  public List<LiveReportColumnStatus> Statuses { get; set; }
}
