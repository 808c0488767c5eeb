using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector
{
    /// <summary>
    /// This action provokes a redirection to an URN
    /// </summary>
    public class RedirectAction : ConnectorAction
    {
        /// <summary>
        /// The URN defaults to "/" when none is given.
        /// </summary>
        public RedirectAction(string urn = "/") : base("redirect")
        {
            Urn = urn;
        }

        [JsonProperty("urn")] 
        public string Urn { get; set; }
    }
}
