/*
 * Request for async tasks, pairing a search type with an id-and-status query.
 */
using Seltezo.LiveDesign.Client.Search;
using Seltezo.LiveDesign.Client.Utils;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Tasks.Search;

public class AsyncTaskSearchRequest
{
  /// <summary>
  /// The search type is serialised as its description text.
  /// </summary>
  [JsonProperty("search_type")]
  [JsonConverter(typeof(LiveDesignEnumConverter<SearchType>))]
  public SearchType SearchType { get; set; }

  [JsonProperty("id_and_status_search_query")]
  public IdAndStatusSearchQuery IdAndStatusSearchQuery { get; set; }
}
