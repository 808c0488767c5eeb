/*
 * Serialisable live report with its identity, ownership, visibility, sorting, frozen and hidden
 * rows, tags, scaffolds and tooltip and alignment column ids. List properties start empty, so a
 * report built in code serialises them as [] rather than null. The JsonProperty names declared
 * here also serve as the allow-list that LiveDesignReportJsonContractResolver applies when it
 * builds the contract for LiveReportMetadata.
 */
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Seltezo.LiveDesign.Client.Utils;
using Newtonsoft.Json;
using System.Dynamic;

namespace Seltezo.LiveDesign.Client.LiveReportDetails;

public class LiveDesignReport
{
  public LiveDesignReport()
  {
    AddableColumns = new List<string>();
    FrozenRows = new List<string>();
    SortedColumns = new List<SortedColumn>();
    HiddenRows = new List<string>();
    Tags = new List<string>();
  }

  [JsonProperty("description")]
  public string Description { get; set; } = string.Empty;

  [JsonProperty("addable_columns")]
  public List<string> AddableColumns { get; set; } = new List<string>();

  [JsonProperty("tags")]
  public List<string> Tags { get; set; } = new List<string>();

  [JsonProperty("private")]
  public bool Private { get; set; }

  [JsonProperty("id")]
  public int Id { get; set; }

  [JsonProperty("title")]
  public string Title { get; set; }

  [JsonProperty("project_id")]
  public int ProjectId { get; set; }

  [JsonProperty("active")]
  public bool Active { get; set; }

  [JsonProperty("template")]
  public bool Template { get; set; }

  [JsonProperty("is_private")]
  public bool IsPrivate { get; set; }

  [JsonProperty("owner")]
  public string Owner { get; set; }

  [JsonProperty("read_only")]
  public bool ReadOnly { get; set; }

  /// <summary>
  /// The JSON key "compound" is what binds to Type, so renaming either side breaks round-tripping.
  /// </summary>
  [JsonProperty("compound")]
  public string Type { get; set; }

  [JsonProperty("shared_editable")]
  public string SharedEditable { get; set; }

  [JsonProperty("disable_filters")]
  public bool DisableFilters { get; set; }

  /// <summary>
  /// Read as a long through OtherLastSavedDateConverter. Any token that is not an integer, such as
  /// a quoted number or null, becomes 0.
  /// </summary>
  [JsonProperty("last_saved_date")]
  [JsonConverter(typeof(OtherLastSavedDateConverter))]
  public long LiveReportLastSavedDate { get; set; }

  [JsonProperty("frozen_rows")]
  public List<string> FrozenRows { get; set; }

  [JsonProperty("default_rationale")]
  public string DefaultRationale { get; set; }

  [JsonProperty("sorted_columns")]
  public List<SortedColumn> SortedColumns { get; set; }

  [JsonProperty("hidden_rows")]
  public List<string> HiddenRows { get; set; }
  
  [JsonProperty("report_level")]
  public string ReportLevel { get; set; }

  /// <summary>
  /// Nullable, so a missing height stays null instead of turning into 0.
  /// </summary>
  [JsonProperty("column_header_height")]
  public int? ColumnHeaderHeight { get; set; }
    
  /// <summary>
  /// ExpandoObject keeps each scaffold's arbitrary JSON shape without needing a fixed class.
  /// </summary>
  [JsonProperty("scaffolds")]
  public List<ExpandoObject> Scaffolds { get; set; } = new List<ExpandoObject>();

  [JsonProperty("alignment_core_column_ids")]
  public List<string> AlignmentCoreColumnIds { get; set; } = new List<string>();
  
  [JsonProperty("default_tooltip_column_ids")]
  public List<string> DefaultTooltipColumnIds { get; set; } = new List<string>();
}
