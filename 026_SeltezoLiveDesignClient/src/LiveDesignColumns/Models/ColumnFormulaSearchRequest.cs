using Seltezo.LiveDesign.Client.LiveDesignColumns.Search;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns.Models;

/// <summary>
/// Formula search; the search type follows from the kind of query.
/// </summary>
public class ColumnFormulaSearchRequest
{
  public ColumnFormulaSearchRequest(ColumnFormulaSearchQuery query)
  {
    SearchType = query.SearchType;
    Query = query;
  }

  [JsonProperty("search_type")]
  public string SearchType { get; }

  [JsonProperty("formula_search_query")]
  public ColumnFormulaSearchQuery Query { get; }
}
