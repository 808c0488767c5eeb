/*
 * JSON-serializable description of a data table: its name, a source type that defaults to a fixed
 * value unless set, a URL and a document id.
 */
using Newtonsoft.Json;

namespace Seltezo.Ideation.Data
{
    public class DataTableMetadata
    {
        [JsonProperty("dataTableName")]
        public string DataTableName { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; } = "spotfire";
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("documentId")]
        public string DocumentId {  get; set; }
    }
}
