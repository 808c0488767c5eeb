/*
 * Property lookup request. The constructor copies the given keys into a new list, so later changes
 * to the source sequence do not reach the request.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class LiveDesignPropertySearchRequest
    {
        public LiveDesignPropertySearchRequest(IEnumerable<string> keys)
        {
            Keys = new List<string>(keys);
        }

        [JsonProperty("keys")]
        public List<string> Keys { get; set; }
    }
}
