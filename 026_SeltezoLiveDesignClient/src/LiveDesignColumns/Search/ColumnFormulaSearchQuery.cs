using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns.Search;

/// <summary>
/// A formula search query; each kind names the search type that goes with it.
/// </summary>
public abstract class ColumnFormulaSearchQuery
{
  [JsonIgnore]
  public abstract string SearchType { get; }
}
