/*
 * Search body for async tasks. SearchType is written as its enum description through
 * LiveDesignEnumConverter, and an id-and-status query rides alongside it.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class AsyncTaskSearchRequest
    {
        [JsonProperty("search_type")]
        [JsonConverter(typeof(LiveDesignEnumConverter<SearchType>))]
        public SearchType SearchType { get; set; }
        
        [JsonProperty("id_and_status_search_query")]
        public IdAndStatusSearchQuery IdAndStatusSearchQuery { get; set; }
    }
}
