/*
 * Serialisable column filter: a type, enabled and inverted flags, and the addable column it
 * applies to.
 */
using Seltezo.LiveDesign.Client.Utils;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns;

public class ColumnFilter
{
  [JsonProperty("filter_type")]
  [JsonConverter(typeof(LiveDesignEnumConverter<FilterType>))]
  public FilterType FilterType { get; set; }

  [JsonProperty("enabled")]
  public bool Enabled { get; set; }

  [JsonProperty("inverted")]
  public bool Inverted { get; set; }

  /// <summary>
  /// Virtual, so a derived filter can override how this id is produced or stored.
  /// </summary>
  [JsonProperty("addable_column_id")]
  public virtual string AddableColumnId { get; set; }
}
