/*
 * Connector action named "updateThreedViewer" whose payload is an already-serialized JSON string
 * of molecules, written under the "molecules" key when the action is serialized.
 */
using Seltezo.DataSource.LiveDesign.Connector;
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.ThreedViewer.Events
{
    public class UpdateThreedViewerAction : ConnectorAction
    {
        public UpdateThreedViewerAction(string moleculesJsonAsStr) : base("updateThreedViewer")
        {
            MoleculesJsonAsStr = moleculesJsonAsStr;
        }

        [JsonProperty("molecules")]
        public string MoleculesJsonAsStr { get; set; }
    }
}
