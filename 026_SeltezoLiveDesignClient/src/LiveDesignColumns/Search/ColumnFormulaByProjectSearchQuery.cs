/*
 * Formula search across the listed projects; SearchType goes into the request's search_type field
 * instead.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns.Search;

public class ColumnFormulaByProjectSearchQuery : ColumnFormulaSearchQuery
{
  public override string SearchType => "PROJECT_IDS_SEARCH";

  [JsonProperty("project_ids")]
  public List<string> ProjectIds { get; set; }
}
