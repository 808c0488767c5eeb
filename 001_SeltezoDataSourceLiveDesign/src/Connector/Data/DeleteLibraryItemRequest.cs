/*
 * Carries the id of the library item to delete as a JSON string.
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class DeleteLibraryItemRequest
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
