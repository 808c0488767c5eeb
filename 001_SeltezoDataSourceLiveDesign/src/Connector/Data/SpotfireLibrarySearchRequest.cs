using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    /// <summary>
    /// A search of the library: the query text, and the kind, id or path looked for.
    /// </summary>
    public class SpotfireLibrarySearchRequest
    {
        [JsonProperty("spotfireSearchQuery")]
        public string SpotfireSearchQuery { get; set; }

        [JsonProperty("searchedType")]
        public SpotfireLibraryItemType? SearchedType { get; set; }

        [JsonProperty("searchedId")]
        public string SearchedId { get; set; }

        [JsonProperty("searchedPath")]
        public string SearchedPath { get; set; }
    }
}
