/*
 * Holds the spreadsheet column groups and joins their column orders into one list.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveReportDetails;

public class ColumnGroups
{
  public ColumnGroups()
  {
    SpreadSheet = new List<ColumnGroup>();
  }

  [JsonProperty("SPREADSHEET")]
  public List<ColumnGroup> SpreadSheet { get; set; }

  /// <summary>
  /// Concatenates the groups' orders in list order: groups [["3","1"],["7"]] give ["3","1","7"].
  /// </summary>
  public List<string> GetColumnsOrder()
  {
    var columns = new List<string>();
    foreach(var cg in SpreadSheet)
    {
      columns.AddRange(cg.ColumnsOrder);
    }

    return columns;
  }
}
