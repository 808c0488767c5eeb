/*
 * Body of a formula search answer: the formula columns found.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns.Models;

public class ColumnFormulaSearchResponse
{
  [JsonProperty("results")]
  public List<ColumnFormula> Results { get; set; }
}
