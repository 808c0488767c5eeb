/*
 * Async task states; Finished is value 0, so an unset status reads as Finished.
 */
using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.Tasks;

public enum AsyncTaskStatusTypes
{
    [Description("finished")]
    Finished,

    [Description("running_stage2")]
    RunningStage2,

    [Description("failed")]
    Failed
}
