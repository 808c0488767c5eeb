using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns.Freeform
{
    /// <summary>
    /// The id of the server task that applies a batch of observations.
    /// </summary>
    public class FreeformBatchObservationResponse
    {
        [JsonProperty("task_id")]
        public string TaskId { get; set; }
    }
}
