/*
 * Property lookup response holding key/value results under "results", with the list starting
 * empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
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
