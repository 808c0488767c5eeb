/*
 * Options for importing data into a live report. They name the target project and report, an
 * optional source report, and whether to create a new report, publish it, bring only compounds or
 * only columns, or add data to an existing report.
 */
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Seltezo.LiveDesign.Client.Utils;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveReports;

public class LiveDesignReportImportSettings
{
  [JsonProperty("identifier")]
  public string Identifier { get; set; }

  /// <summary>
  /// The import type travels as its description text, not as the enum's integer.
  /// </summary>
  [JsonProperty("type")]
  [JsonConverter(typeof(LiveDesignEnumConverter<LiveReportImportType>))]
  public LiveReportImportType ImportType { get; set; }

  [JsonProperty("project_name")]
  public string ProjectName { get; set; }

  [JsonProperty("live_report_name")]
  public string LiveReportName { get; set; }

  [JsonProperty("source_live_report_id")]
  public string SourceLiveReportId { get; set; }

  [JsonProperty("published")]
  public bool Published { get; set; }

  [JsonProperty("new_live_report")]
  public bool NewLiveReport { get; set; }

  [JsonProperty("compounds_only")]
  public bool CompoundsOnly { get; set; }

  [JsonProperty("columns_only")]
  public bool ColumnsOnly { get; set; }

  [JsonProperty("add_data_to_live_report")]
  public bool AddDataToLiveReport { get; set; }

  /// <summary>
  /// The identifier type is also written as description text through the same converter.
  /// </summary>
  [JsonProperty("compound_identifier_type")]
  [JsonConverter(typeof(LiveDesignEnumConverter<CompoundIdentifierType>))]
  public CompoundIdentifierType CompoundIdentifierType { get; set; }
}
