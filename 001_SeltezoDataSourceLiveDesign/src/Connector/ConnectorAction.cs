/*
 * Base type for connector actions; each subclass passes a fixed action type string, which is
 * serialized to JSON as "actionType".
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector
{
    public abstract class ConnectorAction
    {
        protected ConnectorAction(string actionType)
        {
            ActionType = actionType;
        }
        [JsonProperty("actionType")]
        public string ActionType { get; set; }
    }
}
