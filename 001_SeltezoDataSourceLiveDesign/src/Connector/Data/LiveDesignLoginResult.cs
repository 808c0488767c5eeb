/*
 * Reports a login attempt: an error text, whether authentication succeeded, and the login details
 * used.
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class LiveDesignLoginResult
    {
        [JsonProperty("error")]
        public string Error { get; set; }
        [JsonProperty("authenticated")]
        public bool IsAuthenticated { get; set; }
        [JsonProperty("loginInput")]
        public LiveDesignLoginInput LoginInput { get; set; }
    }
}
