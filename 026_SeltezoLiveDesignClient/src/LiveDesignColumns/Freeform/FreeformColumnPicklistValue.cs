/*
 * One choice in a freeform picklist column, pairing its id with its text.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns.Freeform
{
    public class FreeformColumnPicklistValue
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
