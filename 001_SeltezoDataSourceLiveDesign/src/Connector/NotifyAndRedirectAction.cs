/*
 * A connector action named "notifyAndRedirect" that carries an ok flag, a message and a target
 * URN, serialized under "isOk", "message" and "urn".
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector
{
    public class NotifyAndRedirectAction : ConnectorAction
    {
        /// <summary>
        /// The URN defaults to "/" when the caller omits it.
        /// </summary>
        public NotifyAndRedirectAction(bool isOk, string message, string urn = "/") : 
            base("notifyAndRedirect")
        {
            Urn = urn;
            IsOk = isOk;
            Message = message;
        }

        [JsonProperty("urn")] 
        public string Urn { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("isOk")]
        public bool IsOk { get; set; }
    }
}
