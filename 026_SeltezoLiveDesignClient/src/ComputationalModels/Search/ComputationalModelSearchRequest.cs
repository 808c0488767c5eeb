/*
 * JSON body for a computational model search built on an addable-column query. The constructor
 * sets nothing, so SearchType stays IdStatusType unless the caller assigns another member.
 */
using Seltezo.LiveDesign.Client.LiveDesignColumns.Search;
using Seltezo.LiveDesign.Client.Search;
using Seltezo.LiveDesign.Client.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Seltezo.LiveDesign.Client.ComputationalModels.Search;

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
