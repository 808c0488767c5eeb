using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns;

/// <summary>
/// A formula column of a report or project.
/// </summary>
public class ColumnFormula
{
  [JsonProperty("id")]
  public string Id { get; set; }

  [JsonProperty("addable_id")]
  public string AddableId { get; set; }
}
