/*
 * Search response holding the returned computational models under "results". The list starts
 * empty, so code reading it needs no null check.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class ComputationalModelSearchResponse
    {
        public ComputationalModelSearchResponse()
        {
            Results = new List<ComputationalModel>();
        }

        [JsonProperty("results")]
        public List<ComputationalModel> Results { get; set; }
    }
}
