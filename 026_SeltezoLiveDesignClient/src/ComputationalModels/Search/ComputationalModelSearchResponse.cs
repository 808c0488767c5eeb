/*
 * Deserialization target for a computational model search; Results starts empty, so a reply
 * without "results" yields an empty list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.ComputationalModels.Search;

public class ComputationalModelSearchResponse
{
    public ComputationalModelSearchResponse()
    {
        Results = new List<ComputationalModel>();
    }

    [JsonProperty("results")]
    public List<ComputationalModel> Results { get; set; }
}
