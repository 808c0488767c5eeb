/*
 * Body of a property search that copies the given keys into a new list sent as "keys". Passing
 * null keys makes the List constructor throw.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Directory.Search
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
