/*
 * Live report metadata: state, row statistics, columns keyed by numeric id, column groups and
 * formulas. GetOrderedColumns puts the columns into spreadsheet order.
 */
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveReportDetails;

public class LiveReportMetadata
{
  [JsonProperty("live_report_id")]
  public string ReportId { get; set; }

  [JsonProperty("state")]
  public string State { get; set; }

  [JsonProperty("Stats")]
  public LiveReportStatistics Statistics { get; set; }


  [JsonProperty("columns")]
  public Dictionary<int, LiveDesignColumnMetaData> Columns { get; set; }

  [JsonProperty("column_groups")]
  public ColumnGroups ColumnGroups { get; set; }

  [JsonProperty("formulas")]
  public List<ColumnFormula> Formulas { get; set; }

  /// <summary>
  /// Returns an empty list when there are no groups. Otherwise it follows the group order and
  /// stamps each found column with its key, so order ["3","1"] gives [col3, col1] with Ids 3 and 1.
  /// </summary>
  public List<LiveDesignColumnMetaData> GetOrderedColumns()
  {
    if(ColumnGroups == null)
      return new List<LiveDesignColumnMetaData>();
    // int.Parse throws FormatException if any ordered id is not an integer.
    var columnsOrder = ColumnGroups.GetColumnsOrder().Select(int.Parse).ToList();
    var columns = new List<LiveDesignColumnMetaData>();
    foreach(var cOrder in columnsOrder)
    {
      LiveDesignColumnMetaData column;
      // Ids missing from Columns are skipped silently instead of causing an error.
      if(Columns.TryGetValue(cOrder, out column))
      {
        column.Id = cOrder;
        columns.Add(column);
      }
    }

    return columns;
  }
}
