/*
 * Names the data table whose tags are wanted, with the login to use.
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class GetTagsRequest
    {
        [JsonProperty("dataTableName")]
        public string DataTableName { get; set; }

        [JsonProperty("loginInput")]
        public LiveDesignLoginInput LoginInput { get; set; }
    }
}
