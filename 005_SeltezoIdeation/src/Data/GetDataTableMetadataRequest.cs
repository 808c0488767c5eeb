/*
 * Carries a single data table name, serialized to JSON as dataTableName.
 */
using Newtonsoft.Json;

namespace Seltezo.Ideation.Data
{
    public class GetDataTableMetadataRequest
    {
        [JsonProperty("dataTableName")]
        public string DataTableName { get; set; }
    }
}
