/*
 * Reply to a property search. Results starts empty, so a reply without a "results" field still
 * gives an empty list.
 */
using Seltezo.LiveDesign.Client.LiveDesignServer;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Seltezo.LiveDesign.Client.Directory.Search
{
    public class LiveDesignPropertySearchResponse
    {
        public LiveDesignPropertySearchResponse()
        {
            Results = new List<LiveDesignProperty>();
        }

        [JsonProperty("results")]
        public List<LiveDesignProperty> Results { get; set; }
    }
}
