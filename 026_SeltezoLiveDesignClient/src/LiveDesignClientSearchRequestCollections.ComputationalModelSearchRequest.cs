/*
 * Search body pairing an addable-column query with a search type written as its enum description.
 * Query stays null unless the caller sets it, because the constructor leaves it unset.
 */
using Seltezo.LiveDesign.Client.LiveDesignColumn;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class ComputationalModelSearchRequest
    {
        public ComputationalModelSearchRequest()
        {
        }

        [JsonProperty("addable_column_search_query")]
        public AddableColumnSearchQuery Query { get; set; }
        
        [JsonProperty("search_type")]
        [JsonConverter(typeof(LiveDesignEnumConverter<SearchType>))]
        public SearchType SearchType { get; set; }
    }
}
