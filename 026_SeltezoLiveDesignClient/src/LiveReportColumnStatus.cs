using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// Represents the status of a LiveReport column
    /// </summary>
    public class LiveReportColumnStatus
    {
        /// <summary>
        /// Incomplete status.
        /// </summary>
        public static readonly string IncompleteStatus = "incomplete";

        /// <summary>
        /// Complete status
        /// </summary>
        public static readonly string CompleteStatus = "complete";

        /// <summary>
        /// Failed status
        /// </summary>
        public static readonly string FailedStatus = "failed";

        /// <summary>
        /// Requires run status. Will start to run when actions are requested.
        /// </summary>
        public static readonly string RequiresRun = "requires_run";

        /// <summary>
        /// The status code
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
