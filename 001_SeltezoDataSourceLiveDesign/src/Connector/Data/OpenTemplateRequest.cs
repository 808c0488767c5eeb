/*
 * Names the template to open by id, with the login under the JSON key "loginInfo".
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class OpenTemplateRequest
    {
        [JsonProperty("loginInfo")]
        public LiveDesignLoginInput LoginInfo { get; set; }
        [JsonProperty("selectedTemplateId")]
        public string SelectedTemplateId { get; set; }
    }
}
