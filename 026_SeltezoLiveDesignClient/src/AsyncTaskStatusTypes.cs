using System.ComponentModel;

namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// Represents the status types of an asynchronous task in LiveDesign
    /// </summary>
    public enum AsyncTaskStatusTypes
    {
        /// <summary>
        /// Processing finished with success
        /// </summary>
        [Description("finished")]
        Finished = 0,

        /// <summary>
        /// Processing is running its second stage
        /// </summary>
        [Description("running_stage2")]
        RunningStage2,

        /// <summary>
        /// Procession finished with failure
        /// </summary>
        [Description("failed")]
        Failed
    }
}
