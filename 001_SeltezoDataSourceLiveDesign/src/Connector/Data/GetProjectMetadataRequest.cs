/*
 * Names a project by its string id, with the login to use to read its metadata.
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class GetProjectMetadataRequest
    {
        [JsonProperty("loginInput")]
        public LiveDesignLoginInput LoginInput { get; set; }

        [JsonProperty("projectId")]
        public string ProjectId { get; set; }
    }
}
