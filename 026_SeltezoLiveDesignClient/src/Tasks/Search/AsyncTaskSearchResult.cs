/*
 * One async task's id, status, timestamps and result URL.
 */
using Seltezo.LiveDesign.Client.Utils;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Tasks.Search;

public class AsyncTaskSearchResult
{
  /// <summary>
  /// Both timestamps default to local now, so a JSON response that lacks them keeps the time the
  /// object was created.
  /// </summary>
  public AsyncTaskSearchResult()
  {
    CreatedAt = DateTime.Now;
    UpdatedAt = DateTime.Now;
  }

  [JsonProperty("id")]
  public string Id { get; set; }

  [JsonProperty("status")]
  [JsonConverter(typeof(LiveDesignEnumConverter<AsyncTaskStatusTypes>))]
  public AsyncTaskStatusTypes Status { get; set; }

  /// <summary>
  /// Timestamps are converted from epoch values by EpochDateConverter.
  /// </summary>
  [JsonProperty("created_at")]
  [JsonConverter(typeof(EpochDateConverter))]
  public DateTime CreatedAt { get; set; }

  [JsonProperty("updated_at")]
  [JsonConverter(typeof(EpochDateConverter))]
  public DateTime UpdatedAt { get; set; }

  [JsonProperty("result_url")]
  public string ResultUrl { get; set; }
}
