/*
 * A string pair read and written under the keys "key" and "value".
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class LiveDesignProperty
    {
        [JsonProperty("key")]
        public string Key { get; set; }
        
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
