/*
 * Wraps the async task search results list.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Tasks.Search;

public class AsyncTaskSearchResponse
{
  /// <summary>
  /// The list starts empty, so iterating it is safe when "results" is absent.
  /// </summary>
  public AsyncTaskSearchResponse()
  {
    Results = new List<AsyncTaskSearchResult>();
  }

  /// <summary>
  /// A public field rather than a property; Newtonsoft still binds it through the attribute.
  /// </summary>
  [JsonProperty("results")]
  public List<AsyncTaskSearchResult> Results;
}
