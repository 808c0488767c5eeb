/*
 * Serialisable colour rule made of two colour ends, optional numeric range and value bounds,
 * log-scale and relative flags, a string to match and a style type. The nullable numbers stay null
 * when the JSON omits them.
 */
using Newtonsoft.Json;
using Seltezo.LiveDesign.Client.Utils;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns;

public class ColorStyle
{
  [JsonProperty("color_low")]
  public string ColorLow { get; set; }

  [JsonProperty("color_high")]
  public string ColorHigh { get; set; }

  [JsonProperty("range_low")]
  public double? RangeLow { get; set; }

  [JsonProperty("range_high")]
  public double? RangeHigh { get; set; }

  [JsonProperty("value_low")]
  public double? ValueLow { get; set; }

  [JsonProperty("value_high")]
  public double? ValueHigh { get; set; }

  [JsonProperty("log_scale")]
  public bool LogScale { get; set; }

  [JsonProperty("matching_string")]
  public string MatchingString { get; set; }

  [JsonProperty("relative")]
  public bool Relative { get; set; }

  /// <summary>
  /// Sent and read as the enum's description text through LiveDesignEnumConverter instead of
  /// Newtonsoft's default integer form.
  /// </summary>
  [JsonProperty("color_style_type")]
  [JsonConverter(typeof(LiveDesignEnumConverter<ColorStyleType>))]
  public ColorStyleType ColorStyleType { get; set; }
}
